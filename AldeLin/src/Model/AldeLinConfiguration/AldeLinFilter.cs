/*
 * Filter record extending a condition with a destination field and a comparison type read from
 * "Filter_Comparison_Type"; the copying constructor takes only the six inherited values.
 */
namespace AldeLin.Model.AldeLinConfiguration
{
    public class AldeLinFilter : AldeLinCondition
    {
        public string DestFieldName { get; set; }

        [Newtonsoft.Json.JsonProperty("Filter_Comparison_Type")]
        public string ComparisonType { get; set; }

        public AldeLinFilter()
        { }

        /// <summary>
        /// DestFieldName and ComparisonType stay null after this copy; a null condition throws
        /// NullReferenceException on its first read.
        /// </summary>
        public AldeLinFilter(AldeLinCondition condition)
        {
            PageName = condition.PageName;
            FieldName = condition.FieldName;
            SourceFieldName = condition.SourceFieldName;
            FilterType = condition.FilterType;
            FilterValue = condition.FilterValue;
            RelationNo = condition.RelationNo;
        }
    }
}
