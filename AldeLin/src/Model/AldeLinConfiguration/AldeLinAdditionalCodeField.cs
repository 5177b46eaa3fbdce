/*
 * Holds one additional-code field mapping read through Newtonsoft.Json, where the JSON keys
 * "Relation_No" and "DestFieldName" fill RelationNo and DestinationFieldName.
 */
namespace AldeLin.Model.AldeLinConfiguration
{
    public class AldeLinAdditionalCodeField
    {
        [Newtonsoft.Json.JsonProperty("Relation_No")]
        public int RelationNo { get; set; }

        public string PageName { get; set; }

        public string FieldName { get; set; }

        [Newtonsoft.Json.JsonProperty("DestFieldName")]
        public string DestinationFieldName { get; set; }

        public string SourceFieldName { get; set; }
    }
}
