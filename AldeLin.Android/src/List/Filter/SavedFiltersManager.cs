/*
 * Keeps saved list filters in memory and in an XML file. Load reads the file, skips filters whose
 * page no longer exists and prunes criteria whose field is gone. Add, Update, Remove and Clear
 * edit the list, then rewrite the whole file through Save. Lookups match on page, parent page and
 * field, related-page flag and favorite name, inject own criteria and return the matches sorted.
 * Save writes to the path that LoadXml remembered, so Load or LoadXml must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AldeLin.Favorite;
using AldeLin.Card;
using AldeLin.Utils;
using AldeLin.Model;
using AldeLin.Model.Configuration;

namespace AldeLin.List.Filter
{
    public class SavedFiltersManager
    {
        public const string FILE_NAME_PREFIX = "SavedFiltersConfiguredBy";
        public const string FILE_NAME = "_MN_SavedFilters.xml";
        /// <summary>
        /// Per instance, so creating a LastUsedFilterOptionManager sets this to false only for
        /// its own instance.
        /// </summary>
        protected bool _ForceReplaceOwnFilter = true;

        /// <summary>
        /// Set by LoadXml and reused by SaveXml. It stays null until a load has run.
        /// </summary>
        private string _FilePath;
        private List<SavedFilter> _SavedFilters = new List<SavedFilter>();

        public SavedFiltersManager()
        {
        }
        public List<SavedFilter> SavedFilters
        {
            get
            {
                return _SavedFilters;
            }
        }

        /// <summary>
        /// The only point where the subclass differs in where it stores data.
        /// </summary>
        protected virtual string GetFilePath(IFileHelper fileHelper)
        {
            return fileHelper.GetSavedFiltersFilePathInLoginConfigDir();
        }

        // called on session initialization
        public void Load(IFileHelper fileHelper)
        {
            // Cleared first so that a missing or empty file leaves no filters from an earlier
            // session.
            _SavedFilters.Clear();

            var xml = LoadXml(fileHelper);
            if (xml == null)
                return;

            Page page;
            foreach (var sfx in xml.SavedFilters)
            {
                // Filters for pages absent from the current configuration are not kept, so the
                // next Save drops them from the file.
                page = SessionManager.Instance.Configuration.GetPageByName(sfx.PageName);
                if (page != null)
                {
                    // Prunes criteria before wrapping, so the SavedFilter only sees fields the
                    // page still has.
                    CheckFilters(sfx, page);
                    _SavedFilters.Add(new SavedFilter(sfx, page));
                }
            }
        }



        public SavedFiltersXml LoadXml(IFileHelper fileHelper)
        {
            _FilePath = GetFilePath(fileHelper);

            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(_FilePath))
            {
                using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.Read))
                {
                    // An existing but zero-length file counts as no saved filters, the same as a
                    // missing one.
                    if (stream.Length == 0)
                        return null;
                    return SavedFiltersXml.ReadFrom(stream);
                }
            }
            else
            {
                return null;
            }
        }



        private static void CheckFilters(SavedFilterXml sfx, Page page)
        {
            CheckFilterItems(sfx.ConfiguredFilters, page);
            CheckFilterItems(sfx.PredefinedFilters, page);
        }

        /// <summary>
        /// Removes, in place from the XML object's own list, each criterion whose field name is not
        /// among page.Fields, and logs each one. A null list is left alone.
        /// </summary>
        private static void CheckFilterItems(List<FilterCriteriaXml> sfx, Page page)
        {
            if (sfx == null)
                return;

            // Removals are collected and applied after the loop so the list is not changed while
            // it is being indexed.
            var toRemove = new List<FilterCriteriaXml>();
            for (int i = 0; i < sfx.Count; i++)
            {
                bool isFound = false;
                var cfx = sfx[i];

                foreach (var field in page.Fields)
                {
                    if (field.Name == cfx.Filter)
                    {
                        isFound = true;
                        break;
                    }
                }

                if (!isFound)
                {
                    // Field is missing
                    // Remember for removing and loggin
                    toRemove.Add(cfx);
                    Trace.LogError("Filter deleted: Page: " + page.Name + " FieldName: " + cfx.Filter);
                }
            }

            foreach (var cfx in toRemove)
            {
                // Eliminate this field filter from current context because it is obsolete
                sfx.Remove(cfx);
            }
        }

        public void Save()
        {
            var xml = new SavedFiltersXml();
            // Rebuilds the whole document from memory; nothing is merged with what is on disk.
            xml.SavedFilters = _SavedFilters.Select(sf => new SavedFilterXml(sf)).ToList();
            SaveXml(xml);
        }

        public void SaveXml(  SavedFiltersXml xml)
        {
            using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.WriteNew))
            {
                xml.WriteTo(stream);
            }
        }

        /// <summary>
        /// A null parent hierarchy means no parent page or field. It matches saved filters whose
        /// parent values are null or empty.
        /// </summary>
        public List<SavedFilter> Get(string pageName, ChangeLogHierarchyItem parentHierarchy, bool onRelatedPage, string favoriteName)
        {
            return Get(pageName, parentHierarchy == null ? null : parentHierarchy.PageName,
                parentHierarchy == null ? null : parentHierarchy.FieldName, onRelatedPage, favoriteName);
        }

        /// <summary>
        /// Without a favorite name, this matches non-favorite filters on page, related-page flag,
        /// parent page and parent field. With one, it matches that favorite's filters on the page
        /// only. Example: favorite "F" on page "P" matches a saved filter with those two values
        /// whatever its parent.
        /// </summary>
        private List<SavedFilter> Get(string pageName, string parentPageName, string parentFieldName, bool onRelatedPage, string favoriteName)
        {
            var all = new List<SavedFilter>();
            foreach (var filterItem in _SavedFilters)
            {
                // if favorite is null, looking for all not favorite filters
                if (favoriteName == null)
                {
                    if (!string.IsNullOrEmpty(filterItem.FavoriteName)
                       || filterItem.PageName != pageName
                       || filterItem.OnRelatedPage != onRelatedPage
                       || !AreStringsEqual(parentPageName, filterItem.ParentPageName)
                       || !AreStringsEqual(parentFieldName, filterItem.ParentFieldName))
                        continue;
                }
                else // if favorite is not null, looking for all favorite filters
                {
                    if (string.IsNullOrEmpty(filterItem.FavoriteName)
                        || favoriteName != filterItem.FavoriteName
                        || pageName != filterItem.PageName)
                        continue;
                }

                all.Add(filterItem);
            }
            // Own criteria are injected into the stored objects themselves, so each lookup
            // refreshes them in place.
            AddOwnFilter(all);
            all.Sort(new SavedFilterComparer());
            return all;
        }

        public SavedFilter GetDefault(string pageName, string favoriteName)
        {
            return GetDefault(pageName, null, null, false, favoriteName);
        }

        public SavedFilter GetDefault(string pageName, string parentPageName, string parentFieldName, bool onRelatedPage, string favoriteName)
        {
            // Takes the first match flagged as default. Add and Update with isDefault clear the
            // flag on the other filters in the same scope first.
            var sfiDefault = Get(pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName).Where(sf => sf.IsDefault).FirstOrDefault();
            if (sfiDefault == null)
                return null;

            AddOwnFilter(new List<SavedFilter> { sfiDefault });
            return sfiDefault;
        }

        public SavedFilter Get(string name, string pageName, string parentPageName, string parentFieldName, bool onRelatedPage, string favoriteName)
        {
            foreach (var sfi in Get(pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName))
            {
                if (sfi.Name == name)
                {
                    AddOwnFilter(new List<SavedFilter> { sfi });
                    return sfi;
                }
            }

            return null;
        }

        public SavedFilter Get(string name, string pageName, ChangeLogHierarchyItem parentHierarchy, bool onRelatedPage, string favoriteName)
        {
            return Get(name, pageName, parentHierarchy == null ? null : parentHierarchy.PageName,
                parentHierarchy == null ? null : parentHierarchy.FieldName, onRelatedPage, favoriteName);
        }

        public void Add(string name, bool isDefault, string pageName, ChangeLogHierarchyItem parentHierarchy, List<ListFilterCriteria> filters, bool onRelatedPage, string favoriteName)
        {
            Add(name, isDefault, pageName, parentHierarchy == null ? null : parentHierarchy.PageName,
                parentHierarchy == null ? null : parentHierarchy.FieldName, filters, onRelatedPage, favoriteName);
        }

        public void Add(string name, bool isDefault, string pageName, string parentPageName, string parentFieldName, List<ListFilterCriteria> filters, bool onRelatedPage, string favoriteName)
        {
            // A name can occur only once within a scope of page, parent, related-page flag and
            // favorite. A duplicate throws AlreadyExistsException before anything changes.
            if (Get(name, pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName) != null)
                throw new AlreadyExistsException();

            if (isDefault)
            {
                // Clears the default flag across the scope so the new filter is the only default
                // there.
                foreach (var sfi in Get(pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName))
                {
                    sfi.IsDefault = false;
                }
            }

            var savedFilter = new SavedFilter();
            savedFilter.Name = name;
            savedFilter.IsDefault = isDefault;
            savedFilter.PageName = pageName;
            // Parents are stored as empty, not null. AreStringsEqual treats the two alike, so
            // lookups passing null still match.
            savedFilter.ParentPageName = parentPageName == null ? string.Empty : parentPageName;
            savedFilter.ParentFieldName = parentFieldName == null ? string.Empty : parentFieldName;
            // Copies each criterion so later changes to the caller's list do not reach the saved
            // filter.
            savedFilter.ConfiguredFilters = filters.Select(f => f.Copy()).ToList();
            savedFilter.OnRelatedPage = onRelatedPage;
            savedFilter.FavoriteName = favoriteName;

            _SavedFilters.Add(savedFilter);
            Save();
        }

        public void Update(string name, bool isDefault, string pageName, ChangeLogHierarchyItem parentHierarchy, List<ListFilterCriteria> filters, bool onRelatedPage, string favoriteName)
        {
            Update(name, isDefault, pageName, parentHierarchy == null ? null : parentHierarchy.PageName,
                parentHierarchy == null ? null : parentHierarchy.FieldName, filters, onRelatedPage, favoriteName);
        }

        public void Update(string name, bool isDefault, string pageName, string parentPageName, string parentFieldName, List<ListFilterCriteria> filters, bool onRelatedPage, string favoriteName)
        {
            var copyFilters = filters.Select(f => f.Copy()).ToList();
            // The named filter must exist in this scope, because Get returns null otherwise.
            var sfi = Get(name, pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName);

            // This loop also clears sfi itself, which is set again just below.
            if (isDefault)
            {
                foreach (var sfi2 in Get(pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName))
                {
                    sfi2.IsDefault = false;
                }
            }

            sfi.IsDefault = isDefault;
            sfi.ConfiguredFilters = copyFilters;

            Save();
        }

        public void Remove(string name, string pageName, string parentPageName, string parentFieldName, bool onRelatedPage, string favoriteName)
        {
            // When no filter has this name in the scope, nothing is removed and the file is not
            // written.
            var sfi = Get(name, pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName);
            if (sfi == null)
                return;

            _SavedFilters.Remove(sfi);
            Save();
        }

        /// <summary>
        /// Acts only on filters flagged by OwnFilterSet or holding an IsOwn criterion. The page
        /// comes from the first such filter and is reused for the rest, which Get ensures share one
        /// page name.
        /// </summary>
        private void AddOwnFilter(List<SavedFilter> filterItems)
        {
            Page page = null;
            foreach (var sfi in filterItems)
            {
                if ((!sfi.OwnFilterSet.HasValue || !sfi.OwnFilterSet.Value) && (sfi.ConfiguredFilters == null || !sfi.ConfiguredFilters.Any(cf => cf.IsOwn)))
                    continue;

                if (page == null)
                    page = SessionManager.Instance.Configuration.GetPageByName(sfi.PageName);

                // A filter flagged by OwnFilterSet may have no criteria yet, so an empty list is
                // made for the own criteria.
                if (sfi.ConfiguredFilters == null)
                    sfi.ConfiguredFilters = new List<ListFilterCriteria>();

                // _ForceReplaceOwnFilter is true here and false in LastUsedFilterOptionManager.
                OwnFilterHelper.AddOwnCriteria(sfi.ConfiguredFilters, page, _ForceReplaceOwnFilter, ListFilterType.ConfiguredSingle);
            }
        }

        /// <summary>
        /// Null and empty compare equal, and other values use ordinary string equality. Example:
        /// (null, "") gives true and ("A", null) gives false.
        /// </summary>
        private static bool AreStringsEqual(string s1, string s2)
        {
            if (string.IsNullOrEmpty(s1) && string.IsNullOrEmpty(s2))
                return true;

            if (s1 != null && s2 != null && s1 == s2)
                return true;

            return false;
        }

        public void Clear(string pageName, ChangeLogHierarchyItem parentHierarchy, bool onRelatedPage, string favoriteName)
        {
            Clear(pageName, parentHierarchy == null ? null : parentHierarchy.PageName, 
                parentHierarchy == null ? null : parentHierarchy.FieldName, onRelatedPage, favoriteName);
        }

        private void Clear(string pageName, string parentPageName, string parentFieldName, bool onRelatedPage, string favoriteName)
        {
            // Get builds a new list, so removing from _SavedFilters inside this loop is allowed.
            // The file is saved even when nothing matched.
            foreach (var sfi in Get(pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName))
            {
                _SavedFilters.Remove(sfi);
            }
            Save();
        }
    }

    public class LastUsedFilterOptionManager : SavedFiltersManager
    {
        public const string FILE_NAME_PREFIX = "LastUsedFilterOptionConfiguredBy";
        public const string FILE_NAME = "_MN_LastUsedFilterOption.xml";

        public LastUsedFilterOptionManager()
        {
            // We only need one LastUsedFilter, so we can always replace with the actual values
            _ForceReplaceOwnFilter = false;
        }

        /// <summary>
        /// Points the inherited Load and Save at the last-used filter file.
        /// </summary>
        protected override string GetFilePath(IFileHelper fileHelper)
        {
            return fileHelper.GetLastUsedFilterFilePathInLoginConfigDir();
        }
    }

    /// <summary>
    /// Holds a field, a value, a search type and an enabled flag, each set once by the constructor.
    /// </summary>
    public class FilterResultItem
    {
        public Field Field { get; private set; }
        public string Value { get; private set; }
        public bool Enabled { get; private set; }
        public FilterSearchType SearchType { get; private set; }

        public FilterResultItem(Field field, string value, FilterSearchType searchType, bool enabled)
        {
            Field = field;
            Value = value;
            SearchType = searchType;
            Enabled = enabled;
        }
    }
}
