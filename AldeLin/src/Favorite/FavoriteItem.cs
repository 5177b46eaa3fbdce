/*
 * One saved favorite as kept in the favorites XML file: a name, the page it belongs to, its kind
 * (list, card or report), an id, the filters to reapply, and optional own-set and list-view
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AldeLin.List.Filter;

namespace AldeLin.Favorite
{
    public class FavoriteItem
    {
        public string Name { get; set; }
        public string PageName { get; set; }
        public FavoriteType Type { get; set; }

        [XmlArray("Filters", IsNullable = false)]
        [XmlArrayItem(typeof(FilterCriteriaXml), ElementName = "Filter")]
        public List<FilterCriteriaXml> FilterCriterias { get; set; }

        public FavoriteId Id { get; set; }

        public bool? OwnSet { get; set; }
        public ListViewType? ListViewType { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create items while reading the
        /// file.
        /// </summary>
        public FavoriteItem() //Base Constructor for Serializer
        {}

        public FavoriteItem(FavoriteId id, string name, string pageName, FavoriteType type, List<ListFilterCriteria> filterCriterias)
        {
            Id = id;
            Name = name;
            PageName = pageName;
            Type = type;
            // Each ListFilterCriteria is converted to its serializable form, written as Filter
            // elements inside a Filters element.
            FilterCriterias = filterCriterias.Select(f => new FilterCriteriaXml(f)).ToList(); ;
        }

        public enum FavoriteType
        {
            List = 0,
            Card = 1,
            Report = 2
        }
    }
}
