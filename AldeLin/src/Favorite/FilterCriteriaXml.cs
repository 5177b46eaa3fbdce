/*
 * Serializable form of one list filter inside a favorite: the field name, the criteria as text
 * from the value's GetReal, the search type and the filter's flags, of which Type, IsOwn and
 * IsPagePredefined may be absent.
 */
using System.Xml.Serialization;
using AldeLin.List.Filter;
using AldeLin.Model;

namespace AldeLin.Favorite
{
    public class FilterCriteriaXml
    {
        public string Filter { get; set; }
        public string Criteria { get; set; }
        public bool IsLastModifiedDate { get; set; }
        public FilterSearchType SearchType { get; set; }
        public ListFilterType? Type { get; set; }
        public bool? IsOwn { get; set; }
        public bool? IsPagePredefined { get; set; }

        public FilterCriteriaXml() //Base Constructor for Serializer
        { }

        /// <summary>
        /// Only the field's name and the criteria text are kept, not the field or value objects
        /// themselves.
        /// </summary>
        public FilterCriteriaXml(ListFilterCriteria filter)
        {
            Filter = filter.Field.Name;
            Criteria = filter.FieldValue.GetReal();
            IsLastModifiedDate = filter.IsLastModifiedDate;
            SearchType = filter.SearchType;
            Type = filter.Type;
            IsOwn = filter.IsOwn;
            IsPagePredefined = filter.IsPagePredefined;
        }
    }
}
