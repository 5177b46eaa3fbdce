/*
 * Plain record for a condition read from JSON; only RelationNo is renamed, from "Relation_No", and
 * being nullable it stays null when that key is absent.
 */
namespace AldeLin.Model.AldeLinConfiguration
{
    public class AldeLinCondition
    {
        public string PageName { get; set; }

        public string FieldName { get; set; }

        public string SourceFieldName { get; set; }

        public string FilterType { get; set; }

        public string FilterValue { get; set; }

        [Newtonsoft.Json.JsonProperty("Relation_No")]
        public int? RelationNo { get; set; }
    }
}
