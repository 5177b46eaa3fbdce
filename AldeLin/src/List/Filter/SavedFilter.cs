/*
 * Holds one named saved filter for a page, scoped by an optional parent page and field, a
 * related-page flag and an optional favorite name. One constructor builds it from the stored
 * SavedFilterXml, turning each stored criterion into a ListFilterCriteria by finding the field on
 * the given page and parsing the stored criteria text. The other takes every value directly and is
 * used by Copy. SavedFilterComparer orders filters by name and puts nulls first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Favorite;
using AldeLin.Model;
using AldeLin.Model.Configuration;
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
        /// <summary>
        /// Nullable; SavedFiltersManager treats null the same as false when deciding whether to add
        /// own criteria.
        /// </summary>
        public bool? OwnFilterSet { get; set; }
        public bool OnRelatedPage { get; set; }        
        public string FavoriteName { get; set; }
        public bool IsServerFilter { get; set; }
        public bool IsUnreadFilterOn { get; set; }
        public ListViewType ViewType { get; set; }

        public SavedFilter()
        {                        
        }

        /// <summary>
        /// A null criteria list in the XML becomes an empty list, so both lists are non-null after
        /// this constructor. Configured entries are converted with predefined false and predefined
        /// entries with true. IsServerFilter comes from the serverFilter argument, not from the
        /// XML.
        /// </summary>
        public SavedFilter(SavedFilterXml savedFilterXml, Page page, bool serverFilter)
        {
            Name = savedFilterXml.Name;
            PageName = savedFilterXml.PageName;
            ParentPageName = savedFilterXml.ParentPageName;
            ParentFieldName = savedFilterXml.ParentFieldName;
            IsServerFilter = serverFilter;

            ConfiguredFilters = savedFilterXml.ConfiguredFilters == null ? new List<ListFilterCriteria>() : savedFilterXml.ConfiguredFilters
                .Select(s => CreateFilterCriteria(page, s, false))
                .ToList();

            PredefinedFilters = savedFilterXml.PredefinedFilters == null ? new List<ListFilterCriteria>() : savedFilterXml.PredefinedFilters
                .Select(s => CreateFilterCriteria(page, s, true))
                .ToList();            

            IsDefault = savedFilterXml.IsDefault;
            OwnFilterSet = savedFilterXml.OwnFilterSet;
            OnRelatedPage = savedFilterXml.OnRelatedPage;
            FavoriteName = savedFilterXml.FavoriteName;
            ViewType = savedFilterXml.ViewType;
            IsUnreadFilterOn = savedFilterXml.IsUnreadFilterOn;
        }

        /// <summary>
        /// The lists are stored as given, not copied. IsUnreadFilterOn is not a parameter and stays
        /// false.
        /// </summary>
        public SavedFilter(string name, string pageName, string parentPageName, string parentFieldName, List<ListFilterCriteria> configuredFilters, List<ListFilterCriteria> predefinedFilters, bool isDefault, bool? ownFilterSet, bool onRelatedPage, string favoriteName, bool isServerFilter, ListViewType viewType)
        {
            Name = name;
            PageName = pageName;
            ParentPageName = parentPageName;
            ParentFieldName = parentFieldName;
            ConfiguredFilters = configuredFilters;
            PredefinedFilters = predefinedFilters;
            IsDefault = isDefault;
            OwnFilterSet = ownFilterSet;
            OnRelatedPage = onRelatedPage;
            FavoriteName = favoriteName;
            IsServerFilter = isServerFilter;
            ViewType = viewType;
        }

        /// <summary>
        /// Missing IsOwn or IsPagePredefined values count as false. If both SetReal and SetEditable
        /// throw, the exception reaches the caller; MergeServerFilters catches it and skips that
        /// server filter.
        /// </summary>
        private static ListFilterCriteria CreateFilterCriteria(Page page, FilterCriteriaXml xml, bool predefined)
        {
            var isOwn = xml.IsOwn == null ? false : xml.IsOwn.Value;
            var isPagePredefined = xml.IsPagePredefined == null ? false : xml.IsPagePredefined.Value;
            var field = page.GetFieldByName(xml.Filter);
            var value = FieldValueFactory.Create(field);
            try
            {
                // The stored text is first parsed in its real form; any exception makes the code
                // retry it as editable text.
                value.SetReal(xml.Criteria, true);
            }
            catch (Exception)
            {
                value.SetEditable(xml.Criteria, true);
            }

            // An explicit type in the XML wins. Without one, an entry from the predefined list
            // becomes Predefined and an entry from the configured list becomes ConfiguredGrouped.
            if (xml.Type != null)
            {
                return new ListFilterCriteria(field, value, xml.SearchType, xml.Type.Value, isOwn, isPagePredefined);
            }
            
            return predefined ? new ListFilterCriteria(field, value, xml.SearchType, ListFilterType.Predefined, isOwn, isPagePredefined)
                : new ListFilterCriteria(field, value, xml.SearchType, ListFilterType.ConfiguredGrouped, isOwn, isPagePredefined);
        }

        public SavedFilter Copy()
        {
            // The copy gets new list objects that hold the same ListFilterCriteria instances.
            // Adding or removing criteria in the copy leaves the original alone, but editing a
            // shared criterion changes both.
            return new SavedFilter(Name, 
                PageName, 
                ParentPageName,
                ParentFieldName,
                ConfiguredFilters == null ? null : new List<ListFilterCriteria>(ConfiguredFilters), 
                PredefinedFilters == null ? null : new List<ListFilterCriteria>(PredefinedFilters), 
                IsDefault, 
                OwnFilterSet,
                OnRelatedPage,
                FavoriteName,
                IsServerFilter,
                ViewType);
        }
    }

    public class SavedFilterComparer : IComparer<SavedFilter>
    {
        /// <summary>
        /// Null sorts before any filter and two nulls are equal. Otherwise the order follows
        /// x.Name.CompareTo, so x.Name must not be null.
        /// </summary>
        public int Compare(SavedFilter x, SavedFilter y)
        {
            if (x == null)
            {
                return y == null ? 0 : -1;
            }

            if (y == null)
            {
                return 1;
            }

            return x.Name.CompareTo(y.Name);
        }
    }

}
