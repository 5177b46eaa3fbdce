/*
 * Declares the contract for the app's main local store: locking, connection setup, typed settings,
 * per-page card tables addressed by OfflineCardId, and the change log with its statuses, hierarchy
 * items and modified values. It also covers smaller stores for exchange rates, user key
 * selections, number series, flow filters, GPS positions and user info. Several of these groups
 * match the generic sub-manager interfaces in this namespace, such as InsertExchangeRates and
 * GetExchangeRate. Every member is abstract, so call order and locking rules come from
 * implementations, and the interface extends IDisposable.
 */
using AldeLin.Card;
using AldeLin.GPSTracking;
using AldeLin.List;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Synchronization;
using System;
using System.Collections.Generic;



namespace AldeLin.Database
{
    public interface IDatabaseManager : IDisposable
    {
        IDatabaseBackupHandler DatabaseBackupHandler { get; }
        /// <summary>
        /// AcquireLock and ReleaseLock each come in a plain form and a form with a configDownload
        /// flag. No token ties a release to its acquire, so callers must pair the matching forms
        /// themselves.
        /// </summary>
        void AcquireLock();
        void AcquireLock(bool configDownload);
        void ReleaseLock();
        void ReleaseLock(bool configDownload);
        /// <summary>
        /// DbTypePostFix is a string, the same type the sub-managers' GetCreateSQLs and
        /// GetTableNames take as dbTypePostFix.
        /// </summary>
        string DbTypePostFix { get; }
        /// <summary>
        /// CopyTo and ChangeDbType both take another IDatabaseManager, so data can move between two
        /// stores through this interface alone, without either concrete type.
        /// </summary>
        void CopyTo(IDatabaseManager dstDatabaseManager);

        void Initialize();
        /// <summary>
        /// Initialize has an overload taking openConnection, and OpenConnection is a separate
        /// member, so setup and opening the connection can be two separate calls.
        /// </summary>
        void Initialize(bool openConnection);
        void OpenConnection();
        void InitDbManagers();
        /// <summary>
        /// The transaction is typed object, unlike the generic T of ITransactionDBManager, so an
        /// implementation has to cast it to its own transaction type.
        /// </summary>
        void CreateGeneralTables(object transaction);
        void ChangeDbType(IDatabaseManager newDbManager);
        /// <summary>
        /// Settings save as string, DateTime, int, ulong or bool. Loads exist for string, int with
        /// or without a default, ulong, bool and DateTime, with no bool-with-default overload here,
        /// unlike ISettingDBManager.
        /// </summary>
        string LoadSetting(string name);
        void SaveSetting(string name, string value);
        DateTime LoadSettingPageLastModified(Page page);
        void SaveSettingPageLastModified(Page page, DateTime value);
        void SaveSetting(string name, DateTime value);
        void SaveSetting(string name, int value);
        void SaveSetting(string name, ulong value);
        void SaveSetting(string name, bool value);
        int LoadSettingInt(string name);
        int LoadSettingInt(string name, int defaultValue);
        ulong LoadSettingULong(string name);
        bool LoadSettingBool(string name);
        DateTime LoadSettingDateTime(string name);
        void CreateTableForCards(IEnumerable<Page> pages);
        void InsertData(Data data, Page page, bool useTransaction);
        void InsertDataItem(DataItem dataItem, OfflineCardId cardId, Page page, bool checkCardExisting = false);
        bool UpdateDataItem(DataItem dataItem, Page page, bool notDeletedOnly);
        bool UpdateDataItem(DataItem dataItem, OfflineCardId cardId, Page page);
        void DeleteMarkedCards(Page page);
        Data GetCard(Page page, OfflineCardId cardId, bool notDeletedOnly);
        /// <summary>
        /// GetLastCardIds returns a string-keyed map of OfflineCardId, and ResetLastCardIds takes
        /// the same shape, so a caller can snapshot these ids and restore them later.
        /// </summary>
        IDictionary<string, OfflineCardId> GetLastCardIds();
        OfflineCardId GetLastCardId(Page page);
        void ResetLastCardIds(IDictionary<string, OfflineCardId> lastCardIds);
        OfflineCardId GetNextCardId(Page page);
        OfflineCardId GetCardIdByKeys(Page page, DataItem dataItem, bool notDeletedOnly);
        ModificationResultData ModifyCard(ChangeLogItems changeLogItems, DateTime creationTime, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose);
        /// <summary>
        /// rowVersion is ulong?, so callers can pass null. The longer overloads add oldKey,
        /// Configuration, key criteria or a per-page short-key map.
        /// </summary>
        void UpdateKeysToCard(Page page, OfflineCardId cardId, string key, ulong? rowVersion, string oldKey, IList<FilterCriteria> keyCriterias, Configuration config, Dictionary<string, Dictionary<string, bool>> shortKeysByPage);
        void UpdateKeysToCard(Page page, OfflineCardId cardId, string key, ulong? rowVersion, IList<FilterCriteria> keyCriterias);
        void UpdateKeyToCard(Page page, OfflineCardId cardId, string key, ulong? rowVersion, string oldKey, Configuration config);
        void UpdateKeyToCard(Page page, OfflineCardId cardId, string key, ulong? rowVersion);
        Data UpdateCard(Page page, OfflineCardId cardId, IEnumerable<ChangeLogModifiedValue> modifications);
        void UpdateCard(Card.Card serverCard, VisibleChangeLogItem changeLogItem);
        void UpdateCard(Card.Card serverCard, OfflineCardId cardId);
        void CreateCard(Card.Card serverCard, VisibleChangeLogItem changeLogItem);
        void DeleteCards(Page page, IList<DeletedCard> deletedCards);
        void DeleteCards(Page page);
        void DeleteCard(Page page, OfflineCardId cardId);
        bool AnyCardExists(Page page);
        void MarkAllCardForDelete(Page page);
        void MarkCardForDelete(Page page, OfflineCardId cardId);
        void UnmarkCardForDelete(Page page, DataItem dataItem);
        void UnmarkCardForDelete(Page page, OfflineCardId cardId);
        /// <summary>
        /// ReplayChangeLog receives a second IDatabaseManager along with the entry and its
        /// hierarchy item, so a replay can involve two stores at once.
        /// </summary>
        void ReplayChangeLog(ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem, bool isAlreadyCreated, IDatabaseManager activeLiveDbManager);
        /// <summary>
        /// GetData has three shapes: filtered by predefined and configured filters together with
        /// either a forListItem flag or a ParentInfo, or read onward from a minimum OfflineCardId.
        /// Each shape takes an int limit.
        /// </summary>
        Data GetData(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, bool forListItem, int limit, IList<ListItem> keys, bool onlineOnly);
        Data GetData(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, ParentInfo parentInfo, int limit, IList<ListItem> keys, bool onlineOnly);
        Data GetData(Page page, OfflineCardId minCardId, int limit);
        Data GetDataByKeys(Page page, DataItem dataItem);
        Data GetDataMarkedForDelete(Page page);
        void InsertExchangeRates(Dictionary<string, double> exchangeRates);
        double? GetExchangeRate(string code);
        Dictionary<string, string> GetUserInfo();
        /// <summary>
        /// Reads select entries by UploadNeededType, optionally narrowed to one page name and card
        /// id. The withModifiedValues flag comes with every such read.
        /// </summary>
        IList<ChangeLogItem> GetChangeLogItems(string pageName, OfflineCardId cardId, UploadNeededType uploadNeededType, bool withModifiedValues);
        IList<ChangeLogItem> GetChangeLogItems(UploadNeededType uploadNeededType, bool withModifiedValues);
        /// <summary>
        /// Reads that include hierarchies select either by a ulong modified time, with
        /// newerThanModifiedTime choosing which side of that bound, or by UploadNeededType.
        /// </summary>
        IList<ChangeLogItemWithHierarchies> GetChangeLogItemsWithHierarchies(ulong modifiedTime, bool newerThanModifiedTime);
        IList<ChangeLogItemWithHierarchies> GetChangeLogItemsWithHierarchies(UploadNeededType uploadNeededType);
        ChangeLogItem GetChangeLogItem(int changeLogId, bool withModifiedValues);
        ChangeLogHierarchyItem GetHierarchyItems(int hierachyItemId);
        void ModifyChangeLogState(int changeLogId, CLStatus status);
        /// <summary>
        /// The longer overload carries an error type, an error text and a card key along with the
        /// new CLStatus.
        /// </summary>
        void ModifyChangeLogState(int changeLogId, CLStatus status, CLErrorType errorType, string errorText, string cardKey);
        void ModifyChangesLogStateToDismissed();
        void UpdateChangeLogModifiedValues(int changeLogId, IList<ChangeLogModifiedValue> modifiedValues);
        void InsertChangeLogModifiedValues(int changeLogId, IList<ChangeLogModifiedValue> modifiedValues, int startOrder);
        void SetChangeLogKeyAndParentKey(int changeLogId, string key, string parentKey);
        /// <summary>
        /// Key rewrites take a CLStatus array and find entries either by current key or by card id
        /// and page name. The isParentKey flag applies to both overloads.
        /// </summary>
        void SetChangeLogsKey(string currentKey, string newKey, CLStatus[] statuses, bool isParentKey);
        void SetChangeLogsKey(OfflineCardId cardId, string pageName, string newKey, CLStatus[] statuses, bool isParentKey);
        int UploadBlob(Page page, Field field, string caption, OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, ulong blobSize, string key, GPSTrackingPosition gps);
        int DeleteBlob(Page page, Field field, string caption, OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, string key, GPSTrackingPosition gps);
        void AddRefreshListToChangeLog(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, Page initiatorCardPage, OfflineCardId initiatorCardId, ChangeLogHierarchyItem hierarchyItem);
        void AddRefreshCardToChangeLog(Page page, OfflineCardId cardId, Page initiatorCardPage, OfflineCardId initiatorCardId, ChangeLogHierarchyItem hierarchyItem);
        void UpdateChangeLogListRefreshFilters(int changeLogId, IList<FilterCriteria> modifiedFilters);
        void DeleteChangeLogItem(ChangeLogItem changeLogItem);
        void InsertChangeLog(ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem);
        void InsertChangeLogs(IList<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>> changeLogInfos);
        void UpdateChangeLog(ChangeLogItem changeLogItem);
        /// <summary>
        /// Like the last card ids, the last change-log ids round-trip through a string-to-int map.
        /// </summary>
        IDictionary<string, int> GetLastChangeLogIds();
        void SetLastChangeLogIds(IDictionary<string, int> lastChangeLogIds);
        bool ArePendingOfflineChanges();
        ChangeLogItem GetErrorOrWarningChangeLog();
        void InsertUserKeySelections(IList<UserKeySelection> userKeySelections);
        IList<UserKeySelection> GetUserKeySelections(bool filterWithNo);
        UserKeySelection GetUserKeySelection(Page page);
        IList<UserKeySelection> GetModifiedUserKeySelections();
        void UpdateUserKeySelection(UserKeySelection userKeySelection);
        void CreateUserKeySelection(UserKeySelection userKeySelection);
        IList<GPSTrackingPosition> GetGPSTrackingPositions(DateTime to);
        void DeleteGPSTrackingPositions(DateTime to);
        void InsertNoSeries(IDictionary<string, NoSeries> noSeries);
        IDictionary<string, NoSeries> GetNoSeries();
        NoSeries GetNoSeries(string pageName);
        void UpdateNoSeries(NoSeries noSeries);
        void InsertFlowFilters(IList<FlowFilterItem> flowFilters);
        void UpdateFlowFilters(IList<FlowFilterItem> flowFilters);
        void DeleteFlowFilters();
        IList<FlowFilterItem> GetFlowFilters();
        IList<FlowFilterItem> GetFlowFilters(string pageName);
        /// <summary>
        /// RunInTransaction takes the unit of work as an Action, so the implementation decides how
        /// the transaction starts and ends around it.
        /// </summary>
        void RunInTransaction(Action work);
        void CloseDb();

        Version AddonVersion { get; }
    }
}
