/*
 * Record describing one operation read from JSON; "Relation_No" and "Operation_Type" map onto
 * RelationNo and OperationType, while the other property names match their keys directly.
 */
namespace AldeLin.Model.AldeLinConfiguration
{
    public class AldeLinOperation
    {
        public string PageName { get; set; }

        public string FieldName { get; set; }

        [Newtonsoft.Json.JsonProperty("Relation_No")]
        public int? RelationNo { get; set; }

        [Newtonsoft.Json.JsonProperty("Operation_Type")]
        public string OperationType { get; set; }

        public string DestFieldName { get; set; }

        public string SourceFieldName { get; set; }

        public string FilterValue { get; set; }

        public string FilterType { get; set; }
    }
}
