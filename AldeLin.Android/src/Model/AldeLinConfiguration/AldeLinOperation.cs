/*
 * Plain data for one configured operation: its target page, field and relation, the operation
 * type, the source and destination fields, and a filter value and type.
 */
using AldeLin.Utils;
using System.Xml.Serialization;

namespace AldeLin.Model.AldeLinConfiguration
{
    public class AldeLinOperation
    {
        public string PageName { get; set; }
        public string FieldName { get; set; }
        public int? RelationNo { get; set; }
        public string OperationType { get; set; }
        public string DestFieldName { get; set; }
        public string SourceFieldName { get; set; }
        public string FilterValue { get; set; }
        public string FilterType { get; set; }
    }
}
