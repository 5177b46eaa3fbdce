/*
 * Fetches list data for a page, either from the server through the session's server caller or from
 * the local database manager. The DownloadData overloads funnel into one server call; the shorter
 * ones default the limit to the page's list display limit and pass no bookmark key. LoadData first
 * drops configured filters that have no value on date, datetime or time fields. It then queries
 * the local database, scoping the query to the parent card when that parent is an unsynchronized
 * offline creation. GetDownloadingMode maps the page's offline flag and the caller's flags to one
 * of three modes.
 */
using System;
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;

namespace AldeLin.List
{
    public class DataDownloader
    {
        #region downloading

        /// <summary>
        /// Asks for the first chunk only, since no bookmark key is passed and the limit is the
        /// page's list display limit.
        /// </summary>
        public Data DownloadData(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters)
        {
            return DownloadData(page, predefinedFilters, configuredFilters, page.ListDisplayLimit, null);
        }

        public Data DownloadData(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, int downloadLimit, string bookmarkKey)
        {
            // Both filter lists are combined into a single Filters object before the server call.
            return DownloadData(page, new Filters(predefinedFilters, configuredFilters), downloadLimit, bookmarkKey);
        }

        public Data DownloadData(Page page, Filters filters, int downloadLimit, string nextChunkInfo)
        {
            // The bookmark key becomes the next-chunk info for the server; null asks for the start
            // of the data.
            return SessionManager.Instance.ServerCaller.GetData(page, filters, downloadLimit,
                nextChunkInfo);
        }

        protected enum DownloadingMode { Offline, Online, ConnectedOffline }

        /// <summary>
        /// Online wins whenever it is forced or the page is not offline; otherwise the connected
        /// flag decides. Example: forceOnline false, page.IsOffline true and isConnectedOffline
        /// false give Offline.
        /// </summary>
        protected static DownloadingMode GetDownloadingMode(Page page, bool forceOnline, bool isConnectedOffline)
        {
            if(forceOnline || !page.IsOffline)
            {
                return DownloadingMode.Online;
            }

            return isConnectedOffline ? DownloadingMode.ConnectedOffline : DownloadingMode.Offline;
        }

        public Data LoadData(Page page,
            IList<FilterCriteria> predefinedFilterCrits, IList<FilterCriteria> configuredFilterCrits,
            bool allField, ChangeLogHierarchyItem parentCardHierarchyItem, IList<ListItem> aldeLinKeys)
        {
            return LoadData(page, predefinedFilterCrits, configuredFilterCrits, allField, parentCardHierarchyItem, aldeLinKeys, false);
        }

        public Data LoadData(Page page,
            IList<FilterCriteria> predefinedFilterCrits, IList<FilterCriteria> configuredFilterCrits,
            bool allField, ChangeLogHierarchyItem parentCardHierarchyItem, IList<ListItem> aldeLinKeys, bool onlineOnly)
        {
            // A null configured list yields an empty list here, so the database call never
            // receives null for these filters.
            var configuredFilterCritsWithoutEmptyNullableFields = new List<FilterCriteria>();
            if (configuredFilterCrits != null)
            {
                //remove the field from the nullable field filters if its value is empty
                //otherwise not only empty but null values are downloaded
                foreach (var configuredFilterCrit in configuredFilterCrits)
                {
                    Field field = page.GetFieldByName(configuredFilterCrit.Field.Name);
                    // Only date, datetime and time fields without a value are skipped. An empty
                    // value on any other field type stays in the filters.
                    if(!configuredFilterCrit.FieldValue.HasValue && (field.IsDate || field.IsDateTime || field.IsTime))
                        continue;

                    configuredFilterCritsWithoutEmptyNullableFields.Add(configuredFilterCrit);
                }
            }

            var filterCrits = predefinedFilterCrits;
            var conFilterCrits = configuredFilterCritsWithoutEmptyNullableFields;

            // In the offline-parent branch the query is built from ParentInfo, and allField is not
            // passed on.
            if (IsParentCreatedOffline(parentCardHierarchyItem))
            {
                return
                    SessionManager.Instance.DatabaseManager.GetData(page, filterCrits, conFilterCrits, new ParentInfo(parentCardHierarchyItem), page.ListDisplayLimit, aldeLinKeys, onlineOnly);
            }

            // The database call receives the inverse of allField.
            return SessionManager.Instance.DatabaseManager.GetData(page, filterCrits, conFilterCrits,
                    !allField, page.ListDisplayLimit, aldeLinKeys, onlineOnly);
        }

        /// <summary>
        /// Returns true only when the first change log item for the parent card is a creation that
        /// is not yet synchronized. A null item, id or card id gives false, and so does a card with
        /// no change log items.
        /// </summary>
        protected static bool IsParentCreatedOffline(ChangeLogHierarchyItem hierarchyItem)
        {
            if (hierarchyItem == null ||
                hierarchyItem.UnifiedCardId == null ||
                hierarchyItem.UnifiedCardId.CardId == null)
            {
                return false;
            }

            var clItems = SessionManager.Instance.DatabaseManager.GetChangeLogItems(hierarchyItem.PageName,
                    hierarchyItem.UnifiedCardId.CardId, UploadNeededType.All, false);

            if (clItems.Count == 0)
            {
                return false;
            }

            // Only the first returned item is examined, so the result depends on the order
            // GetChangeLogItems returns.
            ChangeLogItem item = clItems[0];
            if (item.Type == CLType.Creation && !item.IsStatusSynchronized)
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
