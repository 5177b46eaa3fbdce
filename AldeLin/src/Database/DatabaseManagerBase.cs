/*
 * Serves as the shared base for local database access. It owns a lock that is static per closed
 * type, a nested-transaction flag and two caches, and forwards card, change-log, setting,
 * user-key, exchange-rate, GPS, number-series and flow-filter work to manager objects held in
 * protected fields, which it reads but never assigns. Initialize clears the caches, opens the
 * connection, sets up the managers, creates the general tables and then upgrades the general
 * schema by version steps stored as settings. Most public methods hold the lock around a single
 * manager call, and multi-step writes go through RunInTransaction, which only the outermost call
 * turns into a real transaction. ModifyCard and ReplayChangeLog are the main write paths that
 * apply change-log items to card tables.
 */
using AldeLin.Card;
using AldeLin.GPSTracking;
using AldeLin.List;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Synchronization;
using AldeLin.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace AldeLin.Database
{
    /// <summary>
    /// T appears only as the type argument of the manager interfaces, so every manager of one
    /// instance belongs to the same storage type. Because __Lock is static, all instances of the
    /// same closed type share one lock, while instances with a different T use a different lock.
    /// </summary>
    public abstract class DatabaseManagerBase<T> : IDatabaseManager, IDisposable
    {
        /// <summary>
        /// Monitor lock taken by AcquireLock and released by ReleaseLock. Monitor locks are
        /// reentrant, so a thread that already holds it can call other locking methods of this
        /// class, such as UploadBlob entering RunInTransaction. Each entry needs its own matching
        /// exit.
        /// </summary>
        private static Object __Lock = new Object();

        /// <summary>
        /// Schema steps in order: a stored version of n means steps 1 to n have run. The general
        /// schema (setting DbVersionGeneral) uses all eight, while CreateTableForCards (setting
        /// DbVersionCards) only checks steps 1 and 3.
        /// </summary>
        public const int DB_VERSION_1_BACKGROUND_SYNC = 1;
        public const int DB_VERSION_2_PARENT_INFO_TO_CHANGE_LOG = 2;
        public const int DB_VERSION_3_PROMPT_UPDATE = 3;
        public const int DB_VERSION_4_CHANGELOG_CHILD_HIERARCHY = 4;
        public const int DB_VERSION_5_CHANGELOG_GPS = 5;
        public const int DB_VERSION_6_CHANGELOG_RFID_GROUP = 6;
        public const int DB_VERSION_7_CHANGELOG_RFID_GROUP_TYPE = 7;
        public const int DB_VERSION_8_CHANGELOG_IS_INITIATED_BY_ONCLOSE = 8;
        /// <summary>
        /// Suffix naming which database this instance serves: "1", "2" or "backup", from
        /// GetDbTypePostFix. ChangeDbType replaces it with another manager's suffix and hands it to
        /// the backup handler.
        /// </summary>
        protected string _DbTypePostFix;
        /// <summary>
        /// The outer key is the portal customer number, with null stored under the empty string,
        /// and the inner key is the page ObjectID. GetUserKeySelection fills it lazily, Update and
        /// CreateUserKeySelection overwrite entries, and Initialize and InsertUserKeySelections
        /// drop all of it.
        /// </summary>
        protected Dictionary<string, Dictionary<int, UserKeySelection>> _UserKeySelectionCache = new Dictionary<string, Dictionary<int, UserKeySelection>>();
        /// <summary>
        /// Flow filters per page name, filled by GetFlowFilters(string) and cleared by Initialize
        /// and by every insert, update or delete of flow filters. A cached list is handed to every
        /// caller as the same instance.
        /// </summary>
        protected Dictionary<string, IList<FlowFilterItem>> _FlowFilterCache = new Dictionary<string, IList<FlowFilterItem>>();

        /// <summary>
        /// Managers this class delegates to. Nothing here assigns them, so every method below needs
        /// them set already; Initialize calls InitDbManagers before any table or schema work reads
        /// them.
        /// </summary>
        protected IUserKeySelectionDBManager<T> _UserKeySelectionDBManager;
        protected ICardDBManager<T> _CardDBManager;
        protected ISettingDBManagerTransaction<T> _SettingDBManager;
        protected IChangeLogDBManager<T> _ChangeLogDbManager;
        protected IUserInfoDBManagerTransaction<T> _UserInfoDBManager;
		protected IExchangeRateDBManager<T> _ExchangeRateDBManager;
        protected IGPSTrackingDBManager<T> _GPSTrackingDbManager;
        protected INoSeriesDBManager<T> _NoSeriesDBManager;
        protected IFlowFilterDBManager<T> _FlowFilterDBManager;

        /// <summary>
        /// True while an outermost RunInTransaction call is running its work on this instance, so
        /// nested calls run their work inline instead of starting a second transaction. It is read
        /// and written only while the lock is held.
        /// </summary>
        private bool _IsInTransaction = false;

        /// <summary>
        /// The backup handler is stored and initialised first. The connection is not opened here,
        /// so Initialize must still be called before the manager is used.
        /// </summary>
        public DatabaseManagerBase(IDatabaseBackupHandler databaseBackupHandler, DatabaseType dbType)
        {
            DatabaseBackupHandler = databaseBackupHandler;
            _DbTypePostFix = GetDbTypePostFix(dbType);
            DatabaseBackupHandler.Init();
        }

        public void Initialize()
        {
            Initialize(true);
        }

        /// <summary>
        /// The order matters. Caches are cleared first so no entries from a previous database
        /// survive a reopen. The managers are set up before CreateGeneralTables and
        /// UpdateGeneralSchema use them, and the general tables exist before the schema version
        /// setting is read. Passing false skips OpenConnection.
        /// </summary>
        public void Initialize(bool openConnection)
        {
            _FlowFilterCache.Clear();
            _UserKeySelectionCache.Clear();
            if (openConnection)
                OpenConnection();
            InitDbManagers();
            RunInTransaction((transaction) => { CreateGeneralTables(transaction); });
            UpdateGeneralSchema();
        }

        /// <summary>
        /// Brings the general tables up to DB_VERSION_8 in one transaction. Each step runs only
        /// when the version read at the start is below it. A database at version 5 runs only steps
        /// 6, 7 and 8 and ends at 8. A database already at 8 or higher does nothing and starts no
        /// transaction.
        /// </summary>
        private void UpdateGeneralSchema()
        {
            int currentDbVersion = LoadSettingInt("DbVersionGeneral");
            if (currentDbVersion < DB_VERSION_8_CHANGELOG_IS_INITIATED_BY_ONCLOSE)
                RunInTransaction(() =>
                {
                    if (currentDbVersion < DB_VERSION_1_BACKGROUND_SYNC)
                    {
                        AddCreationTimeColumnToChangeLog();
                        AddFieldCaptionColumnToChangeLogModifiedValue();
                        AddModifiedTimeColumnToUserKeySelection();
                        AddModifiedTimeColumnToFlowFilter();
                        RemoveAutoIncrementColumnsFromChangeLog();
                        AddUploadNeededColumnToChangeLog();
                        AddUploadNeededColumnToChangeLogModifiedValue();
                        AddKeyColumnToChangeLog();
                        AddFirstAndSecondLineToChangeLog();
                        AddModifiedTimeToChangeLog();
                        AddGroupIdToChangeLog();
                        // Each step saves its own version right after its changes, so the stored
                        // version never names a step whose changes did not run before it.
                        SaveSetting("DbVersionGeneral", DB_VERSION_1_BACKGROUND_SYNC);
                    }
                    if (currentDbVersion < DB_VERSION_2_PARENT_INFO_TO_CHANGE_LOG)
                    {
                        AddParentKeyColumnToChangeLog();
                        AddParentPageNameColumnToChangeLog();
                        AddParentCardIdColumnToChangeLog();
                        AddKeyIndexToChangeLog();
                        AddParentKeyIndexToChangeLog();
                        AddPageNameCardIdIndexToChangeLog();
                        AddParentPageNameCardIdIndexToChangeLog();
                        SaveSetting("DbVersionGeneral", DB_VERSION_2_PARENT_INFO_TO_CHANGE_LOG);
                    }
                    if (currentDbVersion < DB_VERSION_3_PROMPT_UPDATE)
                    {
                        AddKeyToChangeLogHierarchy();
                        SaveSetting("DbVersionGeneral", DB_VERSION_3_PROMPT_UPDATE);
                    }
                    if (currentDbVersion < DB_VERSION_4_CHANGELOG_CHILD_HIERARCHY)
                    {
                        AddChildHierachyIdToChangeLog();
                        SaveSetting("DbVersionGeneral", DB_VERSION_4_CHANGELOG_CHILD_HIERARCHY);
                    }
                    if (currentDbVersion < DB_VERSION_5_CHANGELOG_GPS)
                    {
                        AddGPSTrackingToChangeLog();
                        SaveSetting("DbVersionGeneral", DB_VERSION_5_CHANGELOG_GPS);
                    }
                    if (currentDbVersion < DB_VERSION_6_CHANGELOG_RFID_GROUP)
                    {
                        AddRFIDGroupIdToChangeLog();
                        SaveSetting("DbVersionGeneral", DB_VERSION_6_CHANGELOG_RFID_GROUP);
                    }
                    if (currentDbVersion < DB_VERSION_7_CHANGELOG_RFID_GROUP_TYPE)
                    {
                        AddRFIDGroupTypeToChangeLog();
                        SaveSetting("DbVersionGeneral", DB_VERSION_7_CHANGELOG_RFID_GROUP_TYPE);
                    }
                    if (currentDbVersion < DB_VERSION_8_CHANGELOG_IS_INITIATED_BY_ONCLOSE)
                    {
                        AddIsInitiatedByOnCloseToChangeLog();
                        SaveSetting("DbVersionGeneral", DB_VERSION_8_CHANGELOG_IS_INITIATED_BY_ONCLOSE);
                    }
                });
        }

        /// <summary>
        /// Backup gives "backup" and Live2 gives "2". Every other DatabaseType value falls to the
        /// default and gives "1".
        /// </summary>
        protected static string GetDbTypePostFix(DatabaseType dbType)
        {
            switch (dbType)
            {
                case DatabaseType.Backup:
                    return "backup";
                case DatabaseType.Live2:
                    return "2";
                default:
                    return "1";
            }
        }

        public IDatabaseBackupHandler DatabaseBackupHandler { get; private set; }

        public string DbTypePostFix { get { return _DbTypePostFix; } }

        public abstract void OpenConnection();

        public abstract void InitDbManagers();

        public abstract void CreateGeneralTables(object transaction);

        protected virtual void AddCreationTimeColumnToChangeLog()
        {
            _ChangeLogDbManager.AddCreationTimeColumnToChangeLog();
        }

        protected virtual void AddFieldCaptionColumnToChangeLogModifiedValue()
        {
            _ChangeLogDbManager.AddFieldCaptionColumnToChangeLogModifiedValue();
        }

        protected virtual void AddModifiedTimeColumnToUserKeySelection()
        {
            _UserKeySelectionDBManager.AddModifiedTimeColumn();
        }

        protected virtual void AddModifiedTimeColumnToFlowFilter()
        {
            _FlowFilterDBManager.AddModifiedTimeColumn();
        }

        protected virtual void AddUploadNeededColumnToChangeLog()
        {
            _ChangeLogDbManager.AddUploadNeededColumnToChangeLog();
        }

        protected virtual void AddUploadNeededColumnToChangeLogModifiedValue()
        {
            _ChangeLogDbManager.AddUploadNeededColumnToChangeLogModifiedValue();
        }

        /// <summary>
        /// Adds the key column and backfills it. When the manager returns false, the backfill is
        /// skipped entirely.
        /// </summary>
        protected virtual void AddKeyColumnToChangeLog()
        {
            if (!_ChangeLogDbManager.AddKeyColumnToChangeLog())
                return;
            // Every change log item of any upload state, read without modified values, gets its
            // card's key. The Page is built from the page name alone. Items whose card key is null
            // or empty are left untouched.
            foreach (var item in _ChangeLogDbManager.GetChangeLogItems(UploadNeededType.All, false))
            {
                string key = _CardDBManager.GetKey(new Page(item.PageName), item.CardId);
                if (!string.IsNullOrEmpty(key))
                    _ChangeLogDbManager.SetChangeLogKey(item.Id, key);
            }
        }

        private void RemoveAutoIncrementColumnsFromChangeLog()
        {
            _ChangeLogDbManager.RemoveAutoIncrementColumns();
        }

        protected void AddModifiedTimeToChangeLog()
        {
            _ChangeLogDbManager.AddModifiedTimeColumnToChangeLog();
        }

        protected void AddFirstAndSecondLineToChangeLog()
        {
            _ChangeLogDbManager.AddFirstAndSecondLineToChangeLog();
        }

        protected void AddGroupIdToChangeLog()
        {
            _ChangeLogDbManager.AddGroupIdToChangeLog();
        }

        public void AddParentKeyColumnToChangeLog()
        {
            _ChangeLogDbManager.AddParentKeyToChangeLog();
        }

        public void AddParentCardIdColumnToChangeLog()
        {
            _ChangeLogDbManager.AddParentCardIdToChangeLog();
        }

        public void AddParentPageNameColumnToChangeLog()
        {
            _ChangeLogDbManager.AddParentPageNameToChangeLog();
        }

        public void AddParentKeyIndexToChangeLog()
        {
            _ChangeLogDbManager.AddParentKeyIndexToChangeLog();
        }

        public void AddKeyIndexToChangeLog()
        {
            _ChangeLogDbManager.AddKeyIndexToChangeLog();
        }

        public void AddPageNameCardIdIndexToChangeLog()
        {
            _ChangeLogDbManager.AddPageNameCardIdIndexToChangeLog();
        }

        public void AddParentPageNameCardIdIndexToChangeLog()
        {
            _ChangeLogDbManager.AddParentPageNameCardIdIndexToChangeLog();
        }

        public void AddKeyToChangeLogHierarchy()
        {
            _ChangeLogDbManager.AddKeyToChangeLogHierarchy();
        }

        public void AddChildHierachyIdToChangeLog()
        {
            _ChangeLogDbManager.AddChildHierachyIdToChangeLog();
        }

        public void AddGPSTrackingToChangeLog()
        {
            _ChangeLogDbManager.AddGPSTrackingToChangeLog();
        }

        public void AddRFIDGroupIdToChangeLog()
        {
            _ChangeLogDbManager.AddRFIDGroupIdToChangeLog();
        }

        public void AddRFIDGroupTypeToChangeLog()
        {
            _ChangeLogDbManager.AddRFIDGroupTypeToChangeLog();
        }

        public void AddIsInitiatedByOnCloseToChangeLog()
        {
            _ChangeLogDbManager.AddIsInitiatedByOnCloseToChangeLog();
        }

        public void RunInTransaction(Action work)
        {
            RunInTransaction(work, null);
        }

        public void RunInTransaction(Action<object> work)
        {
            RunInTransaction(null, work);
        }

        /// <summary>
        /// Runs exactly one of the two delegates: workWithoutParam when it is not null, otherwise
        /// workWithParam, which must then be non-null. The lock is held for the whole call, so work
        /// from other threads waits until the transaction ends.
        /// </summary>
        public void RunInTransaction(Action workWithoutParam, Action<object> workWithParam)
        {
            AcquireLock();
            // The old flag is captured before setting it, so only the call that set the flag
            // clears it in finally. A nested call leaves the outer transaction's flag alone.
            bool weAreInTransaction = _IsInTransaction;
            if (!weAreInTransaction)
                _IsInTransaction = true;

            try
            {
                // Nested call: the outer transaction is already open, so the work runs directly
                // and workWithParam receives null instead of a transaction object. Work that uses
                // the object must handle null.
                if (weAreInTransaction)
                {
                    if (workWithoutParam != null)
                        workWithoutParam();
                    else
                        workWithParam(null);
                    return;
                }

                // Outermost call: RunInTransactionReal opens and finishes the real transaction
                // around the work.
                if (workWithoutParam != null)
                    RunInTransactionReal(workWithoutParam);
                else
                    RunInTransactionReal(workWithParam);
            }
            finally
            {
                if (!weAreInTransaction)
                    _IsInTransaction = false;
                ReleaseLock();
            }
        }

        public abstract void RunInTransactionReal(Action work);

        public abstract void RunInTransactionReal(Action<object> work);

        public virtual void AcquireLock()
        {
            AcquireLock(false);
        }

        /// <summary>
        /// The base implementation ignores configDownload and always uses the single static lock.
        /// The parameterless overloads pass false, and because the methods are virtual, an override
        /// may use the flag.
        /// </summary>
        public virtual void AcquireLock(bool configDownload)
        {
            Monitor.Enter(__Lock);
        }

        public virtual void ReleaseLock()
        {
            ReleaseLock(false);
        }

        public virtual void ReleaseLock(bool configDownload)
        {
            Monitor.Exit(__Lock);
        }

        public void CopyTo(IDatabaseManager dstDababaseManager)
        {
            DatabaseBackupHandler.Copy(this, dstDababaseManager);
        }

        /// <summary>
        /// Closes this database and the other manager's database, takes over the other's suffix,
        /// points the backup handler at it and runs the full Initialize, which clears the caches
        /// and opens the connection again. The other manager is left closed.
        /// </summary>
        public virtual void ChangeDbType(IDatabaseManager newDbManager)
        {
            CloseDb();
            newDbManager.CloseDb();
            _DbTypePostFix = newDbManager.DbTypePostFix;

            DatabaseBackupHandler.ChangeDbType(_DbTypePostFix);
            Initialize();
        }

        public abstract void CloseDb();

        public abstract void Dispose();

        /// <summary>
        /// Builds the sort key list for a page from the "KeyByField" value of the first key item, a
        /// comma-separated list of field numbers. Example: "1,3" appends field 1 and then field 3,
        /// both in the direction of the user's key selection. The "AldeLinKey" page and an empty
        /// key list both give an empty string.
        /// </summary>
        protected string GetAldeLinKeys(Page page, IList<ListItem> aldeLinKeys)
        {
            if (page.Name == "AldeLinKey")
                return string.Empty;

            if (aldeLinKeys == null || aldeLinKeys.Count == 0)
                return string.Empty;

            // GetData calls this with the lock already held. The reentrant lock lets
            // GetUserKeySelection take it again. Its Ascending value sets one direction for every
            // field in the resulting list.
            var userKeySelection = GetUserKeySelection(page);

            // Only the first key item is read, and the rest of the list is ignored.
            var keyObjectFields = aldeLinKeys[0].GetFieldByName("KeyByField").Value.Split(',');
            string keyList = string.Empty;
            foreach (var keyNo in keyObjectFields)
            {
                // Offline pages look up each field number on the page itself, and a number not
                // found there is skipped. For example, "1,99" on a page without field 99 gives
                // only field 1.
                if (page.IsOffline)
                {
                    var field = page.GetFieldByNo(keyNo);
                    if (field != null)
                        keyList = AddFieldToKeyList(keyList, field, userKeySelection.Ascending);
                }
                else
                {
                    // Online pages search every page that shares the table number and take the
                    // field from the first page that has it, so each number adds at most one
                    // field.
                    foreach (var otherPage in SessionManager.Instance.Configuration.GetPagesByTableNo(page))
                    {
                        var field = otherPage.GetFieldByNo(keyNo);
                        if (field != null)
                        {
                            keyList = AddFieldToKeyList(keyList, field, userKeySelection.Ascending);
                            break;
                        }
                    }
                }
            }
            return keyList;
        }
        
        protected abstract string AddFieldToKeyList(string keyList, Field fieldObject, bool ascending);

        /// <summary>
        /// Creates missing card tables for the given pages and applies card-level schema steps,
        /// tracked separately in DbVersionCards. The version is read before the transaction starts.
        /// Existing tables are only upgraded and are never dropped here.
        /// </summary>
        public virtual void CreateTableForCards(IEnumerable<Page> pages)
        {
            int currentDbVersion = LoadSettingInt("DbVersionCards");
            Trace.LogInfo("CreateTableForPages: dbVersion = " + currentDbVersion.ToString() + " , dbType = " + _DbTypePostFix);
            RunInTransaction(() =>
                             {
                                 var tables = _CardDBManager.GetTableNames();
                                 foreach (Page page in pages)
                                 {
                                     // A new table gets its index at creation, and the version-1
                                     // column change below does not apply to it.
                                     if (!tables.Contains(page.Name))
                                     {
                                         _CardDBManager.CreateTable(page);
                                         _CardDBManager.AddIndexToTable(page);
                                     }
                                     else if (currentDbVersion < DB_VERSION_1_BACKGROUND_SYNC)
                                     {
                                         // Tables that existed before version 1 drop their
                                         // auto-increment column and get the same index that new
                                         // tables get at creation.
                                         _CardDBManager.RemoveAutoIncrementColumn(page);
                                         _CardDBManager.AddIndexToTable(page);
                                     }
                                 }
                                 // Runs for every listed page, including tables created just
                                 // above, so FillLastCardId runs once per page.
                                 if (currentDbVersion < DB_VERSION_1_BACKGROUND_SYNC)
                                 {
                                     _CardDBManager.CreateLastCardIdTable();
                                     foreach (var page in pages)
                                     {
                                        _CardDBManager.FillLastCardId(page);
                                     }
                                     SaveSetting("DbVersionCards", DB_VERSION_1_BACKGROUND_SYNC);
                                 }
                                 // Step 3 replaces null values with empty ones in every text or
                                 // code field of every listed page. Card tables have no step 2, so
                                 // a database at version 1 or 2 goes straight to this step and
                                 // ends at 3.
                                 if (currentDbVersion < DB_VERSION_3_PROMPT_UPDATE)
                                 {
                                     foreach (var currentPage in pages)
                                     {
                                         foreach (var field in currentPage.Fields)
                                         {
                                             if (field.IsText || field.IsCode)
                                             {
                                                 _CardDBManager.SetNullValuesToEmpty(currentPage, field);
                                             }
                                         }
                                     }
                                     SaveSetting("DbVersionCards", DB_VERSION_3_PROMPT_UPDATE);
                                 }
                             });
        }

        /// <summary>
        /// useTransaction both wraps the insert in RunInTransaction and is passed on to the card
        /// manager. When it is false, no lock is taken here.
        /// </summary>
        public void InsertData(Data data, Page page, bool useTransaction)
        {
            if (useTransaction)
                RunInTransaction(() =>
                 {
                     _CardDBManager.InsertData(page, data, useTransaction);
                 });
            else
                _CardDBManager.InsertData(page, data, useTransaction);
        }

        /// <summary>
        /// When checkCardExisting is set, the item is first turned into a Card, and its column
        /// field values are passed to CheckCardExisting with no card id before the insert. No lock
        /// is taken here.
        /// </summary>
        public void InsertDataItem(DataItem dataItem, OfflineCardId cardId, Page page, bool checkCardExisting = false)
        {
            if (checkCardExisting)
            {
                _CardDBManager.CheckCardExisting(page, null, GetModifiedValuesFromCard(new Data().CreateCard(dataItem, page, null, null, false, false)));
            }
            _CardDBManager.InsertDataItem(page, dataItem, cardId);
        }

        public bool UpdateDataItem(DataItem dataItem, Page page, bool notDeletedOnly)
        {
            return _CardDBManager.UpdateDataItem(page, dataItem, notDeletedOnly);
        }

        public bool UpdateDataItem(DataItem dataItem, OfflineCardId cardId, Page page)
        {
            return _CardDBManager.UpdateDataItem(page, dataItem, cardId);
        }

        public void DeleteMarkedCards(Page page)
        {
            _CardDBManager.DeleteMarked(page);
        }

        /// <summary>
        /// Reads like this one hold the lock only around a single manager call and release it in
        /// finally, so an exception never leaves the lock held.
        /// </summary>
        public Data GetCard(Page page, OfflineCardId cardId, bool notDeletedOnly)
        {
            AcquireLock();
            try
            {
                return _CardDBManager.GetCard(page, cardId, notDeletedOnly);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public OfflineCardId GetCardIdByKeys(Page page, DataItem dataItem, bool notDeletedOnly)
        {
            AcquireLock();
            try
            {
                return _CardDBManager.GetCardIdByKeys(page, dataItem, notDeletedOnly);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public IDictionary<string, OfflineCardId> GetLastCardIds()
        {
            AcquireLock();
            try
            {
                return _CardDBManager.GetLastCardIds();
            }
            finally
            {
                ReleaseLock();
            }
        }

        public OfflineCardId GetLastCardId(Page page)
        {
            AcquireLock();
            try
            {
                return _CardDBManager.GetLastCardId(page);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void ResetLastCardIds(IDictionary<string, OfflineCardId> lastCardIds)
        {
            _CardDBManager.ResetLastCardIds(lastCardIds);
        }

        /// <summary>
        /// Asks the card manager for exactly one id, with the flag set to true, and returns it
        /// unchanged.
        /// </summary>
        public OfflineCardId GetNextCardId(Page page)
        {
            AcquireLock();
            try
            {
                var cardId = _CardDBManager.GetNextCardIds(page, true, 1);
                return cardId;
            }
            finally
            {
                ReleaseLock();
            }
        }

        public string GetCardKey(Page page, OfflineCardId cardId)
        {
            AcquireLock();
            try
            {
                return _CardDBManager.GetKey(page, cardId);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Adds or merges the entry for one card in ModifyCard's result, keyed by a UnifiedCardId
        /// built from page name and card id. On a repeated key, Data is replaced by the newest
        /// value and the type is appended, while page, hierarchy item and first flag stay from the
        /// first entry. A creation followed by a deletion of the same card leaves Types [Creation,
        /// Deletion] and Data null.
        /// </summary>
        private static void AddModificationResultEntry(Dictionary<UnifiedCardId, KeyValuePair<ModificationResultDataEntry, bool>> result, Page page, Data data, OfflineCardId cardId, bool first, CardModificationType type, ChangeLogHierarchyItem hierarchyItem)
        {
            var unifiedCardId = new UnifiedCardId(page.Name, cardId, null, true);
            if (result.ContainsKey(unifiedCardId))
            {
                var current = result[unifiedCardId];
                current.Key.Data = data;
                current.Key.Types.Add(type);
            }
            else
            {
                var entry = new ModificationResultDataEntry() { Data = data, Page = page, CardId = cardId, HierarchyItem = hierarchyItem };
                entry.Types.Add(type);
                result[unifiedCardId] = new KeyValuePair<ModificationResultDataEntry, bool>(entry, first);
            }
        }

        /// <summary>
        /// Applies a batch of change-log items to the card tables and writes matching change-log
        /// records, all under one hold of the lock and in list order. The result's Current is the
        /// entry from the first item that produced any entry, and every other entry goes into
        /// Others. Items that add no entry, such as OnOpen, OnClose and function calls without
        /// modified values, do not affect which entry is Current.
        /// </summary>
        public ModificationResultData ModifyCard(ChangeLogItems changeLogItems, DateTime creationTime, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            AcquireLock();
            try
            {
                var result = new Dictionary<UnifiedCardId, KeyValuePair<ModificationResultDataEntry, bool>>();
                // Only the first item that adds an entry is marked as first. The flag is cleared
                // once the result holds an entry.
                bool first = true;
                foreach (var item in changeLogItems.Items)
                {
                    // The page is looked up by name in the current session configuration. The same
                    // page object serves both the card write and the change-log write of this
                    // item.
                    var page = SessionManager.Instance.Configuration.GetPageByName(item.PageName);
                    if (item.Type == CLType.Creation)
                    {
                        ParentInfo parentInfo = null;
                        // Parent info is set only when the whole chain down to the parent's card
                        // id is present. Otherwise the card is created without a parent.
                        if (item.HierarchyItem != null && item.HierarchyItem.ParentHierarchy != null && item.HierarchyItem.ParentHierarchy.UnifiedCardId != null && item.HierarchyItem.ParentHierarchy.UnifiedCardId.CardId != null)
                        {
                            parentInfo = new ParentInfo(item.HierarchyItem.ParentHierarchy);
                        }
                        // The card also gets configured default values for fields the item leaves
                        // out, but the change log below records only the item's own modified
                        // values.
                        var modifiedValues = GetModifiedValuesWithDefaults(page, item.ModifiedValues.Cast<ChangeLogModifiedValue>());
                        var data = _CardDBManager.CreateCard(page, item.CardId, null, modifiedValues.Cast<ChangeLogModifiedValue>(), parentInfo);
                        AddModificationResultEntry(result, page, data, data.Items[0].OfflineCardId, first, CardModificationType.Creation, item.HierarchyItem);
                        _ChangeLogDbManager.CreateCard(page, data.Items[0].OfflineCardId, item.ModifiedValues.Cast<ChangeLogModifiedValue>().ToList<ChangeLogModifiedValue>(), item.HierarchyItem, creationTime, item.IsUploadNeeded, item.CardKey, item.GroupId, rfidGroupInfo, isInitiatedByOnClose);
                        // The new id goes to every non-creation item in the batch whose CardId is
                        // null. Because item.CardId is null here, the second half of the condition
                        // never matches, so no ids are compared. This is how an update or function
                        // call in the same batch reaches a card that had no id before creation.
                        if (item.CardId == null)
                            foreach (var nextItem in changeLogItems.Items.Where(i => i.Type != CLType.Creation && ((i.CardId == null && item.CardId == null) || (i.CardId != null && item.CardId != null && i.CardId.Value == item.CardId.Value))))
                            {
                                nextItem.CardId = data.Items[0].OfflineCardId;
                            }
                    }
                    else if (item.Type == CLType.Update)
                    {
                        var data = _CardDBManager.UpdateCard(page, item.CardId, item.ModifiedValues.Cast<ChangeLogModifiedValue>());
                        AddModificationResultEntry(result, page, data, item.CardId, first, CardModificationType.Update, item.HierarchyItem);
						// The upload flag here is whether ModifiedValuesForUpload has any entry,
						// not IsUploadNeeded as in the other branches.
						_ChangeLogDbManager.UpdateCard(page, item.CardId, item.ModifiedValues.Cast<ChangeLogModifiedValue>().ToList<ChangeLogModifiedValue>(), item.HierarchyItem, creationTime, (item.ModifiedValuesForUpload.Count() > 0), item.CardKey, item.GroupId, rfidGroupInfo, isInitiatedByOnClose);
                    }
                    else if (item.Type == CLType.Deletion)
                    {
                        // A deletion records a result entry with null Data, writes the change log
                        // and only then marks the card for delete. The card is not removed here.
                        AddModificationResultEntry(result, page, null, item.CardId, first, CardModificationType.Deletion, item.HierarchyItem);
                        _ChangeLogDbManager.DeleteCard(page, item.CardId, item.HierarchyItem, creationTime, item.IsUploadNeeded, item.CardKey, item.GroupId, rfidGroupInfo, isInitiatedByOnClose);
                        _CardDBManager.MarkCardForDelete(page, item.CardId);
                    }
                    else if (item.Type == CLType.FunctionCall)
                    {
                        // A function call updates the card only when it carries modified values.
                        // Without them it adds no result entry.
                        if (item.ModifiedValues.Count > 0)
                        {
                            var data = _CardDBManager.UpdateCard(page, item.CardId, item.ModifiedValues.Cast<ChangeLogModifiedValue>());
                            AddModificationResultEntry(result, page, data, item.CardId, first, CardModificationType.Update, item.HierarchyItem);
                        }
                        if (item.IsUploadNeeded)
                        {
                            // Function values come first, flagged true, then each modified value
                            // whose field is not already a function value, flagged false. For
                            // example, function values {A} and modified values {A, B} give [(A,
                            // true), (B, false)], so the function's own A wins.
                            var modifiedValues = new List<KeyValuePair<ChangeLogModifiedValue, bool>>();
                            foreach (var functionValue in item.FunctionValues)
                                modifiedValues.Add(new KeyValuePair<ChangeLogModifiedValue, bool>(functionValue, true));

                            foreach (var modifiedValue in item.ModifiedValues)
                            {
                                if (!item.FunctionValues.Any(fv => fv.FieldName == modifiedValue.FieldName))
                                    modifiedValues.Add(new KeyValuePair<ChangeLogModifiedValue, bool>(modifiedValue, false));
                            }

                            _ChangeLogDbManager.CallFunction(page, item.FunctionField, item.FunctionFieldCaption, item.CardId, item.HierarchyItem, item.ChildHierarchyItem, modifiedValues, creationTime, true,
                                item.CardKey, item.GroupId, item.Type, item.GPSPosition, rfidGroupInfo, isInitiatedByOnClose);
                        }
                    }
                    else if (item.Type == CLType.OnOpen || item.Type == CLType.OnClose)
                    {
                        // OnOpen and OnClose only write a change log record, with no values and no
                        // GPS position, and only when upload is needed. The card is not touched.
                        if (item.IsUploadNeeded)
                        {
                            var modifiedValues = new List<KeyValuePair<ChangeLogModifiedValue, bool>>();
                            _ChangeLogDbManager.CallFunction(page, item.FunctionField, item.FunctionFieldCaption, item.CardId, item.HierarchyItem, item.ChildHierarchyItem, modifiedValues, creationTime, true,
                            item.CardKey, item.GroupId, item.Type, null, rfidGroupInfo, isInitiatedByOnClose);
                        }
                    }
                    if (result.Count > 0)
                        first = false;
                }

                var resultData = new ModificationResultData();
                // An empty result returns a ModificationResultData with no Current set.
                if (result.Count == 0)
                    return resultData;

                // This cannot miss. The first entry ever added was added while first was still
                // true, and merging never changes that flag.
                var firstOne = result.First(d => d.Value.Value);
                resultData.Current = firstOne.Value.Key;
                foreach (var nextPage in result.Where(d => !d.Value.Value))
                    resultData.Others.Add(nextPage.Value.Key);

                return resultData;
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Returns the modified values followed by one default for each field in CardCreator's
        /// default set that no modified value names. For example, defaults {Status: Open, Type: A}
        /// with modified {Status: Closed} give [Status=Closed, Type=A]. modifiedValues is
        /// enumerated once per default, so it must be safe to enumerate repeatedly.
        /// </summary>
        private IList<ChangeLogModifiedValue> GetModifiedValuesWithDefaults(Page page, IEnumerable<ChangeLogModifiedValue> modifiedValues)
        {
            var defaultValues = CardCreator.CollectDefaultValues(page);
            var result = new List<ChangeLogModifiedValue>(modifiedValues);
            foreach (var defaultValue in defaultValues)
            {
                bool hasModification = false;
                foreach (var modification in modifiedValues)
                {
                    if (modification.FieldName == defaultValue.Key)
                    {
                        hasModification = true;
                        break;
                    }
                }
                if (!hasModification)
                {
                    result.Add(new ChangeLogModifiedValue { FieldName = defaultValue.Key, NewValue = defaultValue.Value });
                }
            }
            return result;
        }

        /// <summary>
        /// Applies one stored change-log item to this database's card tables. The item type picks
        /// the branch, and a creation that has already been applied falls through to the update
        /// branch instead of creating the card again.
        /// </summary>
        public virtual void ReplayChangeLog(ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem, bool isAlreadyCreated, IDatabaseManager activeLiveDbManager)
        {
            Trace.LogInfo("DataBaseManagerBase::ReplayChangeLog: called, DBType = {0}", _DbTypePostFix);
            var page = SessionManager.Instance.Configuration.GetPageByName(changeLogItem.PageName);
            if (changeLogItem.Type == CLType.Creation && !isAlreadyCreated)
            {
                var lastCardId = GetLastCardId(page);
                ParentInfo parentInfo = null;
                if (hierarchyItem != null && hierarchyItem.ParentHierarchy != null && hierarchyItem.ParentHierarchy.UnifiedCardId != null && hierarchyItem.ParentHierarchy.UnifiedCardId.CardId != null)
                {
                    parentInfo = new ParentInfo(hierarchyItem.ParentHierarchy);
                }
                var modifiedValues = GetModifiedValuesWithDefaults(page, changeLogItem.ModifiedValues);
                _CardDBManager.CreateCardWithoutReturn(page, changeLogItem.CardId, changeLogItem.CardKey, modifiedValues, parentInfo);
                // Keeps the last card id at the highest id replayed. With last id 10, replaying 12
                // sets 12, while replaying 8 leaves 10. The last id is read before the card is
                // created.
                if (changeLogItem.CardId.Value > lastCardId.Value)
                    _CardDBManager.SetLastCardId(page, changeLogItem.CardId);
                Trace.LogInfo("DataBaseManagerBase::ReplayChangeLog: card created");
            }
            else if (changeLogItem.Type == CLType.Update
                || changeLogItem.Type == CLType.FunctionCall
                || changeLogItem.Type == CLType.BlobUpload
                || changeLogItem.Type == CLType.BlobDeletion
                || changeLogItem.Type == CLType.OnOpen
                || changeLogItem.Type == CLType.OnClose
                || isAlreadyCreated)
            {
                // The card is read before the update and includes cards marked for delete, so
                // card.Key still holds the earlier key and is passed below as the old key.
                var card = GetCard(page, changeLogItem.CardId, false).CreateCard(page, page);
                if (changeLogItem.ModifiedValues.Count() > 0)
                {
                    _CardDBManager.UpdateCardWithoutReturn(page, changeLogItem.CardId, changeLogItem.ModifiedValues);
                }
 
                if (!string.IsNullOrEmpty(changeLogItem.CardKey))
                {
                    // Runs only when the item carries a key. It replaces the card's key and passes
                    // the change on to other offline pages of the same table. For OData the row
                    // version is taken from the new key; otherwise null is passed.
                    UpdateKeyToCard(card.Page, card.OfflineCardId, changeLogItem.CardKey, NAVKeyHelper.IsOData? NAVKeyHelper.GetVersionFromKey(changeLogItem.CardKey) : (ulong?)null, card.Key, SessionManager.Instance.Configuration);
                }
                Trace.LogInfo("DataBaseManagerBase::ReplayChangeLog: card updated");
            }
            else if (changeLogItem.Type == CLType.Deletion)
            {
                // The card is loaded through a CardDownloader before it is marked for delete.
                // Marking leaves the card in the table.
                var downloader = new CardDownloader();
                downloader.Load(new CardLoadParam(page, changeLogItem.CardId));
                _CardDBManager.MarkCardForDelete(page, changeLogItem.CardId);
                Trace.LogInfo("DataBaseManagerBase::ReplayChangeLog: card deleted");
            }
        }

        public Data UpdateCard(Page page, OfflineCardId cardId, IEnumerable<ChangeLogModifiedValue> modifications)
        {
            AcquireLock();
            try
            {
                return _CardDBManager.UpdateCard(page, cardId, modifications);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void UpdateCard(Card.Card serverCard, VisibleChangeLogItem changeLogItem)
        {
            UpdateCard(serverCard, changeLogItem.CardId);
        }

        /// <summary>
        /// Writes the server card's column values and key onto the local card with the given id,
        /// holding the lock for the whole write.
        /// </summary>
        public void UpdateCard(Card.Card serverCard, OfflineCardId cardId)
        {
            AcquireLock();
            try
            {
                var modifications = GetModifiedValuesFromCard(serverCard);
                _CardDBManager.UpdateCardWithoutReturn(serverCard.Page, cardId, serverCard.Key, null, modifications);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Creates the local card from a server card, using the change log item's card id. Parent
        /// info comes from the parent of changeLogItem.ParentHierarchy and is used only when that
        /// parent carries a card id.
        /// </summary>
        public void CreateCard(Card.Card serverCard, VisibleChangeLogItem changeLogItem)
        {
            AcquireLock();
            try
            {
                ParentInfo parentInfo = null;
                if (changeLogItem.ParentHierarchy != null && changeLogItem.ParentHierarchy.ParentHierarchy != null && changeLogItem.ParentHierarchy.ParentHierarchy.UnifiedCardId != null && changeLogItem.ParentHierarchy.ParentHierarchy.UnifiedCardId.CardId != null)
                {
                    parentInfo = new ParentInfo(changeLogItem.ParentHierarchy.ParentHierarchy);
                }
                var modifications = GetModifiedValuesFromCard(serverCard);
                _CardDBManager.CreateCard(serverCard.Page, changeLogItem.CardId, serverCard.Key, modifications, parentInfo);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Keeps only the fields that SQLScriptGeneratorBase counts as table columns, each with its
        /// real modified value. The list is built at once, so later changes to the card do not
        /// alter it.
        /// </summary>
        private static IEnumerable<ChangeLogModifiedValue> GetModifiedValuesFromCard(Card.Card card)
        {
            return card.Items.Where(item => SQLScriptGeneratorBase.IsColumnField(item.Field)).
                                                       Select(item => new ChangeLogModifiedValue { FieldName = item.Field.Name, NewValue = item.ValueModified.GetReal() }).ToList<ChangeLogModifiedValue>();
        }

        /// <summary>
        /// Updates the card's keys. When an old key is known, it also tries to move the key on
        /// other offline pages of the same table and records per page, in shortKeysByPages, which
        /// unique ids have been handled. The caller owns that dictionary across calls, and this
        /// method adds a page entry when one is missing.
        /// </summary>
        public void UpdateKeysToCard(Page page, OfflineCardId cardId, string key, ulong? rowVersion, string oldKey, IList<FilterCriteria> keyCriterias, Configuration config, 
            Dictionary<string, Dictionary<string, bool>> shortKeysByPages)
        {
            Trace.LogInfo("UpdateKeysToCard: page = {0}, key = {1}", page.Name, key);
            AcquireLock();
            try
            {
                UpdateKeysToCardReal(page, cardId, key, rowVersion, keyCriterias);
                if (string.IsNullOrEmpty(oldKey))
                    return;

                // Both keys are reduced to unique ids, and cards on the other pages are matched by
                // the old id.
                var short1 = NAVKeyHelper.GetUniqueIdFromKey(oldKey);
                var short2 = NAVKeyHelper.GetUniqueIdFromKey(key);

                foreach (var p in config.GetOtherOfflinePagesByTableNo(page))
               {
                   Dictionary<string, bool> d;
                   if (!shortKeysByPages.TryGetValue(p.Name, out d))
                   {
                       d = shortKeysByPages[p.Name] = new Dictionary<string, bool>();
                   }
                   // A page is updated only when the old id is not yet in its set. A successful
                   // update removes the new id from the set. A failed one records the new id as
                   // false, so a later call whose old key is this new key skips that page.
                   if (!d.ContainsKey(short1))
                   {
                       if (_CardDBManager.UpdateKeyToCard(p, key, rowVersion, short1))
                       {
                           d.Remove(short2);
                       } 
                       else
                           d[short2] = false;
                   }
            }
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Sets the key on the card itself. When oldKey is not empty, it also passes the new key
        /// with the old key's unique id to each other offline page of the same table.
        /// </summary>
        public void UpdateKeyToCard(Page page, OfflineCardId cardId, string key, ulong? rowVersion, string oldKey, Configuration config)
        {
            Trace.LogInfo("UpdateKeyToCard: page = {0}, key = {1}", page.Name, key);
            AcquireLock();
            try
            {
                _CardDBManager.UpdateKeyToCard(page, cardId, key, rowVersion);
                if (string.IsNullOrEmpty(oldKey))
                    return;
                foreach (var p in config.GetOtherOfflinePagesByTableNo(page))
                {
                    _CardDBManager.UpdateKeyToCard(p, key, rowVersion, NAVKeyHelper.GetUniqueIdFromKey(oldKey));
                }
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void UpdateKeyToCard(Page page, OfflineCardId cardId, string key, ulong? rowVersion)
        {
            Trace.LogInfo("UpdateKeyToCard: page = {0}, key = {1}", page.Name, key);
            AcquireLock();
            try
            {
                _CardDBManager.UpdateKeyToCard(page, cardId, key, rowVersion);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void UpdateKeysToCard(Page page, OfflineCardId cardId, string key, ulong? rowVersion, IList<FilterCriteria> keyCriterias)
        {
            Trace.LogInfo("UpdateKeysToCard: page = {0}, key = {1}", page.Name, key);
            AcquireLock();
            try
            {
                UpdateKeysToCardReal(page, cardId, key, rowVersion, keyCriterias);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Must run with the lock held. It reads the card among those not marked for delete and
        /// tells the manager, through data.Items.Count &gt; 0, whether the card was found.
        /// </summary>
        private void UpdateKeysToCardReal(Page page, OfflineCardId cardId, string key, ulong? rowVersion, IList<FilterCriteria> keyCriterias)
        {
            var data = _CardDBManager.GetCard(page, cardId, true);
            _CardDBManager.UpdateKeysToCard(page, cardId, key, rowVersion, keyCriterias, data.Items.Count > 0);
        }

        /// <summary>
        /// Deletes each listed card by its key values, paired with page.KeyFields by position. For
        /// example, key fields [No., Line No.] with Keys [1000, 2] give criteria No.=1000 and Line
        /// No.=2. Each entry's Keys must hold a value for every key field, in the same order. No
        /// lock or transaction is taken here.
        /// </summary>
        public void DeleteCards(Page page, IList<DeletedCard> deletedCards)
        {
            foreach (var deletedCard in deletedCards)
            {
                var criterias = new List<FilterCriteria>();
                int i = 0;
                foreach (var field in page.KeyFields)
                {
                    criterias.Add(new FilterCriteria(field, Card.FieldValues.FieldValueFactory.CreateWithRealValue(field, deletedCard.Keys[i])));
                    ++i;
                }
                _CardDBManager.DeleteCard(page, criterias);
            }
        }

        public void DeleteCards(Page page)
        {
            _CardDBManager.DeleteAll(page);
        }

        public void DeleteCard(Page page, OfflineCardId cardId)
        {
            _CardDBManager.DeleteCard(page, cardId);
        }

        public bool AnyCardExists(Page page)
        {
            return !_CardDBManager.IsEmpty(page);
        }

        public void MarkAllCardForDelete(Page page)
        {
            _CardDBManager.MarkAllForDelete(page);
        }

        public void UnmarkCardForDelete(Page page, DataItem dataItem)
        {
            _CardDBManager.UnmarkCardForDelete(page, dataItem);
        }

        public void UnmarkCardForDelete(Page page, OfflineCardId cardId)
        {
            _CardDBManager.UnmarkCardForDelete(page, cardId);
        }

        public void MarkCardForDelete(Page page, OfflineCardId cardId)
        {
            _CardDBManager.MarkCardForDelete(page, cardId);
        }

        public Data GetData(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, bool forListItem, int limit, IList<ListItem> keys, bool onlineOnly)
        {
            AcquireLock();
            try
            {
                // The sort key string is built within the same hold of the lock, so the user key
                // selection and the data are read together.
                var aldeLinKeys = GetAldeLinKeys(page, keys);
                return _CardDBManager.GetData(page, predefinedFilters, configuredFilters, forListItem, limit, aldeLinKeys, onlineOnly);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public Data GetData(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, ParentInfo parentInfo, int limit, IList<ListItem> keys, bool onlineOnly)
        {
            AcquireLock();
            try
            {
                var aldeLinKeys = GetAldeLinKeys(page, keys);
                return _CardDBManager.GetData(page, predefinedFilters, configuredFilters, parentInfo, limit, aldeLinKeys, onlineOnly);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public Data GetData(Page page, OfflineCardId minCardId, int limit)
        {
            AcquireLock();
            try
            {
                return _CardDBManager.GetData(page, minCardId, limit);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public Data GetDataMarkedForDelete(Page page)
        {
            return _CardDBManager.GetDataMarkedForDelete(page);
        }

        public Data GetDataByKeys(Page page, DataItem dataItem)
        {
            return _CardDBManager.GetDataByKeys(page, dataItem);
        }

        public ChangeLogItem GetChangeLogItem(int changeLogId, bool withModifiedValues)
        {
            AcquireLock();
            try
            {
                return _ChangeLogDbManager.GetChangeLogItem(changeLogId, withModifiedValues);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public IList<ChangeLogItem> GetChangeLogItems(string pageName, OfflineCardId cardId, UploadNeededType uploadNeededType, bool withModifiedValues)
        {
            AcquireLock();
            try
            {
                return _ChangeLogDbManager.GetChangeLogItems(pageName, cardId, uploadNeededType, withModifiedValues);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public IList<ChangeLogItem> GetChangeLogItems(UploadNeededType uploadNeededType, bool withModifiedValues)
        {
            AcquireLock();
            try
            {
                return _ChangeLogDbManager.GetChangeLogItems(uploadNeededType, withModifiedValues);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Each entry's parent hierarchy chain gets its offline flags refreshed from the current
        /// configuration before the list is returned.
        /// </summary>
        public IList<ChangeLogItemWithHierarchies> GetChangeLogItemsWithHierarchies(ulong modifiedTime, bool newerThanModifiedTime)
        {
            AcquireLock();
            try
            {
                var changeLogEntries = _ChangeLogDbManager.GetChangeLogItemsWithHierarchies(modifiedTime, newerThanModifiedTime);
                foreach (var entry in changeLogEntries)
                {
                    FillUnifiedCardIdOfHierarchyItem(entry.ParentHierachyItem);
                }
                return changeLogEntries;
            }
            finally
            {
                ReleaseLock();
            }
        }

        public IList<ChangeLogItemWithHierarchies> GetChangeLogItemsWithHierarchies(UploadNeededType uploadNeededType)
        {
            AcquireLock();
            try
            {
                var changeLogEntries = _ChangeLogDbManager.GetChangeLogItemsWithHierarchies(uploadNeededType);
                foreach (var entry in changeLogEntries)
                {
                    FillUnifiedCardIdOfHierarchyItem(entry.ParentHierachyItem);
                }
                return changeLogEntries;
            }
            finally
            {
                ReleaseLock();
            }
        }

        public ChangeLogHierarchyItem GetHierarchyItems(int hierachyItemId)
        {
            AcquireLock();
            try 
            { 
                var hierarchyItem = _ChangeLogDbManager.GetHierarchyItems(hierachyItemId);
                FillUnifiedCardIdOfHierarchyItem(hierarchyItem);
                return hierarchyItem;
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Rebuilds each UnifiedCardId in the chain with its offline flag taken from the current
        /// configuration, walking up ParentHierarchy until it reaches null. An item without a
        /// UnifiedCardId is kept as it is, but its parents are still processed.
        /// </summary>
        private static void FillUnifiedCardIdOfHierarchyItem(ChangeLogHierarchyItem hierarchyItem)
        {
            if (hierarchyItem == null)
                return;
            if (hierarchyItem.UnifiedCardId != null)
            {
                hierarchyItem.UnifiedCardId = new UnifiedCardId(hierarchyItem.UnifiedCardId.PageName,
                        hierarchyItem.UnifiedCardId.CardId,
                        hierarchyItem.UnifiedCardId.Key,
                        SessionManager.Instance.Configuration.GetPageByName(hierarchyItem.UnifiedCardId.PageName).IsOffline);
            }
            FillUnifiedCardIdOfHierarchyItem(hierarchyItem.ParentHierarchy);
        }

        public void ModifyChangeLogState(int changeLogId, CLStatus status)
        {
            AcquireLock();
            try
            {
                _ChangeLogDbManager.ModifyChangeLogState(changeLogId, status);
            }
            finally
            {
                ReleaseLock();
            }            
            Trace.LogDebug(string.Format("[::] Change log (state modified): Id = {0}, status = {1}", changeLogId, status));
        }

        public void ModifyChangeLogState(int changeLogId, CLStatus status, CLErrorType errorType, string errorText, string cardKey)
        {
            AcquireLock();
            try
            {
                _ChangeLogDbManager.ModifyChangeLogState(changeLogId, status, errorType, errorText, cardKey);
            }
            finally
            {
                ReleaseLock();
            }
            Trace.LogDebug(string.Format("[::] Change log (state modified): Id = {0}, status = {1}, errorType = {2}, errorText = {3}, cardKey = {4}", changeLogId, status, errorType, errorText, cardKey));
        }

        public void ModifyChangesLogStateToDismissed()
        {
            RunInTransaction(() =>
            {
                _ChangeLogDbManager.ModifyChangesLogStateToDismissed();
            });
        }

        /// <summary>
        /// An empty list returns before any lock or transaction. Otherwise all values are updated
        /// in one transaction, and each one is traced.
        /// </summary>
        public void UpdateChangeLogModifiedValues(int changeLogId, IList<ChangeLogModifiedValue> modifiedValues)
        {
            if (modifiedValues.Count == 0)
                return;

            RunInTransaction(() =>
                {
                    foreach (var modifiedValue in modifiedValues)
                    {
                        _ChangeLogDbManager.UpdateModifiedValue(changeLogId, modifiedValue);
                        Trace.LogDebug(string.Format("[::] Change log (update modified value): Id = {0}, field = {1}, new value = {2}", changeLogId, modifiedValue.FieldName, modifiedValue.NewValue));
                    }
                });
        }

        /// <summary>
        /// Values get consecutive order numbers starting at startOrder, so startOrder 5 with three
        /// values gives 5, 6 and 7. An empty list does nothing.
        /// </summary>
        public void InsertChangeLogModifiedValues(int changeLogId, IList<ChangeLogModifiedValue> modifiedValues, int startOrder)
        {
            if (modifiedValues.Count == 0)
                return;

            RunInTransaction(() =>
            {
                foreach (var modifiedValue in modifiedValues)
                {
                    _ChangeLogDbManager.InsertModifiedValue(changeLogId, modifiedValue, startOrder++);
                }
            });
        }

        public void SetChangeLogKeyAndParentKey(int changeLogId, string key, string parentKey)
        {
            _ChangeLogDbManager.SetChangeLogKeyAndParentKey(changeLogId, key, parentKey);
            Trace.LogDebug(string.Format("[::] Change log (set key): Id = {0}, key = {1}, parentKey = {2}", changeLogId, key, parentKey));
        }

        public void SetChangeLogsKey(string currentKey, string newKey, CLStatus[] statuses, bool isParentKey)
        {
            _ChangeLogDbManager.SetChangeLogsKey(currentKey, newKey, statuses, isParentKey);
        }

        public void SetChangeLogsKey(OfflineCardId cardId, string pageName, string newKey, CLStatus[] statuses, bool isParentKey)
        {
            _ChangeLogDbManager.SetChangeLogsKey(cardId, pageName, newKey, statuses, isParentKey);
        }

        /// <summary>
        /// Records a blob upload in one transaction. If the page has a blob size field, it is set
        /// to blobSize on the card, and the change log record is written with those values, a fresh
        /// Guid and upload needed set. The outer lock and the lock inside RunInTransaction are the
        /// same reentrant lock.
        /// </summary>
        public int UploadBlob(Page page, Field field, string caption, OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, ulong blobSize, string key, 
            GPSTrackingPosition gps)
        {
            AcquireLock();
            try
            {
                int changeLogId = -1;
                RunInTransaction(() =>
                {
                    IList<ChangeLogModifiedValue> modifiedValues = SetFileSize(page, field, cardId, blobSize);
                    changeLogId = _ChangeLogDbManager.UploadBlob(page, field, caption, cardId, hierarchyItem, DatabaseManagerUtils.CreateChangeLogCreationTime(), true, key, 
                        modifiedValues,Guid.NewGuid(), gps, null);
                });
            return changeLogId;
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Follows the same flow as UploadBlob, with size 0, an empty Guid and no GPS position.
        /// </summary>
        public int DeleteBlob(Page page, Field field, string caption, OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, string key, GPSTrackingPosition gps)
        {
            AcquireLock();
            try
            {
                int changeLogId = -1;
                RunInTransaction(() =>
                {
                    IList<ChangeLogModifiedValue> modifiedValues = SetFileSize(page, field, cardId, 0);
                    changeLogId = _ChangeLogDbManager.DeleteBlob(page, field, caption, cardId, hierarchyItem, DatabaseManagerUtils.CreateChangeLogCreationTime(), true, key, 
                        modifiedValues, Guid.Empty, null, null);
                });
                return changeLogId;
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void AddRefreshListToChangeLog(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, 
            Page initiatorCardPage, OfflineCardId initiatorCardId, ChangeLogHierarchyItem hierarchyItem)
        {
            AcquireLock();
            try
            {
                _ChangeLogDbManager.RefreshList(page, predefinedFilters, configuredFilters, initiatorCardPage, initiatorCardId, hierarchyItem, 
                DatabaseManagerUtils.CreateChangeLogCreationTime(), Guid.Empty, null, false);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void AddRefreshCardToChangeLog(Page page, OfflineCardId cardId, Page initiatorCardPage, OfflineCardId initiatorCardId, ChangeLogHierarchyItem hierarchyItem)
        {
            AcquireLock();
            try
            {
                _ChangeLogDbManager.RefreshCard(page, cardId, initiatorCardPage, initiatorCardId, hierarchyItem, DatabaseManagerUtils.CreateChangeLogCreationTime(), Guid.Empty, null, false);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// An empty list does nothing. Otherwise every filter is updated within one transaction.
        /// </summary>
        public void UpdateChangeLogListRefreshFilters(int changeLogId, IList<FilterCriteria> modifiedFilters)
        {
            if (modifiedFilters.Count == 0)
                return;

            RunInTransaction(() =>
               {
                   foreach (var modifiedFilter in modifiedFilters)
                   {
                       _ChangeLogDbManager.UpdateListRefreshFilter(changeLogId, modifiedFilter);
                   }

               });
        }

        /// <summary>
        /// Looks up the size field tied to the blob field. Without one, nothing is written and an
        /// empty array is returned. Otherwise the card's size field is set, and the same one-value
        /// list is returned for the change log.
        /// </summary>
        private IList<ChangeLogModifiedValue> SetFileSize(Page page, Field field, OfflineCardId cardId, ulong size)
        {
            var sizeField = page.GetBlobSizeField(field);
            if (sizeField == null)
                return new ChangeLogModifiedValue[] { };

            var modifiedValues = new List<ChangeLogModifiedValue>();
            // The size is written as a decimal string, so 2048 becomes "2048".
            modifiedValues.Add(new ChangeLogModifiedValue() { FieldName = sizeField.Name, NewValue = string.Empty + size });

            _CardDBManager.UpdateCard(page, cardId, modifiedValues);

            return modifiedValues;
        }

        /// <summary>
        /// Holds the lock and runs a transaction. Because the lock is reentrant, RunInTransaction
        /// can take it again on this thread.
        /// </summary>
        public void DeleteChangeLogItem(ChangeLogItem changeLogItem)
        {
            AcquireLock();
            try
            {
                RunInTransaction(() => { _ChangeLogDbManager.DeleteChangeLogItem(changeLogItem); });
            }
            finally
            {
                ReleaseLock();
            }
        }

        public bool ArePendingOfflineChanges()
        {
            AcquireLock();
            try
            {
                return _ChangeLogDbManager.ArePendingOfflineChanges();
            }
            finally
            {
                ReleaseLock();
            }
        }

        public ChangeLogItem GetErrorOrWarningChangeLog()
        {
            AcquireLock();
            try
            {
                return _ChangeLogDbManager.GetErrorOrWarningChangeLog();
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void InsertChangeLog(ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem)
        {
            _ChangeLogDbManager.InsertChangeLog(changeLogItem, hierarchyItem);
        }

        public void InsertChangeLogs(IList<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>> changeLogInfos)
        {
            _ChangeLogDbManager.InsertChangeLogs(changeLogInfos);
        }

        public void UpdateChangeLog(ChangeLogItem changeLogItem)
        {
            _ChangeLogDbManager.UpdateChangeLog(changeLogItem);
        }

        public IDictionary<string, int> GetLastChangeLogIds()
        {
            return _ChangeLogDbManager.GetLastChangeLogIds();
        }

        public void SetLastChangeLogIds(IDictionary<string, int> lastChangeLogIds)
        {
            _ChangeLogDbManager.SetLastChangeLogIds(lastChangeLogIds);
        }

        public string LoadSetting(string name)
        {
            AcquireLock();
            try
            {
                return _SettingDBManager.LoadSetting(name);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void SaveSetting(string name, string value)
        {
            AcquireLock();
            try
            {
                _SettingDBManager.SaveSetting(name, value);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// The per-page last-modified time is stored under the name from GetLastModifiedPageId.
        /// This method and the next call the setting manager without taking the lock.
        /// </summary>
        public DateTime LoadSettingPageLastModified(Page page)
        {
            return _SettingDBManager.LoadSettingDateTime(GetLastModifiedPageId(page));
        }

        public void SaveSettingPageLastModified(Page page, DateTime value)
        {
            _SettingDBManager.SaveSetting(GetLastModifiedPageId(page), value);
        }

        private void ClearSetting(string name)
        {
            AcquireLock();
            try
            {
                _SettingDBManager.ClearSetting(name);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void SaveSetting(string name, DateTime value)
        {
            AcquireLock();
            try
            {
                _SettingDBManager.SaveSetting(name, value);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void SaveSetting(string name, int value)
        {
            AcquireLock();
            try
            {
                _SettingDBManager.SaveSetting(name, value);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void SaveSetting(string name, ulong value)
        {
            AcquireLock();
            try
            {
                _SettingDBManager.SaveSetting(name, value);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void SaveSetting(string name, bool value)
        {
            AcquireLock();
            try
            {
                _SettingDBManager.SaveSetting(name, value);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public int LoadSettingInt(string name)
        {
            AcquireLock();
            try
            {
                return _SettingDBManager.LoadSettingInt(name);
            }
            finally
            {
                ReleaseLock();
            }

        }
        public int LoadSettingInt(string name, int defaultValue)
        {
            AcquireLock();
            try
            {
                return _SettingDBManager.LoadSettingInt(name, defaultValue);
            }
            finally
            {
                ReleaseLock();
            }

        }
        public ulong LoadSettingULong(string name)
        {
            AcquireLock();
            try
            {
                return _SettingDBManager.LoadSettingULong(name);
            }
            finally
            {
                ReleaseLock();
            }

        }

        public bool LoadSettingBool(string name)
        {
            AcquireLock();
            try
            {
                return _SettingDBManager.LoadSettingBool(name);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public DateTime LoadSettingDateTime(string name)
        {
            AcquireLock();
            try
            {
                return _SettingDBManager.LoadSettingDateTime(name);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Builds the setting name for a page's last sync time: page Customer gives
        /// SETTINGS_LASTSYNCDATA_Customer.
        /// </summary>
        protected string GetLastModifiedPageId(Page page)
        {
            return "SETTINGS_LASTSYNCDATA_" + page.Name;
        }

        /// <summary>
        /// Replaces all stored selections and resets the whole cache, so every customer's entries
        /// are read again from the database.
        /// </summary>
        public void InsertUserKeySelections(IList<UserKeySelection> userKeySelections)
        {
            AcquireLock();
            try
            {
                _UserKeySelectionDBManager.DeleteAll();
                _UserKeySelectionDBManager.Insert(userKeySelections);
                _UserKeySelectionCache = new Dictionary<string, Dictionary<int, UserKeySelection>>();
        }
            finally
            {
                ReleaseLock();
            }
        }

        public IList<UserKeySelection> GetUserKeySelections(bool filterWithNo)
        {
            AcquireLock();
            try
            {
                if (filterWithNo)
                    return _UserKeySelectionDBManager.Get(MNPlatform.Inst.PlatformBehavior.PortalOwnFieldValue, CustomerNoFiltering.Filter);
                return _UserKeySelectionDBManager.Get(null, CustomerNoFiltering.Set);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Returns the selection for a page and caches it per customer number. Defaults are cached
        /// as well, so later database changes appear only after the cache entry is updated or
        /// reset.
        /// </summary>
        public UserKeySelection GetUserKeySelection(Page page)
        {
            AcquireLock();
            try
            {
                var customerNo = MNPlatform.Inst.PlatformBehavior.PortalOwnFieldValue;
                UserKeySelection result;
                var userKeySelectionsCacheByCustomer = GetUserKeySelectionsCacheByCustomer(customerNo);

                // With no customer number, the order is the cache, then the general database
                // entry, then a default.
                if (string.IsNullOrEmpty(customerNo))
                {
                    userKeySelectionsCacheByCustomer.TryGetValue(page.ObjectID, out result);
                    if (result != null)
                        return result;
                    result = _UserKeySelectionDBManager.Get(page, null);
                    if (result == null)
                    {
                        result = CreatedDefaultUserKeySelection(page);
                    }
                    userKeySelectionsCacheByCustomer[page.ObjectID] = result;
                    return result;
                }

                userKeySelectionsCacheByCustomer.TryGetValue(page.ObjectID, out result);
                if (result != null)
                    return result;

                // With a customer number, that customer's entry is tried first, then the general
                // entry, then a default.
                result = _UserKeySelectionDBManager.Get(page, customerNo);
                if (result == null)
                {
                    result = _UserKeySelectionDBManager.Get(page, null);
                    if (result == null)
                        result = CreatedDefaultUserKeySelection(page);
                }
                userKeySelectionsCacheByCustomer[page.ObjectID] = result;
                return result;
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Returns the cache bucket for a customer and creates and stores an empty one when it is
        /// missing. Null and empty customer numbers share the bucket under the empty string.
        /// </summary>
        private Dictionary<int, UserKeySelection> GetUserKeySelectionsCacheByCustomer(string customerNo)
        {
            Dictionary<int, UserKeySelection> userKeySelectionsCacheByCustomer;
            var customerNoOrEmpty = customerNo ?? string.Empty;
            _UserKeySelectionCache.TryGetValue(customerNoOrEmpty, out userKeySelectionsCacheByCustomer);
            if (userKeySelectionsCacheByCustomer == null)
            {
                userKeySelectionsCacheByCustomer = new Dictionary<int, UserKeySelection>();
                _UserKeySelectionCache[customerNoOrEmpty] = userKeySelectionsCacheByCustomer;
            }
            return userKeySelectionsCacheByCustomer;
        }

        /// <summary>
        /// The default uses the page's own default key number and direction. It is not stored in
        /// the database.
        /// </summary>
        private static UserKeySelection CreatedDefaultUserKeySelection(Page page)
        {
            return new UserKeySelection() { PageNo = page.ObjectID, Ascending = page.DefaultKeyAscending, KeyNo = page.DefaultKeyNo };
        }

        public IList<UserKeySelection> GetModifiedUserKeySelections()
        {
            AcquireLock();
            try
            {
                return _UserKeySelectionDBManager.GetModified();
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// A selection without a customer number gets the current portal value before saving. The
        /// cache bucket of the customer it was saved under is then updated.
        /// </summary>
        public void UpdateUserKeySelection(UserKeySelection userKeySelection)
        {
            AcquireLock();
            try
            {
                string customerNo;
                if (string.IsNullOrEmpty(userKeySelection.CustomerNo))
                {
                    customerNo = MNPlatform.Inst.PlatformBehavior.PortalOwnFieldValue;
                    userKeySelection.CustomerNo = customerNo;
                }
                else
                    customerNo = userKeySelection.CustomerNo;
                _UserKeySelectionDBManager.Update(userKeySelection);
                GetUserKeySelectionsCacheByCustomer(customerNo)[userKeySelection.PageNo] = userKeySelection;
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// The customer number is always overwritten with the current portal value, even when the
        /// selection already had one.
        /// </summary>
        public void CreateUserKeySelection(UserKeySelection userKeySelection)
        {
            AcquireLock();
            try
            {
                var customerNo = MNPlatform.Inst.PlatformBehavior.PortalOwnFieldValue;
                userKeySelection.CustomerNo = customerNo;
                _UserKeySelectionDBManager.Insert(new List<UserKeySelection>(){userKeySelection});
                GetUserKeySelectionsCacheByCustomer(customerNo)[userKeySelection.PageNo] = userKeySelection;
            }
            finally
            {
                ReleaseLock();
            }
        }        

        public Dictionary<string, string> GetUserInfo()
        {
            AcquireLock();
            try
            {
                return _UserInfoDBManager.Get();
            }
            finally
            {
                ReleaseLock();
            }
        }

		public void InsertExchangeRates(Dictionary<string, double> exchangeRates)
		{
            _ExchangeRateDBManager.InsertExchangeRates(exchangeRates);
        }

        public double? GetExchangeRate(string code)
        {
            AcquireLock();
            try
            {
                return _ExchangeRateDBManager.GetExchangeRate(code);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public IList<GPSTrackingPosition> GetGPSTrackingPositions(DateTime to)
        {
            AcquireLock();
            try
            {
                return _GPSTrackingDbManager.GetPositions(to);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void DeleteGPSTrackingPositions(DateTime to)
        {
            AcquireLock();
            try
            {
                _GPSTrackingDbManager.DeletePositions(to);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Replaces all number series by deleting first and then inserting. No lock or transaction
        /// is taken here.
        /// </summary>
        public void InsertNoSeries(IDictionary<string, NoSeries> noSeries)
        {
            _NoSeriesDBManager.Delete();            
            _NoSeriesDBManager.Insert(noSeries);
        }

        public IDictionary<string, NoSeries> GetNoSeries()
        {
            AcquireLock();
            try
            {
                return _NoSeriesDBManager.Get();
            }
            finally
            {
                ReleaseLock();
            }
        }

        public NoSeries GetNoSeries(string pageName)
        {
            AcquireLock();
            try
            {
                return _NoSeriesDBManager.Get(pageName);
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void UpdateNoSeries(NoSeries noSeries)
        {
            AcquireLock();
            try
            {
                _NoSeriesDBManager.Update(noSeries);
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Replaces all flow filters and clears the per-page cache, so the next
        /// GetFlowFilters(pageName) reads the new rows.
        /// </summary>
        public void InsertFlowFilters(IList<FlowFilterItem> flowFilters)
        {
            _FlowFilterDBManager.Delete();
            _FlowFilterDBManager.Insert(flowFilters);
            _FlowFilterCache.Clear();
        }

        public void UpdateFlowFilters(IList<FlowFilterItem> flowFilters)
        {
            AcquireLock();
            try
            {
                _FlowFilterDBManager.Update(flowFilters);
                _FlowFilterCache.Clear();
            }
            finally
            {
                ReleaseLock();
            }
        }

        public void DeleteFlowFilters()
        {
            AcquireLock();
            try
            {
                _FlowFilterDBManager.Delete();
                _FlowFilterCache.Clear();
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Reads all flow filters straight from the database. Only the per-page overload uses the
        /// cache.
        /// </summary>
        public IList<FlowFilterItem> GetFlowFilters()
        {
            AcquireLock();
            try
            {
                return _FlowFilterDBManager.Get();
            }
            finally
            {
                ReleaseLock();
            }
        }

        public IList<FlowFilterItem> GetFlowFilters(string pageName)
        {
            AcquireLock();
            try
            {
                IList<FlowFilterItem> result;
                // An empty list is cached too, so a page without filters is not queried again
                // until the cache is cleared.
                if (_FlowFilterCache.TryGetValue(pageName, out result))
                    return result;
                result = _FlowFilterDBManager.Get(pageName);
                _FlowFilterCache[pageName] = result;
                return result;
            }
            finally
            {
                ReleaseLock();
            }
        }

        public Version AddonVersion
        {
            get
            {
                // Built on every access from four int settings, with 0 passed as each default.
                // They go to the Version constructor in the order major, minor,
                // AddonVersionRevision, AddonVersionBuildNumber.
                return new Version(LoadSettingInt("AddonVersionMajor", 0),
                                   LoadSettingInt("AddonVersionMinor", 0),
                                   LoadSettingInt("AddonVersionRevision", 0),
                                   LoadSettingInt("AddonVersionBuildNumber", 0));
            }
        }
    }
}
