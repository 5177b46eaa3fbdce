/*
 * Records offline card actions (creation, update, deletion, function calls, blob upload or
 * deletion, list and card refreshes) as change-log rows through an IChangeLogDbManagerHelper, and
 * reads them back with their hierarchies, modified values and list filters attached. The
 * card-action methods share one order: store the hierarchy item first, take a UTC tick modified
 * time, insert the change-log row as NotSynchronized with a null id so the manager assigns one,
 * insert modified-value rows that carry that id and a list position, then write a debug trace.
 * Reading either loads all hierarchy, modified-value and filter rows at once and links them in
 * memory, optionally merging hierarchy items that share a full chain id, or walks each hierarchy
 * chain with one read per level. Static helpers build SQL condition fragments from an
 * upload-needed kind and sets of statuses, and callers' SQL receives them through its {0}
 * placeholder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AldeLin.Card;
using AldeLin.GPSTracking;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Offline;
using AldeLin.Utils;
using Page = AldeLin.Model.Configuration.Page;
using Field = AldeLin.Model.Configuration.Field;

namespace AldeLin.Database
{
    /// <summary>
    /// Holds no state of its own besides the database manager; it only shapes arguments, orders the
    /// inserts and links the rows it reads back.
    /// </summary>
    public class ChangeLogDbManagerHelper
    {

        /// <summary>
        /// Every read and write goes through this manager; it is set once by the constructor and
        /// not null-checked.
        /// </summary>
        private IChangeLogDbManagerHelper _ChangeLogDbManager;

        public ChangeLogDbManagerHelper(IChangeLogDbManagerHelper changeLogDbManagerHelper)
        {
            _ChangeLogDbManager = changeLogDbManagerHelper;
        }

        #region Insert

        /// <summary>
        /// The parent key, parent card id and parent page name from the hierarchy go into the row
        /// here, while UpdateCard and DeleteCard pass null for them. Modified values get null
        /// originals, since a new card has none. ChildHierarchyId -1 marks that there is no child
        /// hierarchy.
        /// </summary>
        public void CreateCard(Page page, OfflineCardId cardId, IList<ChangeLogModifiedValue> modifications, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, bool isUploadNeeded, string key, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            int hierarchyId;
            string parentKey;
            OfflineCardId parentCardId;
            string parentPageName;
            // Runs before the change-log insert because the returned hierarchy id, or -1 when
            // hierarchyItem is null, is stored on the row.
            InsertHierarchy(hierarchyItem, false, out hierarchyId, out parentKey, out parentCardId, out parentPageName);
            // One timestamp per row, in UTC ticks; the reading methods compare rows by this value.
            ulong modifiedTime = CreateModifiedTime();
            CLType type = CLType.Creation;
            // The null id lets the manager assign the id, and the returned id links the
            // modified-value rows below to this row.
            int lastChangeLogId = _ChangeLogDbManager.InsertChangeLog(null, cardId, page.Name, CLStatus.NotSynchronized, type, null, CLErrorType.NoError, hierarchyId, -1, ConvertTimetoUtc(creationTime), isUploadNeeded, key,
                modifiedTime, "", "", groupId, parentKey, parentCardId, parentPageName, null, rfidGroupInfo, isInitiatedByOnClose);
            // The loop index is stored as the value's position, so the first modification is 0. An
            // empty list inserts no value rows.
            for (int i = 0; i < modifications.Count(); i++)
            {
                ChangeLogModifiedValue modification = modifications[i];
                _ChangeLogDbManager.InsertModifiedValue(lastChangeLogId, modification.FieldName, modification.FieldCaption, null, null, modification.NewValue, modification.NewVisibleValue, i, modification.IsUploadNeeded);
            }
            LogCreation(lastChangeLogId, page, cardId, type, hierarchyId, isUploadNeeded, groupId);
        }

        /// <summary>
        /// Same sequence as CreateCard, but each value row keeps its original and visible original
        /// values, and no parent info is stored on the row.
        /// </summary>
        public void UpdateCard(Page page, OfflineCardId cardId, IList<ChangeLogModifiedValue> modifications, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, bool isUploadNeeded, string key, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            int hierarchyId;
            string parentKey;
            OfflineCardId parentCardId;
            string parentPageName;
            // The parent outputs are filled but not used; the insert below passes null for them.
            InsertHierarchy(hierarchyItem, false, out hierarchyId, out parentKey, out parentCardId, out parentPageName);
            ulong modifiedTime = CreateModifiedTime();
            CLType type = CLType.Update;
            int lastChangeLogId = _ChangeLogDbManager.InsertChangeLog(null, cardId, page.Name, CLStatus.NotSynchronized, type, null, CLErrorType.NoError, hierarchyId, -1, ConvertTimetoUtc(creationTime), isUploadNeeded, key,
                modifiedTime, string.Empty, string.Empty, groupId, null, null, null, null, rfidGroupInfo, isInitiatedByOnClose);
            for (int i = 0; i < modifications.Count(); i++)
            {
                ChangeLogModifiedValue modification = modifications[i];
                _ChangeLogDbManager.InsertModifiedValue(lastChangeLogId, modification.FieldName, modification.FieldCaption, modification.OriginalValue,
                    modification.OriginalVisibleValue, modification.NewValue, modification.NewVisibleValue, i, modification.IsUploadNeeded);
            }
            LogCreation(lastChangeLogId, page, cardId, type, hierarchyId, isUploadNeeded, groupId);
        }

        /// <summary>
        /// A deletion stores only the change-log row and its hierarchy, with no modified values.
        /// </summary>
        public void DeleteCard(Page page, OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, bool isUploadNeeded, string key, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            int hierarchyId;
            string parentKey;
            OfflineCardId parentCardId;
            string parentPageName;
            InsertHierarchy(hierarchyItem, false, out hierarchyId, out parentKey, out parentCardId, out parentPageName);
            ulong modifiedTime = CreateModifiedTime();
            CLType type = CLType.Deletion;
            int lastChangeLogId = _ChangeLogDbManager.InsertChangeLog(null, cardId, page.Name, CLStatus.NotSynchronized, type, null, CLErrorType.NoError, hierarchyId, -1, ConvertTimetoUtc(creationTime), isUploadNeeded, key,
                modifiedTime, string.Empty, string.Empty, groupId, null, null, null, null, rfidGroupInfo, isInitiatedByOnClose);
            LogCreation(lastChangeLogId, page, cardId, type, hierarchyId, isUploadNeeded, groupId);
        }

        /// <summary>
        /// The caller picks the CLType. The row refers to two hierarchy items: hierarchyItem is
        /// stored as its hierarchy and childHierarchyItem as its child hierarchy. For each
        /// modification, the upload flag comes from the pair's bool and not from the value's own
        /// IsUploadNeeded.
        /// </summary>
        public void CallFunction(Page page, Field field, string caption,
            OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, ChangeLogHierarchyItem childHierarchyItem,
            IList<KeyValuePair<ChangeLogModifiedValue, bool>> modifications,
            DateTime creationTime, bool isUploadNeeded, string key, Guid? groupId, CLType type, GPSTrackingPosition gps,
            RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            int hierarchyId;
            string parentKey;
            OfflineCardId parentCardId;
            string parentPageName;
            InsertHierarchy(hierarchyItem, false, out hierarchyId, out parentKey, out parentCardId, out parentPageName);
            int childHierarchyId;
            // A null child item yields -1, which marks that the row has no child hierarchy.
            InsertHierarchy(childHierarchyItem, false, out childHierarchyId);
            ulong modifiedTime = CreateModifiedTime();
            int lastChangeLogId = _ChangeLogDbManager.InsertChangeLog(null, cardId, page.Name, CLStatus.NotSynchronized, type, null, CLErrorType.NoError, hierarchyId, childHierarchyId, ConvertTimetoUtc(creationTime), isUploadNeeded, key,
                modifiedTime, string.Empty, string.Empty, groupId, null, null, null, gps, rfidGroupInfo, isInitiatedByOnClose);
            // For FunctionCall only, a marker row with the field name and caption and empty values
            // takes position 0. Example: FunctionCall with two modifications stores positions 0
            // (field), 1 and 2. For any other type, positions still start at 1.
            if (type == CLType.FunctionCall)
                _ChangeLogDbManager.InsertModifiedValue(lastChangeLogId, field.Name, caption, string.Empty, string.Empty, string.Empty, string.Empty, 0, isUploadNeeded);
            for (int i = 0; i < modifications.Count(); i++)
            {
                ChangeLogModifiedValue modification = modifications[i].Key;
                _ChangeLogDbManager.InsertModifiedValue(lastChangeLogId, modification.FieldName, modification.FieldCaption, modification.OriginalValue, modification.OriginalVisibleValue,
                    modification.NewValue, modification.NewVisibleValue, i + 1, modifications[i].Value);
            }
            LogCreation(lastChangeLogId, page, cardId, type, hierarchyId, isUploadNeeded, groupId);
        }

        /// <summary>
        /// Returns the new change-log id to the caller. The type is BlobDeletion when delete is
        /// true and BlobUpload otherwise, and isInitiatedByOnClose is always stored as false.
        /// </summary>
        public int HandleBlob(Page page, Field field, string caption,
            OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, bool delete, DateTime creationTime, bool isUploadNeeded, string key,
            IList<ChangeLogModifiedValue> modifications, Guid? groupId, GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo)
        {
            int hierarchyId;
            string parentKey;
            OfflineCardId parentCardId;
            string parentPageName;
            InsertHierarchy(hierarchyItem, false, out hierarchyId, out parentKey, out parentCardId, out parentPageName);
            ulong modifiedTime = CreateModifiedTime();
            CLType type = delete ? CLType.BlobDeletion : CLType.BlobUpload;
            int lastChangeLogId = _ChangeLogDbManager.InsertChangeLog(null, cardId, page.Name, CLStatus.NotSynchronized, type, null, CLErrorType.NoError, hierarchyId, -1, ConvertTimetoUtc(creationTime), isUploadNeeded, key,
                modifiedTime, string.Empty, string.Empty, groupId, null, null, null, gps, rfidGroupInfo, false);
            // A marker row naming the blob field is written at position 0 with empty values,
            // before the caller's modifications.
            _ChangeLogDbManager.InsertModifiedValue(lastChangeLogId, field.Name, caption, string.Empty, string.Empty, string.Empty, string.Empty, 0, isUploadNeeded);
            for (int i = 0; i < modifications.Count(); i++)
            {
                ChangeLogModifiedValue modification = modifications[i];
                _ChangeLogDbManager.InsertModifiedValue(lastChangeLogId, modification.FieldName, modification.FieldCaption, modification.OriginalValue,
                    modification.OriginalVisibleValue, modification.NewValue, modification.NewVisibleValue, i, modification.IsUploadNeeded);
            }
            LogCreation(lastChangeLogId, page, cardId, type, hierarchyId, isUploadNeeded, groupId);
            return lastChangeLogId;
        }

        /// <summary>
        /// The row takes card id -1 and a null key because it belongs to a list rather than to one
        /// card. It always needs upload. The initiating card's id and page name go into the parent
        /// card id and parent page name slots.
        /// </summary>
        public void RefreshList(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters,
            Page initiatorCardPage, OfflineCardId initiatorCardId, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, Guid? groupId,
            RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            int hierarchyId;
            string parentKey;
            OfflineCardId parentCardId;
            string parentPageName;
            InsertHierarchy(hierarchyItem, false, out hierarchyId, out parentKey, out parentCardId, out parentPageName);
            ulong modifiedTime = CreateModifiedTime();
            CLType type = CLType.ListRefresh;
            // initiatorCardPage is dereferenced for its name, so it must not be null.
            int lastChangeLogId = _ChangeLogDbManager.InsertChangeLog(null, new OfflineCardId(-1), page.Name, CLStatus.NotSynchronized,
                type, null, CLErrorType.NoError, hierarchyId, -1, ConvertTimetoUtc(creationTime), true, null, modifiedTime,
                string.Empty, string.Empty, groupId, null, initiatorCardId, initiatorCardPage.Name, null, rfidGroupInfo,
                isInitiatedByOnClose);
            // The filters are converted only after the insert because each one needs the new
            // change-log id. A null filter list is passed on as null.
            InsertListRefreshFilter(
                predefinedFilters?.Select(f => FilterCriteriaToChangeLogListRefreshFilter(f, true, lastChangeLogId)),
                configuredFilters?.Select(f => FilterCriteriaToChangeLogListRefreshFilter(f, false, lastChangeLogId)));
            // The trace is logged with a null card id, so its card id shows as empty.
            LogCreation(lastChangeLogId, page, null, type, hierarchyId, true, groupId);
        }

        /// <summary>
        /// Targets the stored filter by change-log id and field name. It stores the nullable real
        /// value, whereas insertion uses GetReal.
        /// </summary>
        public void UpdateListRefreshFilter(int changeLogId, FilterCriteria filter)
        {
            _ChangeLogDbManager.UpdateListRefreshFilter(changeLogId, filter.Field.Name, filter.FieldValue.GetRealNullable());
        }

        /// <summary>
        /// JoinFilters yields each filter paired with a flag. That flag, not the filter's own
        /// IsPredefined, decides how the row is stored. The search and filter types are stored as
        /// their integer values.
        /// </summary>
        private void InsertListRefreshFilter(IEnumerable<ChangeLogListRefreshFilter> predefinedFilters, IEnumerable<ChangeLogListRefreshFilter> configuredFilters)
        {
            foreach (KeyValuePair<ChangeLogListRefreshFilter, bool> f in FilterHelper.JoinFilters(predefinedFilters, configuredFilters))
            {
                var filter = f.Key;
                var isPredefined = f.Value;
                _ChangeLogDbManager.InsertListRefreshFilter(filter.ChangeLogItemId, filter.FieldName, isPredefined,
                    filter.Value, (int)filter.SearchType, (int)filter.FilterType);
            }
        }

        /// <summary>
        /// f.Field and f.FieldValue are dereferenced, so both must be set.
        /// </summary>
        private static ChangeLogListRefreshFilter FilterCriteriaToChangeLogListRefreshFilter(FilterCriteria f, bool isPredefined, int changeLogId)
        {
            return new ChangeLogListRefreshFilter()
            {
                ChangeLogItemId = changeLogId,
                FieldName = f.Field.Name,
                IsPredefined = isPredefined,
                Value = f.FieldValue.GetReal(),
                FilterType = f.FilterType,
                SearchType = f.SearchType
            };
        }

        /// <summary>
        /// Stores the initiating card in the parent slots, as RefreshList does, and always sets
        /// upload needed with a null key. The row keeps cardId, but the trace logs a null card id.
        /// </summary>
        public void RefreshCard(Page page, OfflineCardId cardId, Page initiatorCardPage, OfflineCardId initiatorCardId, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            int hierarchyId;
            string parentKey;
            OfflineCardId parentCardId;
            string parentPageName;
            InsertHierarchy(hierarchyItem, false, out hierarchyId, out parentKey, out parentCardId, out parentPageName);
            ulong modifiedTime = CreateModifiedTime();
            CLType type = CLType.CardRefresh;
            int lastChangeLogId = _ChangeLogDbManager.InsertChangeLog(null, cardId, page.Name, CLStatus.NotSynchronized, type, null, CLErrorType.NoError, hierarchyId, -1, ConvertTimetoUtc(creationTime), true, null,
                modifiedTime, string.Empty, string.Empty, groupId, null, initiatorCardId, initiatorCardPage.Name, null, rfidGroupInfo, isInitiatedByOnClose);
            LogCreation(lastChangeLogId, page, null, type, hierarchyId, true, groupId);
        }

        /// <summary>
        /// Re-inserts an item that already exists. existing is true, so the manager is told the
        /// hierarchy item is not new. The item's own Id, status, HierarchyId and times are stored
        /// unchanged. The hierarchy id returned here is used only in the trace.
        /// </summary>
        public void InsertChangeLog(ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem)
        {
            int hierarchyId;
            string parentKey;
            OfflineCardId parentCardId;
            string parentPageName;
            InsertHierarchy(hierarchyItem, true, out hierarchyId, out parentKey, out parentCardId, out parentPageName);
            InsertChangeLogAndModifiedValues(changeLogItem);
            Trace.LogDebug(string.Format("[::] Change log (insert): Id = {0}, hierarchyId = {1}", changeLogItem.Id, hierarchyId));
        }

        /// <summary>
        /// Each hierarchy item is stored as given and in list order, through the manager's
        /// one-argument InsertHierarchy. No new ids are fed back into changeLogItem. A null list
        /// stores no hierarchy.
        /// </summary>
        public void InsertChangeLog(ChangeLogItem changeLogItem, IList<ChangeLogHierarchyItem> hierarchyItems = null)
        {
            if (hierarchyItems != null)
            {
                foreach (ChangeLogHierarchyItem hierarchyItem in hierarchyItems)
                {
                    _ChangeLogDbManager.InsertHierarchy(hierarchyItem);
                }
            }
            InsertChangeLogAndModifiedValues(changeLogItem);
        }

        /// <summary>
        /// Writes every field of the item, including its Id, and returns nothing.
        /// </summary>
        private void InsertChangeLogAndModifiedValues(ChangeLogItem changeLogItem)
        {
            int lastChangeLogId = _ChangeLogDbManager.InsertChangeLog(changeLogItem.Id, changeLogItem.CardId, changeLogItem.PageName, changeLogItem.Status, changeLogItem.Type,
                changeLogItem.ErrorText, changeLogItem.ErrorType, changeLogItem.HierarchyId, changeLogItem.ChildHierarchyId,
                changeLogItem.CreationTime, changeLogItem.IsUploadNeeded, changeLogItem.CardKey, changeLogItem.ModifiedTime,
                changeLogItem.FirstLine, changeLogItem.SecondLine, changeLogItem.GroupId, changeLogItem.ParentCardKey,
                changeLogItem.ParentCardId, changeLogItem.ParentPageName, changeLogItem.GPSPosition, changeLogItem.RFIDGroupInfo,
                changeLogItem.IsInitiatedByOnClose);
            // ModifiedValues must not be null, because Count() throws ArgumentNullException on
            // null. Positions are renumbered from list order starting at 0.
            for (int i = 0; i < changeLogItem.ModifiedValues.Count();i++)
            {
                var modifiedValue = changeLogItem.ModifiedValues[i];
                _ChangeLogDbManager.InsertModifiedValue(lastChangeLogId, modifiedValue.FieldName, modifiedValue.FieldCaption, modifiedValue.OriginalValue, modifiedValue.OriginalVisibleValue,
                    modifiedValue.NewValue, modifiedValue.NewVisibleValue, i, modifiedValue.IsUploadNeeded);
            }

            // Filters are stored only for ListRefresh rows. Rows of any other type drop them.
            if (changeLogItem.Type == CLType.ListRefresh)
            {
                InsertListRefreshFilter(changeLogItem.PredefinedFilters, changeLogItem.ConfiguredFilters);
            }
        }

        /// <summary>
        /// Inserts each pair in list order and logs one info line with every item id, followed by
        /// its hierarchy ids in parentheses. Example: item 5 with hierarchies 3 and 4, then item 6
        /// with none, gives "[::] Change log (inserts): 5(3, 4) 6".
        /// </summary>
        public void InsertChangeLogs(IList<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>> changeLogInfos)
        {
            StringBuilder sb = new StringBuilder("[::] Change log (inserts):");
            foreach (var changeLogInfo in changeLogInfos)
            {
                InsertChangeLog(changeLogInfo.Key, changeLogInfo.Value);
                sb.AppendFormat(" {0}", changeLogInfo.Key.Id);
                var hierarchyItems = changeLogInfo.Value;
                if (hierarchyItems != null)
                    for (int i = 0; i < hierarchyItems.Count; i++)
                    {
                        // Opening and closing parentheses are added inside the loop, so an empty
                        // or null hierarchy list adds nothing after the id.
                        if (i == 0)
                            sb.Append("(");
                        else
                            sb.Append(", ");
                        sb.Append(hierarchyItems[i].Id);
                        if (i == hierarchyItems.Count - 1)
                            sb.Append(")");
                    }
            }
            Trace.LogInfo(sb.ToString());
        }

        #endregion

        #region Update

        /// <summary>
        /// Updates only status, error type and text, modified time, card key and the two display
        /// lines. Type, page and hierarchy ids stay as stored. Each modified value is then updated
        /// under the item's Id, and a null ModifiedValues list throws in the foreach.
        /// </summary>
        public void UpdateChangeLog(ChangeLogItem changeLogItem)
        {
            _ChangeLogDbManager.UpdateChangeLog(changeLogItem.Id, changeLogItem.Status, changeLogItem.ErrorType, changeLogItem.ErrorText, changeLogItem.ModifiedTime, changeLogItem.CardKey, changeLogItem.FirstLine, changeLogItem.SecondLine);

            foreach (ChangeLogModifiedValue modifiedValue in changeLogItem.ModifiedValues)
            {
                _ChangeLogDbManager.UpdateModifiedValue(changeLogItem.Id, modifiedValue);
            }
        }

        #endregion

        #region GetHierarchyItems

        /// <summary>
        /// Rebuilds the chain upward. It reads the item, then its parent, and so on, linking each
        /// one to the previous item's ParentHierarchy, until a ParentHierarchyId of 0 or less.
        /// Example: 7 with parent 4, and 4 with parent 0, returns 7 with ParentHierarchy 4. The
        /// first read happens even for an id of 0 or less.
        /// </summary>
        public ChangeLogHierarchyItem GetHierarchyItems(int hierachyItemId)
        {
            ChangeLogHierarchyItem previousHierachyItem = null;
            ChangeLogHierarchyItem firstHierachyItem = null;
            do
            {
                ChangeLogHierarchyItem hierarchyItem = _ChangeLogDbManager.GetHierarchyItem(hierachyItemId);
                if (previousHierachyItem == null)
                    firstHierachyItem = hierarchyItem;
                else
                    previousHierachyItem.ParentHierarchy = hierarchyItem;
                previousHierachyItem = hierarchyItem;
                hierachyItemId = hierarchyItem.ParentHierarchyId;
            } while (hierachyItemId > 0);
            return firstHierachyItem;
        }
        #endregion

        #region DeleteHierarchyItems

        /// <summary>
        /// Each item is read before it is deleted so its parent id is still known. The loop removes
        /// the given item and every ancestor up the chain.
        /// </summary>
        public void DeleteHierarchyItems(int hierachyItemId)
        {
            do
            {
                ChangeLogHierarchyItem hierarchyItem = _ChangeLogDbManager.GetHierarchyItem(hierachyItemId);
                _ChangeLogDbManager.DeleteHierarchyItem(hierachyItemId);
                hierachyItemId = hierarchyItem.ParentHierarchyId;
            } while (hierachyItemId > 0);
        }

        #endregion

        #region Get changelog items

        /// <summary>
        /// A modifiedTime of 0 loads every row through the bulk path with hierarchy merging. Any
        /// other value lets the manager filter by time, and each row's chains are then read one
        /// level at a time.
        /// </summary>
        public IList<ChangeLogItemWithHierarchies> GetChangeLogItemsWithHierarchies(ulong modifiedTime, bool newerThanModifiedTime)
        {
            if (modifiedTime == 0)
            {
                return GetChangeLogItemsWithHierarchies(null, true);
            }
            else
            {
                return AddHierarchiesToChangeLogItems(_ChangeLogDbManager.GetChangeLogItems(modifiedTime, newerThanModifiedTime));
            }
        }
        /// <summary>
        /// Loads all hierarchy, modified-value and filter rows in single queries and attaches them
        /// to the change-log items in memory. When optimizeHierarchyItems is set, hierarchy ids on
        /// the items may be rewritten to point at merged hierarchy items.
        /// </summary>
        public IList<ChangeLogItemWithHierarchies> GetChangeLogItemsWithHierarchies(IEnumerable<ChangeLogItem> changeLogItems, bool optimizeHierarchyItems)
        {
            List<ChangeLogItemWithHierarchies> changeLogItemsWithHierarchies = new List<ChangeLogItemWithHierarchies>();
            // When the caller supplies the items, rows belonging to other items are skipped. When
            // all items are loaded here, every referenced id must exist, or the dictionary lookup
            // throws KeyNotFoundException.
            bool filteredChangeLogItems = true;
            if (changeLogItems == null)
            {
                changeLogItems = _ChangeLogDbManager.GetChangeLogItems();
                filteredChangeLogItems = false;
            }
            List<ChangeLogHierarchyItem> hierarchyItems = _ChangeLogDbManager.GetHierarchyItems();
            List<ChangeLogModifiedValue> modifiedValues = _ChangeLogDbManager.GetModifiedValues();
            IList<ChangeLogListRefreshFilter> predefinedFilters;
            IList<ChangeLogListRefreshFilter> configuredFilters;
            _ChangeLogDbManager.GetListRefreshFilters(out predefinedFilters, out configuredFilters);
            Dictionary<int, ChangeLogItem> changeLogItemsById = new Dictionary<int, ChangeLogItem>();
            Dictionary<int, ChangeLogHierarchyItem> hierarchyItemsById = new Dictionary<int, ChangeLogHierarchyItem>();
            // A parent is linked by dictionary lookup, so every parent must appear before its
            // child in the returned list, or KeyNotFoundException is thrown.
            foreach (ChangeLogHierarchyItem item in hierarchyItems)
            {
                hierarchyItemsById[item.Id] = item;
                if (item.ParentHierarchyId > 0)
                    item.ParentHierarchy = hierarchyItemsById[item.ParentHierarchyId];
            }
            Dictionary<string, int> finalHierachyIdByChainId = null;
            if (optimizeHierarchyItems)
            {
                // The first item seen for each full chain id becomes the one kept. Example: items
                // 3 and 9 with the same chain id both map to 3.
                finalHierachyIdByChainId = new Dictionary<string, int>();
                foreach (ChangeLogHierarchyItem item in hierarchyItems)
                {
                    string chainId = HierarchyItemHelper.CalculateFullChainId(item);
                    if (!finalHierachyIdByChainId.ContainsKey(chainId))
                        finalHierachyIdByChainId[chainId] = item.Id;
                }
                // Each kept item is repointed at the kept item for its parent's chain, so kept
                // chains link only kept items.
                foreach (int finalHierachyId in finalHierachyIdByChainId.Values)
                {
                    ChangeLogHierarchyItem item = hierarchyItemsById[finalHierachyId];
                    if (item.ParentHierarchy != null)
                    {
                        string chainId = HierarchyItemHelper.CalculateFullChainId(item.ParentHierarchy);
                        item.ParentHierarchy = hierarchyItemsById[finalHierachyIdByChainId[chainId]];
                        item.ParentHierarchyId = item.ParentHierarchy.Id;
                    }
                }
            }
            // Returns the hierarchy item to attach, and when that item differs from the one given,
            // its id so the change-log row can be repointed. A null id means keep the current one.
            Func<ChangeLogHierarchyItem, KeyValuePair<ChangeLogHierarchyItem, int?>> optimizeFunc = (hierarchyItem) =>
            {
                if (!optimizeHierarchyItems)
                    return new KeyValuePair<ChangeLogHierarchyItem, int?>(hierarchyItem, null);
                string chainId = HierarchyItemHelper.CalculateFullChainId(hierarchyItem);
                int finalHierachyId = finalHierachyIdByChainId[chainId];
                if (finalHierachyId == hierarchyItem.Id)
                    return new KeyValuePair<ChangeLogHierarchyItem, int?>(hierarchyItem, null);
                return new KeyValuePair<ChangeLogHierarchyItem, int?>(hierarchyItemsById[finalHierachyId], finalHierachyId);
            };
            foreach (ChangeLogItem changeLogItem in changeLogItems)
            {
                changeLogItemsById[changeLogItem.Id] = changeLogItem;
                ChangeLogHierarchyItem parentHierarchyItem = null;
                ChangeLogHierarchyItem childHierarchyItem = null;
                // A hierarchy id that is positive but not found is reset to -1, and no hierarchy
                // is attached.
                if (changeLogItem.HierarchyId > 0)
                {
                    if (!hierarchyItemsById.TryGetValue(changeLogItem.HierarchyId, out parentHierarchyItem))
                    {
                        changeLogItem.HierarchyId = -1;
                    }
                    else
                    {
                        var kvp = optimizeFunc(parentHierarchyItem);
                        parentHierarchyItem = kvp.Key;
                        if (kvp.Value.HasValue)
                            changeLogItem.HierarchyId = kvp.Value.Value;
                    }
                }
                if (changeLogItem.ChildHierarchyId > 0)
                {
                    if (!hierarchyItemsById.TryGetValue(changeLogItem.ChildHierarchyId, out childHierarchyItem))
                    {
                        changeLogItem.ChildHierarchyId = -1;
                    }
                    else
                    {
                        var kvp = optimizeFunc(childHierarchyItem);
                        childHierarchyItem = kvp.Key;
                        if (kvp.Value.HasValue)
                            changeLogItem.ChildHierarchyId = kvp.Value.Value;
                    }
                }
                changeLogItemsWithHierarchies.Add(new ChangeLogItemWithHierarchies()
                {
                    ChangeLogItem = changeLogItem,
                    ParentHierachyItem = parentHierarchyItem,
                    ChildHierachyItem = childHierarchyItem
                });
            }

            // Returns null for an id that is not present only when the caller supplied the items;
            // otherwise a missing id throws.
            Func<int, ChangeLogItem> getChangeLogItemById = (id) =>
            {
                if (filteredChangeLogItems)
                {
                    ChangeLogItem changeLogItem;
                    changeLogItemsById.TryGetValue(id, out changeLogItem);
                    return changeLogItem;
                }
                else
                {
                    return changeLogItemsById[id];
                }
            };

            // Values are appended in the order the manager returns them. Items with no values keep
            // ModifiedValues as it was, which may be null.
            foreach (ChangeLogModifiedValue modifiedValue in modifiedValues)
            {
                ChangeLogItem changeLogItem = getChangeLogItemById(modifiedValue.ChangeLogItemId);
                if (changeLogItem != null)
                {
                    if (changeLogItem.ModifiedValues == null)
                        changeLogItem.ModifiedValues = new List<ChangeLogModifiedValue>();
                    changeLogItem.ModifiedValues.Add(modifiedValue);
                }
            }

            // The pair's flag decides whether a filter goes to PredefinedFilters or to
            // ConfiguredFilters; each list is created on first use.
            foreach (KeyValuePair<ChangeLogListRefreshFilter, bool> f in FilterHelper.JoinFilters(predefinedFilters, configuredFilters))
            {
                ChangeLogListRefreshFilter filter = f.Key;
                ChangeLogItem changeLogItem = getChangeLogItemById(filter.ChangeLogItemId);
                if (changeLogItem != null)
                {
                    if (f.Value)
                    {
                        if (changeLogItem.PredefinedFilters == null)
                            changeLogItem.PredefinedFilters = new List<ChangeLogListRefreshFilter>();
                        changeLogItem.PredefinedFilters.Add(filter);
                    }
                    else
                    {
                        if (changeLogItem.ConfiguredFilters == null)
                            changeLogItem.ConfiguredFilters = new List<ChangeLogListRefreshFilter>();
                        changeLogItem.ConfiguredFilters.Add(filter);
                    }
                }
            }
            return changeLogItemsWithHierarchies;
        }

        #endregion

        /// <summary>
        /// Uses one GetHierarchyItems walk per positive parent or child id. An id of 0 or less
        /// attaches null.
        /// </summary>
        private List<ChangeLogItemWithHierarchies> AddHierarchiesToChangeLogItems(IList<ChangeLogItem> changeLogItems)
        {
            List<ChangeLogItemWithHierarchies> list = new List<ChangeLogItemWithHierarchies>();
            foreach (ChangeLogItem changeLogItem in changeLogItems)
            {
                ChangeLogHierarchyItem parentHierarchyItems = null;
                ChangeLogHierarchyItem childHierarchyItems = null;
                if (changeLogItem.HierarchyId > 0)
                {
                    parentHierarchyItems = this.GetHierarchyItems(changeLogItem.HierarchyId);
                }
                if (changeLogItem.ChildHierarchyId > 0)
                {
                    childHierarchyItems = this.GetHierarchyItems(changeLogItem.ChildHierarchyId);
                }
                list.Add(new ChangeLogItemWithHierarchies()
                {
                    ChangeLogItem = changeLogItem,
                    ParentHierachyItem = parentHierarchyItems,
                    ChildHierachyItem = childHierarchyItems
                });
            }
            return list;
        }

        /// <summary>
        /// Produces the fragment with no extra condition and no row limit.
        /// </summary>
        public static string GetSelectSql(string sql, UploadNeededType uploadNeededType)
        {
            return GetSelectSql(sql, null, uploadNeededType, false);
        }

        /// <summary>
        /// Fills the {0} placeholder of sql with an AND-prefixed fragment, so any other braces in
        /// sql must be escaped for string.Format. Example: UploadedNeededPendingOnly with firstOnly
        /// yields " AND UploadNeeded =1 AND (STATUS = … OR …) LIMIT 1".
        /// </summary>
        public static string GetSelectSql(string sql, string extraCondition, UploadNeededType uploadNeededType, bool firstOnly)
        {
            StringBuilder builder = new StringBuilder();
            // All adds no UploadNeeded test. The pending-only and error-or-warning
            // kinds also require UploadNeeded = 1 and then add their status test.
            if (uploadNeededType != UploadNeededType.All)
            {
                builder.AppendFormat(" AND {0} =", "UploadNeeded");
                if (uploadNeededType == UploadNeededType.UploadedNeeded || uploadNeededType == UploadNeededType.UploadedNeededPendingOnly || uploadNeededType == UploadNeededType.UploadedNeededErrorOrWarning)
                {
                    builder.Append("1");
                }
                else if (uploadNeededType == UploadNeededType.NotUploadNeeded)
                {
                    builder.Append("0");
                }
            }
            if (uploadNeededType == UploadNeededType.UploadedNeededPendingOnly)
            {
                builder.Append(GetPendingOfflineChangesWhere());
            }
            else if(uploadNeededType == UploadNeededType.UploadedNeededErrorOrWarning)
            {
                builder.Append(GetErrorOrWarningOfflineChangesWhere());
            }
            // extraCondition is appended as given after the generated tests, so it must bring its
            // own leading connector, such as " AND".
            if (extraCondition != null)
                builder.Append(extraCondition);
            // LIMIT is appended last, so {0} must sit at the end of the statement.
            if (firstOnly)
                builder.Append(" LIMIT 1");
            return string.Format(sql, builder);
        }

        /// <summary>
        /// Matches rows pending either locally or on the server, with both status groups joined by
        /// OR inside one pair of parentheses.
        /// </summary>
        public static string GetPendingOfflineChangesWhere()
        {
            return string.Format(" AND ({0} OR {1})", GetNotUploadedPendingOfflineChangesCondition(), GetUploadedPendingOfflineChangesCondition());
        }

        /// <summary>
        /// Matches only rows in the local statuses, giving " AND (STATUS = … OR …)".
        /// </summary>
        public static string GetNotUploadedPendingOfflineChangesWhere()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(" AND (");
            builder.AppendFormat(GetNotUploadedPendingOfflineChangesCondition());
            builder.Append(")");
            return builder.ToString();
        }

        public static string GetNotUploadedPendingOfflineChangesCondition()
        {
            // These three statuses mark changes not yet accepted by an upload: waiting, failed or
            // warned.
            return GetStatusCondition(new CLStatus[] { CLStatus.NotSynchronized, CLStatus.SynchError, CLStatus.SynchWarning });
        }

        public static string GetUploadedPendingOfflineChangesCondition()
        {
            // These are the server-side counterparts of the three local statuses above.
            return GetStatusCondition(new CLStatus[] { CLStatus.NotSynchronizedServer, CLStatus.SynchErrorServer, CLStatus.SynchWarningServer });
        }

        public static string GetErrorOrWarningOfflineChangesWhere()
        {
            return string.Format(" AND ({0})", GetErrorOrWarningOfflineChangesCondition());
        }

        public static string GetErrorOrWarningOfflineChangesCondition()
        {
            // Matches error and warning in both their local and server variants, but never the
            // not-synchronized statuses.
            return GetStatusCondition(new CLStatus[] { CLStatus.SynchError, CLStatus.SynchErrorServer, CLStatus.SynchWarning, CLStatus.SynchWarningServer });
        }

        /// <summary>
        /// Joins one "STATUS = n" test per status, where n is the enum's integer value, with OR and
        /// no parentheses; callers wrap the result before joining it with AND. An empty array gives
        /// an empty string.
        /// </summary>
        public static string GetStatusCondition(CLStatus[] statuses)
        {
            StringBuilder statusWhere = new StringBuilder();
            for (int i=0;i<statuses.Length;i++)
            {
                CLStatus status = statuses[i];
                statusWhere.AppendFormat("STATUS = {0}", (int)status);
                if (i != statuses.Length - 1)
                {
                    statusWhere.Append(" OR ");
                }
            }
            return statusWhere.ToString();
        }

        /// <summary>
        /// sqlBase takes {0} as the new status and {1} as the condition. Local pending entries
        /// become SynchDismissed first; that status is not in the second condition, so the second
        /// statement never touches rows already changed by the first.
        /// </summary>
        public void ModifyChangesLogStateToDismissed(string sqlBase)
        {
            // Each status is written as its integer value, and each statement runs as its own
            // non-query.
            string sql = string.Format(sqlBase, (int)CLStatus.SynchDismissed, GetNotUploadedPendingOfflineChangesCondition());
            _ChangeLogDbManager.ExecuteNonQuery(sql);

            sql = string.Format(sqlBase, (int)CLStatus.SynchDismissedServer, GetUploadedPendingOfflineChangesCondition());
            _ChangeLogDbManager.ExecuteNonQuery(sql);
        }
        /// <summary>
        /// ToUniversalTime treats a DateTime of Unspecified kind as local time and returns a Utc
        /// value unchanged.
        /// </summary>
        private static DateTime ConvertTimetoUtc(DateTime creationTime)
        {
            return creationTime.ToUniversalTime();
        }

        /// <summary>
        /// Returns 100-nanosecond ticks of the current UTC time. Later calls give larger values, so
        /// rows can be compared by time. Ticks is never negative, so the cast to ulong keeps the
        /// value.
        /// </summary>
        public static ulong CreateModifiedTime()
        {
            DateTime now = DateTime.Now;
            now = now.ToUniversalTime();
            return (ulong)now.Ticks;
        }

        /// <summary>
        /// Seeds the two id counters to 0 only when absent, so existing counters keep their values.
        /// </summary>
        public static void InitLastChangeLogIds(IDictionary<string, int> lastChangeLogIds)
        {
            if (!lastChangeLogIds.ContainsKey("ChangeLog"))
                lastChangeLogIds["ChangeLog"] = 0;
            if (!lastChangeLogIds.ContainsKey("ChangeLogParentHierarchy"))
                lastChangeLogIds["ChangeLogParentHierarchy"] = 0;
        }

        /// <summary>
        /// Use this overload when only the hierarchy id is needed; the parent details are
        /// discarded.
        /// </summary>
        private void InsertHierarchy(ChangeLogHierarchyItem hierarchyItem, bool existing, out int hierarchyId)
        {
            string parentKey;
            OfflineCardId parentCardId;
            string parentPageName;
            InsertHierarchy(hierarchyItem, existing, out hierarchyId, out parentKey, out parentCardId, out parentPageName);
        }

        /// <summary>
        /// When hierarchyItem is null, the outputs stay -1 and null. The parent key and parent card
        /// id are set only when the parent has a UnifiedCardId. The parent page name is copied
        /// whenever a parent exists.
        /// </summary>
        private void InsertHierarchy(ChangeLogHierarchyItem hierarchyItem, bool existing, out int hierarchyId, out string parentKey, out OfflineCardId parentCardId, out string parentPageName)
        {
            hierarchyId = -1;
            parentKey = null;
            parentCardId = null;
            parentPageName = null;
            if (hierarchyItem != null)
            {
                hierarchyId = _ChangeLogDbManager.InsertHierarchy(hierarchyItem, existing);
                if (hierarchyItem.ParentHierarchy != null)
                {
                    if (hierarchyItem.ParentHierarchy.UnifiedCardId != null)
                    {
                        parentKey = hierarchyItem.ParentHierarchy.UnifiedCardId.Key;
                        parentCardId = hierarchyItem.ParentHierarchy.UnifiedCardId.CardId;
                    }
                    parentPageName = hierarchyItem.ParentHierarchy.PageName;
                }
            }
        }

        /// <summary>
        /// Logs with status NotSynchronized, the same status the insert methods store.
        /// </summary>
        private static void LogCreation(int id, Page page, OfflineCardId cardId, CLType type, int hierarchyId, bool isUploadNeeded, Guid? groupId)
        {
            Log("create", id, page, cardId, type, CLStatus.NotSynchronized, hierarchyId, isUploadNeeded, groupId);
        }

        /// <summary>
        /// Placeholder {8} puts the action text first in the message. page must not be null, and a
        /// null cardId is shown as empty.
        /// </summary>
        private static void Log(string text, int id, Page page, OfflineCardId cardId, CLType type, CLStatus status, int hierarchyId, bool isUploadNeeded, Guid? groupId)
        {
            Trace.LogDebug(string.Format("[::] Change log ({8}): Id = {0}, page = {1}, cardId = {2}, type = {3}, status = {4}, isUploadNeeded = {5}, groupId = {6}, hierarchyId = {7}",
                id, page.Name, cardId == null ? "" : cardId.Value.ToString(), type, status, isUploadNeeded, groupId, hierarchyId, text));
        }
    }
}
