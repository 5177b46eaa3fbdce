/*
 * A SQLite-backed storage layer. DatabaseHelper runs schema checks, table rebuilds and per-name id
 * counters against a connection it is given, and keeps the native statements it prepares so they
 * can be reused. DatabaseManager opens one file connection and hands it to every per-area manager.
 * It builds their tables through a DatabaseHelper, runs work inside begin/commit/rollback, and on
 * CloseDb disposes the managers before the connection. OpenConnection has to run before
 * InitDbManagers, because each manager is given whatever _Connection holds at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Model.Configuration;
using SQLite;
using SQLitePCL;

namespace AldeLin.Database
{
    /// <summary>
    /// Works on a connection it does not own: nothing here closes _Connection. The only thing it
    /// cleans up on Dispose is the set of native statements it has prepared.
    /// </summary>
    internal class DatabaseHelper : IDisposable
    {
        SQLite.SQLiteConnection _Connection;

        /// <summary>
        /// Prepared statements keyed by ids such as "GetLastId_Cards_Invoice". Each entry is
        /// prepared once, reused on later calls and finalized only in Dispose(bool).
        /// </summary>
        Dictionary<string, sqlite3_stmt> _Statements = new Dictionary<string, sqlite3_stmt>();

        public DatabaseHelper(SQLite.SQLiteConnection connection)
        {
            _Connection = connection;
        }

        /// <summary>
        /// The table name is bound as a parameter rather than formatted into the SQL. COUNT(*)
        /// returns 0 or more rows as a long, and any positive count means the table exists.
        /// </summary>
        public bool CheckTableExists(string table)
        {
            string checkFor = "SELECT COUNT(*) FROM (SELECT name FROM sqlite_master WHERE type='table' AND name=?)";
            var query = _Connection.CreateCommand(checkFor, table);
            long exists = query.ExecuteScalar<long>();
            return (exists > 0);
        }
        /// <summary>
        /// A one-column mapping so ExecuteQuery can materialize rows read from sqlite_master.
        /// </summary>
        [Table("sqlite_master")]
        class SqliteMaster
        {
            public string name { get; set; }
        }

        /// <summary>
        /// Lists every row of type 'table' in sqlite_master, so SQLite's own tables such as
        /// sqlite_sequence are included when present.
        /// </summary>
        public IList<string> GetTableNames()
        {
            const string tableQuery = "SELECT name FROM sqlite_master WHERE type='table'";
            var query = _Connection.CreateCommand(tableQuery);
            var results = query.ExecuteQuery<SqliteMaster>();
            return results.Select(tn => tn.name).ToList();
        }

        /// <summary>
        /// Reads the column list through GetTableInfo and compares names with exact, case-sensitive
        /// string equality. A table that yields no column rows returns false.
        /// </summary>
        public bool CheckColumnExists(string table, string column)
        {
            SQLiteConnection.ColumnInfo[] columns = _Connection.GetTableInfo(table).ToArray();
            foreach (SQLiteConnection.ColumnInfo columnInfo in columns)
            {
                if (columnInfo.Name == column)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the stored CREATE TABLE text and looks for the keyword as a plain substring. The
        /// script is null when the table is absent, so this is called only after an existence
        /// check, as RemoveAutoIncrementColumn does.
        /// </summary>
        public bool HasTableAutoIncrementColumn(string table)
        {
            string getCreationScript =
                "SELECT sql FROM sqlite_master WHERE tbl_name = ? AND type = 'table'";

            string script = _Connection.CreateCommand(getCreationScript, table).ExecuteScalar<string>();

            return script.Contains("AUTOINCREMENT");
        }

        /// <summary>
        /// SELECT * copies columns by position, so both tables need the same column count and
        /// order. Names are formatted in unquoted, which is why callers pass names that have
        /// already been bracketed.
        /// </summary>
        public void CopyTableContent(string srcTableName, string dstTableName)
        {
            string copySql = string.Format("INSERT INTO {0} SELECT * FROM {1};", dstTableName, srcTableName);
            RunSql(copySql);
        }

        public void DropTable(string tableName)
        {
            string sql = string.Format("DROP TABLE {0};", tableName);
            RunSql(sql);
        }

        public void RenameTable(string oriTableName, string newTableName)
        {
            string sql = string.Format("ALTER TABLE {0} RENAME TO {1};", oriTableName, newTableName);
            RunSql(sql);
        }

        /// <summary>
        /// Rebuilds a table without AUTOINCREMENT by creating a copy, copying the rows, dropping
        /// the original and renaming the copy. Copying must come before the drop or the rows are
        /// lost. getCreationScript gets the unbracketed temp name and must return a CREATE
        /// statement with the same column order. These four steps are not wrapped in a transaction
        /// here.
        /// </summary>
        public void RemoveAutoIncrementColumn(string tableName, Func<string, string> getCreationScript)
        {
            if (!CheckTableExists(tableName))
            {
                return;
            }

            if (!HasTableAutoIncrementColumn(tableName))
                return;

            // For tableName "Cards", the temp table is "Cards_temp".
            string srcTableName = string.Format("{0}_temp", tableName);
            string dstnTableName = SQLScriptGeneratorBase.AddBracketNotation(srcTableName);
            string oriTableName = SQLScriptGeneratorBase.AddBracketNotation(tableName);

            // Create new table with non-auto-increment id
            RunSql(getCreationScript(srcTableName));

            // Copy data
            CopyTableContent(oriTableName, dstnTableName);

            // Drop original table
            DropTable(oriTableName);

            // Rename temporary table to original table
            RenameTable(dstnTableName, oriTableName);
        }

        /// <summary>
        /// Reads the stored id, adds one, writes it back and returns it. Example: a stored 41
        /// becomes 42 and 42 is returned. When the key has no row it returns null and inserts
        /// nothing. The read and the write are two separate statements.
        /// </summary>
        public int? GetNextId(string tableName, string key)
        {
            var oldValue = GetLastId(tableName, key);
            if (oldValue == null)
            {
                return null;
            }

            var newValue = oldValue.Value + 1;
            SetLastId(tableName, key, newValue);
            return newValue;
        }

        /// <summary>
        /// Expects the table to have Name and Id columns and at most one row per Name. Zero rows
        /// returns null. A second row makes the follow-up Step return Row rather than Done, which
        /// throws the "Primary key problem" exception.
        /// </summary>
        public int? GetLastId(string tableName, string key)
        {
            string id = string.Format("GetLastId_{0}_{1}", tableName, key);
            string sql = string.Format("SELECT Id FROM {0} WHERE Name = ?", tableName);
            var statement = GetStatement(sql, id);
            SQLite3.Result result;
            int? value = null;

            // The statement is cached, so it must be reset to clear the previous run before the
            // key is bound again.
            SQLite3.Reset(statement);
            // A length of -1 reads the string up to its terminator. A zero destructor pointer is
            // SQLITE_STATIC.
            SQLite3.BindText(statement, 1, key, -1, new IntPtr(0));

            result = SQLite3.Step(statement);
            if (result == SQLite3.Result.Error)
            {
                throw SQLiteException.New(result,
                    string.Format("Failed select last id, sql = {0}, error = {1}, error message = {2}", sql, result, SQLite3.GetErrmsg(_Connection.Handle)));
            }

            if (result == SQLite3.Result.Row)
            {
                value = SQLite3.ColumnInt(statement, 0);
                // Steps once more only to confirm there is no second matching row.
                result = SQLite3.Step(statement);
            }

            if (result != SQLite3.Result.Done)
            {
                if (result == SQLite3.Result.Error)
                {
                    throw SQLiteException.New(result,
                        string.Format("Failed select last card id, sql = {0}, error = {1}, error message = {2}", sql, result, SQLite3.GetErrmsg(_Connection.Handle)));
                }
                else
                {
                    throw new Exception("GetLastId: Primary key problem");
                }
            }

            // A null value formats as an empty string here.
            Utils.Trace.LogInfo("GetLastId {0},  {1} = {2}", tableName, key, value.ToString());

            return value;
        }

        /// <summary>
        /// Only updates an existing row. An UPDATE that matches nothing still ends with Done, so a
        /// missing key is a silent no-op and no row is created.
        /// </summary>
        public void SetLastId(string tableName, string key, int nextId)
        {
            string sql = string.Format("UPDATE {0} SET Id = ? WHERE Name = ?", tableName);
            string id = string.Format("UpdateLastId_{0}_{1}", tableName, key);
            var statement = GetStatement(sql, id);
            SQLite3.Result result;

            SQLite3.Reset(statement);
            SQLite3.BindInt(statement, 1, nextId);
            SQLite3.BindText(statement, 2, key, -1, new IntPtr(0));

            result = SQLite3.Step(statement);
            if (result != SQLite3.Result.Done)
            {
                throw SQLiteException.New(result, string.Format("Update failed: {0}, error message: {1}", result, SQLite3.GetErrmsg(_Connection.Handle)));
            }
        }

        /// <summary>
        /// Prepares a fresh statement, finalized in finally, rather than using the cache. Columns
        /// are read by position from SELECT *: column 0 is the name and column 1 is the id.
        /// Duplicate names keep the last value read.
        /// </summary>
        public IDictionary<string, int> GetLastIds(string tableName)
        {
            string sql = string.Format("SELECT * FROM {0}", tableName);

            var statement = SQLite3.Prepare2(_Connection.Handle, sql);

            try
            {
                SQLite3.Result rc;
                Dictionary<string, int> lastIds = new Dictionary<string, int>();
                while ((rc = SQLite3.Step(statement)) == SQLite3.Result.Row)
                {
                    lastIds[SQLite3.ColumnString(statement, 0)] = SQLite3.ColumnInt(statement, 1);
                }

                // The loop ends at the first non-Row result, and only Error is turned into an
                // exception.
                if (rc == SQLite3.Result.Error)
                {
                    throw SQLiteException.New(rc,
                        string.Format("Failed select last ids, sql = {0}, error = {1}, error message = {2}", sql, rc, SQLite3.GetErrmsg(_Connection.Handle)));
                }

                return lastIds;
            }
            finally
            {
                SQLite3.Finalize(statement);
            }
        }

        /// <summary>
        /// Reset last ids with param.
        /// Caution: All lastIds will be deleted, and then insert param values.
        /// </summary>
        public void ResetLastIds(string tableName, IDictionary<string, int> lastIds)
        {
            // The table is emptied first, so keys absent from lastIds are lost. The delete and the
            // inserts run as separate statements here.
            DeleteDataFromTable(tableName);
            foreach (var pair in lastIds)
            {
                InsertLastId(tableName, pair.Key, pair.Value);
            }
        }

        public void InsertLastId(string tableName, string key, int value)
        {
            string query = string.Format("INSERT INTO {0} (Id, Name) VALUES (?, ?)", tableName);
            // Arguments go in the order (Id, Name): value first, then key.
            var ret = _Connection.Execute(query, value, key);
            // Execute returns the number of changed rows. A successful insert gives 1, so this
            // logs each insert that changed a row.
            if (ret != 0)
            {
                Utils.Trace.LogDebug(query + " (res = " + ret + ")");
            }
        }

        /// <summary>
        /// DDL statements report 0 changed rows and are not logged. DML statements that change rows
        /// are logged.
        /// </summary>
        public void RunSql(string sql)
        {
            var ret = _Connection.Execute(sql);
            if (ret != 0)
            {
                Utils.Trace.LogDebug(sql + " (res = " + ret + ")");
            }
        }

        /// <summary>
        /// Runs the scripts in the order given. The first one that throws stops the rest.
        /// </summary>
        public void CreateTables(string[] executingSqls)
        {
            foreach (var executingSql in executingSqls)
            {
                RunSql(executingSql);
            }
        }

        /// <summary>
        /// A missing table is skipped. The name is concatenated unquoted.
        /// </summary>
        public void DeleteDataFromTable(string table)
        {
            if (!CheckTableExists(table))
            {
                return;
            }

            string clearSql = "DELETE FROM " + table;
            RunSql(clearSql);
        }

        /// <summary>
        /// There is no existence check, so querying a missing table fails inside SQLite instead of
        /// returning true.
        /// </summary>
        public bool IsTableEmpty(string table)
        {
            string isEmptyCheck = "SELECT Count(*) FROM " + table;
            var query = _Connection.CreateCommand(isEmptyCheck);
            long isEmpty = query.ExecuteScalar<long>();
            return (isEmpty == 0);
        }

        /// <summary>
        /// On a cache hit the sql argument is ignored, so an id must always map to the same SQL
        /// text. Ids include both table and key, so one entry is kept per distinct key.
        /// </summary>
        sqlite3_stmt GetStatement(string sql, string statementId)
        {
            if (_Statements.ContainsKey(statementId))
            {
                return _Statements[statementId];
            }

            sqlite3_stmt stat = SQLite3.Prepare2(_Connection.Handle, sql);
            _Statements[statementId] = stat;
            return stat;
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizes every cached statement. The connection is left open for its owner.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            foreach (var stat in _Statements.Values.ToArray())
            {
                SQLite3.Finalize(stat);
            }
        }
        #endregion
    }

    /// <summary>
    /// Owns the SQLite connection and the per-area managers built on it. Instances come only from
    /// Create.
    /// </summary>
    public class DatabaseManager : DatabaseManagerBase<object>, IDisposable, IDatabaseManager
    {
        /// <summary>
        /// Null until OpenConnection runs, and set back to null by CloseConnection.
        /// </summary>
        SQLite.SQLiteConnection _Connection;

        /// <summary>
        /// The cast holds because the constructor always passes a DatabaseBackupHandlerFile to the
        /// base.
        /// </summary>
        public DatabaseBackupHandlerFile DbHandlerFile
        {
            get { return (DatabaseBackupHandlerFile)DatabaseBackupHandler; }
        }

        /// <summary>
        /// The backup handler is built from the "sqlite" label, the type postfix and the login
        /// configuration. Initialize runs once base construction is done.
        /// </summary>
        protected DatabaseManager(DatabaseType dbType, Login.LoginConfiguration loginConfig)
            : base(new DatabaseBackupHandlerFile("sqlite", GetDbTypePostFix(dbType), loginConfig), dbType)
        {
            Initialize();
        }

        public static IDatabaseManager Create(DatabaseType dbType, Login.LoginConfiguration loginConfig)
        {
            return new DatabaseManager(dbType, loginConfig);
        }
        #region DbManager implementation

        /// <summary>
        /// Resolves the handler's relative file path to a full path before opening it.
        /// </summary>
        public override void OpenConnection()
        {
            OpenConnection(Utils.MNPlatform.Inst.SystemFileHelper.GetFullPath(DbHandlerFile.DbFilePath));
        }

        /// <summary>
        /// Every manager gets the same connection object. Calling this before OpenConnection would
        /// give each of them null.
        /// </summary>
        public override void InitDbManagers()
        {
            _SettingDBManager = new SettingDBManager(_Connection);
            _CardDBManager = new CardDBManager(_Connection);
            _UserInfoDBManager = new UserInfoDBManager(_Connection);
            _UserKeySelectionDBManager = new UserKeySelectionDBManager(_Connection);
            _ChangeLogDbManager = new ChangeLogDbManager(_Connection);
            _ExchangeRateDBManager = new ExchangeRateDBManager(_Connection);
            _GPSTrackingDbManager = new GPSTrackingDbManager(_Connection);
            _NoSeriesDBManager = new NoSeriesDBManager(_Connection);
            _FlowFilterDBManager = new FlowFilterDBManager(_Connection);
        }

        /// <summary>
        /// The transaction argument is not used. The card manager's tables are not part of this
        /// list. CreateTables only calls Execute, so the temporary helper caches no statements and
        /// is not disposed.
        /// </summary>
        public override void CreateGeneralTables(object transaction)
        {
            var allSqls = new List<string>();
            allSqls.AddRange(_SettingDBManager.GetCreateSQLs(null));
            allSqls.AddRange(_UserInfoDBManager.GetCreateSQLs(null));
            allSqls.AddRange(_ExchangeRateDBManager.GetCreateSQLs(null));
            allSqls.AddRange(_UserKeySelectionDBManager.GetCreateSQLs(null));
            allSqls.AddRange(_ChangeLogDbManager.GetCreateSQLs(null));
            allSqls.AddRange(_GPSTrackingDbManager.GetCreateSQLs(null));
            allSqls.AddRange(_NoSeriesDBManager.GetCreateSQLs(null));
            allSqls.AddRange(_FlowFilterDBManager.GetCreateSQLs(null));
            var dbHelper = new DatabaseHelper(_Connection);
            dbHelper.CreateTables(allSqls.ToArray());
        }

        #endregion

        #region Open / Close Connections
        /// <summary>
        /// ReadWrite|Create creates the file if it is absent, and FullMutex opens it in serialized
        /// threading mode. The Guid only tags the log line.
        /// </summary>
        private void OpenConnection(string fileName)
        {
            var traceID = Guid.NewGuid();

            _Connection = new SQLite.SQLiteConnection(fileName,
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex,
                true);
            Utils.Trace.LogDebug("Connection opened: " + _Connection.DatabasePath + ", id = " + traceID.ToString());
        }

        /// <summary>
        /// The tracer is detached before disposal, and the field is nulled so repeated calls do
        /// nothing.
        /// </summary>
        private void CloseConnection()
        {
            if (_Connection != null)
            {
                _Connection.Tracer = null;
                _Connection.Dispose();
                _Connection = null;
            }
        }

        #endregion

        /// <summary>
        /// Passes null as the transaction object, because this manager has no separate transaction
        /// type.
        /// </summary>
        public override void RunInTransactionReal(Action<object> work)
        {
            base.RunInTransaction(() => work(null));
        }

        /// <summary>
        /// Commits only if work returns normally. On an exception it rolls back if a transaction is
        /// still open, then rethrows with the original stack. The DbTemp cleanup in finally runs on
        /// both paths, and its errors are logged rather than thrown so they cannot replace the
        /// original exception.
        /// </summary>
        public override void RunInTransactionReal(Action work)
        {
            _Connection.BeginTransaction();

            try
            {
                work();
                _Connection.Commit();
            }
            catch (Exception)
            {
                // Rollback any part of the transaction if an exception occurred
                if (_Connection.IsInTransaction)
                {
                    // A rollback failure is swallowed so the exception from work is the one that
                    // propagates.
                    try
                    {
                        _Connection.Rollback();
                    }
                    catch (Exception)
                    {
                        // _Connection maybe not in transaction at this moment
                    }
                }
                // rethrow Exception for further process
                throw;
            }
            finally
            {
                try
                {
                    Utils.MNPlatform.Inst.SystemFileHelper.DeleteAllFiles("DbTemp");
                }
                catch (Exception ex)
                {
                    Utils.Trace.LogError(ex);
                }
            }

        }

        /// <summary>
        /// Example: from "" with field Name ascending the result is "Name COLLATE NOCASE ASC".
        /// Adding Date descending then gives "Name COLLATE NOCASE ASC, Date COLLATE NOCASE DESC".
        /// Field names are not quoted.
        /// </summary>
        protected override string AddFieldToKeyList(string keyList, Field fieldObject, bool ascending)
        {
            if (!String.IsNullOrEmpty(keyList))
                keyList += ", ";
            keyList += fieldObject.Name + " COLLATE NOCASE";
            keyList += ascending ? " ASC" : " DESC";
            return keyList;
        }

        /// <summary>
        /// Each manager is disposed and nulled, so a second call skips it. If one Dispose throws,
        /// the error is logged and rethrown, and the managers after it and the connection stay
        /// open.
        /// </summary>
        public override void CloseDb()
        {
            try
            {

                if (_SettingDBManager != null)
                {
                    _SettingDBManager.Dispose();
                    _SettingDBManager = null;
                }

                if (_CardDBManager != null)
                {
                    _CardDBManager.Dispose();
                    _CardDBManager = null;
                }

                if (_UserInfoDBManager != null)
                {
                    _UserInfoDBManager.Dispose();
                    _UserInfoDBManager = null;
                }

                if (_UserKeySelectionDBManager != null)
                {
                    _UserKeySelectionDBManager.Dispose();
                    _UserKeySelectionDBManager = null;
                }

                if (_ExchangeRateDBManager != null)
                {
                    _ExchangeRateDBManager.Dispose();
                    _ExchangeRateDBManager = null;
                }

                if (_ChangeLogDbManager != null)
                {
                    _ChangeLogDbManager.Dispose();
                    _ChangeLogDbManager = null;
                }

                if (_GPSTrackingDbManager != null)
                {
                    _GPSTrackingDbManager.Dispose();
                    _GPSTrackingDbManager = null;
                }

                if (_NoSeriesDBManager != null)
                {
                    _NoSeriesDBManager.Dispose();
                    _NoSeriesDBManager = null;
                }

                if (this._FlowFilterDBManager != null)
                {
                    this._FlowFilterDBManager.Dispose();
                    this._FlowFilterDBManager = null;
                }

                // The path is captured first because CloseConnection sets _Connection to null.
                string connectionName = null;
                if (_Connection != null)
                {
                    connectionName = _Connection.DatabasePath;
                }
                CloseConnection();
                if (connectionName != null)
                {
                    Utils.Trace.LogDebug("Connection closed: " + connectionName);
                }
            }
            catch (Exception e)
            {
                Utils.Trace.LogError(e);
                throw;
            }
        }

        #region IDisposable Support

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both the explicit and the finalizer route end in CloseDb, which tolerates repeat calls
        /// because it nulls each field.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            CloseDb();
        }
        #endregion
    }
}
