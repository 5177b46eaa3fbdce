/*
 * Declares the storage contract for the offline change log, on top of the transaction handling
 * inherited from ITransactionDBManager<T>. Callers get the table creation statements and a set of
 * schema upgrade steps. They record each user action as an entry through the typed methods and
 * read entries back by card, upload state or modified time. They then change entry status and keys
 * as synchronisation results arrive. The last change log ids per string key are read and written
 * as a whole dictionary.
 */
using AldeLin.Card;
using AldeLin.GPSTracking;
using AldeLin.Model;
using AldeLin.Offline;
using System;
using System.Collections.Generic;
using Page = AldeLin.Model.Configuration.Page;
using Field = AldeLin.Model.Configuration.Field;

namespace AldeLin.Database
{
    /// <summary>
    /// The offline change log: one entry per create, update, delete, function call, blob and
    /// refresh, with its modified values and parent hierarchy; the schema upgrade steps of its
    /// tables; and the state changes the synchronisation makes.
    /// </summary>
    public interface IChangeLogDBManager<T> : ITransactionDBManager<T>
    {
        /// <summary>
        /// Returns the statements that create the change log tables, chosen by the database type
        /// postfix passed in.
        /// </summary>
        string[] GetCreateSQLs(string dbTypePostFix);

        /// <summary>
        /// Upgrade steps for existing databases, each named for the column, index or change it
        /// makes; the bool ones return a result to the caller, the void ones nothing.
        /// </summary>
        void AddCreationTimeColumnToChangeLog();
        void AddFieldCaptionColumnToChangeLogModifiedValue();
        void RemoveAutoIncrementColumns();
        void AddUploadNeededColumnToChangeLog();
        void AddUploadNeededColumnToChangeLogModifiedValue();
        bool AddKeyColumnToChangeLog();
        void AddFirstAndSecondLineToChangeLog();
        void AddModifiedTimeColumnToChangeLog();
        bool AddGroupIdToChangeLog();
        bool AddParentKeyToChangeLog();
        bool AddParentPageNameToChangeLog();
        bool AddParentCardIdToChangeLog();
        void AddKeyIndexToChangeLog();
        void AddParentKeyIndexToChangeLog();
        void AddPageNameCardIdIndexToChangeLog();
        void AddParentPageNameCardIdIndexToChangeLog();
        void AddKeyToChangeLogHierarchy();
        void AddChildHierachyIdToChangeLog();
        void AddGPSTrackingToChangeLog();
        bool AddRFIDGroupIdToChangeLog();
        bool AddRFIDGroupTypeToChangeLog();
        bool AddIsInitiatedByOnCloseToChangeLog();

        /// <summary>
        /// Create and update take the full list of modified values plus the entry's place in the
        /// hierarchy; groupId is nullable, so an entry need not belong to a group.
        /// </summary>
        void CreateCard(Page page, OfflineCardId cardId, IList<ChangeLogModifiedValue> modifications, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, bool uploadNeeded, string key, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose);
        void UpdateCard(Page page, OfflineCardId cardId, IList<ChangeLogModifiedValue> modifications, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, bool uploadNeeded, string key, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose);
        /// <summary>
        /// A delete carries no modified values, only the card, its hierarchy and the entry
        /// metadata.
        /// </summary>
        void DeleteCard(Page page, OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, bool uploadNeeded, string key, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose);
        /// <summary>
        /// Each modified value is paired with a bool. Besides its own hierarchy item, a function
        /// call carries one for a child, the entry type and a GPS position.
        /// </summary>
        void CallFunction(Page page, Field field, string caption, OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, ChangeLogHierarchyItem childHierarchyItem, IList<KeyValuePair<ChangeLogModifiedValue, bool>> modifications, DateTime creationTime, bool uploadNeeded, string key, Guid? groupId, CLType type, GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose);
        /// <summary>
        /// Returns the id of the new change log entry.
        /// </summary>
        int UploadBlob(Page page, Field field, string caption, OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, bool uploadNeeded, string key, IList<ChangeLogModifiedValue> modifications, Guid? groupId, GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo);
        /// <summary>
        /// Takes the same parameters as UploadBlob and also returns an int.
        /// </summary>
        int DeleteBlob(Page page, Field field, string caption, OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, bool uploadNeeded, string key, IList<ChangeLogModifiedValue> modifications, Guid? groupId, GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo);
        /// <summary>
        /// Refreshes take no upload flag or key; the initiator page and card are passed separately
        /// from the refreshed page, and the list refresh keeps predefined and configured filters
        /// apart.
        /// </summary>
        void RefreshList(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, Page initiatorCardPage, OfflineCardId initiatorCardId, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose);
        void RefreshCard(Page page, OfflineCardId cardId, Page initiatorCardPage, OfflineCardId initiatorCardId, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose);
        void UpdateListRefreshFilter(int changeLogId, FilterCriteria filter);

        /// <summary>
        /// Inserts entries built elsewhere; the batch form pairs each entry with its own list of
        /// hierarchy items.
        /// </summary>
        void InsertChangeLog(ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem);
        void InsertChangeLogs(IList<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>> changeLogInfos);
        void UpdateChangeLog(ChangeLogItem changeLogItem);
        void DeleteChangeLogItem(ChangeLogItem changeLogItem);
        /// <summary>
        /// The order argument gives the value's position among the entry's modified values.
        /// </summary>
        void InsertModifiedValue(int changeLogId, ChangeLogModifiedValue modifiedValue, int order);
        void UpdateModifiedValue(int changeLogId, ChangeLogModifiedValue modifiedValue);

        ChangeLogItem GetChangeLogItem(int changeLogId, bool withModifiedValues);
        /// <summary>
        /// withModifiedValues decides whether each returned entry comes with its modified values.
        /// </summary>
        IList<ChangeLogItem> GetChangeLogItems(string pageName, OfflineCardId cardId, UploadNeededType uploadNeededType, bool withModifiedValues);
        IList<ChangeLogItem> GetChangeLogItems(UploadNeededType uploadNeededType, bool withModifiedValues);
        /// <summary>
        /// Selects by an unsigned modified time, with the bool choosing entries newer than it or
        /// not.
        /// </summary>
        IList<ChangeLogItemWithHierarchies> GetChangeLogItemsWithHierarchies(ulong modifiedTime, bool newerThanModifiedTime);
        IList<ChangeLogItemWithHierarchies> GetChangeLogItemsWithHierarchies(UploadNeededType uploadNeededType);
        ChangeLogHierarchyItem GetHierarchyItems(int hierachyItemId);
        ChangeLogItem GetErrorOrWarningChangeLog();
        bool ArePendingOfflineChanges();

        void ModifyChangeLogState(int changeLogId, CLStatus status);
        void ModifyChangeLogState(int changeLogId, CLStatus status, CLErrorType errorType, string errorText, string cardKey);
        void ModifyChangesLogStateToDismissed();
        void SetChangeLogKey(int changeLogId, string key);
        void SetChangeLogKeyAndParentKey(int changeLogId, string key, string parentKey);
        /// <summary>
        /// Rewrites the key of every entry whose status is in statuses, matched either by its key
        /// without version or by card id and page name; isParentKey picks the parent key instead of
        /// the key.
        /// </summary>
        void SetChangeLogsKey(string currentKeyWithoutVersion, string newKey, CLStatus[] statuses, bool isParentKey);
        void SetChangeLogsKey(OfflineCardId cardId, string pageName, string newKey, CLStatus[] statuses, bool isParentKey);

        IDictionary<string, int> GetLastChangeLogIds();
        void SetLastChangeLogIds(IDictionary<string, int> lastChangeLogIds);
    }
}
