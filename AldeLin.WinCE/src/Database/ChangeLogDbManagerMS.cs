/*
 * Persists offline change-log records in SQL Server Compact. Each record is a row in the change
 * log table, with its field edits in a modified-value table and its list-refresh filters in a
 * filter table. The page path that produced it is stored as a chain of hierarchy rows linked
 * through ParentHierarchyId. Row ids are not generated by the database; they are drawn from a
 * counter table keyed by the names "ChangeLog" and "ChangeLogParentHierarchy", optionally over a
 * second connection. Workflow calls are handed to ChangeLogDbManagerHelper, which calls back into
 * the explicit interface members for raw inserts, reads and deletes, while the readers map columns
 * by ordinal and so depend on the create scripts' column order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AldeLin.Card;
using AldeLin.Model.Configuration;
using AldeLin.Model;
using AldeLin.Utils;
using AldeLin.Offline;
using AldeLin.GPSTracking;

namespace AldeLin.Database
{
	/// <summary>
	/// Stores the change log, its modified field values, parent hierarchy and id counters in SQL
	/// Server Compact tables; shared logic lives in ChangeLogDbManagerHelper, which calls back
	/// through the explicit interface members.
	/// </summary>
	class ChangeLogDbManagerMS : DBManagerBaseMS, IChangeLogDBManager<ISQLTransaction>, IChangeLogDbManagerHelper 
	{
		/// <summary>
		/// Used in two places: as the NVARCHAR width in the create script and as the cut length in
		/// BindFirstAndSecondLine, so one change moves both; only the create script uses it for
		/// schema, so an existing table keeps the width it was created with.
		/// </summary>
		protected const int FIRST_LINE_COLUMN_LENGTH = 250;
		/// <summary>
		/// Same double use for the second display line: 250 sizes the SecondLine column and is also
		/// the length a longer string is cut to before it is bound.
		/// </summary>
		protected const int SECOND_LINE_COLUMN_LENGTH = 250;

        /// <summary>
        /// Column order is load-bearing: FillChangeLogItem reads ordinals 0 to 17 in exactly this
        /// sequence (Id at 0, HierarchyId at 7, ModifiedTime at 10, ParentCardId at 17), so a
        /// column inserted anywhere but the end shifts every later read. Id has no identity; values
        /// come from the counter table. An explicit value cannot be inserted into a ROWVERSION
        /// column, and INSERT_SQL_CHANGE_LOG leaves ModifiedTime out. Columns added later by
        /// AddColumnToChangeLog sit after ParentCardId and are read by name.
        /// </summary>
        private static readonly String CREATE_SQL_CHANGE_LOG =
			@"CREATE TABLE {0} 
			(
			Id INTEGER PRIMARY KEY,
			PageName NVARCHAR(75) NOT NULL,
			CardId INT NOT NULL,
			Type INT NOT NULL,
			Status INT NOT NULL,
			ErrorType INT NOT NULL,
			ErrorText nvarchar(400),
			HierarchyId INT,
			CreationTime DATETIME NOT NULL,
			UploadNeeded BIT NOT NULL DEFAULT 1,
			ModifiedTime ROWVERSION NOT NULL,
			NAVKey NVARCHAR(250) NULL,
			FirstLine NVARCHAR(" + FIRST_LINE_COLUMN_LENGTH + "),\r\n\t\t\t" +
			"SecondLine NVARCHAR(" + SECOND_LINE_COLUMN_LENGTH + "),\r\n\t\t\t" +
			"GroupId UNIQUEIDENTIFIER,\r\n\t\t\t" +
			"ParentNAVKey NVARCHAR(250),\r\n\t\t\t" +
			"ParentPageName NVARCHAR(75),\r\n\t\t\t" + 
			"ParentCardId INT);";

		private const string ADD_CREATION_TIME_TO_CHANGE_LOG_SQL = 
			"ALTER TABLE {0} ADD COLUMN CreationTime DATETIME DcarddbEFAULT NULL;";

		private const string SET_CREATION_TIME_CHANGE_LOG_SQL =
			"UPDATE {0} SET CreationTime = GETDATE() WHERE CreationTime IS NULL;";

		private const string ADD_UPLOAD_NEEDED_TO_CHANGE_LOG_SQL =
			"ALTER TABLE {0} ADD COLUMN UploadNeeded BIT NOT NULL DEFAULT 1;";

		private const string ADD_KEY_TO_CHANGE_LOG_SQL =
			"ALTER TABLE {0} ADD COLUMN NAVKey NVARCHAR(250) NULL;";

		/// <summary>
		/// Ordinal layout read by FillModifiedValue: ChangeLogId 0, FieldName 1, the two original
		/// values 2 and 3, the two new values 4 and 5, InsertOrder 6, FieldCaption 7, UploadNeeded
		/// 8. No key is declared; a value belongs to its change log only through ChangeLogId, and
		/// UpdateModifiedValue relies on ChangeLogId plus FieldName naming exactly one row.
		/// </summary>
		private const string CREATE_SQL_MODIFIED_VALUE =
			@"
			CREATE TABLE {0} 
			(
			ChangeLogId INT NOT NULL,
			FieldName nvarchar(75) NOT NULL,
			OriginalValue NTEXT,
			OriginalVisibleValue NTEXT,
			NewValue NTEXT NULL,
			NewVisibleValue NTEXT,
			InsertOrder INT NOT NULL,
			FieldCaption NTEXT DEFAULT NULL,
			UploadNeeded BIT NOT NULL DEFAULT 1
			);";

		private const string ADD_FIELD_CAPTION_TO_CHANGE_LOG_MODIFIED_VALUE_SQL =
			"ALTER TABLE {0} ADD COLUMN FieldCaption NTEXT DEFAULT NULL;";

		private const string ADD_UPLOAD_NEEDED_TO_CHANGE_LOG_MODIFIED_VALUE_SQL =
			"ALTER TABLE {0} ADD COLUMN UploadNeeded BIT NOT NULL DEFAULT 1;";

		/// <summary>
		/// One row per level of the page path; ParentHierarchyId points at another row of this same
		/// table and is NULL at the root. FillHierarchyItem reads by ordinal, with NAVKey last at 7
		/// even though it is bound next to CardId, so new columns belong at the end.
		/// </summary>
		private const string CREATE_SQL_HIERARCHY =
			@"
			CREATE TABLE {0} 
			(
			Id INTEGER PRIMARY KEY,
			PageName nvarchar(75),
			ListPageName nvarchar(75),
			CardId INT,
			FieldName nvarchar(75),
			RelationNo INT,
			ParentHierarchyId INT,
			NAVKey NVARCHAR(250) NULL
			);";

		/// <summary>
		/// Lists every column of the create script except ModifiedTime; the upgrade columns (child
		/// hierarchy, GPS, RFID, on-close flag) are written straight afterwards by
		/// UPDATE_SQL_CHANGE_LOG_ADDED_COLUMNS against the same Id.
		/// </summary>
		private const string INSERT_SQL_CHANGE_LOG = "INSERT INTO {0} " +
			"(Id, PageName, CardId, Type, Status, ErrorType, ErrorText, HierarchyId, CreationTime, UploadNeeded, NAVKey, FirstLine, SecondLine, GroupId, ParentNAVKey, ParentPageName, ParentCardId) " +
			"VALUES (@Id, @PageName, @CardId, @Type, @Status, @ErrorType, @ErrorText, @HierarchyId, @CreationTime, @UploadNeeded, @NAVKey, @FirstLine, @SecondLine, @GroupId, @ParentNAVKey, @ParentPageName, @ParentCardId)";

		/// <summary>
		/// Slot {1} receives the suffix built by GetSelectSql, which starts with " AND" when it is
		/// not empty, so a complete condition must stand before it.
		/// </summary>
		private const string SELECT_SQL_CHANGE_LOG_ORDERED = "SELECT * FROM {0} WHERE CardId = @CardId AND PageName = @PageName {1} ORDER BY Id";

		/// <summary>
		/// Slot {1} takes the comparison operator chosen in the modified-time overload of
		/// GetChangeLogItems; the value side is bound as an 8-byte rowversion by BindModifiedTime.
		/// </summary>
		private const string SELECT_SQL_CHANGE_LOG_BY_MODIFIED_TIME_ORDERED = "SELECT * FROM {0} WHERE ModifiedTime {1} @ModifiedTime ORDER BY Id";

		/// <summary>
		/// The always-true 1=1 gives a suffix starting with " AND" something to attach to; with
		/// UploadNeededType.All and no extra condition the suffix is empty and every row is
		/// selected.
		/// </summary>
		private const string SELECT_SQL_CHANGE_LOG_ALL_ORDERED = "SELECT * FROM {0} WHERE 1=1 {1} ORDER BY Id";

		private const string SELECT_SQL_CHANGE_LOG_ALL = "SELECT * FROM {0} WHERE 1=1 {1}";

		/// <summary>
		/// Selects only Id, which is all ArePendingOfflineChanges needs to detect a row and what
		/// AreNotUploadedPendingOfflineChanges reads through ExecuteScalar.
		/// </summary>
		private const string SELECT_SQL_CHANGE_LOG_ID = "SELECT Id FROM {0} WHERE 1=1 {1}";

		private const string SELECT_SQL_CHANGE_LOG = "SELECT * FROM {0} WHERE Id = @Id";

		/// <summary>
		/// Used by the five-argument ModifyChangeLogState; besides the state it overwrites the
		/// error fields and NAVKey together, so a caller that keeps the key unchanged still has to
		/// pass it.
		/// </summary>
		private const string UPDATE_SQL_CHANGE_LOG_STATE_WITH_ERROR = "UPDATE {0} SET Status = @Status, ErrorType = @ErrorType, ErrorText = @ErrorText, NAVKey = @NAVKey WHERE Id = @Id";
		private const string UPDATE_SQL_CHANGE_LOG_STATE = "UPDATE {0} SET Status = @Status WHERE Id = @id";
		private const string UPDATE_SQL_CHANGE_LOG_STATE_BY_PAGE_AND_CARD_ID = "UPDATE {0} SET Status = @Status WHERE CardId = @CardId AND PageName = @PageName";

		/// <summary>
		/// The doubled braces survive the first Format with the table name, leaving {0} and {1} for
		/// the helper to fill.
		/// </summary>
		private const string UPDATE_SQL_CHANGE_LOG_STATE_TO_DISMISSED =
			"UPDATE {0} SET Status = {{0}} WHERE {{1}}";

		private const string UPDATE_SQL_CHANGE_LOG_KEY = "UPDATE {0} SET NAVKey = @NAVKey WHERE Id = @Id;";

		private const string UPDATE_SQL_CHANGE_LOG_KEY_AND_PARENT_KEY = @"UPDATE {0} SET NAVKey = @NAVKey, ParentNAVKey = @ParentNAVKey WHERE Id = @Id;";

		/// <summary>
		/// Overwrites status, error, key and both display lines of one row; type, card, hierarchy,
		/// creation time and upload flag stay as they were inserted.
		/// </summary>
		private const string UPDATE_SQL_CHANGE_LOG = "UPDATE {0} SET Status = @Status, ErrorType = @ErrorType, ErrorText = @ErrorText, NAVKey = @NAVKey, FirstLine = @FirstLine, SecondLine = @SecondLine WHERE Id = @Id";

		private const string UPDATE_SQL_CHANGE_LOG_KEYS = "UPDATE {0} SET NAVKey = @NAVKey1 WHERE ({1}) AND NAVKey LIKE @NAVKey2 ESCAPE '!'";
		private const string UPDATE_SQL_CHANGE_LOG_KEYS_CARD_ID = "UPDATE {0} SET NAVKey = @NAVKey WHERE ({1}) AND CardId = @CardId AND PageName = @PageName";
		
		private const string UPDATE_SQL_CHANGE_LOG_PARENT_KEYS =
			"UPDATE {0} SET ParentNAVKey = @ParentNAVKey1 WHERE ({1}) AND ParentNAVKey LIKE @ParentNAVKey2 ESCAPE '!'";
		private const string UPDATE_SQL_CHANGE_LOG_PARENT_KEYS_CARD_ID =
			"UPDATE {0} SET ParentNAVKey = @NAVKey WHERE ({1}) AND ParentCardId = @CardId AND ParentPageName = @PageName";


		private const string SELECT_SQL_CHANGE_LOG_MAX_ID = "SELECT ISNULL(MAX(Id), 0) FROM {0}";

        /// <summary>
        /// {0} is the full table name used after ON, and {1} is the name built with false in
        /// GetCreateSQLs, which only forms the index name. The four indexes cover the columns
        /// matched by the key-rename updates and the per-card select.
        /// </summary>
        public const string ADD_PARENT_KEY_INDEX_TO_CHANGE_LOG_SQL =
            "CREATE INDEX i_{1}_ParentKey_Index ON {0} (ParentNAVKey);";

        public const string ADD_KEY_INDEX_TO_CHANGE_LOG_SQL =
			"CREATE INDEX i_{1}_Key_Index ON {0} (NAVKey);";

        public const string ADD_PAGE_NAME_CARD_ID_INDEX_TO_CHANGE_LOG_SQL =
            "CREATE INDEX i_{1}_PageName_CardId_Index ON {0} (PageName, CardId);";

        public const string ADD_PARENT_PAGE_NAME_CARD_ID_INDEX_TO_CHANGE_LOG_SQL =
            "CREATE INDEX i_{1}_Parent_PageName_CardId_Index ON {0} (ParentPageName, ParentCardId);";

		/// <summary>
		/// Matches on ChangeLogId and FieldName; OriginalValue and InsertOrder are never touched by
		/// an update, so the first recorded original and position survive later edits.
		/// </summary>
		private const string UPDATE_SQL_MODIFIED_VALUE = "UPDATE {0} SET NewValue = @NewValue, NewVisibleValue = @NewVisibleValue, FieldCaption = @FieldCaption WHERE ChangeLogId = @ChangeLogId AND FieldName = @FieldName";

		private const string DELETE_SQL_CHANGE_LOG_BY_ID = "DELETE FROM {0} WHERE Id = @ChangeLogId";

		private const string SELECT_SQL_HIERARCHY =
			"SELECT * FROM {0} WHERE Id = @Id";

		private const string SELECT_SQL_HIERARCHY_ORDERED =
			"SELECT * FROM {0} ORDER BY Id";

		private const string INSERT_SQL_HIERARCHY =
			"INSERT INTO {0} (Id, PageName, ListPageName, CardId, FieldName, RelationNo, ParentHierarchyId, NAVKey) VALUES (@Id, @PageName, @ListPageName, @CardId, @FieldName, @RelationNo, @ParentHierarchyId, @NAVKey)";

		private const string DELETE_SQL_HIERARCHY =
			"DELETE FROM {0} WHERE Id = @Id";

		private const string SELECT_SQL_HIERARCHY_MAX_ID = "SELECT ISNULL(MAX(Id), 0) FROM {0}";

		/// <summary>
		/// Slots pair one to one with BindModifiedValueInsert; InsertOrder is the position
		/// SELECT_SQL_MODIFIED_VALUE sorts by.
		/// </summary>
		private const string INSERT_SQL_MODIFIED_VALUE =
			"INSERT INTO {0} (ChangeLogId, FieldName, OriginalValue, OriginalVisibleValue, NewValue, NewVisibleValue, InsertOrder, FieldCaption, UploadNeeded) VALUES (@ChangeLogId, @FieldName, @OriginalValue, @OriginalVisibleValue, @NewValue, @NewVisibleValue, @InsertOrder, @FieldCaption, @UploadNeeded)";

		/// <summary>
		/// Sorting by InsertOrder returns a change log's values in the order they were passed to
		/// InsertModifiedValue.
		/// </summary>
		private const string SELECT_SQL_MODIFIED_VALUE =
			"SELECT * FROM {0} WHERE ChangeLogId = @ChangeLogId ORDER BY InsertOrder";

		private const string SELECT_SQL_MODIFIED_VALUE_ORDERED =
			"SELECT * FROM {0}";

		private const string DELETE_SQL_MODIFIED_VALUE =
			"DELETE FROM {0} WHERE ChangeLogId = @ChangeLogId";

		/// <summary>
		/// These statements take the counter table name in {0}.
		/// </summary>
		public const string SELECT_SQL_LAST_CHANGELOG_ID = "SELECT Id FROM {0}";
		public const string UPDATE_SQL_LAST_CHANGELOG_ID = "UPDATE {0} SET Id = {1}";
		public const string INSERT_SQL_LAST_CHANGELOG_ID = "INSERT INTO {0} (Id) SELECT ISNULL(MAX(Id), 0), FROM [{1}]";

		/// <summary>
		/// Filters are tied to a change log by ChangeLogId and read back by column name in
		/// GetListRefreshFilters; Value and both type columns are NOT NULL, so every stored filter
		/// carries a value and two enum codes.
		/// </summary>
		private const string CREATE_SQL_LIST_REFRESH_FILTER =
			@"CREATE TABLE {0} 
			(
			ChangeLogId INT NOT NULL,
			FieldName NVARCHAR(75) NOT NULL,
			IsPredefined BIT NOT NULL,
			Value NTEXT NOT NULL,
			SearchType INT NOT NULL,
			FilterType INT NOT NULL
			);";

		private const string INSERT_SQL_LIST_REFRESH_FILTER =
			"INSERT INTO {0} (ChangeLogId, FieldName, IsPredefined, Value, SearchType, FilterType) VALUES (@ChangeLogId, @FieldName, @IsPredefined, @Value, @SearchType, @FilterType)";

		private const string UPDATE_SQL_LIST_REFRESH_FILTER =
			"UPDATE {0} SET Value = @Value WHERE ChangeLogId = @ChangeLogId AND FieldName = @FieldName";

		private const string SELECT_SQL_LIST_REFRESH_FILTER = "SELECT * FROM {0}";

		/// <summary>
		/// The columns added after the create script: the child hierarchy, the GPS position, the
		/// RFID group and the on-close flag, written after the row is inserted.
		/// </summary>
		private const string UPDATE_SQL_CHANGE_LOG_ADDED_COLUMNS =
			"UPDATE {0} SET ChildHierarchyId = @ChildHierarchyId, GPSLongitude = @GPSLongitude, GPSLatitude = @GPSLatitude, GPSAccuracy = @GPSAccuracy, GPSDateTime = @GPSDateTime, RFIDGroupId = @RFIDGroupId, RFIDGroupType = @RFIDGroupType, IsInitiatedByOnClose = @IsInitiatedByOnClose WHERE Id = @Id";

		/// <summary>
		/// Name is the primary key, so the table holds at most one counter per name; the names used
		/// in this class are "ChangeLog" and "ChangeLogParentHierarchy", seeded in
		/// RemoveAutoIncrementColumns and read in the private GetNextId.
		/// </summary>
		private const string CREATE_SQL_LAST_CHANGELOG_ID =
			@"CREATE TABLE {0} 
			(
				Name NVARCHAR(75) PRIMARY KEY,
				Id INT DEFAULT 0
			);";

		/// <summary>
		/// Hierarchy table first, then the change log with its four indexes, then modified values
		/// and the id counter table.
		/// </summary>
		public string[] GetCreateSQLs(string dbTypePostFix)
		{
			// Two names for the change log table: the first is used in the table DDL and as {0} of
			// the index templates, the second, built with false, only fills slot {1} and so
			// appears inside each index name.
			string tableName = BuildTableName("ChangeLog", dbTypePostFix);
			string readOnlyTableName = BuildTableName("ChangeLog", dbTypePostFix, false);

			return new string[] {
				string.Format(CREATE_SQL_HIERARCHY, BuildTableName("ChangeLogParentHierarchy", dbTypePostFix)),
				string.Format(CREATE_SQL_CHANGE_LOG, tableName),
				string.Format(ADD_KEY_INDEX_TO_CHANGE_LOG_SQL, tableName, readOnlyTableName),
                string.Format(ADD_PARENT_KEY_INDEX_TO_CHANGE_LOG_SQL, tableName, readOnlyTableName),
                string.Format(ADD_PAGE_NAME_CARD_ID_INDEX_TO_CHANGE_LOG_SQL, tableName, readOnlyTableName),
                string.Format(ADD_PARENT_PAGE_NAME_CARD_ID_INDEX_TO_CHANGE_LOG_SQL, tableName, readOnlyTableName),
				string.Format(CREATE_SQL_MODIFIED_VALUE, BuildTableName("ChangeLogModifiedValue", dbTypePostFix)),
				string.Format(CREATE_SQL_LIST_REFRESH_FILTER, BuildTableName("ChangeLogListRefreshFilter", dbTypePostFix)),
				string.Format(CREATE_SQL_LAST_CHANGELOG_ID, BuildTableName("LastChangeLogAndHierarchyId", dbTypePostFix))
			};
		}

		/// <summary>
		/// Same five tables in the same order as GetCreateSQLs and PureTableNames, each with the
		/// postfix applied; a table added to one of the three lists needs adding to the other two.
		/// </summary>
		public string[] GetTableNames(string dbTypePostFix)
		{
			return new string[] {
				BuildTableName("ChangeLogParentHierarchy", dbTypePostFix),
				BuildTableName("ChangeLog", dbTypePostFix),
				BuildTableName("ChangeLogModifiedValue", dbTypePostFix),
				BuildTableName("ChangeLogListRefreshFilter", dbTypePostFix),
				BuildTableName("LastChangeLogAndHierarchyId", dbTypePostFix)
			};
		}

        /// <summary>
        /// The bare names without BuildTableName applied; a new array is built on each get, so a
        /// caller changing it does not affect later reads.
        /// </summary>
        public string[] PureTableNames
        {
			get
            {
                return new string[]
                {
                    "ChangeLogParentHierarchy",
                    "ChangeLog",
                    "ChangeLogModifiedValue",
                    "ChangeLogListRefreshFilter",
                    "LastChangeLogAndHierarchyId"
                };
            }
		}


		/// <summary>
		/// These four properties use the one-argument BuildTableName and supply the table in every
		/// runtime query of this class, while GetCreateSQLs and GetTableNames pass the postfix
		/// explicitly.
		/// </summary>
		protected string TableNameChangeLog { get { return BuildTableName("ChangeLog"); } }

		protected string TableNameHierarchy { get { return BuildTableName("ChangeLogParentHierarchy"); } }

		protected string TableNameModifiedValue { get { return BuildTableName("ChangeLogModifiedValue"); } }

		protected string TableNameListRefreshFilter { get { return BuildTableName("ChangeLogListRefreshFilter"); } }

		/// <summary>
		/// Created once in the constructor with this instance; the helper and this class call each
		/// other, and the explicit IChangeLogDbManagerHelper members form the callback surface the
		/// helper works through.
		/// </summary>
		private readonly ChangeLogDbManagerHelper _Helper;

		/// <summary>
		/// Passes DatabaseFileType.Config to the base. nextIdConnection may be null; GetNextId then
		/// draws ids on the main connection.
		/// </summary>
		public ChangeLogDbManagerMS(ISQLConnection connection, ISQLConnection nextIdConnection, bool connectionOwned, string aldeLinInstanceId, string dbTypePostFix)
			: base(connection, nextIdConnection, connectionOwned, aldeLinInstanceId, DatabaseFileType.Config, dbTypePostFix)
		{
			_Helper = new ChangeLogDbManagerHelper(this);
		}

        /// <summary>
        /// The schema-upgrade steps below return without work, because the MS create script already
        /// contains every column and index.
        /// </summary>
        public void AddCreationTimeColumnToChangeLog()
        {
            // Not needed in MS
        }

        public void AddFieldCaptionColumnToChangeLogModifiedValue()
        {
            // Not needed in MS
        }

		public void AddUploadNeededColumnToChangeLog()
		{
			// Not needed in MS
		}

		public void AddUploadNeededColumnToChangeLogModifiedValue()
		{
			// Not needed in MS
		}

		/// <summary>
		/// The boolean upgrade stubs return false, which reports that no column was added in this
		/// run.
		/// </summary>
		public bool AddKeyColumnToChangeLog()
		{
            // Not needed in MS
            return false;
		}

        /// <summary>
        /// Seeds the id counter table only when it is empty: one row per table name, starting from
        /// the current highest Id or 0, so newly drawn ids continue after existing rows.
        /// </summary>
        public void RemoveAutoIncrementColumns()
        {
            // Runs on the main connection, not on _NextIdConnection.
            DatabaseHelperMS dbHelper = CreateDatabaseHelper(_Connection);
            string tableName = BuildTableName("LastChangeLogAndHierarchyId", _DbTypePostFix);
            // Seeding happens only for a completely empty counter table; when any row exists
            // neither insert runs, so a table holding just one of the two names is left as it is.
            if (dbHelper.IsTableEmpty(tableName))
            {
                // Example: with change log ids up to 42 this inserts Id 42 under Name 'ChangeLog';
                // an empty change log table gives 0 through ISNULL. The name is written as a
                // literal and must equal the one GetNextId passes.
                dbHelper.RunSql(string.Format("INSERT INTO {0} (Id, Name) SELECT ISNULL(MAX({1}), 0), '{2}' FROM {3}", tableName, "Id", "ChangeLog", BuildTableName("ChangeLog")));
                // Same seed for the hierarchy counter, keyed 'ChangeLogParentHierarchy' and taken
                // from the highest hierarchy Id.
                dbHelper.RunSql(string.Format("INSERT INTO {0} (Id, Name) SELECT ISNULL(MAX({1}), 0), '{2}' FROM {3}", tableName, "Id", "ChangeLogParentHierarchy", BuildTableName("ChangeLogParentHierarchy")));
            }
        }

        public void AddModifiedTimeColumnToChangeLog()
        {
            // Not needed in MS
        }

        public void AddFirstAndSecondLineToChangeLog()
        {
            // Not needed in MS
        }

        public bool AddGroupIdToChangeLog()
        {
            // Not needed in MS
            return false;
        }

        public bool AddParentKeyToChangeLog()
        {
            // Not needed in MS
            return false;
        }

        public bool AddParentCardIdToChangeLog()
        {
            // Not needed in MS
            return false;
        }

        public bool AddParentPageNameToChangeLog()
        {
            // Not needed in MS
            return false;
        }
        
        public void AddParentKeyIndexToChangeLog()
        {
            // Not needed in MS
        }

        public void AddKeyIndexToChangeLog()
        {
            // Not needed in MS
        }

        public void AddPageNameCardIdIndexToChangeLog()
        {
            // Not needed in MS
        }

        public void AddParentPageNameCardIdIndexToChangeLog()
        {
            // Not needed in MS
        }

        public void AddKeyToChangeLogHierarchy()
        {
            // Not needed in MS
        }

        /// <summary>
        /// Adds a column the create script does not have, unless an earlier run added it already.
        /// </summary>
        private bool AddColumnToChangeLog(string column, string type)
        {
            DatabaseHelperMS dbHelper = CreateDatabaseHelper(_Connection);
            // The existence check uses the table name built with false, while the ALTER below uses
            // TableNameChangeLog.
            if (dbHelper.CheckColumnExists(BuildTableName("ChangeLog", _DbTypePostFix, false), column))
            {
                return false;
            }
            // Column name and type are placed into the statement as text; every caller in this
            // class passes fixed literals, one column per call.
            dbHelper.RunSql(string.Format("ALTER TABLE {0} ADD {1} {2}", TableNameChangeLog, column, type));
            return true;
        }

        public void AddChildHierachyIdToChangeLog()
        {
            // The result is ignored; calling again finds the column and does nothing.
            AddColumnToChangeLog("ChildHierarchyId", "INT NULL");
        }

        public void AddGPSTrackingToChangeLog()
        {
            // Each GPS column is checked on its own, so if an earlier run added only some of them,
            // the missing ones are still added here.
            AddColumnToChangeLog("GPSLongitude", "NVARCHAR(50) NULL");
            AddColumnToChangeLog("GPSLatitude", "NVARCHAR(50) NULL");
            AddColumnToChangeLog("GPSAccuracy", "NVARCHAR(50) NULL");
            AddColumnToChangeLog("GPSDateTime", "DATETIME NULL");
        }

        public bool AddRFIDGroupIdToChangeLog()
        {
            return AddColumnToChangeLog("RFIDGroupId", "NVARCHAR(50) NULL");
        }

        public bool AddRFIDGroupTypeToChangeLog()
        {
            return AddColumnToChangeLog("RFIDGroupType", "INT NULL");
        }

        public bool AddIsInitiatedByOnCloseToChangeLog()
        {
            // NOT NULL DEFAULT 0 fills rows that already exist with 0, which FillChangeLogItem
            // needs because it converts this column without a DBNull check.
            return AddColumnToChangeLog("IsInitiatedByOnClose", "BIT NOT NULL DEFAULT 0");
        }

        /// <summary>
        /// Card create, update and delete are forwarded unchanged to the helper, which writes
        /// through the explicit members of this class.
        /// </summary>
        public void CreateCard(Page page, OfflineCardId cardId, IList<ChangeLogModifiedValue> modifications, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, bool uploadNeeded, string key, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            _Helper.CreateCard(page, cardId, modifications, hierarchyItem, creationTime, uploadNeeded, key, groupId, rfidGroupInfo, isInitiatedByOnClose);
        }

        public void UpdateCard(Page page, OfflineCardId cardId, IList<ChangeLogModifiedValue> modifications, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, bool uploadNeeded, string key, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            _Helper.UpdateCard(page, cardId, modifications, hierarchyItem, creationTime, uploadNeeded, key, groupId, rfidGroupInfo, isInitiatedByOnClose);
        }

        public void DeleteCard(Page page, OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, bool uploadNeeded, string key, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            _Helper.DeleteCard(page, cardId, hierarchyItem, creationTime, uploadNeeded, key, groupId, rfidGroupInfo, isInitiatedByOnClose);
        }

		/// <summary>
		/// Writes one change log row in two statements: the base insert, then an update of the
		/// upgrade columns keyed by the same Id. The id returned is the one actually used, whether
		/// passed in or drawn from the counter.
		/// </summary>
		int IChangeLogDbManagerHelper.InsertChangeLog(int? changeLogId, OfflineCardId cardId, string pageName, CLStatus status, CLType type, string errorText, CLErrorType errorType, int hierarchyId,
			int childHierarchyId, DateTime creationTime, bool uploadNeeded, string key, ulong modifiedTime, string firstLine, string secondLine, Guid? groupId, string parentKey, OfflineCardId parentCardId, string parentPageName,
			GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
		{
			// A null id draws the next one from the counter table; a given id is inserted as is.
			if (changeLogId == null)
			{
				changeLogId = GetNextChangeLogId();
			}

			string insertSQL = String.Format(INSERT_SQL_CHANGE_LOG, TableNameChangeLog);
			using (ISQLCommand cmd = GetCommand(insertSQL))
			{
                BindChangeLogInsert(changeLogId.Value, cardId, pageName, type, status, errorText, errorType, hierarchyId, creationTime, uploadNeeded, key, firstLine, secondLine, groupId, parentKey, parentCardId, parentPageName, cmd);

				cmd.ExecuteNonQuery();
			}

			// The second statement finds the row just inserted by its Id; its row count is not
			// checked.
			using (ISQLCommand cmd = GetCommand(String.Format(UPDATE_SQL_CHANGE_LOG_ADDED_COLUMNS, TableNameChangeLog)))
			{
				BindId(changeLogId.Value, cmd);
				// Like the hierarchy id, a negative child hierarchy id is written as NULL.
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ChildHierarchyId"), childHierarchyId < 0 ? (object)DBNull.Value : childHierarchyId);
				// GPS numbers are stored as invariant-culture text so FillChangeLogItem can parse
				// them back with the same culture; under a comma-decimal culture 12.5 would
				// otherwise be written as "12,5".
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("GPSLongitude"), gps != null ? (object)gps.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) : DBNull.Value);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("GPSLatitude"), gps != null ? (object)gps.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) : DBNull.Value);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("GPSAccuracy"), gps != null ? (object)gps.Accuracy.ToString(System.Globalization.CultureInfo.InvariantCulture) : DBNull.Value);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("GPSDateTime"), gps != null ? (object)gps.Time : DBNull.Value);
				// The RFID id is stored as Guid text and rebuilt with new Guid(string) when read;
				// the type goes in as its integer code.
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("RFIDGroupId"), rfidGroupInfo != null ? (object)rfidGroupInfo.Id.ToString() : DBNull.Value);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("RFIDGroupType"), rfidGroupInfo != null ? (object)(int)rfidGroupInfo.Type : DBNull.Value);
				// Bound as a plain bool with no null case, matching the NOT NULL DEFAULT 0 column.
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("IsInitiatedByOnClose"), isInitiatedByOnClose);
				cmd.ExecuteNonQuery();
			}

			return changeLogId.Value;
		}

		/// <summary>
		/// Rows of one card on one page in Id order, filtered by upload flag through GetSelectSql.
		/// With withModifiedValues each item costs one further query for its values.
		/// </summary>
		public IList<ChangeLogItem> GetChangeLogItems(string pageName, OfflineCardId cardId, UploadNeededType uploadedNeededType, bool withModifiedValues)
		{
			List<ChangeLogItem> changeLogItems = new List<ChangeLogItem>();

			string sql = GetSelectSql(SELECT_SQL_CHANGE_LOG_ORDERED, uploadedNeededType);
			using (ISQLCommand cmd = GetCommand(sql))
			{
                BindCardIdWhere(pageName, cardId, cmd);

				using (ISQLDataReader dr = cmd.ExecuteReader())
				{
					while (dr.Read())
					{
						changeLogItems.Add(FillChangeLogItem(dr));
					}
				}
			}

			if (withModifiedValues)
			{
				CollectModifiedValues(changeLogItems);
			}

			return changeLogItems;
		}

		/// <summary>
		/// Same as the card-scoped overload without the card filter; with UploadNeededType.All it
		/// returns the whole table.
		/// </summary>
		public IList<ChangeLogItem> GetChangeLogItems(UploadNeededType uploadedNeededType, bool withModifiedValues)
		{
			List<ChangeLogItem> changeLogItems = new List<ChangeLogItem>();

			string sql = GetSelectSql(SELECT_SQL_CHANGE_LOG_ALL_ORDERED, uploadedNeededType);
			using (ISQLCommand cmd = GetCommand(sql))
			{
				using (ISQLDataReader dr = cmd.ExecuteReader())
				{
					while (dr.Read())
					{
						changeLogItems.Add(FillChangeLogItem(dr));
					}
				}
			}

			if (withModifiedValues)
			{
				CollectModifiedValues(changeLogItems);
			}

			return changeLogItems;
		}

		/// <summary>
		/// Unlike the public overloads, this one always loads the modified values of every row it
		/// returns.
		/// </summary>
		IList<ChangeLogItem> IChangeLogDbManagerHelper.GetChangeLogItems(ulong modifiedTime, bool newerThanModifiedTime)
		{
			List<ChangeLogItem> changeLogItems = new List<ChangeLogItem>();

			// A newer-than query uses ">" and the other case "<=", so the two calls split the rows
			// with none missed or duplicated.
			string sql = string.Format(SELECT_SQL_CHANGE_LOG_BY_MODIFIED_TIME_ORDERED, TableNameChangeLog, newerThanModifiedTime ? ">" : "<=");
			using (ISQLCommand cmd = GetCommand(sql))
			{
                BindModifiedTime(modifiedTime, cmd);
				using (ISQLDataReader dr = cmd.ExecuteReader())
				{
					while (dr.Read())
					{
						changeLogItems.Add(FillChangeLogItem(dr));
					}
				}
			}

			CollectModifiedValues(changeLogItems);
			return changeLogItems;
		}

		/// <summary>
		/// No filter and no modified values: the raw rows in Id order, built with an empty suffix
		/// in slot {1}.
		/// </summary>
		List<ChangeLogItem> IChangeLogDbManagerHelper.GetChangeLogItems()
		{
			List<ChangeLogItem> changeLogItems = new List<ChangeLogItem>();

			string sql = string.Format(SELECT_SQL_CHANGE_LOG_ALL_ORDERED, TableNameChangeLog, string.Empty);
			using (ISQLCommand cmd = GetCommand(sql))
			{
				using (ISQLDataReader dr = cmd.ExecuteReader())
				{
					while (dr.Read())
					{
						changeLogItems.Add(FillChangeLogItem(dr));
					}
				}
			}

			return changeLogItems;
		}

		public IList<ChangeLogItemWithHierarchies> GetChangeLogItemsWithHierarchies(ulong modifiedTime, bool newerThanModifiedTime)
		{
			return _Helper.GetChangeLogItemsWithHierarchies(modifiedTime, newerThanModifiedTime);
		}

		/// <summary>
		/// Modified values are not loaded here; the helper receives the bare items together with
		/// false.
		/// </summary>
		public IList<ChangeLogItemWithHierarchies> GetChangeLogItemsWithHierarchies(UploadNeededType uploadNeededType)
		{
			IList<ChangeLogItem> changeLogItems = GetChangeLogItems(uploadNeededType, false);
			return _Helper.GetChangeLogItemsWithHierarchies(changeLogItems, false);
		}

		/// <summary>
		/// Returns null when no row has the Id; modified values are only loaded for an item that
		/// was found.
		/// </summary>
		public ChangeLogItem GetChangeLogItem(int changeLogId, bool withModifiedValues)
		{
			ChangeLogItem changeLogItem = null;

			string sql = string.Format(SELECT_SQL_CHANGE_LOG, TableNameChangeLog);
			using (ISQLCommand cmd = GetCommand(sql))
			{
				BindId(changeLogId, cmd);

				using (ISQLDataReader dr = cmd.ExecuteReader())
				{
					if (dr.Read())
					{
						changeLogItem = FillChangeLogItem(dr);
					}
				}
			}

			if (withModifiedValues && changeLogItem != null)
			{
				CollectModifiedValues(new ChangeLogItem[] { changeLogItem });
			}

			return changeLogItem;
		}

		/// <summary>
		/// Every hierarchy row in Id order, unlinked: FillHierarchyItem sets ParentHierarchyId but
		/// not ParentHierarchy, so the chains are not assembled here.
		/// </summary>
		List<ChangeLogHierarchyItem> IChangeLogDbManagerHelper.GetHierarchyItems()
		{
			List<ChangeLogHierarchyItem> hierarchyItems = new List<ChangeLogHierarchyItem>();

			string sql = string.Format(SELECT_SQL_HIERARCHY_ORDERED, TableNameHierarchy);
			using (ISQLCommand cmd = GetCommand(sql))
			{
				using (ISQLDataReader dr = cmd.ExecuteReader())
				{
					while (dr.Read())
					{
						hierarchyItems.Add(FillHierarchyItem(dr));
					}
				}
			}

			return hierarchyItems;
		}

		/// <summary>
		/// Every value of every change log in one query; the statement has no ORDER BY, so rows
		/// come in whatever order the table returns.
		/// </summary>
		List<ChangeLogModifiedValue> IChangeLogDbManagerHelper.GetModifiedValues()
		{
			List<ChangeLogModifiedValue> modifiedValueItems = new List<ChangeLogModifiedValue>();

			string sql = string.Format(SELECT_SQL_MODIFIED_VALUE_ORDERED, TableNameModifiedValue);
			using (ISQLCommand cmd = GetCommand(sql))
			{
				using (ISQLDataReader dr = cmd.ExecuteReader())
				{
					while (dr.Read())
					{
						modifiedValueItems.Add(FillModifiedValue(dr));
					}
				}
			}

			return modifiedValueItems;
		}
		/// <summary>
		/// Runs the given text on a command created directly from _Connection rather than through
		/// GetCommand.
		/// </summary>
		void IChangeLogDbManagerHelper.ExecuteNonQuery(string sql)
		{
			ISQLCommand command = _Connection.CreateCommand(sql);
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Public form: no extra condition and no TOP (1).
		/// </summary>
		public string GetSelectSql(string sql, UploadNeededType uploadNeededType)
		{
			return GetSelectSql(sql, (string)null, uploadNeededType, false);
		}

		/// <summary>
		/// Fills {0} with the change log table and {1} with a suffix of AND clauses. Example:
		/// UploadNeededType.NotUploadNeeded with no extra condition gives the suffix " AND
		/// UploadNeeded =0", so SELECT_SQL_CHANGE_LOG_ALL_ORDERED becomes SELECT * FROM
		/// &lt;table&gt; WHERE 1=1 AND UploadNeeded =0 ORDER BY Id.
		/// </summary>
		private string GetSelectSql(string sql, string extraCondition, UploadNeededType uploadNeededType, bool firstOnly)
		{
			if (firstOnly)
			{
				// With firstOnly, TOP (1) is inserted after the first lowercase "select" found by
				// IndexOf; the SQL templates here are written in uppercase, so a template without
				// a lowercase "select" makes IndexOf return -1 and the insert position becomes
				// "select".Length, not the start of the statement.
				sql = sql.Insert(sql.IndexOf("select") + "select".Length + 1, " TOP (1) ");
			}

			StringBuilder suffix = new StringBuilder();

			// UploadNeeded is filtered as 1 for the push kinds and 0 for internal-only; All adds
			// no filter.
			if (uploadNeededType != UploadNeededType.All)
			{
				suffix.AppendFormat(" AND {0} =", "UploadNeeded");
				if (uploadNeededType == UploadNeededType.UploadedNeededPendingOnly || uploadNeededType == UploadNeededType.UploadedNeeded || uploadNeededType == UploadNeededType.UploadedNeededErrorOrWarning)
				{
					suffix.Append("1");
				}
				else if (uploadNeededType == UploadNeededType.NotUploadNeeded)
				{
					suffix.Append("0");
				}
			}

			// The helper's fragments are appended with no separator, so each must bring its own
			// leading space and connector; they follow the UploadNeeded = 1 test and narrow it
			// further.
			if (uploadNeededType == UploadNeededType.UploadedNeededPendingOnly)
			{
				suffix.Append(ChangeLogDbManagerHelper.GetPendingOfflineChangesWhere());
			}
			else if (uploadNeededType == UploadNeededType.UploadedNeededErrorOrWarning)
			{
				suffix.Append(ChangeLogDbManagerHelper.GetErrorOrWarningOfflineChangesWhere());
			}

			// The extra condition goes last and likewise needs its own leading AND; null adds
			// nothing.
			if (extraCondition != null)
			{
				suffix.Append(extraCondition);
			}

			// The built suffix fills slot {1}, so every template passed in must place {1} where
			// extra AND clauses may go.
			return string.Format(sql, TableNameChangeLog, suffix);
		}

		/// <summary>
		/// Sets only Status; error fields and key keep their stored values.
		/// </summary>
		public void ModifyChangeLogState(int changeLogId, CLStatus status)
		{
			string sql = string.Format(UPDATE_SQL_CHANGE_LOG_STATE, TableNameChangeLog);

			using (ISQLCommand cmd = GetCommand(sql))
			{
				BindId(changeLogId, cmd);
				BindStatus(status, cmd);

				// Each single-row update must change exactly one row; zero or more than one
				// throws.
				if (cmd.ExecuteNonQuery() != 1)
				{
					throw new Exception("ChangeLog update failed");
				}
			}
		}

		public void ModifyChangeLogState(int changeLogId, CLStatus status, CLErrorType errorType, string errorText, string cardKey)
		{
			string sql = String.Format(UPDATE_SQL_CHANGE_LOG_STATE_WITH_ERROR, TableNameChangeLog);

			using (ISQLCommand cmd = GetCommand(sql))
			{
				BindId(changeLogId, cmd);
				BindStatus(status, cmd);
				BindError(errorType, errorText, cmd);
				BindKey(cardKey, cmd);

				if (cmd.ExecuteNonQuery() != 1)
				{
					throw new Exception("ChangeLog update failed");
				}
			}
		}

		public void ModifyChangesLogStateToDismissed()
		{
			_Helper.ModifyChangesLogStateToDismissed(string.Format(UPDATE_SQL_CHANGE_LOG_STATE_TO_DISMISSED, TableNameChangeLog));
		}

		/// <summary>
		/// Replaces the key of one row and leaves ParentNAVKey alone; SetChangeLogKeyAndParentKey
		/// sets both in one statement.
		/// </summary>
		public void SetChangeLogKey(int changeLogId, string key)
		{
			string sql = string.Format(UPDATE_SQL_CHANGE_LOG_KEY, TableNameChangeLog);
			using (ISQLCommand cmd = GetCommand(sql))
			{
				BindId(changeLogId, cmd);
				BindKey(key, cmd);

				if (cmd.ExecuteNonQuery() != 1)
				{
					throw new Exception("ChangeLog update failed");
				}
			}
		}

		public void SetChangeLogKeyAndParentKey(int changeLogId, string key, string parentKey)
		{
			string sql = string.Format(UPDATE_SQL_CHANGE_LOG_KEY_AND_PARENT_KEY, TableNameChangeLog);
			using (ISQLCommand cmd = GetCommand(sql))
			{
				BindId(changeLogId, cmd);
				BindKey(key, cmd);
				// An empty or null parentKey is stored as NULL by BindParentKey.
				BindParentKey(parentKey, cmd);

				if (cmd.ExecuteNonQuery() != 1)
				{
					throw new Exception("ChangeLog update failed");
				}
			}
		}

		/// <summary>
		/// Renames keys by prefix across every row whose status is in statuses. isParentKey
		/// switches both the template and the parameter names (NAVKey1 and NAVKey2 versus
		/// ParentNAVKey1 and ParentNAVKey2), and the two choices must stay paired.
		/// </summary>
		public void SetChangeLogsKey(string currentKeyWithoutVersion, string newKey, CLStatus[] statuses, bool isParentKey)
		{
			string sql = string.Format(isParentKey ? UPDATE_SQL_CHANGE_LOG_PARENT_KEYS : UPDATE_SQL_CHANGE_LOG_KEYS, TableNameChangeLog, ChangeLogDbManagerHelper.GetStatusCondition(statuses));
			using (ISQLCommand cmd = GetCommand(sql))
			{
				if (isParentKey)
				{
					// The pattern is the key without version plus a trailing wildcard, so every
					// stored key that begins with that prefix matches, whatever follows it.
					BindParentKeys(newKey, SQLScriptGenerator.EscapeLikeValue(currentKeyWithoutVersion) + "%%", cmd);
				}
				else
				{
					BindKeys(newKey, SQLScriptGenerator.EscapeLikeValue(currentKeyWithoutVersion) + "%%", cmd);
				}

				int updated = cmd.ExecuteNonQuery();
				// Zero updated rows is treated as a failure, so callers must only rename keys that
				// at least one row with a listed status still holds.
				if (updated == 0)
				{
					throw new Exception("ChangeLogs update failed");
				}
			}
		}

		public void SetChangeLogsKey(OfflineCardId cardId, string pageName, string newKey, CLStatus[] statuses, bool isParentKey)
		{
			// Matching here is by exact card and page rather than by key pattern; for parent keys
			// the same @CardId and @PageName are compared with ParentCardId and ParentPageName.
			string sql = string.Format(isParentKey ? UPDATE_SQL_CHANGE_LOG_PARENT_KEYS_CARD_ID : UPDATE_SQL_CHANGE_LOG_KEYS_CARD_ID, TableNameChangeLog, ChangeLogDbManagerHelper.GetStatusCondition(statuses));
			using (ISQLCommand cmd = GetCommand(sql))
			{
				BindKey(newKey, cmd);
				BindCardIdWhere(pageName, cardId, cmd);

				int updated = cmd.ExecuteNonQuery();
				// As with the prefix variant, an update that touches no rows throws instead of
				// being a silent no-op.
				if (updated == 0)
				{
					throw new Exception("ChangeLogs update failed");
				}
			}
		}

		/// <summary>
		/// A change log holding the same FieldName twice makes this update hit two rows and throw;
		/// no matching row throws as well.
		/// </summary>
		public void UpdateModifiedValue(int changeLogId, ChangeLogModifiedValue modifiedValue)
		{
			string sql = string.Format(UPDATE_SQL_MODIFIED_VALUE, TableNameModifiedValue);

			using (ISQLCommand cmd = GetCommand(sql))
			{
				BindNewModifiedValueUpdate(changeLogId, modifiedValue.FieldName, modifiedValue.FieldCaption, modifiedValue.NewValue, modifiedValue.NewVisibleValue, cmd);

				if (cmd.ExecuteNonQuery() != 1)
				{
					throw new Exception("ChangeLog modified value update failed");
				}
			}
		}

		/// <summary>
		/// Explicit interface members are only reachable through the interface, hence the cast to
		/// reach the shared insert; the caller's order becomes InsertOrder.
		/// </summary>
		public void InsertModifiedValue(int changeLogId, ChangeLogModifiedValue modifiedValue, int order)
		{
			((IChangeLogDbManagerHelper)this).InsertModifiedValue(changeLogId, modifiedValue.FieldName, modifiedValue.FieldCaption, modifiedValue.OriginalValue, modifiedValue.OriginalVisibleValue, modifiedValue.NewValue, modifiedValue.NewVisibleValue, order, modifiedValue.IsUploadNeeded);
		}

        /// <summary>
        /// The modifiedTime argument is not bound. Because ModifiedTime is a ROWVERSION, each
        /// successful update gives the row a higher value, placing it on the newer side of a later
        /// modified-time query.
        /// </summary>
        void IChangeLogDbManagerHelper.UpdateChangeLog(int changeLogId, CLStatus status, CLErrorType errorType, string errorText, ulong modifiedTime, string key, string firstLine, string secondLine)
        {
            //ModifiedTime should be updated automatically by SQL server

            string sql = String.Format(UPDATE_SQL_CHANGE_LOG, TableNameChangeLog);

            using (ISQLCommand cmd = GetCommand(sql))
            {
                BindId(changeLogId, cmd);
                BindStatus(status, cmd);
                BindError(errorType, errorText, cmd);
                BindKey(key, cmd);
                BindFirstAndSecondLine(firstLine, secondLine, cmd);

                if (cmd.ExecuteNonQuery() != 1)
                {
                    throw new Exception("ChangeLog update failed");
                }
            }
        }

        public void CallFunction(Page page, Field field, string caption, OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, ChangeLogHierarchyItem childHierarchyItem, IList<KeyValuePair<ChangeLogModifiedValue, bool>> modifications, DateTime creationTime, bool uploadNeeded, string key, Guid? groupId, CLType type, GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            _Helper.CallFunction(page, field, caption, cardId, hierarchyItem, childHierarchyItem, modifications, creationTime, uploadNeeded, key, groupId, type, gps, rfidGroupInfo, isInitiatedByOnClose);
        }

        /// <summary>
        /// Upload and delete differ only in the delete flag given to HandleBlob; the int returned
        /// is whatever the helper returns.
        /// </summary>
        public int UploadBlob(Page page, Field field, string caption, OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, bool uploadNeeded, string key, IList<ChangeLogModifiedValue> modifications, Guid? groupId, GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo)
		{
            return HandleBlob(page, field, caption, cardId, hierarchyItem, false, creationTime, uploadNeeded, key, modifications, groupId, gps, rfidGroupInfo);
		}

		public int DeleteBlob(Page page, Field field, string caption, OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, bool uploadNeeded, string key, IList<ChangeLogModifiedValue> modifications, Guid? groupId, GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo)
		{
			return HandleBlob(page, field, caption, cardId, hierarchyItem, true,creationTime, uploadNeeded, key, modifications, groupId, gps, rfidGroupInfo);
		}

		public int HandleBlob(Page page, Field field, string caption, OfflineCardId cardId, ChangeLogHierarchyItem hierarchyItem, bool delete, DateTime creationTime, bool uploadNeeded, string key, IList<ChangeLogModifiedValue> modifications, Guid? groupId, GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo)
		{
			return _Helper.HandleBlob(page, field, caption, cardId, hierarchyItem, delete, creationTime, uploadNeeded, key, modifications, groupId, gps, rfidGroupInfo);
		}

		/// <summary>
		/// List and card refreshes are forwarded unchanged to the helper.
		/// </summary>
		public void RefreshList(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, Page initiatorCardPage, OfflineCardId initiatorCardId, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
		{
			_Helper.RefreshList(page, predefinedFilters, configuredFilters, initiatorCardPage, initiatorCardId, hierarchyItem, creationTime, groupId, rfidGroupInfo, isInitiatedByOnClose);
		}

		public void RefreshCard(Page page, OfflineCardId cardId, Page initiatorCardPage, OfflineCardId initiatorCardId, ChangeLogHierarchyItem hierarchyItem, DateTime creationTime, Guid? groupId, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
		{
			_Helper.RefreshCard(page, cardId, initiatorCardPage, initiatorCardId, hierarchyItem, creationTime, groupId, rfidGroupInfo, isInitiatedByOnClose);
		}

		public void UpdateListRefreshFilter(int changeLogId, FilterCriteria filter)
		{
			_Helper.UpdateListRefreshFilter(changeLogId, filter);
		}

		/// <summary>
		/// Search and filter types arrive as ints and are stored as such; GetListRefreshFilters
		/// casts them back to FilterSearchType and CriteriaFilterType.
		/// </summary>
		void IChangeLogDbManagerHelper.InsertListRefreshFilter(int changeLogId, string fieldName, bool isPredefined, string value, int searchType, int filterType)
		{
			using (ISQLCommand cmd = GetCommand(String.Format(INSERT_SQL_LIST_REFRESH_FILTER, TableNameListRefreshFilter)))
			{
				BindChangeLogId(changeLogId, cmd);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("FieldName"), fieldName);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("IsPredefined"), isPredefined);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("Value"), value);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("SearchType"), searchType);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("FilterType"), filterType);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Finds the filter by change log and field name; the row count is not checked, so a
		/// missing filter passes without effect and a repeated field name updates every copy.
		/// </summary>
		void IChangeLogDbManagerHelper.UpdateListRefreshFilter(int changeLogId, string fieldName, string value)
		{
			using (ISQLCommand cmd = GetCommand(String.Format(UPDATE_SQL_LIST_REFRESH_FILTER, TableNameListRefreshFilter)))
			{
				BindChangeLogId(changeLogId, cmd);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("FieldName"), fieldName);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("Value"), value);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// All stored filters, split by their IsPredefined flag; both lists are empty without rows.
		/// </summary>
		void IChangeLogDbManagerHelper.GetListRefreshFilters(out IList<ChangeLogListRefreshFilter> predefinedFilters, out IList<ChangeLogListRefreshFilter> configuredFilters)
		{
			predefinedFilters = new List<ChangeLogListRefreshFilter>();
			configuredFilters = new List<ChangeLogListRefreshFilter>();
			using (ISQLCommand cmd = GetCommand(String.Format(SELECT_SQL_LIST_REFRESH_FILTER, TableNameListRefreshFilter)))
			{
				using (ISQLDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						// Columns are read by name; Value is cast straight to string, which holds
						// because the column is NOT NULL.
						var filter = new ChangeLogListRefreshFilter
						{
							ChangeLogItemId = Convert.ToInt32(reader["ChangeLogId"]),
							FieldName = (string)reader["FieldName"],
							IsPredefined = Convert.ToBoolean(reader["IsPredefined"]),
							Value = (string)reader["Value"],
							SearchType = (FilterSearchType)Convert.ToInt32(reader["SearchType"]),
							FilterType = (CriteriaFilterType)Convert.ToInt32(reader["FilterType"])
						};
						(filter.IsPredefined ? predefinedFilters : configuredFilters).Add(filter);
					}
				}
			}
		}

		public void InsertChangeLog(ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem)
		{
			_Helper.InsertChangeLog(changeLogItem, hierarchyItem);
		}

		public virtual void InsertChangeLogs(IList<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>> changeLogInfos)
		{
			_Helper.InsertChangeLogs(changeLogInfos);
		}

		public void UpdateChangeLog(ChangeLogItem changeLogItem)
		{
			_Helper.UpdateChangeLog(changeLogItem);
		}

		/// <summary>
		/// Maps one reader row; ordinals 0 to 17 follow the create script, so CardId comes from 2
		/// and NAVKey from 11. Nullable columns left NULL keep the item's defaults, except
		/// HierarchyId and ChildHierarchyId, which become -1.
		/// </summary>
		private ChangeLogItem FillChangeLogItem(ISQLDataReader reader)
		{
			ChangeLogItem changeLogItem = new ChangeLogItem();
			changeLogItem.Id = reader.GetInt32(0);
			changeLogItem.PageName = reader.GetString(1);
            changeLogItem.CardId = new OfflineCardId(reader.GetInt32(2));
			changeLogItem.Type = (CLType)reader.GetInt32(3);
			changeLogItem.Status = (CLStatus)reader.GetInt32(4);
			changeLogItem.ErrorType = (CLErrorType)reader.GetInt32(5);

			if (!reader.IsDBNull(6))
			{
				changeLogItem.ErrorText = reader.GetString(6);
			}

			if (reader.IsDBNull(7))
			{
				// A NULL HierarchyId is mapped to -1, the same sentinel that BindChangeLogInsert
				// turns back into NULL.
				changeLogItem.HierarchyId = -1;
			}
			else
			{
				changeLogItem.HierarchyId = reader.GetInt32(7);
			}

			// The stored DATETIME carries no kind, so its ticks are re-labelled as UTC without
			// conversion; callers must store UTC for this to be correct.
			changeLogItem.CreationTime = new DateTime(reader.GetDateTime(8).Ticks, DateTimeKind.Utc);
			changeLogItem.IsUploadNeeded = reader.GetBoolean(9);
			// ModifiedTime is a ROWVERSION, read as an 8-byte big-endian array and turned into an
			// unsigned number so rows can be compared by change order; BindModifiedTime converts
			// back the same way.
			changeLogItem.ModifiedTime = BinaryHelper.BigEndianToUInt64((byte[])reader[10]);

			if (!reader.IsDBNull(11))
			{
				changeLogItem.CardKey = reader.GetString(11);
			}

			if (!reader.IsDBNull(12))
			{
                changeLogItem.FirstLine = reader.GetString(12);
			}
			if (!reader.IsDBNull(13))
			{
                changeLogItem.SecondLine = reader.GetString(13);
			}

			if (!reader.IsDBNull(14))
			{
				changeLogItem.GroupId = reader.GetGuid(14);
			}

			if (!reader.IsDBNull(15))
			{
				changeLogItem.ParentCardKey = reader.GetString(15);
			}

			if (!reader.IsDBNull(16))
			{
                changeLogItem.ParentPageName = reader.GetString(16);
			}

			if (!reader.IsDBNull(17))
			{
                changeLogItem.ParentCardId = new OfflineCardId(reader.GetInt32(17));
			}

			// The columns added by the schema upgrade are read by name.
			object childHierarchyId = reader["ChildHierarchyId"];
			// NULL becomes -1, matching InsertChangeLog writing any negative child hierarchy id as
			// NULL.
			changeLogItem.ChildHierarchyId = childHierarchyId == DBNull.Value ? -1 : Convert.ToInt32(childHierarchyId);
			// Only latitude is tested; the other three GPS columns are read as present, since
			// InsertChangeLog writes all four together or leaves all four NULL.
			object latitude = reader["GPSLatitude"];
			if (latitude != DBNull.Value)
			{
				changeLogItem.GPSPosition = new GPSTrackingPosition(DateTime.SpecifyKind(Convert.ToDateTime(reader["GPSDateTime"]), DateTimeKind.Utc),
					double.Parse((string)reader["GPSLongitude"], System.Globalization.CultureInfo.InvariantCulture),
					double.Parse((string)latitude, System.Globalization.CultureInfo.InvariantCulture),
					double.Parse((string)reader["GPSAccuracy"], System.Globalization.CultureInfo.InvariantCulture));
			}
			// When the id is present but the type column is NULL, type code 0 is used.
			object rfidGroupId = reader["RFIDGroupId"];
			if (rfidGroupId != DBNull.Value)
			{
				object rfidGroupType = reader["RFIDGroupType"];
				changeLogItem.RFIDGroupInfo = new RFIDGroupInfo((RFIDGroupType)(rfidGroupType == DBNull.Value ? 0 : Convert.ToInt32(rfidGroupType)), new Guid((string)rfidGroupId));
			}
			changeLogItem.IsInitiatedByOnClose = Convert.ToBoolean(reader["IsInitiatedByOnClose"]);

			return changeLogItem;
		}

		/// <summary>
		/// Runs GetModifiedValues once per item and appends to each item's existing ModifiedValues,
		/// so an item passed twice ends up with its values twice.
		/// </summary>
		private void CollectModifiedValues(IEnumerable<ChangeLogItem> changeLogItems)
		{
			foreach (ChangeLogItem changeLogItem in changeLogItems)
			{
				foreach (ChangeLogModifiedValue modifiedValue in GetModifiedValues(changeLogItem.Id))
				{
					changeLogItem.ModifiedValues.Add(modifiedValue);
				}
			}
		}

        private static void BindCardIdWhere(string pageName, OfflineCardId cardId, ISQLCommand cmd)
        {
            cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("CardId"), cardId.Value);
            cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("PageName"), pageName);
        }

        /// <summary>
        /// A null cardId stores both parent columns as NULL and ignores pageName, so a parent page
        /// is only recorded together with a parent card id.
        /// </summary>
        private static void BindParentCardIdWhere(string pageName, OfflineCardId cardId, ISQLCommand cmd)
        {
            if (cardId == null)
            {
                cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentCardId"), DBNull.Value);
                cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentPageName"), DBNull.Value);
            }
            else
            {
                cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentCardId"), cardId.Value);
                cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentPageName"), pageName);
            }
        }

		private static void BindChangeLogId(int changeLogId, ISQLCommand cmd)
		{
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ChangeLogId"), changeLogId);
		}


		/// <summary>
		/// Binds every parameter of INSERT_SQL_CHANGE_LOG and normalizes the nullable ones:
		/// negative hierarchy ids, absent group ids, empty parent keys and null parent card ids all
		/// become NULL.
		/// </summary>
		private static void BindChangeLogInsert(int changeLogId, OfflineCardId cardId, string pageName, CLType type, CLStatus status, string errorText, CLErrorType errorType, int hierarchyId, DateTime creationTime, bool uploadNeeded, string key, string firstLine, string secondLine, Guid? groupId, string parentKey, OfflineCardId parentCardId, string parentPageName, ISQLCommand cmd)
		{
			BindId(changeLogId, cmd);
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("PageName"), pageName);
            cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("CardId"), cardId.Value);
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("Type"), type);
			BindStatus(status, cmd);
			BindError(errorType, errorText, cmd);

			// Any negative hierarchy id is written as NULL.
			if (hierarchyId < 0)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("HierarchyId"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("HierarchyId"), hierarchyId);
			}

			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("CreationTime"), creationTime);
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("UploadNeeded"), uploadNeeded);

			BindKey(key, cmd);

            BindFirstAndSecondLine(firstLine, secondLine, cmd);

			BindGroupId(groupId, cmd);

            // The ParentNAVKey column is seeded from parentKey; an
            // empty or null key stores NULL there.
            BindParentKey(parentKey, cmd); // Default value for ParentNAVKey is the same is the parent NAVKey value
            BindParentCardIdWhere(parentPageName, parentCardId, cmd);
		}

		/// <summary>
		/// Error text is bound as given; the ErrorText column allows NULL and holds at most 400
		/// characters.
		/// </summary>
		private static void BindError(CLErrorType errorType, string errorText, ISQLCommand cmd)
		{
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ErrorText"), errorText);
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ErrorType"), errorType);
		}


		/// <summary>
		/// Both lines are cut to the declared column width of 250 so long text fits the NVARCHAR
		/// columns.
		/// </summary>
		private static void BindFirstAndSecondLine(string firstLine, string secondLine, ISQLCommand cmd)
		{
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("FirstLine"), StringHelper.Truncate(firstLine, FIRST_LINE_COLUMN_LENGTH));
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("SecondLine"), StringHelper.Truncate(secondLine, SECOND_LINE_COLUMN_LENGTH));
		}

		private static void BindStatus(CLStatus status, ISQLCommand cmd)
		{
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("Status"), status);
		}
        
		/// <summary>
		/// Pairs with FillChangeLogItem's read, so a ModifiedTime taken from a loaded item can be
		/// passed back to split the table at that row.
		/// </summary>
		private static void BindModifiedTime(ulong modifiedTime, ISQLCommand cmd)
		{
			cmd.AddParameterTS(SQLScriptGenerator.Instance.GetColumnId("ModifiedTime"), BinaryHelper.UInt64ToBigEndian(modifiedTime));
		}

		private static void BindId(int changeLogId, ISQLCommand cmd)
		{
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("Id"), changeLogId);
		}

		private static void BindKey(string key, ISQLCommand cmd)
		{
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("NAVKey"), key);
		}

		/// <summary>
		/// Empty and null are both stored as NULL, so an empty parent key reads back as
		/// ParentCardKey left unset.
		/// </summary>
		private static void BindParentKey(string key, ISQLCommand cmd)
		{
			if (string.IsNullOrEmpty(key))
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentNAVKey"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentNAVKey"), key);
			}
		}

		private static void BindKeys(string key1, string key2, ISQLCommand cmd)
		{
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("NAVKey1"), key1);
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("NAVKey2"), key2);
		}

		private static void BindParentKeys(string parentKey1, string parentKey2, ISQLCommand cmd)
		{
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentNAVKey1"), parentKey1);
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentNAVKey2"), parentKey2);
		}

		/// <summary>
		/// A missing group id is stored as NULL and left unset on read.
		/// </summary>
		private static void BindGroupId(Guid? groupId, ISQLCommand cmd)
		{
			if (!groupId.HasValue)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("GroupId"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("GroupId"), groupId);
			}
		}

		public ChangeLogHierarchyItem GetHierarchyItems(int hierachyItemId)
		{
			return _Helper.GetHierarchyItems(hierachyItemId);
		}

		ChangeLogHierarchyItem IChangeLogDbManagerHelper.GetHierarchyItem(int hierachyItemId)
		{
			string sql = String.Format(SELECT_SQL_HIERARCHY, TableNameHierarchy);
			using (ISQLCommand cmd = GetCommand(sql))
			{
				BindHierachyItemId(hierachyItemId, cmd);

				using (ISQLDataReader dr = cmd.ExecuteReader())
				{
					// Only the first matching row is returned; no row at all throws instead of
					// returning null.
					while (dr.Read())
					{
						return FillHierarchyItem(dr);
					}
				}
			}

			throw new Exception("Hierachy item query failed");
		}

		/// <summary>
		/// Walks from the given item up through ParentHierarchy, then inserts from the root down so
		/// each row can store the id just assigned to its parent; the root gets ParentHierarchyId
		/// -1, which is stored as NULL.
		/// </summary>
		int IChangeLogDbManagerHelper.InsertHierarchy(ChangeLogHierarchyItem hierarchyItem, bool existing)
		{
			// The do-while adds the item before testing it, so hierarchyItem itself must not be
			// null; afterwards index 0 is the leaf and the last index the root.
			List<ChangeLogHierarchyItem> hierarchy = new List<ChangeLogHierarchyItem>();
			ChangeLogHierarchyItem curHierItem = hierarchyItem;
			do
			{
				hierarchy.Add(curHierItem);
				curHierItem = curHierItem.ParentHierarchy;
			}
			while (curHierItem != null);

			string sql = String.Format(INSERT_SQL_HIERARCHY, TableNameHierarchy);

			using (ISQLCommand cmd = GetCommand(sql))
			{
				int parentHierarchyId = -1;
				// Root-first order matters: reversing it would bind each child's ParentHierarchyId
				// before its parent's id is known.
				for (int i = hierarchy.Count - 1; i >= 0; i--)
				{
					curHierItem = hierarchy[i];
					// ParentHierarchyId is written back onto the in-memory items, but their Id is
					// not changed when a new id is drawn. Example: root, middle and leaf with
					// drawn ids 7, 8 and 9 store parents NULL, 7 and 8, and the call returns 9.
					curHierItem.ParentHierarchyId = parentHierarchyId;

					// When existing is true the items keep their own Id values; otherwise a fresh
					// id is drawn for every level. For a chain of three new items this draws three
					// ids and returns the last, which belongs to the leaf.
					if (existing)
					{
						parentHierarchyId = curHierItem.Id;
					}
					else
					{
						parentHierarchyId = GetNextHierarchyId();
					}
					BindHierarchyInsert(parentHierarchyId, curHierItem, cmd);

					cmd.ExecuteNonQuery();

					// The same command is reused for each level, so parameters must be cleared or
					// the next bind would add duplicates.
					cmd.ClearParameters();
				}

				// The returned id is that of the item originally passed in, the deepest level of
				// the chain.
				return parentHierarchyId;
			}
		}

		/// <summary>
		/// Inserts one row with the item's own Id and ParentHierarchyId as they are; no counter id
		/// is drawn and no parents are followed.
		/// </summary>
		void IChangeLogDbManagerHelper.InsertHierarchy(ChangeLogHierarchyItem hierarchyItem)
		{
			string sql = String.Format(INSERT_SQL_HIERARCHY, TableNameHierarchy);

			using (ISQLCommand cmd = GetCommand(sql))
			{
				BindHierarchyInsert(hierarchyItem.Id, hierarchyItem, cmd);

				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Each null property is bound as DBNull; CardId and NAVKey both come from UnifiedCardId,
		/// so an item without one stores NULL in both.
		/// </summary>
		private static void BindHierarchyInsert(int hierarchyItemId, ChangeLogHierarchyItem hierarchyItem, ISQLCommand cmd)
		{
			BindHierachyItemId(hierarchyItemId, cmd);

			if (hierarchyItem.PageName == null)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("PageName"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("PageName"), hierarchyItem.PageName);
			}

			if (hierarchyItem.ListPageName == null)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ListPageName"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ListPageName"), hierarchyItem.ListPageName);
			}


			if (hierarchyItem.UnifiedCardId == null || hierarchyItem.UnifiedCardId.CardId == null)
			{
                cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("CardId"), DBNull.Value);
			}
			else
			{
                cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("CardId"), hierarchyItem.UnifiedCardId.CardId.Value);
			}

			if (hierarchyItem.UnifiedCardId == null || hierarchyItem.UnifiedCardId.Key == null)
			{
                cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("NAVKey"), DBNull.Value);
			}
			else
			{
                cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("NAVKey"), hierarchyItem.UnifiedCardId.Key);
			}

			if (hierarchyItem.FieldName == null)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("FieldName"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("FieldName"), hierarchyItem.FieldName);
			}
			// A negative RelationNo or ParentHierarchyId is stored as NULL and read back as -1.
			if (hierarchyItem.RelationNo < 0)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("RelationNo"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("RelationNo"), hierarchyItem.RelationNo);
			}
			if (hierarchyItem.ParentHierarchyId < 0)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentHierarchyId"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentHierarchyId"), hierarchyItem.ParentHierarchyId);
			}
		}

		private static void BindHierachyItemId(int hierachyItemId, ISQLCommand cmd)
		{
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("Id"), hierachyItemId);
		}

		/// <summary>
		/// Reads ordinals in create-script order; PageName is read first because the UnifiedCardId
		/// built below takes it. RelationNo and ParentHierarchyId turn NULL into -1.
		/// </summary>
		private static ChangeLogHierarchyItem FillHierarchyItem(ISQLDataReader reader)
		{
			ChangeLogHierarchyItem hierachyItem = new ChangeLogHierarchyItem();

			hierachyItem.Id = reader.GetInt32(0);

			if (!reader.IsDBNull(1))
			{
				hierachyItem.PageName = reader.GetString(1);
			}
			if (!reader.IsDBNull(2))
			{
				hierachyItem.ListPageName = reader.GetString(2);
			}
			// A card identity is built when either the card id (column 3) or the key (column 7) is
			// present; one of the two may be null inside it.
			if (!reader.IsDBNull(3) || !reader.IsDBNull(7))
			{
				hierachyItem.UnifiedCardId = new UnifiedCardId(hierachyItem.PageName, reader.IsDBNull(3) ? null : new OfflineCardId(reader.GetInt32(3)), reader.IsDBNull(7) ? null : reader.GetString(7), false);
			}
			if (!reader.IsDBNull(4))
			{
				hierachyItem.FieldName = reader.GetString(4);
			}
			if (reader.IsDBNull(5))
			{
				hierachyItem.RelationNo = -1;
			}
			else
			{
				hierachyItem.RelationNo = reader.GetInt32(5);
			}

			if (reader.IsDBNull(6))
			{
				hierachyItem.ParentHierarchyId = -1;
			}
			else
			{
				hierachyItem.ParentHierarchyId = reader.GetInt32(6);
			}

			return hierachyItem;
		}

		/// <summary>
		/// One statement per value; several values for one change log need several calls with
		/// rising order numbers.
		/// </summary>
		void IChangeLogDbManagerHelper.InsertModifiedValue(int changeLogId, string fieldName, string fieldCaption, string oriValue, string oriVisibleValue, string newValue, string newVisibleValue, int order, bool uploadNeeded)
		{
			string sql = String.Format(INSERT_SQL_MODIFIED_VALUE, TableNameModifiedValue);

			using (ISQLCommand cmd = GetCommand(sql))
			{
				BindModifiedValueInsert(changeLogId, fieldName, fieldCaption, oriValue, oriVisibleValue, newValue, newVisibleValue, order, uploadNeeded, cmd);

				cmd.ExecuteNonQuery();
			}
		}

		private static void BindModifiedValueInsert(int changeLogId, string fieldName, string fieldCaption, string oriValue, string oriVisibleValue, string newValue, string newVisibleValue, int order, bool uploadNeeded, ISQLCommand cmd)
		{
			BindChangeLogId(changeLogId, cmd);

			// A null fieldName is bound as NULL, which the NOT NULL FieldName column rejects, so
			// every value needs a field name.
			if (fieldName == null)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("FieldName"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("FieldName"), fieldName);
			}

			if (oriValue == null)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("OriginalValue"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("OriginalValue"), oriValue);
			}

			if (oriVisibleValue == null)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("OriginalVisibleValue"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("OriginalVisibleValue"), oriVisibleValue);
			}

			if (newValue == null)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("NewValue"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("NewValue"), newValue);
			}

			if (newVisibleValue == null)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("NewVisibleValue"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("NewVisibleValue"), newVisibleValue);
			}

			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("InsertOrder"), order);


			if (fieldCaption == null)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("FieldCaption"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("FieldCaption"), fieldCaption);
			}

			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("UploadNeeded"), uploadNeeded);
		}

		/// <summary>
		/// Binds only what UPDATE_SQL_MODIFIED_VALUE uses: the three columns to set plus
		/// ChangeLogId and FieldName to match.
		/// </summary>
		private static void BindNewModifiedValueUpdate(int changeLogId, string fieldName, string fieldCaption, string newValue, string newVisibleValue, ISQLCommand cmd)
		{
			if (newValue == null)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("NewValue"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("NewValue"), newValue);
			}

			if (newVisibleValue == null)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("NewVisibleValue"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("NewVisibleValue"), newVisibleValue);
			}

			if (fieldCaption == null)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("FieldCaption"), DBNull.Value);
			}
			else
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("FieldCaption"), fieldCaption);
			}

			BindChangeLogId(changeLogId, cmd);
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("FieldName"), fieldName);
		}

		/// <summary>
		/// Returns an empty list when the change log has no values.
		/// </summary>
		public IList<ChangeLogModifiedValue> GetModifiedValues(int changeLogId)
		{
			List<ChangeLogModifiedValue> modifiedValueItems = new List<ChangeLogModifiedValue>();

			string sql = String.Format(SELECT_SQL_MODIFIED_VALUE, TableNameModifiedValue);

			using (ISQLCommand cmd = GetCommand(sql))
			{
				BindChangeLogId(changeLogId, cmd);
				using (ISQLDataReader dr = cmd.ExecuteReader())
				{
					while (dr.Read())
					{
						modifiedValueItems.Add(FillModifiedValue(dr));
					}
				}
			}

			return modifiedValueItems;
		}

		private static ChangeLogModifiedValue FillModifiedValue(ISQLDataReader reader)
		{
			ChangeLogModifiedValue changeLogModifiedValue = new ChangeLogModifiedValue();

			changeLogModifiedValue.ChangeLogItemId = reader.GetInt32(0);
			if (!reader.IsDBNull(1))
			{
				changeLogModifiedValue.FieldName = reader.GetString(1);
			}
			if (!reader.IsDBNull(2))
			{
				changeLogModifiedValue.OriginalValue = reader.GetString(2);
			}
			if (!reader.IsDBNull(3))
			{
				changeLogModifiedValue.OriginalVisibleValue = reader.GetString(3);
			}
			if (!reader.IsDBNull(4))
			{
				changeLogModifiedValue.NewValue = reader.GetString(4);
			}
			if (!reader.IsDBNull(5))
			{
				changeLogModifiedValue.NewVisibleValue = reader.GetString(5);
			}
			// Column 6 is InsertOrder; it only drives the ORDER BY and is not copied into the
			// item.
			if (!reader.IsDBNull(7))
			{
				changeLogModifiedValue.FieldCaption = reader.GetString(7);
			}

			changeLogModifiedValue.IsUploadNeeded = reader.GetBoolean(8);

			return changeLogModifiedValue;
		}

		/// <summary>
		/// Stops at the first row through ContainsAnyRow; the filter keeps rows with UploadNeeded =
		/// 1 that also meet the helper's pending condition.
		/// </summary>
		public bool ArePendingOfflineChanges()
		{
			string sql = GetSelectSql(SELECT_SQL_CHANGE_LOG_ID, null, UploadNeededType.UploadedNeededPendingOnly, true);

			return ContainsAnyRow(sql);
		}

		public ChangeLogItem GetErrorOrWarningChangeLog()
		{
			string sql = GetSelectSql(SELECT_SQL_CHANGE_LOG_ALL, null, UploadNeededType.UploadedNeededErrorOrWarning, true);
			using (ISQLCommand cmd = GetCommand(sql))
			{
				using (ISQLDataReader dr = cmd.ExecuteReader())
				{
					// Returns the first row only; null when nothing matches.
					while (dr.Read())
					{
						return FillChangeLogItem(dr);
					}
				}
			}

			return null;
		}

		public bool AreNotUploadedPendingOfflineChanges()
		{
			// The id column is read as an int and must be greater than zero, so a matching row
			// whose Id is 0 counts as no pending change, as does an empty result.
			string sql = GetSelectSql(SELECT_SQL_CHANGE_LOG_ID, ChangeLogDbManagerHelper.GetNotUploadedPendingOfflineChangesWhere(), UploadNeededType.UploadedNeeded, true);
			using (ISQLCommand cmd = GetCommand(sql))
			{
				object result = cmd.ExecuteScalar();
				// ExecuteScalar returns null when no row matches; both null and DBNull are treated
				// as "nothing pending" before the cast to int.
				return result != null && result != DBNull.Value && ((int)result) > 0;
			}
		}

		/// <summary>
		/// Rows are cleared in the same order as a single delete: values, then change logs, then
		/// hierarchy. The id counter table is left untouched, so ids keep rising.
		/// </summary>
		internal void ClearChangeLogs()
		{
			// Each DELETE is unconditional; ChangeLogListRefreshFilter is not among the tables
			// emptied.
			using (ISQLCommand cmd = GetCommand(String.Format("DELETE FROM {0}", TableNameModifiedValue)))
			{
				cmd.ExecuteNonQuery();
			}
			using (ISQLCommand cmd = GetCommand(String.Format("DELETE FROM {0}", TableNameChangeLog)))
			{
				cmd.ExecuteNonQuery();
			}
			using (ISQLCommand cmd = GetCommand(String.Format("DELETE FROM {0}", TableNameHierarchy)))
			{
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Modified values go first, then the change log row, then its hierarchy chain; the row
		/// delete must hit exactly one row or this throws, leaving the values already removed.
		/// </summary>
		public void DeleteChangeLogItem(ChangeLogItem changeLogItem)
		{
			//delete ChangeLogModifiedValues related to it
			string sql = string.Format(DELETE_SQL_MODIFIED_VALUE, TableNameModifiedValue);
			// Zero value rows is fine here; only the delete of the change log row itself is
			// counted.
			using (ISQLCommand cmd = GetCommand(sql))
			{
				BindChangeLogId(changeLogItem.Id, cmd);
				cmd.ExecuteNonQuery();
			}

			//delete ChangeLogItem
			sql = string.Format(DELETE_SQL_CHANGE_LOG_BY_ID, TableNameChangeLog);
			using (ISQLCommand cmd = GetCommand(sql))
			{
				BindChangeLogId(changeLogItem.Id, cmd);
				if (cmd.ExecuteNonQuery() != 1)
				{
					throw new Exception("ChangeLog deletion failed");
				}
			}

			//delete ChangeLogHierarchyItems related to it
			if (changeLogItem.HierarchyId > -1)
			{
				DeleteHierarchyItems(changeLogItem.HierarchyId);
			}
		}

		private void DeleteHierarchyItems(int hierachyItemId)
		{
			_Helper.DeleteHierarchyItems(hierachyItemId);
		}

		/// <summary>
		/// Exactly one row must go; an id that is already deleted throws.
		/// </summary>
		void IChangeLogDbManagerHelper.DeleteHierarchyItem(int hierachyItemId)
		{
			string sql = string.Format(DELETE_SQL_HIERARCHY, TableNameHierarchy);
			using (ISQLCommand cmd = GetCommand(sql))
			{
				BindHierachyItemId(hierachyItemId, cmd);
				if (cmd.ExecuteNonQuery() != 1)
				{
					throw new Exception("Hierarchy item deletion failed");
				}
			}
		}

		protected int GetNextChangeLogId()
		{
			// The cast of int? to int throws if no id comes back.
			return (int)GetNextId(false); 
		}

		/// <summary>
		/// Draws from the 'ChangeLogParentHierarchy' counter, the name seeded in
		/// RemoveAutoIncrementColumns; GetNextChangeLogId above uses 'ChangeLog'.
		/// </summary>
		protected int GetNextHierarchyId()
		{
			return (int)GetNextId(true); 
		}

		/// <summary>
		/// With a separate id connection, the id is drawn inside its own transaction and committed
		/// at once, so the counter advances independently of any work on the main connection; on
		/// failure that transaction is rolled back and the error rethrown.
		/// </summary>
		protected int? GetNextId(bool forHierarchy)
		{
            // The second argument is true only when the main connection is used for ids.
            DatabaseHelperMS dbHelper = CreateDatabaseHelper(_NextIdConnection != null ? _NextIdConnection : _Connection, _NextIdConnection == null);

            // Without a second connection the id is drawn on _Connection with no transaction
            // opened here.
            if (_NextIdConnection != null)
            {
                using (ISQLTransaction tr = _NextIdConnection.BeginTransaction())
                {
                    try
                    {
                        // The helper's commands have to run inside this transaction, so it is
                        // attached before the draw.
                        dbHelper.Transaction = tr;
                        int? lastIds = GetNextId(forHierarchy, dbHelper);
                        tr.Commit();
                        return lastIds;
                    }
                    catch (Exception)
                    {
                        tr.Rollback();
                        throw;
                    }
                }
            }
            else
            {
                return GetNextId(forHierarchy, dbHelper);
            }
		}

        /// <summary>
        /// forHierarchy picks the counter row name, which must match a Name present in the counter
        /// table.
        /// </summary>
        private int? GetNextId(bool forHierarchy, DatabaseHelperMS dbHelper)
        {            
            return dbHelper.GetNextId(BuildTableName("LastChangeLogAndHierarchyId"), forHierarchy ? "ChangeLogParentHierarchy" : "ChangeLog");
        }

		/// <summary>
		/// Reads the counter table as name-to-id pairs on the main connection.
		/// </summary>
		public IDictionary<string, int> GetLastChangeLogIds()
		{
            DatabaseHelperMS dbHelper = CreateDatabaseHelper(_Connection);
            return dbHelper.GetLastIds(BuildTableName("LastChangeLogAndHierarchyId"));
		}

		/// <summary>
		/// The incoming dictionary is first passed to the helper's InitLastChangeLogIds and then
		/// written over the counter table.
		/// </summary>
		public void SetLastChangeLogIds(IDictionary<string, int> lastChangeLogIds)
		{
			ChangeLogDbManagerHelper.InitLastChangeLogIds(lastChangeLogIds);
            DatabaseHelperMS dbHelper = CreateDatabaseHelper(_Connection);
            dbHelper.ResetLastIds(BuildTableName("LastChangeLogAndHierarchyId"), lastChangeLogIds);
		}

		/// <summary>
		/// True as soon as one row is read; the using blocks dispose reader and command on that
		/// early return.
		/// </summary>
		private bool ContainsAnyRow(string sql)
		{
			using (ISQLCommand cmd = GetCommand(sql))
			{
				using (ISQLDataReader dr = cmd.ExecuteReader())
				{
					while (dr.Read())
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
