/*
 * Gives the XML form of the saved filters. SavedFiltersXml is the root that holds the list and
 * reads and writes it with XmlSerializer, with character checking turned off in both directions.
 * SavedFilterXml mirrors SavedFilter, with each criterion turned into a FilterCriteriaXml. Its
 * parameterless constructor is the one XmlSerializer uses when reading.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using AldeLin.Favorite;
using AldeLin.Card;
using AldeLin.Model;

namespace AldeLin.List.Filter
{
    [XmlRoot("SavedFiltersRoot", IsNullable = false)]
    public class SavedFiltersXml
    {
        [XmlArray("SavedFilters", IsNullable = false)]
        [XmlArrayItem(typeof(SavedFilterXml), ElementName = "SavedFilter")]
        public List<SavedFilterXml> SavedFilters { get; set; }

        public void WriteTo(Stream stream)
        {                        
            var ser = new XmlSerializer(typeof(SavedFiltersXml));
            var settings = new XmlWriterSettings();
            // Characters that are not valid in XML are written instead of raising an error.
            settings.CheckCharacters = false;
            ser.Serialize(XmlWriter.Create(stream, settings), this);
        }

        public static SavedFiltersXml ReadFrom(Stream stream)
        {
            var ser = new XmlSerializer(typeof(SavedFiltersXml));
            var settings = new XmlReaderSettings();
            // Matches the writer setting, so files written by WriteTo that contain such characters
            // can still be read.
            settings.CheckCharacters = false;
            return (SavedFiltersXml)ser.Deserialize(XmlReader.Create(stream, settings));
        }
    }

    public class SavedFilterXml
    {        
        public string Name { get; set; }
        public string PageName { get; set; }
        public string ParentPageName { get; set; }
        public string ParentFieldName { get; set; }
        /// <summary>
        /// The array and each of its items share the element name ConfiguredFilters. Renaming
        /// either one would stop files written with these names from being read back.
        /// </summary>
        [XmlArray("ConfiguredFilters", IsNullable = false)]
        
        [XmlArrayItem(typeof(FilterCriteriaXml), ElementName = "ConfiguredFilters")]
        public List<FilterCriteriaXml> ConfiguredFilters { get; set; }
        /// <summary>
        /// Uses the same pattern as ConfiguredFilters: each item is written as a PredefinedFilters
        /// element inside a PredefinedFilters element.
        /// </summary>
        [XmlArray("PredefinedFilters", IsNullable = false)]

        [XmlArrayItem(typeof(FilterCriteriaXml), ElementName = "PredefinedFilters")]
        public List<FilterCriteriaXml> PredefinedFilters { get; set; }
        public bool IsDefault { get; set; }
        public bool? OwnFilterSet { get; set; }
        public bool OnRelatedPage { get; set; }        
        public string FavoriteName { get; set; }
        public bool IsServerFilter { get; set; }
        public ListViewType ViewType { get; set; }
        public bool IsUnreadFilterOn { get; set; }

        /// <summary>
        /// OwnFilterSet is always written as false. After a reload, a filter therefore gets own
        /// criteria only when one of its configured criteria is marked IsOwn. Null criteria lists
        /// stay null here.
        /// </summary>
        public SavedFilterXml(SavedFilter savedFilter)
        {            
            Name = savedFilter.Name;
            PageName = savedFilter.PageName;
            ParentPageName = savedFilter.ParentPageName;
            ParentFieldName = savedFilter.ParentFieldName;
            ConfiguredFilters = savedFilter.ConfiguredFilters == null ? null : savedFilter.ConfiguredFilters.Select(s => new FilterCriteriaXml(s)).ToList();
            PredefinedFilters = savedFilter.PredefinedFilters == null ? null : savedFilter.PredefinedFilters.Select(s => new FilterCriteriaXml(s)).ToList();
            IsDefault = savedFilter.IsDefault;
            OwnFilterSet = false;
            OnRelatedPage = savedFilter.OnRelatedPage;            
            FavoriteName = savedFilter.FavoriteName;
            IsServerFilter = savedFilter.IsServerFilter;
            ViewType = savedFilter.ViewType;
            IsUnreadFilterOn = savedFilter.IsUnreadFilterOn;
        }        

        /// <summary>
        /// Needed by XmlSerializer, which creates instances through a public parameterless
        /// constructor.
        /// </summary>
        public SavedFilterXml()
        {
        }
    }
}
