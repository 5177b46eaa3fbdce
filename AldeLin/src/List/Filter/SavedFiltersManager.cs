/*
 * Keeps the in-memory list of saved filters and stores it as one XML file at a path supplied by
 * IFileHelper. Load reads that file. MergeServerFilters replaces every server filter with the ones
 * from a separate server file, saves, and then deletes the server file. The Get overloads choose
 * the filters in a scope (page, parent hierarchy, related-page flag, favorite), where server
 * filters match on page alone, then add own criteria and sort by name. Add, Update, Remove and
 * Clear change the list and rewrite the whole file. Saving writes to _FilePath, which only
 * LoadXml(IFileHelper, ...) sets, so Load or LoadXml must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AldeLin.Card;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Favorite;

namespace AldeLin.List.Filter
{
    public class SavedFiltersManager
    {
        public const string FILE_NAME_PREFIX = "SavedFiltersConfiguredBy";
        public const string FILE_NAME = "_MN_SavedFilters.xml";
        public const string SERVER_FILE_NAME = "_MN_ServerSavedFilters.xml";
        /// <summary>
        /// Appended to every merged server filter name. Add rejects user names that end with it, so
        /// user and server names cannot match.
        /// </summary>
        public const string SERVER_FILTER_UNIQUE_STRING = "(*)";
        public StringBuilder ErrorMessages { get; set; }
        /// <summary>
        /// Passed to OwnFilterHelper.AddOwnCriteria; protected so a derived class can change it.
        /// </summary>
        protected bool _ForceReplaceOwnFilter = true;
        private List<SavedFilter> _SavedFilters = new List<SavedFilter>();        
        /// <summary>
        /// Set as a side effect of LoadXml(IFileHelper, bool) and used by SaveXml as its target.
        /// </summary>
        private string _FilePath;

        public SavedFiltersManager()
        {
            ErrorMessages = new StringBuilder();
        }

        public List<SavedFilter> SavedFilters
        {
            get { return _SavedFilters; }
        }

        /// <summary>
        /// Virtual, so a derived manager can store filters at another path.
        /// </summary>
        protected virtual string GetFilePath(IFileHelper fileHelper)
        {
            return fileHelper.GetSavedFiltersFilePathInLoginConfigDir();
        }

        public static string GetServerFilePath(IFileHelper fileHelper)
        {
            return fileHelper.GetServerFiltersFilePathInLoginConfigDir();            
        }

        /// <summary>
        /// Clears first, so a reload replaces the list. A missing or empty file leaves it empty.
        /// Filters whose page no longer exists are dropped, and criteria whose field is gone are
        /// pruned. Server filters kept in this file stay server filters.
        /// </summary>
        public void Load(IFileHelper fileHelper)
        {
            _SavedFilters.Clear();

            var savedFiltersXml = LoadXml(fileHelper);

            if (savedFiltersXml == null)
            {
                return;
            }

           foreach (var xml in savedFiltersXml.SavedFilters)
           {
               Page page;

               if (IsValidFilter(xml, out page, false))
               {
                   _SavedFilters.Add(new SavedFilter(xml, page, xml.IsServerFilter));
               }
           }
        }

        /// <summary>
        /// With no server file, or an empty one, it returns before removing, saving or deleting
        /// anything.
        /// </summary>
        public void MergeServerFilters(IFileHelper fileHelper)
        {
            var savedFiltersXml = LoadServerXml(fileHelper);

            if (savedFiltersXml == null)
            {
                return;
            }

            // Old server filters are dropped before the new set is added, so each merge replaces
            // the previous one instead of stacking on it.
            _SavedFilters.RemoveAll(x => x.IsServerFilter);

            foreach (var xml in savedFiltersXml.SavedFilters)
            {
                Page page;

                if (IsValidFilter(xml, out page, true))
                {
                    SavedFilter savedFilter = null;

                    // The suffix is added to the XML before the filter is built, so both the error
                    // text and the stored name carry it: "Open" becomes "Open(*)".
                    xml.Name = string.Format("{0}{1}", xml.Name, SERVER_FILTER_UNIQUE_STRING);

                    // A failure while building one filter, such as criteria text that parses
                    // neither way, is logged and added to ErrorMessages, and only that filter is
                    // skipped.
                    try
                    {
                        savedFilter = new SavedFilter(xml, page, true);
                    }
                    catch (Exception e)
                    {
                        var err = string.Format("Server filter \"{0}\" has invalid filter criteria: {1}. Page name: {2}", xml.Name, e.Message, page.Name);
                        Trace.LogError(err);
                        ErrorMessages.AppendLine(err);
                        continue;
                    }
                    
                    _SavedFilters.Add(savedFilter);
                }
            }

            // Once the server file is deleted, a later call finds no file and returns early, so
            // each server file is merged once.
            Save();

            DeleteServerFilterXml(fileHelper);
        }

        private void DeleteServerFilterXml(IFileHelper fileHelper)
        {
            MNPlatform.Inst.SystemFileHelper.DeleteFile(GetServerFilePath(fileHelper));
        }

        /// <summary>
        /// Looks the page up in the current session configuration. It also removes invalid criteria
        /// from sfx in place, and it returns true even if every criterion was removed.
        /// </summary>
        private bool IsValidFilter(SavedFilterXml sfx, out Page page, bool isServerFilter)
        {
            page = SessionManager.Instance.Configuration.GetPageByName(sfx.PageName);

            if (page == null)
            {
                if (isServerFilter)
                {
                    // Only server filters report a missing page to ErrorMessages; user filters
                    // with a missing page are dropped silently.
                    ErrorMessages.AppendLine(string.Format("Server filter \"{0}\" removed, page \"{1}\" is not exist", sfx.Name, sfx.PageName));
                }

                return false;
            }

            CheckFilters(sfx, page, isServerFilter);
            
            return true;
        }

        private SavedFiltersXml LoadServerXml(IFileHelper fileHelper)
        {
            return LoadXml(GetServerFilePath(fileHelper));
        }

        public SavedFiltersXml LoadXml(IFileHelper fileHelper)
        {
            return LoadXml(fileHelper, true);
        }

        /// <summary>
        /// When withServerFilter is false, entries flagged as server filters are removed from the
        /// returned object. _FilePath is updated in both cases.
        /// </summary>
        public SavedFiltersXml LoadXml(IFileHelper fileHelper, bool withServerFilter)
        {
            _FilePath = GetFilePath(fileHelper);

            var ret = LoadXml(_FilePath);

            if (ret == null || withServerFilter)
            {
                return ret;
            }

            ret.SavedFilters.RemoveAll(x => x.IsServerFilter == true);

            return ret;
        }

        /// <summary>
        /// A missing file or a zero-length file gives null. Errors from ReadFrom are not caught
        /// here.
        /// </summary>
        private SavedFiltersXml LoadXml(string filePath)
        {
            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(filePath))
            {
                using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(filePath, MNFileAccess.Read))
                {
                    if (stream.Length == 0)
                    {
                        return null;
                    }

                    return SavedFiltersXml.ReadFrom(stream);
                }
            }

            return null;
        }

        /// <summary>
        /// Configured criteria need a field that is visible as a filter; predefined criteria only
        /// need the field to exist on the page.
        /// </summary>
        private void CheckFilters(SavedFilterXml sfx, Page page, bool isServerFilter)
        {
            CheckFilterItems(sfx.Name, sfx.ConfiguredFilters, page, true, isServerFilter);
            CheckFilterItems(sfx.Name, sfx.PredefinedFilters, page, false, isServerFilter);
        }

        private void CheckFilterItems(string filterName, List<FilterCriteriaXml> sfx, Page page, bool checkVisibility, bool isServerFilter)
        {
            if (sfx == null)
            {
                return;
            }

            // Items are removed only after the index loop ends, so removing one does not shift the
            // list and skip the next item.
            var itemsToRemove = new List<FilterCriteriaXml>();

            for (int i = 0; i < sfx.Count; i++)
            {
                bool exist = false;
                var item = sfx[i];

                foreach (var field in page.Fields)
                {
                    if (field.Name == item.Filter)
                    {
                        if (!checkVisibility || field.IsVisibleAsFilter)
                        {
                            exist = true;
                            break;
                        }
                    }
                }

                if (!exist)
                {
                    itemsToRemove.Add(item);
                    // The "Server" prefix is empty for user filters, and only server filters add
                    // the message to ErrorMessages; every case is logged.
                    var msg = string.Format("{0}Filter criteria deleted: Filter name: \"{1}\" page name: \"{2}\" Field name: \"{3}\"", isServerFilter ? "Server" : string.Empty, filterName, page.Name, item.Filter);

                    if (isServerFilter)
                    {
                        ErrorMessages.AppendLine(msg);
                    }

                    Trace.LogError(msg);
                }
            }

            foreach (var item in itemsToRemove)
            {
                sfx.Remove(item);
            }
        }

        /// <summary>
        /// Rebuilds the whole file from the current list on every call. SavedFilterXml writes
        /// OwnFilterSet as false for each filter.
        /// </summary>
        public void Save()
        {
            var sfx = new SavedFiltersXml();
            sfx.SavedFilters = _SavedFilters.Select(sf => new SavedFilterXml(sf)).ToList();
            SaveXml(sfx);
        }

        /// <summary>
        /// Server filters from the old file are appended to importedXml, which is changed in place.
        /// A null oldXml saves the imported set as it is. The target is _FilePath.
        /// </summary>
        public void ImportAndMergeFilters(SavedFiltersXml oldXml, SavedFiltersXml importedXml)
        {
            if (oldXml != null)
            {
                importedXml.SavedFilters.AddRange(oldXml.SavedFilters.Where(x => x.IsServerFilter));
            }

            SaveXml(importedXml);
        }

        public void SaveXml(SavedFiltersXml xml)
        {
            // The stream is disposed when the write ends.
            using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.WriteNew))
            {
                xml.WriteTo(stream);
            }
        }

        /// <summary>
        /// Unlike Get, it ignores parent, favorite and related-page scope and returns every filter
        /// on the page.
        /// </summary>
        public List<SavedFilter> GetAllFilter(string pageName)
        {
            var ret = new List<SavedFilter>();

            foreach (var sf in _SavedFilters)
            {
                if (sf.PageName == pageName)
                {
                    ret.Add(sf);
                }
            }

            AddOwnFilter(ret);

            ret.Sort(new SavedFilterComparer());

            return ret;
        }

        public List<SavedFilter> Get(string pageName, ChangeLogHierarchyItem parentHierarchy, bool onRelatedPage, string favoriteName)
        {
            return Get(pageName,
                parentHierarchy == null ? null : parentHierarchy.PageName,
                parentHierarchy == null ? null : parentHierarchy.FieldName,
                onRelatedPage, 
                favoriteName);
        }

        /// <summary>
        /// Server filters match on page alone. With no favoriteName, a filter must have no
        /// favorite, the same page and related-page flag, and parent page and field equal by
        /// AreStringsEqual. With a favoriteName, only the favorite and the page must match. For
        /// example, favorite "F1" includes an "F1" filter on the page even if its OnRelatedPage is
        /// true.
        /// </summary>
        private List<SavedFilter> Get(string pageName, string parentPageName, string parentFieldName, bool onRelatedPage, string favoriteName)
        {
            var ret = new List<SavedFilter>();

            foreach (var sf in _SavedFilters)
            {
                if (sf.IsServerFilter)
                {
                    if (sf.PageName != pageName)
                    {
                        continue;
                    }
                }
                else if (string.IsNullOrEmpty(favoriteName))
                {
                    if (!string.IsNullOrEmpty(sf.FavoriteName) || 
                        sf.PageName != pageName || 
                        sf.OnRelatedPage != onRelatedPage || 
                        !AreStringsEqual(parentPageName, sf.ParentPageName) ||
                        !AreStringsEqual(parentFieldName, sf.ParentFieldName))
                    {
                        continue;
                    }
                }
                else if (string.IsNullOrEmpty(sf.FavoriteName) || favoriteName != sf.FavoriteName || pageName != sf.PageName)
                {
                    continue;
                }

                ret.Add(sf);
            }

            // Own criteria are added to the stored SavedFilter objects themselves, not to copies.
            AddOwnFilter(ret);

            ret.Sort(new SavedFilterComparer());

            return ret;
        }

        public SavedFilter GetDefault(string pageName, string favoriteName)
        {
            return GetDefault(pageName, null, null, false, favoriteName);
        }

        public SavedFilter GetDefault(string pageName, string parentPageName, string parentFieldName, bool onRelatedPage, string favoriteName)
        {
            // Returns the first default filter in name order. AddOwnFilter runs again on it, after
            // already running inside Get.
            var ret = Get(pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName).Where(sf => sf.IsDefault).FirstOrDefault();
            
            if (ret == null)
            {
                return null; 
            }

            AddOwnFilter(new List<SavedFilter>{ret});

            return ret;
        }

        /// <summary>
        /// The name match is exact and case-sensitive, and the search covers the scoped and sorted
        /// list, server filters included.
        /// </summary>
        public SavedFilter Get(string name, string pageName, string parentPageName, string parentFieldName, bool onRelatedPage, string favoriteName)
        {
            foreach (var sf in Get(pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName))
            {
                if (sf.Name == name)
                {
                    AddOwnFilter(new List<SavedFilter> { sf });
                    return sf;
                }
            }

            return null;            
        }

        public SavedFilter Get(string name, string pageName, ChangeLogHierarchyItem parentHierarchy, bool onRelatedPage, string favoriteName)
        {
            return Get(name, pageName,
                parentHierarchy == null ? null : parentHierarchy.PageName,
                parentHierarchy == null ? null : parentHierarchy.FieldName,
                onRelatedPage,
                favoriteName);        
        }

        public void Add(string name, bool isDefault, string pageName, ChangeLogHierarchyItem parentHierarchy, List<ListFilterCriteria> filters, bool onRelatedPage, string favoriteName, ListViewType viewType, bool isUnreadFilterOn)
        {
            Add(name,
                 isDefault,
                 pageName,
                  parentHierarchy == null ? null : parentHierarchy.PageName,
                parentHierarchy == null ? null : parentHierarchy.FieldName,
                 filters,
                 onRelatedPage,
                 favoriteName,
                 viewType,
                 isUnreadFilterOn);        
        }

        public void Add(string name, bool isDefault, string pageName, string parentPageName, string parentFieldName, List<ListFilterCriteria> filters, bool onRelatedPage, string favoriteName, ListViewType viewType, bool isUnreadFilterOn)
        {
            if (!string.IsNullOrEmpty(name) && name.EndsWith(SERVER_FILTER_UNIQUE_STRING))
            {
                throw new InvalidStringException(string.Format(Strings.FILTER_NAME_COULD_NOT_END, SERVER_FILTER_UNIQUE_STRING));
            }

            // Duplicates are checked only within the scope, so the same name can exist on another
            // page or favorite.
            if (Get(name, pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName) != null)
            {
                throw new AlreadyExistsException();
            }

            // Keeps at most one default per scope by clearing every default there, server filters
            // included, before the new filter is added.
            if (isDefault)
            {
                foreach (var sf in Get(pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName))
                {
                    sf.IsDefault = false;
                }
            }

            // Null parent names are stored as empty, which AreStringsEqual treats as equal to
            // null. Criteria are copied, so later edits by the caller do not reach the saved
            // filter. PredefinedFilters and OwnFilterSet stay null and IsServerFilter stays false.
            var filter = new SavedFilter
            {
                Name = name,
                IsDefault = isDefault,
                PageName = pageName,
                ParentPageName = parentPageName == null ? string.Empty : parentPageName,
                ParentFieldName = parentFieldName == null ? string.Empty : parentFieldName,
                ConfiguredFilters = filters.Select(f => f.Copy()).ToList(),
                OnRelatedPage = onRelatedPage,
                FavoriteName = favoriteName,
                ViewType = viewType,
                IsUnreadFilterOn = isUnreadFilterOn
            };            

            _SavedFilters.Add(filter);

            Save();
        }

        public void Update(string name, bool isDefault, string pageName, ChangeLogHierarchyItem parentHierarchy, List<ListFilterCriteria> filters, bool onRelatedPage, string favoriteName, ListViewType viewType, bool isUnreadFilterOn)
        {
            Update(name, 
                isDefault, 
                pageName,
                parentHierarchy == null ? null : parentHierarchy.PageName,
                parentHierarchy == null ? null : parentHierarchy.FieldName,
                filters, 
                onRelatedPage, 
                favoriteName,
                viewType,
                isUnreadFilterOn);
        }

        /// <summary>
        /// The filter must already exist in the scope; if Get returns null, setting its properties
        /// throws. Name, page, parent and favorite do not change.
        /// </summary>
        public void Update(string name, bool isDefault, string pageName, string parentPageName, string parentFieldName, List<ListFilterCriteria> filters, bool onRelatedPage, string favoriteName, ListViewType viewType, bool isUnreadFilterOn)
        {
            var configuredFilters = filters.Select(f => f.Copy()).ToList();

            var filter = Get(name, pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName);

            // Defaults are cleared before the flag is set on this filter, so it ends up as the
            // only default in its scope.
            if (isDefault)
            {
                foreach (var sf in Get(pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName))
                {
                    sf.IsDefault = false;
                }
            }

            filter.IsDefault = isDefault;
            filter.ConfiguredFilters = configuredFilters;
            filter.ViewType = viewType;
            filter.IsUnreadFilterOn = isUnreadFilterOn;

            Save();
        }

        /// <summary>
        /// A name not found in the scope is ignored and nothing is saved.
        /// </summary>
        public void Remove(string name, string pageName, string parentPageName, string parentFieldName, bool onRelatedPage, string favoriteName)
        {
            var filter = Get(name, pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName);

            if (filter == null)
            {
                return;
            }

            _SavedFilters.Remove(filter);
            Save();
        }

        /// <summary>
        /// A filter gets own criteria when OwnFilterSet is true or any configured criterion is
        /// marked IsOwn. The page is looked up once, from the first such filter, and reused for the
        /// rest, so every item should belong to one page, as the Get results do.
        /// </summary>
        private void AddOwnFilter(List<SavedFilter> filterItems)
        {
            Page page = null;

            foreach (var fi in filterItems)
            {
                if (fi.OwnFilterSet == null || fi.OwnFilterSet.Value == false)
                {
                    if (fi.ConfiguredFilters == null || !fi.ConfiguredFilters.Any(cf => cf.IsOwn))
                    {
                        continue;
                    }
                }

                if (page == null)
                {
                    page = SessionManager.Instance.Configuration.GetPageByName(fi.PageName);
                }

                if (fi.ConfiguredFilters == null)
                {
                    // Gives the helper a list to fill when the filter has no configured criteria
                    // yet.
                    fi.ConfiguredFilters = new List<ListFilterCriteria>();
                }

                OwnFilterHelper.AddOwnCriteria(fi.ConfiguredFilters, page, _ForceReplaceOwnFilter, ListFilterType.ConfiguredSingle);
            }
        }

        /// <summary>
        /// Null and empty count as equal; other values must match exactly. For example, (null, "")
        /// gives true and ("A", "a") gives false.
        /// </summary>
        private static bool AreStringsEqual(string s1, string s2)
        {
            if (string.IsNullOrEmpty(s1) && string.IsNullOrEmpty(s2))
            {
                return true;
            }

            if (s1 != null && s2 != null && s1 == s2)
            {
                return true;
            }

            return false;
        }

        public void Clear(string pageName, ChangeLogHierarchyItem parentHierarchy, bool onRelatedPage, string favoriteName)
        {
            Clear(pageName,
                parentHierarchy == null ? null : parentHierarchy.PageName,
                parentHierarchy == null ? null : parentHierarchy.FieldName,
                onRelatedPage,
                favoriteName);
        }

        /// <summary>
        /// Get returns a new list, so removing from _SavedFilters during the loop is allowed.
        /// Server filters on the page are removed too, and the file is saved even when nothing
        /// matched.
        /// </summary>
        private void Clear(string pageName, string parentPageName, string parentFieldName, bool onRelatedPage, string favoriteName)
        {
            foreach (var sf in Get(pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName))
            {
                _SavedFilters.Remove(sf);
            }

            Save();
        }

    }
}
