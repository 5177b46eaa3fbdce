/*
 * Rebuilds a stored list filter from its XML form against a page's field configuration, turning
 * each stored criterion into a live filter criterion with a typed field value. A comparer orders
 * saved filters by name, putting null entries first.
 */
using System.Collections.Generic;
using System.Linq;
using AldeLin.Favorite;
using AldeLin.Card.FieldValues;

namespace AldeLin.List.Filter
{
    public class SavedFilter
    {
        public string Name { get; set; }

        public string PageName { get; set; }

        public string ParentPageName { get; set; }

        public string ParentFieldName { get; set; }

        public List<ListFilterCriteria> ConfiguredFilters { get; set; }

        public List<ListFilterCriteria> PredefinedFilters { get; set; }

        public bool IsDefault { get; set; }

        public bool? OwnFilterSet { get; set; }

        public bool OnRelatedPage { get; set; }

        public string FavoriteName { get; set; }

        public SavedFilter()
        {

        }

        /// <summary>
        /// A missing criteria list in the XML becomes an empty list, so callers can enumerate
        /// ConfiguredFilters and PredefinedFilters without null checks.
        /// </summary>
        public SavedFilter(SavedFilterXml savedFilterXml, AldeLin.Model.Configuration.Page page)
        {
            this.Name = savedFilterXml.Name;
            this.PageName = savedFilterXml.PageName;
            this.ParentPageName = savedFilterXml.ParentPageName;
            this.ParentFieldName = savedFilterXml.ParentFieldName;
            this.ConfiguredFilters = savedFilterXml.ConfiguredFilters != null
                ? savedFilterXml.ConfiguredFilters.Select(s => CreateFilterCriteria(page, s, false)).ToList()
                : new List<ListFilterCriteria>();
            this.PredefinedFilters = savedFilterXml.PredefinedFilters != null
                ? savedFilterXml.PredefinedFilters.Select(s => CreateFilterCriteria(page, s, true)).ToList()
                : new List<ListFilterCriteria>();
            this.IsDefault = savedFilterXml.IsDefault;
            this.OwnFilterSet = savedFilterXml.OwnFilterSet;
            this.OnRelatedPage = savedFilterXml.OnRelatedPage;
            this.FavoriteName = savedFilterXml.FavoriteName;
        }

        /// <summary>
        /// Nullable XML flags default to false. The criterion text is first parsed as a real value;
        /// if that throws any exception, it is stored as editable text instead, so badly formatted
        /// stored values still load.
        /// </summary>
        static ListFilterCriteria CreateFilterCriteria(AldeLin.Model.Configuration.Page page, FilterCriteriaXml xml, bool predefined)
        {
            bool isOwn = xml.IsOwn != null ? (bool)xml.IsOwn : false;
            bool isPagePredefined = xml.IsPagePredefined != null ? (bool)xml.IsPagePredefined : false;
            AldeLin.Model.Configuration.Field field = page.GetFieldByName(xml.Filter);
            IFieldValue fieldValue = FieldValueFactory.Create(field);
            try
            {
                fieldValue.SetReal(xml.Criteria, true);
            }
            catch (System.Exception) 
            {
                fieldValue.SetEditable(xml.Criteria, true);
            }
            
            // An explicit stored type wins. Otherwise the list the criterion came from decides:
            // Predefined for the predefined list, ConfiguredGrouped for the configured one.
            if (xml.Type != null)
                return new ListFilterCriteria(field, fieldValue, xml.SearchType, (ListFilterType)xml.Type, isOwn, isPagePredefined);
            if (predefined)
                return new ListFilterCriteria(field, fieldValue, xml.SearchType, ListFilterType.Predefined, isOwn, isPagePredefined);
            return new ListFilterCriteria(field, fieldValue, xml.SearchType, ListFilterType.ConfiguredGrouped, isOwn, isPagePredefined);
        }
    }

    public class SavedFilterComparer : IComparer<SavedFilter>
    {
        /// <summary>
        /// A null filter sorts before any non-null one, and two nulls are equal. Non-null filters
        /// are ordered by string CompareTo on Name.
        /// </summary>
        public int Compare(SavedFilter x, SavedFilter y)
        {
            if (x == null)
            {
                if (y == null)
                    return 0;
                return -1;
            }

            if (y == null)
                return 1;
            return x.Name.CompareTo(y.Name);
        }
    }
}
