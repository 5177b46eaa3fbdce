/*
 * Keeps an offline change log in SQLite: each recorded card creation, update, deletion, function
 * call, blob upload or delete, and list or card refresh becomes a ChangeLog row, with optional
 * modified field values, list refresh filters and a chain of parent hierarchy rows. Schema scripts
 * and the Add... column migrations run through DatabaseHelper on the shared connection. Most
 * recording operations are forwarded to ChangeLogDbManagerHelper, which calls back into the
 * explicit IChangeLogDbManagerHelper members here for single inserts, reads, updates and deletes.
 * ChangeLog and hierarchy ids come from counter rows in LastChangeLogAndHierarchyId rather than
 * from SQLite. Private row classes map each table, and Fill... and Create... methods convert
 * between rows and model objects, turning NULL into -1 or null and back.
 */
using AldeLin.Card;
using AldeLin.GPSTracking;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Database
{
    /// <summary>
    /// Derives its _Connection from SimpleDBManagerBase. IChangeLogDbManagerHelper is implemented
    /// explicitly, so those members can only be reached through an interface reference, as the
    /// helper and InsertModifiedValue do, and not through a plain ChangeLogDbManager reference.
    /// </summary>
    class ChangeLogDbManager : SimpleDBManagerBase, IChangeLogDBManager<object>, IChangeLogDbManagerHelper
    {
        /// <summary>
        /// Built in the constructor with this instance; most public recording methods here only
        /// forward their arguments to it.
        /// </summary>
        ChangeLogDbManagerHelper _Helper;
        /// <summary>
        /// Runs schema checks, raw SQL and the id counters on the same connection; it is disposed
        /// in Dispose before the base class.
        /// </summary>
        DatabaseHelper _DbHelper;

        /// <summary>
        /// Both helpers are built on this connection; the manager helper receives this instance and
        /// calls back through IChangeLogDbManagerHelper.
        /// </summary>
        public ChangeLogDbManager(SQLiteConnection connection) : base(connection)
        {
            _Helper = new ChangeLogDbManagerHelper(this);

            // _Connection is already set at this point because the base constructor has run with
            // the connection passed in.
            _DbHelper = new DatabaseHelper(_Connection);
        }

        /// <summary>
        /// Same set for every database type; GetTableNames ignores dbTypePostFix.
        /// </summary>
        public string[] TableNames => 
            new string[] {
                "ChangeLogParentHierarchy",
                "ChangeLog",
                "ChangeLogModifiedValue",
                "ChangeLogListRefreshFilter",
                "LastChangeLogAndHierarchyId"
            };

        /// <summary>
        /// The five scripts come back in the same order as TableNames, and the ChangeLog entry
        /// joins the table and its four CREATE INDEX statements into one string, so whatever runs
        /// it executes several statements from one entry.
        /// </summary>
        public string[] GetCreateSQLs(string dbTypePostFix) 
        {
            // A fresh database gets every migrated column from these scripts, so each
            // column-adding Add... method later finds its column and skips its ALTER, and each
            // index method hits IF NOT EXISTS. Id is INTEGER PRIMARY KEY without AUTOINCREMENT
            // because ids are written explicitly from the counter table.
            return new string[] {
                @"
			CREATE TABLE IF NOT EXISTS ChangeLogParentHierarchy
			(
			Id INTEGER PRIMARY KEY,
			PageName TEXT,
			ListPageName TEXT,
			CardId INT,
			FieldName TEXT,
			RelationNo INT,
			ParentHierarchyId INT,
			NAVKey TEXT
			);",
                @"CREATE TABLE IF NOT EXISTS ChangeLog
			(
			Id INTEGER PRIMARY KEY,
			PageName TEXT NOT NULL,
			CardId INT NOT NULL,
			Type INT NOT NULL,
			Status INT NOT NULL,
			ErrorText TEXT,
			ErrorType INT NOT NULL,
			HierarchyId INT,
			ChildHierarchyId INT NULL,
			CreationTime DATETIME NOT NULL,
			UploadNeeded BOOLEAN NOT NULL DEFAULT 1,
			NAVKey TEXT NULL,
			ModifiedTime INT64 NOT NULL,
			FirstLine TEXT,
			SecondLine TEXT,
			GroupId TEXT,
			ParentNAVKey TEXT,
			ParentPageName TEXT,
			ParentCardId INT,
			GPSLongitude TEXT NULL,
			GPSLatitude TEXT NULL,
			GPSAccuracy TEXT NULL,
			GPSDateTime DATETIME DEFAULT NULL,
			RFIDGroupId TEXT,
			RFIDGroupType INT NULL,
			IsInitiatedByOnClose BOOLEAN NOT NULL DEFAULT 0);" +
@"CREATE INDEX IF NOT EXISTS ChangeLog_Key_Index ON ChangeLog (NAVKey);" +
@"CREATE INDEX IF NOT EXISTS ChangeLog_ParentKey_Index ON ChangeLog (ParentNAVKey);" +
@"CREATE INDEX IF NOT EXISTS ChangeLog_PageName_CardId_Index ON ChangeLog (PageName, CardId);" +
@"CREATE INDEX IF NOT EXISTS ChangeLog_Parent_PageName_CardId_Index ON ChangeLog (ParentPageName, ParentCardId);",
                @"
			CREATE TABLE IF NOT EXISTS ChangeLogModifiedValue
			(
			ChangeLogId INT NOT NULL,
			FieldName TEXT NOT NULL,
			OriginalValue TEXT,
			OriginalVisibleValue TEXT,
			NewValue TEXT NULL,
			NewVisibleValue TEXT,
			FieldCaption TEXT NULL,
			UploadNeeded BOOLEAN NOT NULL DEFAULT 1
			);",
                @"
			CREATE TABLE IF NOT EXISTS ChangeLogListRefreshFilter
			(
			ChangeLogId INT NOT NULL,
			FieldName TEXT NOT NULL,
			IsPredefined BOOLEAN NOT NULL,
			Value TEXT NOT NULL,
			SearchType INT NOT NULL,
			FilterType INT NOT NULL
			);",
                @"CREATE TABLE IF NOT EXISTS LastChangeLogAndHierarchyId
			(
				Name TEXT PRIMARY KEY,
				Id INTEGER DEFAULT 0
			);"
            };
        }

        /// <summary>
        /// TableNames builds a new array on every access, so a caller can change the returned array
        /// without affecting later calls.
        /// </summary>
        public string[] GetTableNames(string dbTypePostFix)
        {
            return TableNames;
        }

        /// <summary>
        /// Rows already present when the column is added get the current time, because the create
        /// script declares CreationTime NOT NULL and readers convert it to a DateTime.
        /// </summary>
        public void AddCreationTimeColumnToChangeLog()
        {
            // The existence check makes the migration repeatable: a second run finds the column
            // and changes nothing.
            if (!_DbHelper.CheckColumnExists("ChangeLog", "CreationTime"))
            {
                // SQLite's ALTER TABLE ADD COLUMN rejects a CURRENT_TIMESTAMP default and a NOT
                // NULL column without a non-null default, so the column is added nullable first
                // and then backfilled.
                _DbHelper.RunSql(
                    "ALTER TABLE ChangeLog ADD COLUMN CreationTime DATETIME DEFAULT NULL;");
                // CURRENT_TIMESTAMP is the UTC time as text, which matches FillChangeLogItem
                // marking CreationTime as UTC when it reads it back.
                _DbHelper.RunSql(
                    "UPDATE ChangeLog SET CreationTime = CURRENT_TIMESTAMP WHERE CreationTime IS NULL;");
            }
        }

        public void AddFieldCaptionColumnToChangeLogModifiedValue()
        {
            // Rows that exist before the migration keep a NULL caption; UpdateModifiedValue can
            // set it later.
            if (!_DbHelper.CheckColumnExists("ChangeLogModifiedValue", "FieldCaption"))
            {
                _DbHelper.RunSql(
                    "ALTER TABLE ChangeLogModifiedValue ADD COLUMN FieldCaption TEXT NULL;");
            }
        }

        public void AddUploadNeededColumnToChangeLog()
        {
            // A NOT NULL column with a non-null default is allowed in ALTER TABLE, so no backfill
            // step is needed: every existing row reads as needing upload.
            if (!_DbHelper.CheckColumnExists("ChangeLog", "UploadNeeded"))
            {
                _DbHelper.RunSql(
                    "ALTER TABLE ChangeLog ADD COLUMN UploadNeeded BOOLEAN NOT NULL DEFAULT 1;");
            }
        }

        public void AddUploadNeededColumnToChangeLogModifiedValue()
        {
            // Same rule as the ChangeLog column: existing modified values become 1, meaning upload
            // needed, through the default.
            if (!_DbHelper.CheckColumnExists("ChangeLogModifiedValue", "UploadNeeded"))
            {
                _DbHelper.RunSql(
                    "ALTER TABLE ChangeLogModifiedValue ADD COLUMN UploadNeeded BOOLEAN NOT NULL DEFAULT 1;");
            }
        }

        /// <summary>
        /// The bool results of the Add... methods tell the caller whether the column was just
        /// created, so follow-up steps can run only once.
        /// </summary>
        public bool AddKeyColumnToChangeLog()
        {
            // True is returned only by the call that actually adds NAVKey; every later call
            // returns false.
            if (!_DbHelper.CheckColumnExists("ChangeLog", "NAVKey"))
            {
                _DbHelper.RunSql(
                    "ALTER TABLE ChangeLog ADD COLUMN NAVKey TEXT NULL;");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds ChangeLog and ChangeLogParentHierarchy without AUTOINCREMENT, after which ids
        /// are taken from the counter table instead of SQLite. The counters must be seeded after
        /// the rebuild, which is why seeding comes last.
        /// </summary>
        public void RemoveAutoIncrementColumns()
        {
            // ChangeLog is handled before ChangeLogParentHierarchy. Each call passes a callback
            // that turns the table name DatabaseHelper supplies into a CREATE TABLE IF NOT EXISTS
            // statement with the columns listed in it.
            _DbHelper.RemoveAutoIncrementColumn("ChangeLog", tempTableName =>
                $@"CREATE TABLE IF NOT EXISTS {tempTableName}
			(
			Id INTEGER PRIMARY KEY AUTOINCREMENT,
			PageName TEXT NOT NULL,
			CardId INT NOT NULL,
			Type INT NOT NULL,
			Status INT NOT NULL,
			ErrorText TEXT,
			ErrorType INT NOT NULL,
			HierarchyId INT,
			CreationTime DATETIME NOT NULL);");
            
            _DbHelper.RemoveAutoIncrementColumn("ChangeLogParentHierarchy", tempTableName => 
                $@"
			CREATE TABLE IF NOT EXISTS {tempTableName}
			(
			Id INTEGER PRIMARY KEY,
			PageName TEXT,
			ListPageName TEXT,
			CardId INT,
			FieldName TEXT,
			RelationNo INT,
			ParentHierarchyId INT,
			NAVKey TEXT
			);");

            // Seed the counters only once, from the current maximum Id of each table, so ids
            // handed out afterwards continue past existing rows. Example: ChangeLog holding ids
            // 1..40 seeds 40; IFNULL makes an empty table seed 0.
            if (_DbHelper.IsTableEmpty("LastChangeLogAndHierarchyId"))
            {
                // An aggregate SELECT always yields one row, even from an empty table, so this
                // inserts exactly one counter row named 'ChangeLog'; that name is the key
                // GetNextId looks up.
                _DbHelper.RunSql("INSERT INTO LastChangeLogAndHierarchyId (Id, Name) SELECT IFNULL(MAX(Id), 0), 'ChangeLog' FROM [ChangeLog]");
                // Name is the primary key of the counter table, so a second seed with the same
                // name would be rejected; the IsTableEmpty guard keeps both seeds to a single run.
                _DbHelper.RunSql("INSERT INTO LastChangeLogAndHierarchyId (Id, Name) SELECT IFNULL(MAX(Id), 0), 'ChangeLogParentHierarchy' FROM [ChangeLogParentHierarchy]");
            }
        }

        /// <summary>
        /// Older rows get ModifiedTime 1 so the value is never NULL and they count as older than
        /// any real time stamp.
        /// </summary>
        public void AddModifiedTimeColumnToChangeLog()
        {
            // Guarded like the other migrations so the backfill to 1 happens only on the run that
            // adds the column.
            if (!_DbHelper.CheckColumnExists("ChangeLog", "ModifiedTime"))
            {
                // Added nullable because SQLite will not add a NOT NULL column whose default is
                // NULL; the next statement fills the gap.
                _DbHelper.RunSql("ALTER TABLE ChangeLog ADD COLUMN ModifiedTime INT64 DEFAULT NULL;");
                _DbHelper.RunSql("UPDATE ChangeLog SET ModifiedTime = 1 WHERE ModifiedTime IS NULL;");
            }
        }

        public void AddFirstAndSecondLineToChangeLog()
        {
            // Only FirstLine is checked, and both columns are added together, so a database
            // holding FirstLine is taken to hold SecondLine as well.
            if (!_DbHelper.CheckColumnExists("ChangeLog", "FirstLine"))
            {
                _DbHelper.RunSql("ALTER TABLE ChangeLog ADD COLUMN FirstLine TEXT;");
                _DbHelper.RunSql("ALTER TABLE ChangeLog ADD COLUMN SecondLine TEXT;");
            }
        }

        public bool AddGroupIdToChangeLog()
        {
            // GroupId is stored as text; CreateChangeLogRow writes the Guid's string form and
            // FillChangeLogItem parses it back.
            if (!_DbHelper.CheckColumnExists("ChangeLog", "GroupId"))
            {
                _DbHelper.RunSql("ALTER TABLE ChangeLog ADD COLUMN GroupId TEXT;");
                return true;
            }
            return false;
        }

        public bool AddParentKeyToChangeLog()
        {
            // The returned true lets the caller run follow-up steps once, right after the column
            // appears.
            if (!_DbHelper.CheckColumnExists("ChangeLog", "ParentNAVKey"))
            {
                _DbHelper.RunSql(
                    "ALTER TABLE ChangeLog ADD COLUMN ParentNAVKey TEXT NULL;");
                return true;
            }
            return false;
        }

        /// <summary>
        /// This adds ParentCardId as TEXT while the create script declares it INT; both are read
        /// through the int property.
        /// </summary>
        public bool AddParentCardIdToChangeLog()
        {
            if (!_DbHelper.CheckColumnExists("ChangeLog", "ParentCardId"))
            {
                _DbHelper.RunSql(
                    "ALTER TABLE ChangeLog ADD COLUMN ParentCardId TEXT NULL;");
                return true;
            }
            return false;
        }

        public bool AddParentPageNameToChangeLog()
        {
            // FillChangeLogItem uses this column to decide whether a parent card id is present at
            // all, so rows from before the migration read with no parent.
            if (!_DbHelper.CheckColumnExists("ChangeLog", "ParentPageName"))
            {
                _DbHelper.RunSql(
                    "ALTER TABLE ChangeLog ADD COLUMN ParentPageName TEXT NULL;");
                return true;
            }
            return false;
        }

        public void AddParentKeyIndexToChangeLog()
        {
            // Each index method uses IF NOT EXISTS with the same name the create script uses, so
            // calling it again, or on a fresh database, leaves the index as it is.
            _DbHelper.RunSql("CREATE INDEX IF NOT EXISTS ChangeLog_ParentKey_Index ON ChangeLog (ParentNAVKey);");
        }

        public void AddKeyIndexToChangeLog()
        {
            _DbHelper.RunSql("CREATE INDEX IF NOT EXISTS ChangeLog_Key_Index ON ChangeLog (NAVKey);");
        }

        public void AddPageNameCardIdIndexToChangeLog()
        {
            // A composite index on (PageName, CardId) serves the card lookups in GetChangeLogItems
            // and SetChangeLogsKey, which filter on both columns.
            _DbHelper.RunSql("CREATE INDEX IF NOT EXISTS ChangeLog_PageName_CardId_Index ON ChangeLog (PageName, CardId);");
        }

        public void AddParentPageNameCardIdIndexToChangeLog()
        {
            // Serves SetChangeLogsKey with isParentKey true, which filters on ParentPageName and
            // ParentCardId together.
            _DbHelper.RunSql("CREATE INDEX IF NOT EXISTS ChangeLog_Parent_PageName_CardId_Index ON ChangeLog (ParentPageName, ParentCardId);");
        }

        public void AddKeyToChangeLogHierarchy()
        {
            // Hierarchy rows from before this migration have a NULL NAVKey; FillHierarchyItem then
            // builds a UnifiedCardId only if CardId is set.
            if (!_DbHelper.CheckColumnExists("ChangeLogParentHierarchy", "NAVKey"))
            {
                _DbHelper.RunSql("ALTER TABLE ChangeLogParentHierarchy ADD COLUMN NAVKey TEXT NULL;");
            }
        }

        public void AddChildHierachyIdToChangeLog()
        {
            // ChildHierarchyId stays NULL for existing rows and reads back as -1 in
            // FillChangeLogItem.
            if (!_DbHelper.CheckColumnExists("ChangeLog", "ChildHierarchyId"))
            {
                _DbHelper.RunSql("ALTER TABLE ChangeLog ADD COLUMN ChildHierarchyId INT NULL;");
            }
        }

        public void AddGPSTrackingToChangeLog()
        {
            // Each GPS column is checked on its own, so a database that has some of them gets only
            // the missing ones.
            if (!_DbHelper.CheckColumnExists("ChangeLog", "GPSLongitude"))
            {
                _DbHelper.RunSql("ALTER TABLE ChangeLog ADD COLUMN GPSLongitude TEXT NULL");
            }

            if (!_DbHelper.CheckColumnExists("ChangeLog", "GPSLatitude"))
            {
                _DbHelper.RunSql("ALTER TABLE ChangeLog ADD COLUMN GPSLatitude TEXT NULL");
            }

            if (!_DbHelper.CheckColumnExists("ChangeLog", "GPSAccuracy"))
            {
                _DbHelper.RunSql("ALTER TABLE ChangeLog ADD COLUMN GPSAccuracy TEXT NULL");
            }

            if (!_DbHelper.CheckColumnExists("ChangeLog", "GPSDateTime"))
            {
                // GPSDateTime is nullable in the table, while CreateChangeLogRow writes
                // DateTime.MinValue when there is no GPS position.
                _DbHelper.RunSql("ALTER TABLE ChangeLog ADD COLUMN GPSDateTime DATETIME DEFAULT NULL");
            }
        }

        public bool AddRFIDGroupIdToChangeLog()
        {
            if (!_DbHelper.CheckColumnExists("ChangeLog", "RFIDGroupId"))
            {
                // Like GroupId, the RFID group id is stored as the Guid's text form.
                _DbHelper.RunSql("ALTER TABLE ChangeLog ADD COLUMN RFIDGroupId TEXT;");
                return true;
            }
            return false;
        }

        public bool AddRFIDGroupTypeToChangeLog()
        {
            if (!_DbHelper.CheckColumnExists("ChangeLog", "RFIDGroupType"))
            {
                // Nullable; FillChangeLogItem treats a NULL type as 0 whenever an RFID group id is
                // present.
                _DbHelper.RunSql("ALTER TABLE ChangeLog ADD COLUMN RFIDGroupType INT NULL;");
                return true;
            }
            return false;
        }

        public bool AddIsInitiatedByOnCloseToChangeLog()
        {
            if (!_DbHelper.CheckColumnExists("ChangeLog", "IsInitiatedByOnClose"))
            {
                // Existing rows get 0 through the default and read back as false.
                _DbHelper.RunSql("ALTER TABLE ChangeLog ADD COLUMN IsInitiatedByOnClose BOOLEAN NOT NULL DEFAULT 0;");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes everything to the helper, which builds the change log row, its modified values
        /// and hierarchy rows through the callback members.
        /// </summary>
        public void CreateCard(AldeLin.Model.Configuration.Page page, OfflineCardId cardId, IList<ChangeLogModifiedValue> modifications, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime,
            bool uploadNeeded, string key, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            _Helper.CreateCard(page, cardId, modifications, hierarchyItem, creationTime, uploadNeeded, key, groupId,
                rfidGroupInfo, isInitiatedByOnClose);
        }

        /// <summary>
        /// Same argument set as CreateCard; the helper decides how an update differs from a
        /// creation.
        /// </summary>
        public void UpdateCard(AldeLin.Model.Configuration.Page page, OfflineCardId cardId, IList<ChangeLogModifiedValue> modifications, ChangeLogHierarchyItem hierarchyItem,
            DateTime creationTime, bool uploadNeeded, string key, Guid? groupId,
            RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            _Helper.UpdateCard(page, cardId, modifications, hierarchyItem, creationTime, uploadNeeded, key, groupId,
                rfidGroupInfo, isInitiatedByOnClose);
        }

        /// <summary>
        /// A deletion takes no modified values, only the card, hierarchy and bookkeeping arguments.
        /// </summary>
        public void DeleteCard(AldeLin.Model.Configuration.Page page, OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime,
            bool uploadNeeded, string key, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            _Helper.DeleteCard(page, cardId, hierarchyItem, creationTime, uploadNeeded, key, groupId, rfidGroupInfo,
                isInitiatedByOnClose);
        }

        /// <summary>
        /// A null changeLogId draws the next id from the counter; a supplied one is written as
        /// given, so the caller must keep it unique against the Id primary key.
        /// </summary>
        int IChangeLogDbManagerHelper.InsertChangeLog(int? changeLogId, OfflineCardId cardId, string pageName, CLStatus status, CLType type, string errorText, CLErrorType errorType, int hierarchyId,
            int childHierarchyId, DateTime creationTime, bool uploadNeeded, string key, ulong modifiedTime, string firstLine, string secondLine, Guid? groupId, string parentKey, OfflineCardId parentCardId, string parentPageName,
            GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            // Callers that already own an id, such as the helper copying existing logs, pass it
            // in; all others leave it null and take the next counter value.
            if (changeLogId.HasValue == false)
            {
                changeLogId = GetNextChangeLogId();
            }
            // modifiedTime is cast from ulong to long because the column and row property are
            // signed 64-bit; values above long.MaxValue would wrap negative.
            ChangeLogRow row = CreateChangeLogRow(changeLogId.Value, cardId, pageName, status, type, errorText, errorType, hierarchyId, childHierarchyId,
                creationTime, uploadNeeded, key, (long)modifiedTime, firstLine, secondLine, groupId, parentKey, parentCardId, parentPageName, gps, rfidGroupInfo,
                isInitiatedByOnClose);
            // Id is a primary key without an AutoIncrement attribute, so sqlite-net writes the id
            // set on the row rather than letting SQLite choose one.
            _Connection.Insert(row);
            // The id is returned so the caller can attach modified values, filters or hierarchy
            // references to this row.
            return changeLogId.Value;
        }

        public IList<ChangeLogItem> GetChangeLogItems(string pageName, OfflineCardId cardId, UploadNeededType uploadNeededType, bool withModifiedValues)
        {
            // GetSelectSql fills {0} with the clause for uploadNeededType, while card id and page
            // name are bound as parameters; ORDER BY Id returns the card's logs in the order their
            // ids were issued.
            SQLiteCommand cmd = _Connection.CreateCommand(ChangeLogDbManagerHelper.GetSelectSql("SELECT * FROM ChangeLog WHERE CardId = @CardId AND PageName = @PageName {0} ORDER BY Id", uploadNeededType));
            BindCardIdWhere(pageName, cardId, cmd);
            // With withModifiedValues true, FillChangeLogItem runs one extra query per row, so a
            // card with 20 logs costs 21 queries.
            return cmd.ExecuteQuery<ChangeLogRow>().Select(row => FillChangeLogItem(row, withModifiedValues)).ToList();
        }

        public IList<ChangeLogItem> GetChangeLogItems(UploadNeededType uploadNeededType, bool withModifiedValues)
        {
            // 1=1 keeps the statement valid whatever condition text, if any, is placed at {0}.
            // There is no ORDER BY, so rows come in whatever order SQLite yields.
            SQLiteCommand cmd = _Connection.CreateCommand(ChangeLogDbManagerHelper.GetSelectSql("SELECT * FROM ChangeLog WHERE 1=1 {0}", uploadNeededType));
            return cmd.ExecuteQuery<ChangeLogRow>().Select(row => FillChangeLogItem(row, withModifiedValues)).ToList();
        }

        /// <summary>
        /// Returns items changed after, or at and before, the given time, with their modified
        /// values, ordered by Id.
        /// </summary>
        IList<ChangeLogItem> IChangeLogDbManagerHelper.GetChangeLogItems(ulong modifiedTime, bool newerThanModifiedTime)
        {
            // Only the comparison operator is built into the text and the time is bound. Example:
            // with modifiedTime 100, true selects rows with ModifiedTime 101 and above, false
            // selects 100 and below, so the two calls split the table with each row in exactly one
            // result.
            string sql = $"SELECT * FROM ChangeLog WHERE ModifiedTime {(newerThanModifiedTime ? ">" : "<=")} @ModifiedTime ORDER BY Id";
            SQLiteCommand cmd = _Connection.CreateCommand(sql);
            // The ulong is cast to long to match the signed ModifiedTime column and row property.
            BindModifiedTime((long)modifiedTime, cmd);
            return cmd.ExecuteQuery<ChangeLogRow>().Select(row => FillChangeLogItem(row, true)).ToList();
        }

        List<ChangeLogItem> IChangeLogDbManagerHelper.GetChangeLogItems()
        {
            // string.Empty leaves no extra condition, so every change log is returned in id order,
            // without modified values.
            string sql = $"SELECT * FROM ChangeLog WHERE 1=1 {string.Empty} ORDER BY Id";
            SQLiteCommand cmd = _Connection.CreateCommand(sql);
            return cmd.ExecuteQuery<ChangeLogRow>().Select(row => FillChangeLogItem(row, false)).ToList();
        }

        public IList<ChangeLogItemWithHierarchies> GetChangeLogItemsWithHierarchies(ulong modifiedTime, bool newerThanModifiedTime)
        {
            // The helper receives the time and direction and does the querying itself through the
            // callback members.
            return _Helper.GetChangeLogItemsWithHierarchies(modifiedTime, newerThanModifiedTime);
        }

        public IList<ChangeLogItemWithHierarchies> GetChangeLogItemsWithHierarchies(UploadNeededType uploadNeededType)
        {
            // Items are loaded without modified values; the helper then attaches each item's
            // hierarchy chain.
            IList<ChangeLogItem> changeLogItems = GetChangeLogItems(uploadNeededType, false);
            return _Helper.GetChangeLogItemsWithHierarchies(changeLogItems, false);
        }

        public ChangeLogItem GetChangeLogItem(int changeLogId, bool withModifiedValues)
        {
            // SQLite column names are case-insensitive, so the lowercase id still matches the Id
            // column.
            SQLiteCommand cmd = _Connection.CreateCommand(
                "SELECT * FROM ChangeLog WHERE id = @Id");
            BindId(changeLogId, cmd);
            // FirstOrDefault makes an unknown id return null instead of throwing, unlike
            // GetHierarchyItem.
            return cmd.ExecuteQuery<ChangeLogRow>().Select(row => FillChangeLogItem(row, withModifiedValues)).FirstOrDefault();
        }

        List<ChangeLogHierarchyItem> IChangeLogDbManagerHelper.GetHierarchyItems()
        {
            // Loads every hierarchy row in id order so the helper can work on the whole set at
            // once.
            var sql = "SELECT * FROM ChangeLogParentHierarchy ORDER BY Id";
            var cmd = _Connection.CreateCommand(sql);
            return cmd.ExecuteQuery<ChangeLogHierarchyRow>().Select(row => FillHierarchyItem(row)).ToList();
        }

        List<ChangeLogModifiedValue> IChangeLogDbManagerHelper.GetModifiedValues()
        {
            // Returns every modified value of every log, with no ORDER BY and no filter.
            var sql = "SELECT * FROM ChangeLogModifiedValue";
            var cmd = _Connection.CreateCommand(sql); 
            return cmd.ExecuteQuery<ChangeLogModifiedValueRow>().Select(row => FillModifiedValue(row)).ToList();
        }

        void IChangeLogDbManagerHelper.ExecuteNonQuery(string sql)
        {
            // The helper's SQL text runs as given, without bound parameters, and the affected row
            // count is discarded.
            _Connection.CreateCommand(sql).ExecuteNonQuery();
        }

        /// <summary>
        /// Each state change stamps a fresh ModifiedTime so queries filtering on ModifiedTime pick
        /// the row up again; exactly one row must change or this throws.
        /// </summary>
        public void ModifyChangeLogState(int changeLogId, CLStatus status)
        {
            SQLiteCommand cmd = _Connection.CreateCommand(
                "UPDATE ChangeLog SET Status = @Status, ModifiedTime = @ModifiedTime " +
                                      "WHERE Id = @Id");
            BindId(changeLogId, cmd);
            BindStatus(status, cmd);
            BindModifiedTime((long)ChangeLogDbManagerHelper.CreateModifiedTime(), cmd);
            // Zero rows means the id does not exist; the throw stops a caller from believing the
            // state was stored.
            if (cmd.ExecuteNonQuery() != 1)
            {
                throw new Exception("ChangeLog update failed");
            }
        }

        /// <summary>
        /// Also writes the error and the card key; passing a null cardKey clears any key already
        /// stored.
        /// </summary>
        public void ModifyChangeLogState(int changeLogId, CLStatus status, CLErrorType errorType, string errorText, string cardKey)
        {
            SQLiteCommand cmd = _Connection.CreateCommand(
                "UPDATE ChangeLog SET Status = @Status, ErrorType = @ErrorType, ErrorText = @ErrorText, ModifiedTime = @ModifiedTime, NAVKey = @NAVKey " +
                                      "WHERE Id = @Id");
            BindId(changeLogId, cmd); 
            BindStatus(status, cmd);
            // ErrorText and ErrorType are bound together, so the stored error always matches the
            // given errorType, including clearing it when errorText is null.
            BindError(errorType, errorText, cmd);
            BindModifiedTime((long)ChangeLogDbManagerHelper.CreateModifiedTime(), cmd);
            BindKey(cardKey, cmd);
            if (cmd.ExecuteNonQuery() != 1)
            {
                throw new Exception("ChangeLog update failed");
            }
        }

        public void ModifyChangesLogStateToDismissed()
        {
            // The helper fills {0} with the status value and {1} with the condition choosing which
            // rows to dismiss.
            _Helper.ModifyChangesLogStateToDismissed(
                "UPDATE ChangeLog SET Status = {0} WHERE {1}");
        }

        public void SetChangeLogKey(int changeLogId, string key)
        {
            SQLiteCommand cmd = _Connection.CreateCommand(
                "UPDATE ChangeLog SET NAVKey = @NAVKey WHERE Id = @Id");
            BindKey(key, cmd);
            BindId(changeLogId, cmd);
            // Exactly one row must change; an unknown id throws here too.
            if (cmd.ExecuteNonQuery() != 1)
            {
                throw new Exception("ChangeLog update failed");
            }
        }

        public void SetChangeLogKeyAndParentKey(int changeLogId, string key, string parentKey)
        {
            SQLiteCommand cmd = _Connection.CreateCommand(
                "UPDATE ChangeLog SET NAVKey = @NAVKey, ParentNAVKey = @ParentNAVKey WHERE Id = @Id");
            // Both keys are written in one statement, so a log never holds the new key alongside a
            // stale parent key from this call.
            BindKey(key, cmd);
            BindParentKey(parentKey, cmd);
            BindId(changeLogId, cmd);
            if (cmd.ExecuteNonQuery() != 1)
            {
                throw new Exception("ChangeLog update failed");
            }
        }

        /// <summary>
        /// Updates every change log whose key, or parent key, starts with currentKeyWithoutVersion
        /// and whose status is in statuses. The same LIKE pattern means a key that is a prefix of a
        /// longer key also matches those rows.
        /// </summary>
        public void SetChangeLogsKey(string currentKeyWithoutVersion, string newKey, CLStatus[] statuses, bool isParentKey)
        {
            // The status condition sits in parentheses so any OR inside it cannot escape the AND
            // with the key match. The numbered parameters let one column take the new value and
            // the LIKE pattern at once. ESCAPE '!' means EscapeLikeValue has to escape with '!'
            // for literal % or _ in a key to match only themselves.
            SQLiteCommand cmd = _Connection.CreateCommand($"UPDATE ChangeLog SET {(isParentKey ? "ParentNAVKey = @ParentNAVKey1" : "NAVKey = @NAVKey1")} WHERE ({ChangeLogDbManagerHelper.GetStatusCondition(statuses)}) AND {(isParentKey ? "ParentNAVKey LIKE @ParentNAVKey2" : "NAVKey LIKE @NAVKey2")} ESCAPE '!'");
            if (isParentKey)
            {
                // The pattern is the prefix followed by %% for LIKE; both percent signs act as
                // wildcards.
                BindParentKeys(newKey, $"{SQLScriptGenerator.EscapeLikeValue(currentKeyWithoutVersion)}%%", cmd);
            }
            else
            {
                // Example: the prefix ABC becomes the pattern ABC%%, which matches ABC, ABC;7 and
                // ABCD; SQLite LIKE also ignores ASCII case by default, so abc;7 matches too.
                BindKeys(newKey, $"{SQLScriptGenerator.EscapeLikeValue(currentKeyWithoutVersion)}%%", cmd);
            }

            // Throws if no row matched, so callers must only call this when at least one log is
            // known to hold the old key.
            if (cmd.ExecuteNonQuery()==0)
            {
                throw new Exception("ChangeLogs update failed");
            }
        }

        /// <summary>
        /// Same rule as the prefix version but matched on card id and page name, either of the log
        /// itself or of its parent; zero updated rows throws.
        /// </summary>
        public void SetChangeLogsKey(OfflineCardId cardId, string pageName, string newKey, CLStatus[] statuses, bool isParentKey)
        {
            // Both branches bind the same @NAVKey parameter, so BindKey serves whether NAVKey or
            // ParentNAVKey is being written.
            SQLiteCommand cmd =
                _Connection.CreateCommand(
                    $"UPDATE ChangeLog SET {(isParentKey ? "ParentNAVKey" : "NAVKey")} = @NAVKey " +
                                         $"WHERE ({ChangeLogDbManagerHelper.GetStatusCondition(statuses)}) AND {(isParentKey ? "ParentCardId = @CardId AND ParentPageName = @PageName" : "CardId = @CardId AND PageName = @PageName")}");
            
            BindKey(newKey, cmd);
            BindCardId(cardId, cmd);
            // Card id and page name are bound under @CardId and @PageName, the names used in both
            // branches of the WHERE clause.
            BindPageName(pageName, cmd);

            if (cmd.ExecuteNonQuery() == 0)
            {
                throw new Exception("ChangeLogs update failed");
            }
        }

        /// <summary>
        /// Only NewValue, NewVisibleValue and FieldCaption change; the row is found by change log
        /// id and field name, and anything other than exactly one match throws, which includes
        /// duplicate field names.
        /// </summary>
        public void UpdateModifiedValue(int changeLogId, ChangeLogModifiedValue modifiedValue)
        {
            SQLiteCommand cmd = _Connection.CreateCommand(
                "UPDATE ChangeLogModifiedValue SET NewValue = @NewValue, NewVisibleValue = @NewVisibleValue, FieldCaption = @FieldCaption WHERE ChangeLogId = @ChangeLogId AND FieldName = @FieldName");
            // Parameters are bound by name, so the order of these binds does not need to follow
            // the SQL text.
            BindNewModifiedValue(changeLogId, modifiedValue.FieldName, modifiedValue.FieldCaption,
                modifiedValue.NewValue, modifiedValue.NewVisibleValue, cmd);
            if (cmd.ExecuteNonQuery() != 1)
            {
                throw new Exception("ChangeLog modified value update failed");
            }
        }

        /// <summary>
        /// The cast to the interface is needed to call the explicitly implemented
        /// InsertModifiedValue from inside the class.
        /// </summary>
        public void InsertModifiedValue(int changeLogId, ChangeLogModifiedValue modifiedValue, int order)
        {
            ((IChangeLogDbManagerHelper) this).InsertModifiedValue(changeLogId, modifiedValue.FieldName, 
                modifiedValue.FieldCaption, modifiedValue.OriginalValue, modifiedValue.OriginalVisibleValue, 
                modifiedValue.NewValue, modifiedValue.NewVisibleValue, order, modifiedValue.IsUploadNeeded);
        }

        /// <summary>
        /// Unlike ModifyChangeLogState, this writes the modifiedTime the caller passes instead of
        /// stamping a fresh one, and also replaces the key and both display lines; exactly one row
        /// must change.
        /// </summary>
        void IChangeLogDbManagerHelper.UpdateChangeLog(int changeLogId, CLStatus status, CLErrorType errorType, string errorText, ulong modifiedTime, string key, string firstLine, string secondLine)
        {
            SQLiteCommand cmd = _Connection.CreateCommand(
                "UPDATE ChangeLog SET Status = @Status, ErrorType = @ErrorType, ErrorText = @ErrorText, ModifiedTime = @ModifiedTime, NAVKey = @NAVKey, FirstLine = @FirstLine, SecondLine = @SecondLine " +
                                      "WHERE Id = @Id");

            BindId(changeLogId, cmd);
            BindStatus(status, cmd);
            BindError(errorType, errorText, cmd);
            BindModifiedTime((long)modifiedTime, cmd);
            BindKey(key, cmd);
            BindFirstAndSecondLine(firstLine, secondLine, cmd);

            // A missing id throws, so the helper learns that the update found nothing to change.
            if (cmd.ExecuteNonQuery() != 1)
            {
                throw new Exception("ChangeLog update failed");
            }
        }

        public void CallFunction(AldeLin.Model.Configuration.Page page, Field field, string caption, OfflineCardId cardId,
            ChangeLogHierarchyItem hierarchyItem, ChangeLogHierarchyItem childHierarchyItem, IList<KeyValuePair<ChangeLogModifiedValue, bool>> modifications,
            DateTime creationTime, bool uploadNeeded, string key, Guid? groupId, CLType type, GPSTrackingPosition gps, 
            RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            // Function call logs take both a parent hierarchy and a child hierarchy, and each
            // modification is paired with a flag the helper interprets.
            _Helper.CallFunction(page, field, caption, cardId, hierarchyItem, childHierarchyItem, modifications,
                creationTime, uploadNeeded, key, groupId, type, gps, rfidGroupInfo, isInitiatedByOnClose);
        }

        public int UploadBlob(AldeLin.Model.Configuration.Page page, Field field, string caption, OfflineCardId cardId,
            ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, bool uploadNeeded, string key,
            IList<ChangeLogModifiedValue> modifications, Guid? groupId, GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo)
        {
            // UploadBlob and DeleteBlob differ only in the delete flag they pass to HandleBlob.
            return HandleBlob(page, field, caption, cardId, hierarchyItem, delete: false, 
                creationTime: creationTime, uploadNeeded: uploadNeeded, key: key, modifications: modifications, 
                groupId: groupId, gps: gps, rfidGroupInfo: rfidGroupInfo);
        }

        public int DeleteBlob(AldeLin.Model.Configuration.Page page, Field field, string caption, OfflineCardId cardId,
            ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, bool uploadNeeded, string key, 
            IList<ChangeLogModifiedValue> modifications, Guid? groupId, GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo)
        {
            return HandleBlob(page, field, caption, cardId, hierarchyItem, delete: true,
                creationTime: creationTime, uploadNeeded: uploadNeeded, key: key, modifications: modifications, 
                groupId: groupId, gps: gps, rfidGroupInfo: rfidGroupInfo);
        }

        public int HandleBlob(AldeLin.Model.Configuration.Page page, Field field, string caption, OfflineCardId cardId,
            ChangeLogHierarchyItem hierarchyItem, bool delete, DateTime creationTime, bool uploadNeeded, string key, 
            IList<ChangeLogModifiedValue> modifications, Guid? groupId, GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo)
        {
            // The int returned by the helper is handed back unchanged through UploadBlob and
            // DeleteBlob.
            return _Helper.HandleBlob(page, field, caption, cardId, hierarchyItem, delete, creationTime, uploadNeeded,
                key, modifications, groupId, gps, rfidGroupInfo);
        }

        public void RefreshList(AldeLin.Model.Configuration.Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters,
            AldeLin.Model.Configuration.Page initiatorCardPage, OfflineCardId initiatorCardId,
            ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, Guid? groupId, RFIDGroupInfo rfidGroupInfo,
            bool isInitiatedByOnClose)
        {
            // The helper stores the refresh log and its predefined and configured filters, the
            // filters through InsertListRefreshFilter.
            _Helper.RefreshList(page, predefinedFilters, configuredFilters, initiatorCardPage, initiatorCardId,
                hierarchyItem, creationTime, groupId, rfidGroupInfo, isInitiatedByOnClose);
        }

        public void UpdateListRefreshFilter(int changeLogId, FilterCriteria filter)
        {
            // The helper reaches the callback UpdateListRefreshFilter, which changes only the
            // stored Value of a filter.
            _Helper.UpdateListRefreshFilter(changeLogId, filter);
        }

        public void RefreshCard(AldeLin.Model.Configuration.Page page, OfflineCardId cardId, 
            AldeLin.Model.Configuration.Page initiatorCardPage, OfflineCardId initiatorCardId,
            ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            // Card refreshes record both the card to refresh and the initiating card's page and
            // id.
            _Helper.RefreshCard(page, cardId, initiatorCardPage, initiatorCardId, hierarchyItem, creationTime, groupId,
                rfidGroupInfo, isInitiatedByOnClose);
        }

        public void InsertChangeLog(ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem)
        {
            // Inserting an already built item goes through the helper, which decides whether its
            // id and hierarchy are reused.
            _Helper.InsertChangeLog(changeLogItem, hierarchyItem);
        }

        public void InsertChangeLogs(IList<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>> changeLogInfos)
        {
            // Each pair carries one log and its hierarchy items; the helper inserts them one after
            // another.
            _Helper.InsertChangeLogs(changeLogInfos);
        }

        public void UpdateChangeLog(ChangeLogItem changeLogItem)
        {
            // The helper writes the item back, ending in the UpdateChangeLog callback member.
            _Helper.UpdateChangeLog(changeLogItem);
        }

        /// <summary>
        /// Converts a stored row back to a ChangeLogItem. Nullable ids come back as -1, DateTimes
        /// are marked UTC because SQLite returns them unspecified, and modified values are loaded
        /// with one extra query per item only when asked.
        /// </summary>
        private ChangeLogItem FillChangeLogItem(ChangeLogRow row, bool withModifiedValues)
        {
            GPSTrackingPosition gps = null;
            // GPS is rebuilt only when latitude text is present; longitude and accuracy are then
            // parsed too, so they must have been stored together, and the parse uses the current
            // culture as ToString did when writing.
            if (string.IsNullOrEmpty(row.GPSLatitude) == false)
            {
                // double.Parse throws if longitude or accuracy is missing or not a number, so a
                // row holding latitude alone cannot be read.
                gps = new GPSTrackingPosition(DateTime.SpecifyKind(row.GPSDateTime, DateTimeKind.Utc), double.Parse(row.GPSLongitude), double.Parse(row.GPSLatitude), double.Parse(row.GPSAccuracy));
            }
            
            // GroupId and the RFID id are parsed from Guid text, and a NULL RFID type becomes 0.
            // ParentCardId is null whenever ParentPageName is empty, whatever the ParentCardId
            // column holds, so a row with no parent page but ParentCardId 0 still reads with no
            // parent card. ModifiedTime is cast back from long to ulong.
            ChangeLogItem changeLogItem = new ChangeLogItem
            {
                Id = row.Id.Value,
                CreationTime = DateTime.SpecifyKind(row.CreationTime, DateTimeKind.Utc),
                PageName = row.PageName,
                CardId = new OfflineCardId(row.CardId),
                Status = (CLStatus)row.Status,
                Type = (CLType)row.Type,
                ErrorText = row.ErrorText,
                ErrorType = (CLErrorType)row.ErrorType,
                HierarchyId = row.HierarchyId.HasValue ? row.HierarchyId.Value : -1,
                ChildHierarchyId = row.ChildHierarchyId.HasValue ? row.ChildHierarchyId.Value : -1,
                IsUploadNeeded = row.UploadNeeded,
                CardKey = row.NAVKey,
                ModifiedTime = (ulong)row.ModifiedTime,
                FirstLine = row.FirstLine,
                SecondLine = row.SecondLine,
                GroupId = row.GroupId != null ? (Guid?)new Guid(row.GroupId) : null,
                ParentCardKey = row.ParentNAVKey,
                ParentCardId = String.IsNullOrEmpty(row.ParentPageName) ? null : new OfflineCardId(row.ParentCardId),
                ParentPageName = row.ParentPageName,
                GPSPosition = gps,
                RFIDGroupInfo = row.RFIDGroupId != null ? new RFIDGroupInfo((RFIDGroupType) (row.RFIDGroupType ?? 0), new Guid(row.RFIDGroupId)) : null,
                IsInitiatedByOnClose = row.IsInitiatedByOnClose
            };

            if (withModifiedValues)
            {
                // Modified values are read by this item's id and appended to the item's own
                // ModifiedValues collection.
                foreach (ChangeLogModifiedValue val in GetModifiedValues(changeLogItem.Id))
                {
                    changeLogItem.ModifiedValues.Add(val);
                }
            }
            return changeLogItem;
        }

        private static void BindCardIdWhere(string pageName, OfflineCardId cardId, SQLiteCommand cmd)
        {
            // OfflineCardId is stored by its int Value; the names given to GetBindableColumnId
            // must match the @ placeholders in the SQL.
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("CardId"), cardId.Value);
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("PageName"), pageName);
        }

        private static void BindChangeLogId(int changeLogId, SQLiteCommand cmd)
        {
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("ChangeLogId"), changeLogId);
        }

        private static void BindError(CLErrorType errorType, string error, SQLiteCommand cmd)
        {
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("ErrorText"), error);
            // Enums are bound as their int values, matching the INT columns and the casts back in
            // FillChangeLogItem.
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("ErrorType"), (int)errorType);
        }

        private static void BindFirstAndSecondLine(string firstLine, string secondLine, SQLiteCommand cmd)
        {
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("FirstLine"), firstLine);
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("SecondLine"), secondLine);
        }

        private static void BindStatus(CLStatus status, SQLiteCommand cmd)
        {
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("Status"), (int)status);
        }

        private static void BindModifiedTime(long modifiedTime, SQLiteCommand cmd)
        {
            // ModifiedTime is always bound as a signed long; callers cast from ulong before
            // calling.
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("ModifiedTime"), modifiedTime);
        }

        private static void BindId(int changeLogId, SQLiteCommand cmd)
        {
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("Id"), changeLogId);
        }

        private static void BindKey(string key, SQLiteCommand cmd)
        {
            // A null key binds NULL, so an UPDATE using it clears the stored key.
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("NAVKey"), key);
        }

        private static void BindParentKey(string key, SQLiteCommand cmd)
        {
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("ParentNAVKey"), key);
        }

        private static void BindKeys(string key1, string key2, SQLiteCommand cmd)
        {
            // NAVKey1 carries the new key for SET and NAVKey2 the LIKE pattern for WHERE, as
            // SetChangeLogsKey expects.
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("NAVKey1"), key1);
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("NAVKey2"), key2);
        }

        private static void BindParentKeys(string parentKey1, string parentKey2, SQLiteCommand cmd)
        {
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("ParentNAVKey1"), parentKey1);
            // Same split as BindKeys, for the parent key column.
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("ParentNAVKey2"), parentKey2);
        }

        private void BindCardId(OfflineCardId cardId, SQLiteCommand cmd)
        {
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("CardId"), cardId.Value);
        }

        private void BindPageName(string pageName, SQLiteCommand cmd)
        {
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("PageName"), pageName);
        }

        private static void BindFieldName(string fieldName, SQLiteCommand cmd)
        {
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("FieldName"), fieldName);
        }

        private static void BindGroupId(Guid groupId, SQLiteCommand cmd)
        {
            // A Guid is bound as its text form, the same form CreateChangeLogRow stores.
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("GroupId"), groupId.ToString());
        }

        private static void BindListFilterValue(string value,  SQLiteCommand cmd)
        {
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("Value"), value);
        }

        public ChangeLogHierarchyItem GetHierarchyItems(int hierachyItemId)
        {
            // The helper may call back into GetHierarchyItem, which throws on a missing id instead
            // of returning null.
            return _Helper.GetHierarchyItems(hierachyItemId);
        }

        /// <summary>
        /// Throws instead of returning null when no row has this id.
        /// </summary>
        ChangeLogHierarchyItem IChangeLogDbManagerHelper.GetHierarchyItem(int hierachyItemId)
        {
            SQLiteCommand cmd = _Connection.CreateCommand(
                "SELECT * FROM ChangeLogParentHierarchy WHERE Id = @Id");
            BindHierachyItemId(hierachyItemId, cmd);
            ChangeLogHierarchyRow row = cmd.ExecuteQuery<ChangeLogHierarchyRow>().FirstOrDefault();
            if (row == null)
            {
                throw new Exception("Hierachy item query failed");
            }
            return FillHierarchyItem(row);
        }

        /// <summary>
        /// Walks from the given item up through ParentHierarchy, then inserts from the root down so
        /// each row can store the id just assigned to its parent. The root gets ParentHierarchyId
        /// -1, which CreateHierarchyRow writes as NULL. Returns the id of the last row inserted,
        /// which is the item passed in.
        /// </summary>
        int IChangeLogDbManagerHelper.InsertHierarchy(ChangeLogHierarchyItem hierarchyItem, bool existing)
        {
            List<ChangeLogHierarchyItem> hierarchies = new List<ChangeLogHierarchyItem>();
            ChangeLogHierarchyItem item = hierarchyItem;
            do
            {
                hierarchies.Add(item);
                // The list is built from the item passed in up to the first item with no
                // ParentHierarchy, so the root ends up last.
                item = item.ParentHierarchy;
            }
            while (item != null);

            SQLiteCommand cmd = _Connection.CreateCommand("INSERT INTO ChangeLogParentHierarchy " +
                                                            "(Id, PageName, ListPageName, CardId, FieldName, RelationNo, ParentHierarchyId, NAVKey) VALUES " +
                                                            "(@Id, @PageName, @ListPageName, @CardId, @FieldName, @RelationNo, @ParentHierarchyId, @NAVKey)");
            int parentHierarchyId = -1;
            // Example: for a chain child -> parent -> root the list is [child, parent, root]; root
            // is inserted first with parent -1, then parent pointing at root's id, then child
            // pointing at parent's id.
            for (int counter = hierarchies.Count - 1; counter >= 0; counter--)
            {
                item = hierarchies[counter];
                // The items passed in are changed here: after the call each one's
                // ParentHierarchyId holds the id stored for its parent, and the root's holds -1.
                item.ParentHierarchyId = parentHierarchyId;
                // When existing is true the items keep their own Id, which is how copied chains
                // keep their original numbering; otherwise a fresh id is drawn from the counter
                // for every level.
                if (existing)
                {
                    parentHierarchyId = item.Id;
                }
                else
                {
                    // Each level consumes one counter value, so a three-level chain advances the
                    // hierarchy counter by three.
                    parentHierarchyId = GetNextHierarchyId();
                }
                // The row takes the id chosen just above, which then becomes the parent id for the
                // next, lower level.
                _Connection.Insert(CreateHierarchyRow(parentHierarchyId, item));
            }
            // After the loop this holds the id of the lowest item, the one first passed in, which
            // callers store as the log's HierarchyId.
            return parentHierarchyId;
        }

        /// <summary>
        /// Inserts a single row with the item's own Id and ParentHierarchyId as they stand; the
        /// command built here is never executed, only the row Insert writes anything.
        /// </summary>
        void IChangeLogDbManagerHelper.InsertHierarchy(ChangeLogHierarchyItem hierarchyItem)
        {
            _Connection.CreateCommand("INSERT INTO ChangeLogParentHierarchy " +
                                                        "(Id, PageName, ListPageName, CardId, FieldName, RelationNo, ParentHierarchyId, NAVKey) VALUES " +
                                                        "(@Id, @PageName, @ListPageName, @CardId, @FieldName, @RelationNo, @ParentHierarchyId, @NAVKey)");
            // Nothing checks that the item's Id is unused; a clash with the Id primary key makes
            // the Insert fail.
            _Connection.Insert(CreateHierarchyRow(hierarchyItem.Id, hierarchyItem));
        }

        void IChangeLogDbManagerHelper.InsertListRefreshFilter(int changeLogId, string fieldName, bool isPredefined, string value, int searchType, int filterType) 
        {
            // The filter table has no primary key; rows are found again by ChangeLogId, with
            // FieldName used for updates.
            _Connection.Insert(new ChangeLogListRefreshFilterRow
            {
                ChangeLogId = changeLogId,
                FieldName = fieldName,
                IsPredefined = isPredefined,
                Value = value,
                SearchType = searchType,
                FilterType = filterType
            });
        }

        /// <summary>
        /// Unlike the modified value update, this does not check how many rows changed, so a
        /// missing filter is ignored silently.
        /// </summary>
        void IChangeLogDbManagerHelper.UpdateListRefreshFilter(int changeLogId, string fieldName, string value)
        {
            SQLiteCommand cmd = _Connection.CreateCommand(
                "UPDATE ChangeLogListRefreshFilter SET Value = @Value WHERE ChangeLogId = @ChangeLogId AND FieldName = @FieldName");
            BindChangeLogId(changeLogId, cmd);
            BindFieldName(fieldName, cmd);
            BindListFilterValue(value, cmd);
            cmd.ExecuteNonQuery();
        }

        private static void BindHierachyItemId(int hierachyItemId, SQLiteCommand cmd)
        {
            // Hierarchy ids bind to the same @Id parameter as change log ids, matching the Id
            // column of ChangeLogParentHierarchy.
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("Id"), hierachyItemId);
        }

        /// <summary>
        /// A hierarchy item gets a UnifiedCardId if either a card id or a key was stored; rows with
        /// neither keep it null, matching CreateHierarchyRow.
        /// </summary>
        private static ChangeLogHierarchyItem FillHierarchyItem(ChangeLogHierarchyRow row)
        {
            ChangeLogHierarchyItem item = new ChangeLogHierarchyItem {
                Id = row.Id,
                ListPageName = row.ListPageName,
                PageName = row.PageName,
                FieldName = row.FieldName
            };
            if (row.CardId.HasValue || row.NAVKey != null)
            {
                // The card id is kept null when only a key was stored, so a card known by key
                // alone still gets a UnifiedCardId.
                item.UnifiedCardId = new UnifiedCardId(row.PageName, row.CardId.HasValue ? new OfflineCardId(row.CardId.Value) : null, row.NAVKey, false);
            }
            if (!row.RelationNo.HasValue)
            {
                // -1 stands for "no relation", the value CreateHierarchyRow turns back into NULL.
                item.RelationNo = -1;
            }
            else
            {
                item.RelationNo = row.RelationNo.Value;
            }
            if (!row.ParentHierarchyId.HasValue)
            {
                // A NULL parent id means the root of a chain, as InsertHierarchy writes it.
                item.ParentHierarchyId = -1;
            }
            else
            {
                item.ParentHierarchyId = row.ParentHierarchyId.Value;
            }
            return item;
        }

        private ChangeLogModifiedValue FillModifiedValue(ChangeLogModifiedValueRow row)
        {
            // ChangeLogItemId comes from the stored foreign key, so a value read here can be
            // matched back to its change log.
            return new ChangeLogModifiedValue {
                ChangeLogItemId = row.ChangeLogId,
                FieldName = row.FieldName, 
                FieldCaption = row.FieldCaption,
                OriginalValue = row.OriginalValue,
                OriginalVisibleValue = row.OriginalVisibleValue,
                NewValue = row.NewValue,
                NewVisibleValue = row.NewVisibleValue,
                IsUploadNeeded = row.UploadNeeded
            };
        }

        void IChangeLogDbManagerHelper.InsertModifiedValue(int changeLogId, string fieldName, string fieldCaption, string oriValue, 
            string oriVisibleValue, string newValue, string newVisibleValue, int order, bool uploadNeeded)
        {
            // The modified value table has no key, so nothing here stops a second row for the same
            // change log and field name.
            _Connection.Insert(
                   CreateModifiedValueRow(changeLogId, fieldName, fieldCaption, oriValue, oriVisibleValue, newValue,
                       newVisibleValue, uploadNeeded));
        }

        /// <summary>
        /// Each null is bound explicitly so the UPDATE writes NULL rather than keeping the old
        /// value.
        /// </summary>
        private static void BindNewModifiedValue(int changeLogId, string fieldName, string fieldCaption, string newValue, 
            string newVisibleValue, SQLiteCommand cmd)
        {
            if (newValue != null)
            {
                cmd.Bind(SQLScriptGenerator.GetBindableColumnId("NewValue"), newValue);
            }
            else
            {
                cmd.Bind(SQLScriptGenerator.GetBindableColumnId("NewValue"), null);
            }
            if (newVisibleValue != null)
            {
                cmd.Bind(SQLScriptGenerator.GetBindableColumnId("NewVisibleValue"), newVisibleValue);
            }
            else
            {
                cmd.Bind(SQLScriptGenerator.GetBindableColumnId("NewVisibleValue"), null);
            }
            // The where-clause values are bound under the same names as the @ChangeLogId and
            // @FieldName placeholders in UpdateModifiedValue.
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("ChangeLogId"), changeLogId);
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("FieldName"), fieldName);
            if (fieldCaption != null)
            {
                cmd.Bind(SQLScriptGenerator.GetBindableColumnId("FieldCaption"), fieldCaption);
            }
            else
            {
                cmd.Bind(SQLScriptGenerator.GetBindableColumnId("FieldCaption"), null);
            }            
        }

        public IList<ChangeLogModifiedValue> GetModifiedValues(int changeLogId)
        {
            // No ORDER BY; an id with no modified values yields an empty list rather than null.
            SQLiteCommand cmd = _Connection.CreateCommand(
                "SELECT * FROM ChangeLogModifiedValue " +
                                      "WHERE ChangeLogId = @ChangeLogId");
            BindChangeLogId(changeLogId, cmd);
            return cmd.ExecuteQuery<ChangeLogModifiedValueRow>().Select(row => FillModifiedValue(row)).ToList();
        }

        public void GetListRefreshFilters(int changeLogId, out IList<ChangeLogListRefreshFilter> predefinedFilters, out IList<ChangeLogListRefreshFilter> configuredFilters)
        {
            SQLiteCommand cmd = _Connection.CreateCommand(
                "SELECT * FROM ChangeLogListRefreshFilter WHERE ChangeLogId = @ChangeLogId");
            // The filters of one change log only; the overload below reads the filters of every
            // log.
            BindChangeLogId(changeLogId, cmd);
            CreateFiltersFromRows(cmd.ExecuteQuery<ChangeLogListRefreshFilterRow>(), out predefinedFilters, out configuredFilters);
        }

        public void GetListRefreshFilters(out IList<ChangeLogListRefreshFilter> predefinedFilters, out IList<ChangeLogListRefreshFilter> configuredFilters)
        {
            SQLiteCommand cmd = _Connection.CreateCommand("SELECT * FROM ChangeLogListRefreshFilter");
            CreateFiltersFromRows(cmd.ExecuteQuery<ChangeLogListRefreshFilterRow>(), out predefinedFilters, out configuredFilters);
        }

        /// <summary>
        /// Splits stored filters into predefined and configured lists by the IsPredefined flag;
        /// with no rows both lists come back empty, never null.
        /// </summary>
        private void CreateFiltersFromRows(List<ChangeLogListRefreshFilterRow> rows, 
            out IList<ChangeLogListRefreshFilter> predefinedFilters, out IList<ChangeLogListRefreshFilter> configuredFilters)
        {
            // Both lists are created before the loop, so callers always get two lists they can
            // enumerate.
            predefinedFilters = new List<ChangeLogListRefreshFilter>();
            configuredFilters = new List<ChangeLogListRefreshFilter>();
            foreach (var row in rows)
            {
                ChangeLogListRefreshFilter filter = FillFilter(row);
                if (row.IsPredefined)
                {
                    predefinedFilters.Add(filter);
                }
                else
                {
                    configuredFilters.Add(filter);
                }
            }
        }

        private ChangeLogListRefreshFilter FillFilter(ChangeLogListRefreshFilterRow row)
        {
            // The stored ints are cast back to FilterSearchType and CriteriaFilterType, mirroring
            // the ints written by InsertListRefreshFilter.
            return new ChangeLogListRefreshFilter
            {
                ChangeLogItemId = row.ChangeLogId,
                FieldName = row.FieldName,
                IsPredefined = row.IsPredefined,
                Value = row.Value,
                SearchType = (FilterSearchType)row.SearchType,
                FilterType = (CriteriaFilterType)row.FilterType
            };
        }

        /// <summary>
        /// Only existence matters, so the Id column is read into a row type whose columns mostly do
        /// not match; any returned row means pending changes exist.
        /// </summary>
        public bool ArePendingOfflineChanges()
        {
            // Passes null for the extra condition, so only the pending clause GetSelectSql builds
            // is applied.
            String sql = ChangeLogDbManagerHelper.GetSelectSql("SELECT Id FROM ChangeLog WHERE 1=1 {0}", 
                null, UploadNeededType.UploadedNeededPendingOnly, true);
            // ExecuteQuery returns a List, so Count() reads the size of the already loaded result;
            // every matching row is fetched before the check.
            return _Connection.CreateCommand(sql).
                ExecuteQuery<ChangeLogModifiedValueRow>().Count() > 0;
        }

        /// <summary>
        /// Returns the first failed item in whatever order the query yields, or null when none
        /// exist.
        /// </summary>
        public ChangeLogItem GetErrorOrWarningChangeLog()
        {
            String sql = ChangeLogDbManagerHelper.GetSelectSql("SELECT * FROM ChangeLog WHERE 1=1 {0}", 
                null, UploadNeededType.UploadedNeededErrorOrWarning, true);
            IEnumerable<ChangeLogRow> rows = _Connection.CreateCommand(sql).
                ExecuteQuery<ChangeLogRow>();
            // rows is already a loaded List, so Count() and First() do not run the query again.
            if (rows.Count() == 0)
            {
                return null;
            }
            return FillChangeLogItem(rows.First(), false);
        }

        /// <summary>
        /// Uses the extra where clause from the helper to narrow the NotUploaded rows before
        /// checking for any.
        /// </summary>
        public bool AreNotUploadedPendingOfflineChanges()
        {
            // Same existence check as ArePendingOfflineChanges, but with UploadedNeeded and the
            // helper's extra where clause.
            String sql = ChangeLogDbManagerHelper.GetSelectSql("SELECT Id FROM ChangeLog WHERE 1=1 {0}", 
                ChangeLogDbManagerHelper.GetNotUploadedPendingOfflineChangesWhere(),
                UploadNeededType.UploadedNeeded, true);
            return _Connection.CreateCommand(sql).
                ExecuteQuery<ChangeLogModifiedValueRow>().Count() > 0;
        }

        /// <summary>
        /// Child tables are emptied before ChangeLog and hierarchy rows. The id counters are left
        /// untouched, so later ids keep increasing.
        /// </summary>
        internal void ClearChangeLogs()
        {
            // Child tables go first, then ChangeLog, then hierarchy rows; nothing here wraps the
            // four deletes in a transaction.
            _Connection.CreateCommand("DELETE FROM ChangeLogModifiedValue").ExecuteNonQuery();
            _Connection.CreateCommand("DELETE FROM ChangeLogListRefreshFilter").ExecuteNonQuery();
            _Connection.CreateCommand("DELETE FROM ChangeLog").ExecuteNonQuery();
            _Connection.CreateCommand("DELETE FROM ChangeLogParentHierarchy").ExecuteNonQuery();
        }

        /// <summary>
        /// Dependent modified values and filters are removed first; then exactly one ChangeLog row
        /// must be deleted or this throws, before any hierarchy rows are touched.
        /// </summary>
        public void DeleteChangeLogItem(ChangeLogItem changeLogItem)
        {
            SQLiteCommand cmd = _Connection.CreateCommand("DELETE FROM ChangeLogModifiedValue WHERE ChangeLogId = @ChangeLogId");
            // Modified values and filters for an id with none simply delete zero rows without an
            // error.
            BindChangeLogId(changeLogItem.Id, cmd); 
            cmd.ExecuteNonQuery();
            cmd = _Connection.CreateCommand("DELETE FROM ChangeLogListRefreshFilter WHERE ChangeLogId = @ChangeLogId");
            BindChangeLogId(changeLogItem.Id, cmd);
            cmd.ExecuteNonQuery();
            
            cmd = _Connection.CreateCommand("DELETE FROM ChangeLog WHERE Id = @ChangeLogId");
            BindChangeLogId(changeLogItem.Id, cmd);
            // A count other than one throws before the hierarchy is touched, so a missing log
            // leaves its hierarchy rows in place.
            if (cmd.ExecuteNonQuery() != 1)
            {
                throw new Exception("ChangeLog deletion failed");
            }

            // -1 means the item had no hierarchy, so nothing is deleted.
            if (changeLogItem.HierarchyId > -1)
            {
                DeleteHierarchyItems(changeLogItem.HierarchyId);
            }
        }

        private void DeleteHierarchyItems(int hierachyItemId)
        {
            // The helper decides which rows of the chain go; each single row is removed through
            // DeleteHierarchyItem.
            _Helper.DeleteHierarchyItems(hierachyItemId);
        }

        /// <summary>
        /// Throws unless exactly one hierarchy row was removed, so removing an already deleted id
        /// fails.
        /// </summary>
        void IChangeLogDbManagerHelper.DeleteHierarchyItem(int hierachyItemId)
        {
            SQLiteCommand cmd = _Connection.CreateCommand(
                "DELETE FROM ChangeLogParentHierarchy WHERE Id = @Id");
            BindHierachyItemId(hierachyItemId, cmd);
            // Anything but one removed row throws, so a hierarchy id shared by two logs fails on
            // the second deletion.
            if (cmd.ExecuteNonQuery() != 1)
            {
                throw new Exception("Hierarchy item deletion failed");
            }
        }

        /// <summary>
        /// Builds the row to insert. Negative hierarchy ids mean "none" and leave the nullable
        /// columns NULL; without GPS the time is DateTime.MinValue rather than NULL because the row
        /// property is not nullable.
        /// </summary>
        private ChangeLogRow CreateChangeLogRow(int changeLogId, OfflineCardId cardId, string pageName, CLStatus status, CLType type, string errorText, CLErrorType errorType, int hierarchyId, int childHierarchyId,
            DateTime creationTime, bool uploadNeeded, string key, long modifiedTime, string firstLine, string secondLine, Guid? groupId, string parentKey, OfflineCardId parentCardId, string parentPageName,
            GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            // GPS doubles are written with the current culture's ToString, which
            // FillChangeLogItem's Parse relies on. A Guid? written with ToString gives the Guid
            // text, or null when empty, and the RFID type becomes a nullable int.
            ChangeLogRow row = new ChangeLogRow
            {
                Id = changeLogId,
                PageName = pageName,
                CreationTime = creationTime,
                CardId = cardId.Value,
                Status = (int)status,
                Type = (int)type,
                ErrorText = errorText,
                ErrorType = (int)errorType,
                UploadNeeded = uploadNeeded,
                NAVKey = key,
                ModifiedTime = modifiedTime,
                FirstLine = firstLine,
                SecondLine = secondLine,
                GroupId = groupId.HasValue ? groupId.ToString() : null,
                ParentNAVKey = parentKey,
                ParentPageName = parentPageName,
                GPSLongitude = gps != null ? gps.Longitude.ToString() : null,
                GPSLatitude = gps != null ? gps.Latitude.ToString() : null,
                GPSAccuracy = gps != null ? gps.Accuracy.ToString() : null,
                GPSDateTime = gps != null ? gps.Time : DateTime.MinValue,
                RFIDGroupId = rfidGroupInfo != null ? rfidGroupInfo.Id.ToString() : null,
                RFIDGroupType = rfidGroupInfo != null ? (int?)rfidGroupInfo.Type : null,
                IsInitiatedByOnClose = isInitiatedByOnClose
            };
            // Example: HierarchyId -1 leaves the column NULL, which FillChangeLogItem reads back
            // as -1; 0 and above are stored as given.
            if (hierarchyId >= 0)
            {
                row.HierarchyId = hierarchyId;
            }
            if (childHierarchyId >= 0)
            {
                row.ChildHierarchyId = childHierarchyId;
            }
            // With no parent card the int property keeps 0; FillChangeLogItem ignores it when
            // ParentPageName is empty.
            if (parentCardId != null)
            {
                row.ParentCardId = parentCardId.Value;
            }
            return row;
        }

        /// <summary>
        /// Negative RelationNo and ParentHierarchyId are left NULL so FillHierarchyItem reads them
        /// back as -1; the card id and key are only written when a UnifiedCardId is present.
        /// </summary>
        private ChangeLogHierarchyRow CreateHierarchyRow(int hierarchyItemId, ChangeLogHierarchyItem hierarchyItem)
        {
            // The id is passed in separately rather than read from the item, because
            // InsertHierarchy may assign a new one.
            ChangeLogHierarchyRow row = new ChangeLogHierarchyRow
            {
                Id = hierarchyItemId,
                PageName = hierarchyItem.PageName,
                ListPageName = hierarchyItem.ListPageName,
                FieldName = hierarchyItem.FieldName,
            };
            if (hierarchyItem.UnifiedCardId != null)
            {
                // The key is written even when the card id is null, so a hierarchy entry can name
                // a card by key only.
                row.NAVKey = hierarchyItem.UnifiedCardId.Key;
                if (hierarchyItem.UnifiedCardId.CardId != null)
                {
                    row.CardId = hierarchyItem.UnifiedCardId.CardId.Value;
                }
            }
            // RelationNo 0 is stored; only negative values stay NULL.
            if (hierarchyItem.RelationNo >= 0)
            {
                row.RelationNo = hierarchyItem.RelationNo;
            }
            // InsertHierarchy sets -1 on the root, which leaves its ParentHierarchyId NULL.
            if (hierarchyItem.ParentHierarchyId >= 0)
            {
                row.ParentHierarchyId = hierarchyItem.ParentHierarchyId;
            }
            return row;
        }

        /// <summary>
        /// The counter row must exist before this runs; RemoveAutoIncrementColumns seeds it, and
        /// Value throws if GetNextId yields null.
        /// </summary>
        protected int GetNextChangeLogId()
        {
            return GetNextId(forHierarchy: false).Value;
        }

        protected int GetNextHierarchyId()
        {
            // Same rule as GetNextChangeLogId, using the hierarchy counter row.
            return GetNextId(forHierarchy: true).Value;
        }

        /// <summary>
        /// Ids come from a counter row in LastChangeLogAndHierarchyId keyed by table name
        /// ("ChangeLog" or "ChangeLogParentHierarchy"), so both sequences live in one table and
        /// never collide with each other's row.
        /// </summary>
        protected int? GetNextId(bool forHierarchy)
        {
            // The row name chooses the counter: ChangeLog ids and hierarchy ids advance
            // independently, each from its own seeded value.
            return _DbHelper.GetNextId("LastChangeLogAndHierarchyId", forHierarchy ? "ChangeLogParentHierarchy" : "ChangeLog");
        }

        public IDictionary<string, int> GetLastChangeLogIds()
        {
            // The dictionary is keyed by counter name, the same names used when seeding and by
            // GetNextId.
            return _DbHelper.GetLastIds("LastChangeLogAndHierarchyId");
        }

        /// <summary>
        /// Passes the ids to the helper first, then replaces every counter row with the given
        /// values.
        /// </summary>
        public void SetLastChangeLogIds(IDictionary<string, int> lastChangeLogIds)
        {
            // The helper receives the values before the counter rows are rewritten, so both end up
            // holding the same numbers.
            ChangeLogDbManagerHelper.InitLastChangeLogIds(lastChangeLogIds);
            _DbHelper.ResetLastIds("LastChangeLogAndHierarchyId", lastChangeLogIds);
        }

        private ChangeLogModifiedValueRow CreateModifiedValueRow(int changeLogId, string fieldName, string fieldCaption, string oriValue, string oriVisibleValue, 
            string newValue, string newVisibleValue, bool uploadNeeded)
        {
            // No order is stored; the row holds only the change log id, field, captions, values
            // and upload flag.
            ChangeLogModifiedValueRow row = new ChangeLogModifiedValueRow
            {
                ChangeLogId = changeLogId,
                FieldName = fieldName,
                FieldCaption = fieldCaption,
                OriginalValue = oriValue,
                OriginalVisibleValue = oriVisibleValue,
                NewValue = newValue,
                NewVisibleValue = newVisibleValue,
                UploadNeeded = uploadNeeded
            };
            return row;
        }

        /// <summary>
        /// The DatabaseHelper is disposed before the base class handles the connection it was built
        /// on.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The DatabaseHelper is disposed whether or not disposing is true, before the base
            // class runs its own Dispose.
            _DbHelper.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Maps ChangeLog columns by property name; ParentCardId and GPSDateTime are non-nullable
        /// here even though the columns allow NULL.
        /// </summary>
        [TableAttribute("ChangeLog")]
        class ChangeLogRow
        {
            /// <summary>
            /// Nullable so a row can be built before an id is known; sqlite-net inserts it as given
            /// because no AutoIncrement attribute is set.
            /// </summary>
            [PrimaryKeyAttribute]
            public int? Id { get; set; }
            /// <summary>
            /// SQLite returns this without a kind, which is why FillChangeLogItem marks it UTC.
            /// </summary>
            public DateTime CreationTime { get; set; }
            public string PageName { get; set; }
            public int CardId { get; set; }
            public int Status { get; set; }
            public int Type { get; set; }
            public string ErrorText { get; set; }
            public int ErrorType { get; set; }
            public int? HierarchyId { get; set; }
            public int? ChildHierarchyId { get; set; }
            public bool UploadNeeded { get; set; }
            public string NAVKey { get; set; }
            /// <summary>
            /// Signed to match the INT64 column; the model uses ulong and casts on both sides.
            /// </summary>
            public long ModifiedTime { get; set; }
            public string FirstLine { get; set; }
            public string SecondLine { get; set; }
            /// <summary>
            /// Holds the Guid text, or null when the log has no group.
            /// </summary>
            public string GroupId { get; set; }
            public string ParentNAVKey { get; set; }
            /// <summary>
            /// Non-nullable, so NULL in the column reads as 0; ParentPageName decides whether a
            /// parent card id counts.
            /// </summary>
            public int ParentCardId { get; set; }
            public string ParentPageName { get; set; }
            public string GPSLongitude { get; set; }
            public string GPSLatitude { get; set; }
            public string GPSAccuracy { get; set; }
            /// <summary>
            /// Written as DateTime.MinValue when there is no GPS position, and read only when
            /// GPSLatitude has text.
            /// </summary>
            public DateTime GPSDateTime { get; set; }
            public string RFIDGroupId { get; set; }
            /// <summary>
            /// Nullable so logs without an RFID group leave the column NULL.
            /// </summary>
            public int? RFIDGroupType { get; set; }
            public bool IsInitiatedByOnClose { get; set; }
        }

        /// <summary>
        /// The modified value table has no primary key; ArePendingOfflineChanges also reuses this
        /// class to read bare Id results.
        /// </summary>
        [TableAttribute("ChangeLogModifiedValue")]
        public class ChangeLogModifiedValueRow
        {
            public int ChangeLogId { get; set; }
            public string FieldName { get; set; }
            public string FieldCaption { get; set; }
            public string OriginalValue { get; set; }
            public string OriginalVisibleValue { get; set; }
            public string NewValue { get; set; }
            public string NewVisibleValue { get; set; }
            public bool UploadNeeded { get; set; }
        }

        /// <summary>
        /// Id is a plain int here, always supplied by InsertHierarchy or by the item itself.
        /// </summary>
        [TableAttribute("ChangeLogParentHierarchy")]
        class ChangeLogHierarchyRow
        {
            [PrimaryKeyAttribute]
            public int Id { get; set; }
            /// <summary>
            /// Nullable so hierarchy entries known by key only leave CardId NULL.
            /// </summary>
            public int? CardId { get; set; }
            public string PageName { get; set; }
            public string ListPageName { get; set; }
            public string FieldName { get; set; }
            public int? RelationNo { get; set; }
            public int? ParentHierarchyId { get; set; }
            public string NAVKey { get; set; }
        }

        /// <summary>
        /// Maps the filter table; SearchType and FilterType hold enum values as ints.
        /// </summary>
        [TableAttribute("ChangeLogListRefreshFilter")]
        public class ChangeLogListRefreshFilterRow
        {
            public int ChangeLogId  { get; set; }
            public string FieldName { get; set; }
            public bool IsPredefined { get; set; }
            public string Value { get; set; }
            public int SearchType { get; set; }
            public int FilterType { get; set; }
        }
    }
}
