/*
 * Flat snapshot of one list filter criterion for the XML favorites and saved-filter files. The
 * field is kept by name and the value through GetReal, together with the search type and the
 * optional flags. The parameterless constructor serves XML reading, and the other copies from a
 * live ListFilterCriteria.
 */
using System;
using System.Xml.Serialization;
using AldeLin.List.Filter;
using AldeLin.Model.Configuration;
using AldeLin.Model;

namespace AldeLin.Favorite
{
    public class FilterCriteriaXml
    {
        public string Filter { get; set; }
        public string Criteria { get; set; }
        public bool IsLastModifiedDate { get; set; }
        public FilterSearchType SearchType { get; set; }
        /// <summary>
        /// The nullable flags keep an absent value apart from false or a default type.
        /// </summary>
        public ListFilterType? Type { get; set; }
        public bool? IsOwn { get; set; }
        public bool? IsPagePredefined { get; set; }

        public FilterCriteriaXml()
        {

        }

        public FilterCriteriaXml(ListFilterCriteria filter)
        {
            this.Filter = filter.Field.Name;
            this.Criteria = filter.FieldValue.GetReal();
            this.IsLastModifiedDate = filter.IsLastModifiedDate;
            this.SearchType = filter.SearchType;
            this.Type = filter.Type;
            this.IsOwn = filter.IsOwn;
            this.IsPagePredefined = filter.IsPagePredefined;
        }
    }
}
