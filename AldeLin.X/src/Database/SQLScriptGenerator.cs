/*
 * Holds the SQLite statement text for the app's fixed tables as constants: user info, key
 * selection, flow filters, GPS tracking, the change log and its side tables, and last-id tables.
 * It also builds per-page card table DDL, index, insert and update statements from a Page's field
 * list. Generated card statements use positional "?" placeholders, filled in column order: CardId,
 * NAVKey, each column field in page.Fields order, then the parent relation columns. The overrides
 * give SQLiteGenerator's base hooks SQLite forms for column types, LIMIT, key filters, column ids
 * and table names. One lazily created instance is shared through Instance.
 */
using System.Collections.Generic;
using System.Text;
using AldeLin.Model;
using AldeLin.Model.Configuration;

namespace AldeLin.Database
{
	/// <summary>
	/// Generates SQL scripts for SQL database based on the actual app configuration.
	/// </summary>
	public class SQLScriptGenerator : SQLScriptGeneratorBase
    {
		/// <summary>
		/// Name/value store with one row per Name; IF NOT EXISTS lets the statement run on every
		/// start without failing once the table exists.
		/// </summary>
		public const string CREATE_SQL_USER_INFO =
			"CREATE TABLE IF NOT EXISTS [UserInfo] ([Name] TEXT, [Value] TEXT, PRIMARY KEY ([Name]))";
		/// <summary>
		/// One row per PageNo, with Ascending and Status kept as integers; ModifiedTime is
		/// nullable, matching the column that the ALTER statement below adds to existing tables.
		/// </summary>
		public const string CREATE_SQL_USER_KEY_SELECTION = @"CREATE TABLE IF NOT EXISTS UserKeySelection
			(
			PageNo INT PRIMARY KEY NOT NULL,
			KeyNo INT NOT NULL,
			Ascending INTEGER NOT NULL,
			Status INTEGER NOT NULL,
			ModifiedTime INT64 NULL
			);";
		/// <summary>
		/// Uses the same named parameters as the insert below, so one parameter set can be bound to
		/// either statement; if no row has that PageNo, nothing is updated.
		/// </summary>
		public const string UPDATE_SQL_USER_KEY_SELECTION = "UPDATE UserKeySelection SET KeyNo = @KeyNo, Ascending = @Ascending, Status = @Status, ModifiedTime = @ModifiedTime WHERE PageNo = @PageNo";
		public const string INSERT_SQL_USER_KEY_SELECTION = "INSERT INTO UserKeySelection (PageNo,KeyNo,Ascending,Status,ModifiedTime) VALUES (@PageNo,@KeyNo,@Ascending,@Status,@ModifiedTime)";
		/// <summary>
		/// {0} is filled by string.Format with the page number itself, not bound as a parameter.
		/// </summary>
		public const string SELECT_SQL_USER_KEY_SELECTION = "SELECT * FROM UserKeySelection WHERE PageNo = {0}";
		public const string SELECT_ALL_SQL_USER_KEY_SELECTION = "SELECT * FROM UserKeySelection";
		/// <summary>
		/// SQLite's ALTER TABLE ADD COLUMN fails if the column already exists, so this must only
		/// run against tables that lack ModifiedTime.
		/// </summary>
		public const string ADD_MODIFIED_TIME_TO_USER_KEY_SELECTION_SQL = "ALTER TABLE UserKeySelection ADD COLUMN ModifiedTime INT64 NULL;";
		/// <summary>
		/// Must run after the ALTER above, because the column has to exist; {0} and {1} are two
		/// Status values, and only rows with one of them and no ModifiedTime get 1.
		/// </summary>
		public const string SET_MODIFIED_TIME_USER_KEY_SELECTION_SQL = "UPDATE UserKeySelection SET ModifiedTime = 1 WHERE ModifiedTime IS NULL AND (Status = {0} OR Status = {1});";
        /// <summary>
        /// One rate per Code; a second row for the same Code breaks the primary key.
        /// </summary>
        public const string CREATE_SQL_EXCHANGE_RATE =
			"CREATE TABLE IF NOT EXISTS [ExchangeRate] ([Code] TEXT, [Rate] DECIMAL, PRIMARY KEY ([Code]))";
		public const string CREATE_SQL_SETTINGS =
			"CREATE TABLE IF NOT EXISTS [Setting] ([Name] TEXT, [Value] TEXT, PRIMARY KEY ([Name]))";
		/// <summary>
		/// Keyed by LoginConfigName alone, so each login configuration holds at most one hub row;
		/// Categories is stored as a single text value.
		/// </summary>
		public const string CREATE_SQL_NOTIFICATION_HUBS =
			"CREATE TABLE IF NOT EXISTS [NotificationHubs] ([LoginConfigName] TEXT, [Name] TEXT, [ConnectionString] TEXT,[Categories] TEXT, PRIMARY KEY (LoginConfigName))";
		/// <summary>
		/// Keyed by the exact Address text, so a cached coordinate is found only when the same
		/// string is looked up again.
		/// </summary>
		public const string CREATE_SQL_LOCATION_CACHE =
			"CREATE TABLE IF NOT EXISTS [LocationCache] ([Address] TEXT, [Latitude] DECIMAL, [Longitude] DECIMAL, PRIMARY KEY (Address))";
		/// <summary>
		/// One number series per PageName; the update below also matches rows by PageName only.
		/// </summary>
		public const string CREATE_SQL_NO_SERIES =
			"CREATE TABLE IF NOT EXISTS [NoSeries] ([PageName] TEXT, [FieldName] TEXT, [Last] TEXT, [Increment] INT, PRIMARY KEY ([PageName]))";
		public const string UPDATE_SQL_NO_SERIES = "UPDATE NoSeries SET FieldName=@FieldName, Last=@Last, Increment=@Increment WHERE PageName=@PageName";
		/// <summary>
		/// The composite key PageName plus FieldName allows one filter value per field per page.
		/// </summary>
		public const string CREATE_SQL_FLOW_FILTER = @"CREATE TABLE IF NOT EXISTS [FlowFilter] 
			(
			[PageName] TEXT, 
			[FieldName] TEXT, 
			[RealValue] TEXT, 
			[VisibleValue] TEXT, 
			[Modified] BOOLEAN, 
			[ModifiedTime] INT64 NULL,
			PRIMARY KEY ([PageName], [FieldName]))";
		/// <summary>
		/// The insert and the update share parameter names, so the same bound values work for both.
		/// </summary>
		public const string INSERT_SQL_FLOW_FILTER = "INSERT INTO FlowFilter (PageName, FieldName, RealValue, VisibleValue, Modified, ModifiedTime) VALUES (@PageName, @FieldName, @RealValue, @VisibleValue, @Modified, @ModifiedTime)";
		public const string UPDATE_SQL_FLOW_FILTER = "UPDATE FlowFilter SET RealValue=@RealValue, VisibleValue=@VisibleValue, Modified=@Modified, ModifiedTime=@ModifiedTime WHERE PageName=@PageName AND FieldName=@FieldName";
		/// <summary>
		/// Like the key selection ALTER, this fails if ModifiedTime already exists.
		/// </summary>
		public const string ADD_MODIFIED_TIME_TO_FLOW_FILTER_SQL = "ALTER TABLE FlowFilter ADD COLUMN ModifiedTime INT64 NULL;";
		/// <summary>
		/// Run after the ALTER; only rows with Modified = 1 get the nonzero ModifiedTime, and
		/// unmodified rows stay NULL.
		/// </summary>
		public const string SET_MODIFIED_TIME_FLOW_FILTER_SQL = "UPDATE FlowFilter SET ModifiedTime = 1 WHERE ModifiedTime IS NULL AND Modified = 1;";

		/// <summary>
		/// Time is the primary key, so inserting a second sample with the same Time breaks the key
		/// constraint.
		/// </summary>
		public const string CREATE_SQL_GPS_TRACKING = @"CREATE TABLE IF NOT EXISTS GPSTracking
		(
		Time DATETIME,
		Longitude DOUBLE,
		Latitude DOUBLE,
		Accuracy DOUBLE,
		PRIMARY KEY (Time)
		);";
		/// <summary>
		/// Shared by the select and delete below; binding the same value to both reads, then
		/// removes, every sample up to that time, with the oldest read first.
		/// </summary>
		public const string GPS_TRACKING_TIME_PARAM_NAME = "@Time";

		/// <summary>
		/// Positional meaning does not matter here because every value is a named parameter.
		/// </summary>
		public const string INSERT_SQL_GPS_TRACKING =
		    "INSERT INTO GPSTracking (Time, Longitude, Latitude, Accuracy) VALUES (@Time, @Longitude, @Latitude, @Accuracy)";
		public const string SELECT_SQL_GPS_TRACKING =
		    "SELECT * FROM GPSTracking WHERE Time <= @Time ORDER BY Time ASC";
		public const string DELETE_SQL_GPS_TRACKING =
		    "DELETE FROM GPSTracking WHERE Time <= @Time";
		/// <summary>
		/// Returns one row with the number of stored samples, 0 when the table is empty.
		/// </summary>
		public const string GET_COUNT_SQL_GPS_TRACKING =
		    "SELECT Count(*) FROM GPSTracking";
		/// <summary>
		/// With a bare MAX, SQLite takes Longitude, Latitude and Accuracy from the row that holds
		/// the largest Time; on an empty table it still returns one row, all NULL.
		/// </summary>
		public const string GET_MAX_TIME_SQL_GPS_TRACKING =
		    "SELECT MAX(Time) AS Time, Longitude, Latitude, Accuracy FROM GPSTRACKING";

		/// <summary>
		/// {0} last-id table, {1} id column, {2} name, {3} source table; IFNULL turns an empty
		/// source into 0, so a source whose largest id is 41 stores Id 41.
		/// </summary>
		public const string INSERT_SQL_LAST_ID_FROM_TABLE = "INSERT INTO {0} (Id, Name) SELECT IFNULL(MAX({1}), 0), '{2}' FROM [{3}]";
		/// <summary>
		/// All three parts are formatted into the text; {2} lands inside single quotes as a string
		/// literal.
		/// </summary>
		public const string INSERT_SQL_LAST_ID =
			"INSERT INTO {0} (Id, Name) VALUES ({1}, '{2}')";
		/// <summary>
		/// {0} is the table name; the single ? is bound to Name.
		/// </summary>
		public const string SELECT_SQL_LAST_ID =
			"SELECT Id FROM {0} WHERE Name = ?";
		public const string SELECT_SQL_LAST_ID_ALL = "SELECT * FROM {0}";
		/// <summary>
		/// Positional binding: the first ? is the new Id, the second is the Name.
		/// </summary>
		public const string UPDATE_SQL_LAST_ID =
			"UPDATE {0} SET Id = ? WHERE Name = ?";
		/// <summary>
		/// {0} is the change log table name. Id is INTEGER PRIMARY KEY without AUTOINCREMENT, so it
		/// is the rowid; the insert below supplies Id explicitly. The four trailing index
		/// statements cover lookups by NAVKey, ParentNAVKey and the page/card pairs.
		/// </summary>
		public const string CREATE_SQL_CHANGE_LOG =
            @"CREATE TABLE IF NOT EXISTS {0}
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
			"CREATE INDEX IF NOT EXISTS ChangeLog_Key_Index ON ChangeLog (NAVKey);" + 
			"CREATE INDEX IF NOT EXISTS ChangeLog_ParentKey_Index ON ChangeLog (ParentNAVKey);" +
            "CREATE INDEX IF NOT EXISTS ChangeLog_PageName_CardId_Index ON ChangeLog (PageName, CardId);" +
            "CREATE INDEX IF NOT EXISTS ChangeLog_Parent_PageName_CardId_Index ON ChangeLog (ParentPageName, ParentCardId);";
		/// <summary>
		/// Smaller layout whose Id uses AUTOINCREMENT, so SQLite hands out ids itself and never
		/// reuses one, unlike the layout above where the caller supplies Id.
		/// </summary>
		public const string CREATE_SQL_CHANGE_LOG_BEFORE_BG_SYNC =
			@"CREATE TABLE IF NOT EXISTS {0}
			(
			Id INTEGER PRIMARY KEY AUTOINCREMENT,
			PageName TEXT NOT NULL,
			CardId INT NOT NULL,
			Type INT NOT NULL,
			Status INT NOT NULL,
			ErrorText TEXT,
			ErrorType INT NOT NULL,
			HierarchyId INT,
			CreationTime DATETIME NOT NULL);";
		/// <summary>
		/// SQLite's ADD COLUMN adds one column per statement, so each extra ChangeLog column has
		/// its own statement, and each one fails if that column already exists.
		/// </summary>
		public const string ADD_CREATION_TIME_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN CreationTime DATETIME DEFAULT NULL;";
		/// <summary>
		/// Fills CreationTime for rows that existed before the column was added; CURRENT_TIMESTAMP
		/// is SQLite's UTC text form.
		/// </summary>
		public const string SET_CREATION_TIME_CHANGE_LOG_SQL = "UPDATE ChangeLog SET CreationTime = CURRENT_TIMESTAMP WHERE CreationTime IS NULL;";
		/// <summary>
		/// SQLite accepts NOT NULL here only because a non-null default exists; existing rows get
		/// UploadNeeded = 1.
		/// </summary>
		public const string ADD_UPLOAD_NEEDED_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN UploadNeeded BOOLEAN NOT NULL DEFAULT 1;";
		public const string ADD_KEY_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN NAVKey TEXT NULL;";
		public const string ADD_MODIFIED_TIME_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN ModifiedTime INT64 DEFAULT NULL;";
		/// <summary>
		/// Run after the ALTER above; every row still lacking a ModifiedTime gets 1.
		/// </summary>
		public const string SET_MODIFIED_TIME_CHANGE_LOG_SQL = "UPDATE ChangeLog SET ModifiedTime = 1 WHERE ModifiedTime IS NULL;";
		public const string ADD_FIRST_LINE_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN FirstLine TEXT;";
		public const string ADD_SECOND_LINE_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN SecondLine TEXT;";
		public const string ADD_GROUP_ID_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN GroupId TEXT;";
		public const string ADD_RFID_GROUP_ID_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN RFIDGroupId TEXT;";
		public const string ADD_RFID_GROUP_TYPE_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN RFIDGroupType INT NULL;";
		/// <summary>
		/// Existing rows get 0 through the default, which NOT NULL requires when the column is
		/// added.
		/// </summary>
		public const string ADD_IS_INITIATED_BY_ONCLOSE_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN IsInitiatedByOnClose BOOLEAN NOT NULL DEFAULT 0;";

        /// <summary>
        /// One row per changed field of a change log entry, linked by ChangeLogId; with no primary
        /// key, duplicates of ChangeLogId plus FieldName are not blocked by the schema.
        /// </summary>
        public const string CREATE_SQL_MODIFIED_VALUE = @"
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
			);";
		public const string ADD_FIELD_CAPTION_TO_CHANGE_LOG_MODIFIED_VALUE_SQL = "ALTER TABLE ChangeLogModifiedValue ADD COLUMN FieldCaption TEXT NULL;";
		public const string ADD_UPLOAD_NEEDED_TO_CHANGE_LOG_MODIFIED_VALUE_SQL = "ALTER TABLE ChangeLogModifiedValue ADD COLUMN UploadNeeded BOOLEAN NOT NULL DEFAULT 1;";
		public const string ADD_PARENT_KEY_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN ParentNAVKey TEXT NULL;";
		/// <summary>
		/// This adds ParentCardId as TEXT, while the create statement above declares it INT.
		/// </summary>
		public const string ADD_PARENT_CARD_ID_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN ParentCardId TEXT NULL;";
		public const string ADD_PARENT_PAGE_NAME_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN ParentPageName TEXT NULL;";
		/// <summary>
		/// Targets the hierarchy table, not ChangeLog.
		/// </summary>
		public const string ADD_KEY_TO_CHANGE_LOG_HIERARCHY_SQL = "ALTER TABLE ChangeLogParentHierarchy ADD COLUMN NAVKey TEXT NULL;";
		/// <summary>
		/// Same index statements as those appended to the change log create; IF NOT EXISTS makes
		/// them harmless after either path.
		/// </summary>
		public const string ADD_PARENT_KEY_INDEX_TO_CHANGE_LOG_SQL = "CREATE INDEX IF NOT EXISTS ChangeLog_ParentKey_Index ON ChangeLog (ParentNAVKey);";
		public const string ADD_KEY_INDEX_TO_CHANGE_LOG_SQL = "CREATE INDEX IF NOT EXISTS ChangeLog_Key_Index ON ChangeLog (NAVKey);";
		public const string ADD_PAGE_NAME_CARD_ID_INDEX_TO_CHANGE_LOG_SQL = "CREATE INDEX IF NOT EXISTS ChangeLog_PageName_CardId_Index ON ChangeLog (PageName, CardId);";
		public const string ADD_PARENT_PAGE_NAME_CARD_ID_INDEX_TO_CHANGE_LOG_SQL = "CREATE INDEX IF NOT EXISTS ChangeLog_Parent_PageName_CardId_Index ON ChangeLog (ParentPageName, ParentCardId);";
		public const string ADD_CHILD_HIERARCHY_ID_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN ChildHierarchyId INT NULL;";
		public const string ADD_GPS_LONGITUDE_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN GPSLongitude TEXT NULL";
		public const string ADD_GPS_LATITUDE_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN GPSLatitude TEXT NULL";
		public const string ADD_GPS_ACCURACY_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN GPSAccuracy TEXT NULL";
		public const string ADD_GPS_DATETIME_TO_CHANGE_LOG_SQL = "ALTER TABLE ChangeLog ADD COLUMN GPSDateTime DATETIME DEFAULT NULL";
		/// <summary>
		/// {0} is the hierarchy table name; ParentHierarchyId points to another row's Id, so rows
		/// form chains from child to parent.
		/// </summary>
		public const string CREATE_SQL_HIERARCHY = @"
			CREATE TABLE IF NOT EXISTS {0}
			(
			Id INTEGER PRIMARY KEY,
			PageName TEXT,
			ListPageName TEXT,
			CardId INT,
			FieldName TEXT,
			RelationNo INT,
			ParentHierarchyId INT,
			NAVKey TEXT
			);";
		/// <summary>
		/// {0} is the filter table name; every column is NOT NULL, so each filter row must have all
		/// six values.
		/// </summary>
		public const string CREATE_SQL_CHANGELOG_FILTER = @"
			CREATE TABLE IF NOT EXISTS {0}
			(
			ChangeLogId INT NOT NULL,
			FieldName TEXT NOT NULL,
			IsPredefined BOOLEAN NOT NULL,
			Value TEXT NOT NULL,
			SearchType INT NOT NULL,
			FilterType INT NOT NULL
			);";
		/// <summary>
		/// {0} takes extra conditions that each begin with AND, or an empty string; rows come back
		/// in Id order.
		/// </summary>
		public const string SELECT_SQL_CHANGE_LOG_ORDERED = "SELECT * FROM ChangeLog WHERE CardId = @CardId AND PageName = @PageName {0} ORDER BY Id";
       	/// <summary>
       	/// {0} is the comparison operator placed between ModifiedTime and the parameter, for
       	/// example "&gt;" to fetch rows changed after a given time.
       	/// </summary>
       	public const string SELECT_SQL_CHANGE_LOG_BY_MODIFIED_TIME_ORDERED = "SELECT * FROM ChangeLog WHERE ModifiedTime {0} @ModifiedTime ORDER BY Id";
		/// <summary>
		/// WHERE 1=1 lets {0} always start with AND, so an empty {0} still gives valid SQL that
		/// returns every row.
		/// </summary>
		public const string SELECT_SQL_CHANGE_LOG_ALL_ORDERED = "SELECT * FROM ChangeLog WHERE 1=1 {0} ORDER BY Id";
		public const string SELECT_SQL_CHANGE_LOG_ALL = "SELECT * FROM ChangeLog WHERE 1=1 {0}";
		public const string SELECT_SQL_CHANGE_LOG_ID = "SELECT Id FROM ChangeLog WHERE 1=1 {0}";
		public const string SELECT_SQL_CHANGE_LOG = "SELECT * FROM ChangeLog WHERE id = @Id";
		/// <summary>
		/// Returns -1 instead of NULL when the table is empty, so the caller always reads an
		/// integer.
		/// </summary>
		public const string SELECT_SQL_CHANGE_LOG_MAX_ID =
			"SELECT IFNULL(MAX(Id), -1) FROM ChangeLog";
		/// <summary>
		/// Id is bound explicitly. GPS columns, ChildHierarchyId and IsInitiatedByOnClose are not
		/// listed, so they take their defaults or NULL.
		/// </summary>
		public const string INSERT_SQL_CHANGE_LOG =
			"INSERT INTO ChangeLog (Id, CreationTime, PageName, CardId, Type, Status, ErrorType, ErrorText, HierarchyId, UploadNeeded, NAVKey, ModifiedTime, FirstLine, SecondLine, GroupId, ParentNAVKey, ParentPageName, ParentCardId, RFIDGroupId, RFIDGroupType) VALUES (@Id, @CreationTime, @PageName, @CardId, @Type, @Status, @ErrorType, @ErrorText, @HierarchyId, @UploadNeeded, @NAVKey, @ModifiedTime, @FirstLine, @SecondLine, @GroupId, @ParentNAVKey, @ParentPageName, @ParentCardId, @RFIDGroupId, @RFIDGroupType)";
		public const string UPDATE_SQL_CHANGE_LOG_STATE_WITH_ERROR =
			"UPDATE ChangeLog SET Status = @Status, ErrorType = @ErrorType, ErrorText = @ErrorText, ModifiedTime = @ModifiedTime, NAVKey = @NAVKey WHERE Id = @Id";
		public const string UPDATE_SQL_CHANGE_LOG_STATE =
			"UPDATE ChangeLog SET Status = @Status, ModifiedTime = @ModifiedTime WHERE Id = @Id";
        public const string UPDATE_SQL_CHANGE_LOG_STATE_BY_PAGE_AND_CARD_ID =
			"UPDATE ChangeLog SET Status = @Status, ModifiedTime = @ModifiedTime WHERE CardId = @CardId AND PageName = @PageName";
		/// <summary>
		/// {0} is the status value and {1} the whole WHERE condition; ModifiedTime is left
		/// unchanged here, unlike the other status updates.
		/// </summary>
		public const string UPDATE_SQL_CHANGE_LOG_STATE_TO_DISMISSED =
			"UPDATE ChangeLog SET Status = {0} WHERE {1}";
		public const string UPDATE_SQL_CHANGE_LOG_KEY =
			"UPDATE ChangeLog SET NAVKey = @NAVKey WHERE Id = @Id";
		public const string UPDATE_SQL_CHANGE_LOG_KEY_AND_PARENT_KEY =
			"UPDATE ChangeLog SET NAVKey = @NAVKey, ParentNAVKey = @ParentNAVKey WHERE Id = @Id";
		public const string UPDATE_SQL_CHANGE_LOG_KEYS =
			"UPDATE ChangeLog SET NAVKey = @NAVKey1 WHERE ({0}) AND NAVKey LIKE @NAVKey2";
        public const string UPDATE_SQL_CHANGE_LOG_KEYS_CARD_ID =
			"UPDATE ChangeLog SET NAVKey = @NAVKey WHERE ({0}) AND CardId = @CardId AND PageName = @PageName";
		/// <summary>
		/// Same pattern as the key update, applied to ParentNAVKey.
		/// </summary>
		public const string UPDATE_SQL_CHANGE_LOG_PARENT_KEYS =
			"UPDATE ChangeLog SET ParentNAVKey = @ParentNAVKey1 WHERE ({0}) AND ParentNAVKey LIKE @ParentNAVKey2";
		public const string UPDATE_SQL_CHANGE_LOG_PARENT_KEYS_CARD_ID =
			"UPDATE ChangeLog SET ParentNAVKey = @NAVKey WHERE ({0}) AND ParentCardId = @CardId AND ParentPageName = @PageName";
		public const string UPDATE_SQL_CHANGE_LOG_MODIFIED_TIME =
			"UPDATE ChangeLog SET ModifiedTime = @ModifiedTime WHERE Id = @Id";
		/// <summary>
		/// Sets every column that the state and key updates above touch, plus FirstLine and
		/// SecondLine, in one statement.
		/// </summary>
		public const string UPDATE_SQL_CHANGE_LOG =
            "UPDATE ChangeLog SET Status = @Status, ErrorType = @ErrorType, ErrorText = @ErrorText, ModifiedTime = @ModifiedTime, NAVKey = @NAVKey, FirstLine = @FirstLine, SecondLine = @SecondLine WHERE Id = @Id";
		public const string DELETE_SQL_CHANGE_LOG_ALL =
			"DELETE FROM ChangeLog";
		/// <summary>
		/// Removes only the log row; its modified values and filters live in other tables and have
		/// their own delete statements by ChangeLogId.
		/// </summary>
		public const string DELETE_SQL_CHANGE_LOG_BY_ID =
			"DELETE FROM ChangeLog WHERE Id = @ChangeLogId";
		public const string SELECT_SQL_HIERARCHY =
			"SELECT * FROM ChangeLogParentHierarchy WHERE Id = @Id";
		public const string SELECT_SQL_HIERARCHY_ORDERED =
			"SELECT * FROM ChangeLogParentHierarchy ORDER BY Id";
		/// <summary>
		/// Id is bound explicitly because the hierarchy table has no AUTOINCREMENT.
		/// </summary>
		public const string INSERT_SQL_HIERARCHY =
			"INSERT INTO ChangeLogParentHierarchy (Id, PageName, ListPageName, CardId, FieldName, RelationNo, ParentHierarchyId, NAVKey) VALUES (@Id, @PageName, @ListPageName, @CardId, @FieldName, @RelationNo, @ParentHierarchyId, @NAVKey)";
		public const string DELETE_SQL_HIERARCHY_ALL =
			"DELETE FROM ChangeLogParentHierarchy";
		public const string DELETE_SQL_HIERARCHY =
			"DELETE FROM ChangeLogParentHierarchy WHERE Id = @Id";
		public const string INSERT_SQL_MODIFIED_VALUE =
            "INSERT INTO ChangeLogModifiedValue (ChangeLogId, FieldName, OriginalValue, OriginalVisibleValue, NewValue, NewVisibleValue, FieldCaption, UploadNeeded) VALUES (@ChangeLogId, @FieldName, @OriginalValue, @OriginalVisibleValue, @NewValue, @NewVisibleValue, @FieldCaption, @UploadNeeded)";
        /// <summary>
        /// Only the new value, its visible form and the caption change; the original values stay as
        /// first stored.
        /// </summary>
        public const string UPDATE_SQL_MODIFIED_VALUE =
			"UPDATE ChangeLogModifiedValue SET NewValue = @NewValue, NewVisibleValue = @NewVisibleValue, FieldCaption = @FieldCaption WHERE ChangeLogId = @ChangeLogId AND FieldName = @FieldName";
		public const string SELECT_SQL_MODIFIED_VALUE =
			"SELECT * FROM ChangeLogModifiedValue WHERE ChangeLogId = @ChangeLogId";
        public const string SELECT_SQL_MODIFIED_VALUE_ORDERED =
			"SELECT * FROM ChangeLogModifiedValue";
		public const string DELETE_SQL_MODIFIED_VALUE_ALL =
			"DELETE FROM ChangeLogModifiedValue";
		public const string DELETE_SQL_MODIFIED_VALUE =
			"DELETE FROM ChangeLogModifiedValue WHERE ChangeLogId = @ChangeLogId";
		/// <summary>
		/// Targets ChangeLogListRefreshFilter by name, while the create statement takes the table
		/// name through {0}.
		/// </summary>
		public const string INSERT_SQL_CHANGELOG_LIST_REFRESH_FILTER =
			"INSERT INTO ChangeLogListRefreshFilter (ChangeLogId, FieldName, IsPredefined, Value, SearchType, FilterType) VALUES (@ChangeLogId, @FieldName, @IsPredefined, @Value, @SearchType, @FilterType)";
		public const string SELECT_SQL_CHANGELOG_LIST_REFRESH_FILTER =
			"SELECT * FROM ChangeLogListRefreshFilter WHERE ChangeLogId = @ChangeLogId";
		public const string SELECT_SQL_CHANGELOG_LIST_REFRESH_FILTER_ALL =
			"SELECT * FROM ChangeLogListRefreshFilter";
		public const string DELETE_SQL_LIST_REFRESH_FILTER_ALL =
			"DELETE FROM ChangeLogListRefreshFilter";
		public const string DELETE_SQL_LIST_REFRESH_FILTER =
			"DELETE FROM ChangeLogListRefreshFilter WHERE ChangeLogId = @ChangeLogId";
		/// <summary>
		/// Only Value changes; search and filter types stay as inserted.
		/// </summary>
		public const string UPDATE_SQL_LIST_REFRESH_FILTER =
			"UPDATE ChangeLogListRefreshFilter SET Value = @Value WHERE ChangeLogId = @ChangeLogId AND FieldName = @FieldName";
		/// <summary>
		/// One row per EventId; NAVKey and PageName tie the event to a record.
		/// </summary>
		public const string CREATE_SQL_CALENDAREVENTS =
			"CREATE TABLE IF NOT EXISTS [CalendarEvents] ([EventId] TEXT, [NAVKey] TEXT, [PageName] TEXT, [Subject] TEXT, [Location] TEXT, [Start] DATETIME, [End] DATETIME, PRIMARY KEY (EventId))";
		/// <summary>
		/// Composite key, so one event can relate to several configurations but only once to each.
		/// </summary>
		public const string CREATE_SQL_EVENT_CONFIG_RELATIONS =
            "CREATE TABLE IF NOT EXISTS [EventLoginConfigRelation] ([EventId] TEXT, [ConfigName] TEXT, [CardId] INT, PRIMARY KEY ([EventId], [ConfigName]))";

		/// <summary>
		/// {0} is the table name; one counter per Name, starting at 0 when inserted without an Id.
		/// </summary>
		public const string CREATE_SQL_LAST_ID =
			@"CREATE TABLE IF NOT EXISTS {0}
			(
				Name TEXT PRIMARY KEY,
				Id INTEGER DEFAULT 0
			);";

        /// <summary>
        /// Backing field for Instance, created on first access.
        /// </summary>
        private static SQLScriptGenerator __Instance;

        public static SQLScriptGenerator Instance
        {
            get
            {
                // Later accesses return the same generator, so all callers share one instance.
                if (__Instance == null)
                {
					__Instance = new SQLScriptGenerator();
				}
                return __Instance;
            }
        }

        /// <summary>
        /// Generates the create script for the card table (equivalent of a NAV table).
        /// </summary>
        /// <param name="page">Source</param>
        /// <returns>DDL script for the creation of the table</returns>
        public string GenerateCardCreateTableScript(Page page)
        {
            // Passing null makes the table take page.Name.
            return GenerateCardCreateTableScript(page, null);
        }

        /// <summary>
        /// Generates the create script for the card table (equivalent of a NAV table).
        /// </summary>
        /// <param name="page">Source</param>
        /// <param name="name">alternative table name in SQLite</param>
        /// <returns>DDL script for the creation of the table</returns>
        public string GenerateCardCreateTableScript(Page page, string name)
        {
            // A non-null name replaces page.Name as the table name, which lets the rebuild script
            // create a table under another name.
            var pageName = AddBracketNotation(name == null ? page.Name : name);

	        StringBuilder scriptBuilder = new StringBuilder();
            // The pieces join commas on their leading side: the NAVKey line ends without one, and
            // each column override in this class returns text starting with ", ".
            scriptBuilder.AppendFormat("CREATE TABLE IF NOT EXISTS {0}\n", pageName);
            scriptBuilder.Append("(\n");
            // CardId INTEGER PRIMARY KEY is the SQLite rowid alias, declared without
            // AUTOINCREMENT.
            scriptBuilder.AppendFormat("{0},\n", MakeCardIdColumn());
            scriptBuilder.AppendFormat("{0}\n", MakeKeyColumn());

            foreach (Field field in page.Fields)
            {
                // Fields that fail IsColumnField get no column, and they are skipped the same way
                // by the insert, update and rebuild statements, so the column lists stay aligned.
                if (IsColumnField(field))
                {
                    scriptBuilder.Append(MakeFieldColumn(field));
                }
            }

            scriptBuilder.Append(MakeParentRelationColumns());
            // MarkedForDelete is last and defaults to 0, so inserts that omit it create rows that
            // are not deleted.
            scriptBuilder.Append(MakeDeletedColumn());
            scriptBuilder.Append(");\n");

            return scriptBuilder.ToString();
        }

        public string GenerateCardTableIndexScript(Page page)
        {
            return GenerateCardTableIndexScript(page, null);
        }

        public string GenerateCardTableIndexScript(Page page, string name)
        {
	        var pageName = name == null ? page.Name : name;

            var scriptBuilder = new StringBuilder();
            // The index is named "KeyIndex_" plus the table name, so a rebuilt table's index keeps
            // that name.
            scriptBuilder.AppendFormat(" CREATE INDEX IF NOT EXISTS {0} ON {1} ", AddBracketNotation("KeyIndex_" + pageName), AddBracketNotation(pageName));
			scriptBuilder.Append("(");

	        // The flag puts ", " only between key names, for example "(A, B)" for two key fields.
	        var first = true;
            foreach (var keyField in page.KeyFields)
            {
	            if (!first)
	            {
		            scriptBuilder.Append(", ");
	            }
	            else
	            {
		            first = false;
	            }

	            scriptBuilder.Append(AddBracketNotation(keyField.Name));
            }

            scriptBuilder.Append(");\n");
            return scriptBuilder.ToString();
        }

        private static string MakeCardIdColumn()
        {
			return string.Format("[{0}] INTEGER PRIMARY KEY", "CardId");
        }

        public string GenerateRemovingAutoIncrementFromCardIdScript(Page page, string aldeLinInstanceId, string dbTypePostFix)
        {
			// SQLite cannot alter a column definition, so the table is rebuilt without AUTOINCREMENT
			// and the rows are copied across.
			var tableName = GetTableName(page, aldeLinInstanceId, dbTypePostFix);
			// The old table is renamed first, so the new one can be created under the original
			// name.
			var oldTableName = tableName + "_Old";
			// The list follows the column order of GenerateCardCreateTableScript but leaves out
			// type text; every name must exist in both tables, or the copy fails.
			var columns = new StringBuilder("[CardId], [NAVKey]");
			foreach (Field field in page.Fields)
			{
				if (IsColumnField(field))
				{
					columns.AppendFormat(", {0}", AddBracketNotation(field.Name));
				}
			}
			// Unlike the insert statement, the copy includes MarkedForDelete, so deletion flags
			// survive the rebuild.
			columns.Append(", [ParentPageName], [ParentCardId], [ParentFieldName], [ParentRelationNo], [MarkedForDelete]");
			var scriptBuilder = new StringBuilder();
			scriptBuilder.AppendFormat("ALTER TABLE {0} RENAME TO {1};\n", AddBracketNotation(tableName), AddBracketNotation(oldTableName));
			scriptBuilder.Append(GenerateCardCreateTableScript(page, tableName));
			// The same column list is used on both sides, so each value lands in its own column.
			scriptBuilder.AppendFormat("INSERT INTO {0} ({2}) SELECT {2} FROM {1};\n", AddBracketNotation(tableName), AddBracketNotation(oldTableName), columns);
			scriptBuilder.AppendFormat("DROP TABLE {0};\n", AddBracketNotation(oldTableName));
			// In SQLite an index moves with its table on rename and is dropped with it, so the key
			// index must be created again on the new table.
			scriptBuilder.Append(GenerateCardTableIndexScript(page, tableName));
			return scriptBuilder.ToString();
        }

        private static string MakeKeyColumn()
        {
	        return string.Format("[{0}] TEXT", "NAVKey");
        }

        private static string MakeParentRelationColumns()
        {
	        // The leading ",\n" closes the last field column, so the parent columns follow without
	        // a gap in the comma list.
	        return string.Format(",\n[{0}] TEXT,\n[{1}] INT,\n[{2}] TEXT,\n[{3}] INT", "ParentPageName",
		        "ParentCardId", "ParentFieldName", "ParentRelationNo");
        }

        private static string MakeDeletedColumn()
        {
	        return string.Format(",\n[{0}] BOOLEAN DEFAULT 0 NOT NULL\n", "MarkedForDelete");
        }

        /// <summary>
        /// Generates INSERT script for a record.
        /// </summary>
        /// <param name="page">Source</param>
        /// <returns>SQL script to INSERT a record.</returns>
        public static string GenerateCardInsertSql(Page page)
        {
            // For a page with one column field the result lists seven columns and "VALUES(?, ?, ?,
            // ?, ?, ?, ?)": CardId, NAVKey, the field and four parent columns. MarkedForDelete is
            // omitted and takes its default 0.
            var scriptBuilder = new StringBuilder();
            var scriptValuesBuilder = new StringBuilder();

            scriptBuilder = scriptBuilder.AppendFormat("INSERT INTO {0} (", AddBracketNotation(page.Name));
            
			// Only the first column is written without a leading comma.
			CollectInsertSqlValue(scriptBuilder, scriptValuesBuilder, "CardId", true);
			CollectInsertSqlValue(scriptBuilder, scriptValuesBuilder, "NAVKey");

            foreach (Field field in page.Fields)
            {
                if (IsColumnField(field))
                {
			        CollectInsertSqlValue(scriptBuilder, scriptValuesBuilder, field.Name);
		        }                
            }

			CollectInsertSqlValue(scriptBuilder, scriptValuesBuilder, "ParentPageName");
            CollectInsertSqlValue(scriptBuilder, scriptValuesBuilder, "ParentCardId");
            CollectInsertSqlValue(scriptBuilder, scriptValuesBuilder, "ParentFieldName");
            CollectInsertSqlValue(scriptBuilder, scriptValuesBuilder, "ParentRelationNo");
            
            scriptBuilder.AppendFormat(") VALUES({0})", scriptValuesBuilder);
            return scriptBuilder.ToString();
        }	

        private static void CollectInsertSqlValue(StringBuilder sql, StringBuilder sqlValues, string column)
        {
		    CollectInsertSqlValue(sql, sqlValues, column, false);
		}

        /// <summary>
        /// Each call adds one column name and one "?" together, so the count of placeholders always
        /// equals the count of columns.
        /// </summary>
        private static void CollectInsertSqlValue(StringBuilder sql, StringBuilder sqlValues, string column, bool first)
        {
            if (first)
            {
                sql.AppendFormat("{0}", AddBracketNotation(column));
                sqlValues.Append("?");
            }
            else
            {
                sql.AppendFormat(", {0}", AddBracketNotation(column));
                sqlValues.Append(", ?");
            }                        
        }

        /// <summary>
        /// Generates UPDATE SQL script for a record.
        /// </summary>
        /// <param name="page">Page configuration.</param>
        /// <param name="dataItem">Actual data item, to get primary key values from.</param>
        /// <param name="notDeletedOnly">True, if the updated record should be not deleted.</param>
        public string GenerateCardUpdateSql(Page page, DataItem dataItem, bool notDeletedOnly)
	    {
		    // The SET placeholders come first (NAVKey, then each column field in page order), and
		    // the key WHERE text is appended after them.
		    var sqlBuilder = GenerateCardUpdateWithoutConditionSql(page);
		    sqlBuilder.Append(MakeKeysWhere(page, dataItem));
		    if (notDeletedOnly)
		    {
			    // Adds the condition for records not marked as deleted only when the caller asks
			    // for it.
			    sqlBuilder.Append(MakeDeletedCondition(false));
		    }
		    return sqlBuilder.ToString();
	    }

        /// <summary>
        /// Generates UPDATE SQL script for a record.
        /// </summary>
        /// <param name="page">Page configuration.</param>
        public string GenerateCardUpdateByCardIdSql(Page page)
	    {
			System.Text.StringBuilder sqlBuilder = GenerateCardUpdateWithoutConditionSql(page);
		    sqlBuilder.Append(MakeCardIdWhere());
		    return sqlBuilder.ToString();
	    }

        private static System.Text.StringBuilder GenerateCardUpdateWithoutConditionSql(Page page)
        {
	        var sqlBuilder = new StringBuilder();
	        // The statement ends without a WHERE clause, so the callers above always append one;
	        // run alone it would update every row.
	        sqlBuilder.AppendFormat("UPDATE {0} SET {1} = ?", AddBracketNotation(page.Name), AddBracketNotation("NAVKey"));

	        foreach (Field field in page.Fields)
	        {
		        if (IsColumnField(field))
		        {
			        sqlBuilder.AppendFormat(", {0} = ?", AddBracketNotation(field.Name));
		        }
	        }

	        return sqlBuilder;
        }
        public static string GenerateUpdateSqlForKeyAndRowVersion(Page page, bool isRowVersionUpdateNeeded)
        {
            // Binding order: new NAVKey, then SystemRowVersion if requested, then the LIKE
            // pattern, in which "!" escapes %, _ or "!" to be taken literally.
            if (isRowVersionUpdateNeeded)
                return string.Format("UPDATE {0} SET {1} = ?, {2} = ? WHERE {1} LIKE ? ESCAPE '!'", AddBracketNotation(page.Name), "NAVKey", "SystemRowVersion");
            else
                return string.Format("UPDATE {0} SET {1} = ? WHERE {1} LIKE ? ESCAPE '!'", AddBracketNotation(page.Name), "NAVKey");
        }

        public static string GenerateUpdateSqlForKeyAndRowVersionByPageAndCardId(Page page, bool isRowVersionUpdateNeeded)
        {
            // {3} comes before {2} in the text, so the placeholders bind as NAVKey, then
            // SystemRowVersion, then CardId.
            if (isRowVersionUpdateNeeded)
                return string.Format("UPDATE {0} SET {1} = ?, {3} = ? WHERE {2} = ?", AddBracketNotation(page.Name), "NAVKey", "CardId", "SystemRowVersion");
            else
                return string.Format("UPDATE {0} SET {1} = ? WHERE {2} = ?", AddBracketNotation(page.Name), "NAVKey", "CardId");
        }

        public string GenerateUpdateSqlForNullValues(Page page, Field field)
        {
			// Turns NULL into an empty string for this one column in every row, so later
			// comparisons with '' match those rows.
			return string.Format("UPDATE {0} SET {1} = '' WHERE {1} IS NULL", AddBracketNotation(page.Name), AddBracketNotation(field.Name));
        }

        /// <summary>
        /// MakeOptionColumn.
        /// </summary>
        /// <param name="field">Option field.</param>
        /// <returns>Option column.</returns>
        protected override string MakeOptionColumn(Field field)
        {
			// Option values are stored as TEXT.
			return ", " + AddBracketNotation(field.Name) + " TEXT";
        }

        /// <summary>
        /// MakeBooleanColumn.
        /// </summary>
        /// <param name="field">Boolean field.</param>
        /// <returns>Boolean column.</returns>
        protected override string MakeBooleanColumn(Field field)
        {
			// Returns the leading comma that GenerateCardCreateTableScript relies on, like the
			// other column overrides.
			return ", " + AddBracketNotation(field.Name) + " BOOLEAN";
        }

        /// <summary>
        /// MakeDecimalColumn.
        /// </summary>
        /// <param name="field">Decimal field.</param>
        /// <returns>Decimal column.</returns>
        protected override string MakeDecimalColumn(Field field)
        {
			return ", " + AddBracketNotation(field.Name) + " DECIMAL";
        }

        /// <summary>
        /// MakeTextColumn.
        /// </summary>
        /// <param name="field">Text field.</param>
        /// <returns>Text column.</returns>
        protected override string MakeTextColumn(Field field)
        {
			return ", " + AddBracketNotation(field.Name) + " TEXT";
        }

        /// <summary>
        /// MakeTimeColumn.
        /// </summary>
        /// <param name="field">Time field.</param>
        /// <returns>Time column.</returns>
        protected override string MakeTimeColumn(Field field)
        {
            // we need a custom storage type for time fields, since SQLite doesn't have a native storage class for that.
            return base.MakeDateColumn(field);
        }

        /// <summary>
        /// Named "@" form, unlike GetColumnId, which always returns "?".
        /// </summary>
        public static string GetBindableColumnId(string colName)
        {
			return "@" + colName;
        }

		/// <summary>
		/// SQLite puts LIMIT at the end of a query, so the prefix is always empty and the postfix
		/// carries the limit.
		/// </summary>
		protected override string MakeLimitPrefix(int limit)
        {
            return string.Empty;
        }

        protected override string MakeLimitPostfix(int limit)
        {
            return MakeLimit(limit);
        }

        private static string MakeLimit(int limit)
        {
            // 0 means no limit; 50 gives "LIMIT 50".
            if (limit == 0)
            {
                return string.Empty;
            }
            return string.Format("LIMIT {0}", limit);
        }

        protected override string MakeKeyNotSetCondition()
        {
            // Starts with AND, so it is appended to an existing WHERE; it keeps only rows whose
            // NAVKey is neither NULL nor empty.
            return string.Format("AND ([{0}] IS NOT NULL AND LENGTH([{0}]) > 0)", "NAVKey");
        }

        public override string GetColumnId(string name)
        {
		    // The name is ignored, so all parameters are positional and must be bound in the order
		    // their columns appear in the SQL.
		    return "?";
        }

		/// <summary>
		/// The index dictionary is not used, so the result is "?" here as well.
		/// </summary>
		public override string GetColumnId(string name, Dictionary<string, int> lastColIdIndices)
		{
			return GetColumnId(name);
		}

		protected override void AppendEqualOperatorNoCaseString(StringBuilder sql, FilterSearchType filterSearchType)
        {
            // Only Equal searches get COLLATE NOCASE; SQLite's NOCASE folds only ASCII letters, so
            // "abc" matches "ABC" but accented letters still differ by case.
            if (filterSearchType == FilterSearchType.Equal)
            {
                sql.Append(" COLLATE NOCASE");
            }
        }

		/// <summary>
		/// The instance id and postfix are ignored, so in this generator a table name is always the
		/// page name itself.
		/// </summary>
		protected override string GetTableName(string pageName, string aldeLinInstanceId, string dbTypePostFix)
		{
			return pageName;
		}
	}
}
