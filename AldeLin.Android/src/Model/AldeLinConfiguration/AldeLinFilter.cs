namespace AldeLin.Model.AldeLinConfiguration
{
    /// <summary>
    /// Search filter on some soure value
    /// </summary>
    public class AldeLinFilter : AldeLinCondition
    {
        /// <summary>
        /// If empty, then it's search by key
        /// </summary>
        public string DestFieldName { get; set; }
        public string ComparisonType { get; set; }

        public AldeLinFilter()
        {
        }

        /// <summary>
        /// Copies only the condition fields. DestFieldName and ComparisonType are left null, so the
        /// copy searches by key.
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
