/*
 * Manages an MS-platform database made of a main SQL connection, an optional second connection
 * used for next-id work, and a set of per-table DB managers built on them. A subclass supplies the
 * connections and the card manager. OpenConnection must run before InitDbManagers, because every
 * manager is constructed with the connection fields as they are then, and the managers must exist
 * before any table script is collected or any transaction runs. RunInTransactionReal(Action)
 * attaches one transaction to all managers while the work runs, and CloseDb disposes the managers
 * first and then closes both connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using System.Data;
using DatabaseHelper = AldeLin.Database.DatabaseHelperMS;
using FlowFilterDBManager = AldeLin.Database.FlowFilterDBManagerMS;
using NoSeriesDBManager = AldeLin.Database.NoSeriesDBManagerMS;

namespace AldeLin.Database
{
    /// <summary>
    /// Helper methods for maintain database on MS platform.
    /// </summary>
    public abstract class DatabaseManagerMS : DatabaseManagerBase<ISQLTransaction>
    {
        /// <summary>
        /// Main connection shared by every manager; set by OpenConnection, cleared by CloseDb.
        /// </summary>
        protected ISQLConnection _Connection;
        /// <summary>
        /// Second connection handed to the card and change-log managers; it may be null, so each
        /// use is null-checked.
        /// </summary>
        protected ISQLConnection _NextIdConnection;
        protected string _AldeLinInstanceId;
        protected DatabaseFileType _DbFileType;
        /// <summary>
        /// String form of _DbFileType, cached once for use in table names.
        /// </summary>
        protected string _DbFileTypeValue;

        /// <summary>
        /// Implemented by subclasses to prepare the database and return the unopened main
        /// connection; nextIdConnection may come back null.
        /// </summary>
        protected abstract ISQLConnection InitDbAndConnection(out ISQLConnection nextIdConnection);

        protected abstract ICardDBManager<ISQLTransaction> CreateCardDBManager(
            ISQLConnection connection, ISQLConnection nextIdConnection,
            string aldeLinInstanceId, string dbTypePostFix);

        /// <summary>
        /// The file type is always Config here, so every table name built by this class uses the
        /// Config file type.
        /// </summary>
        public DatabaseManagerMS(IDatabaseBackupHandler databaseHandler, string aldeLinInstanceId, DatabaseType dbType) : base(databaseHandler, dbType)
        {
            _AldeLinInstanceId = aldeLinInstanceId;
            _DbFileType = DatabaseFileType.Config;
            _DbFileTypeValue = _DbFileType.ToString();
        }

        /// <summary>
        /// Replaces both connection fields and opens them, so it has to come before InitDbManagers.
        /// </summary>
        public override void OpenConnection()
        {
            _Connection = InitDbAndConnection(out _NextIdConnection);
            _Connection.Open();
            if (_NextIdConnection != null) _NextIdConnection.Open();
            Trace.LogInfo("DbType = " + this._DbTypePostFix);
        }

        /// <summary>
        /// Virtual so a subclass can supply a different change-log manager; the default one
        /// receives both connections.
        /// </summary>
        protected virtual IChangeLogDBManager<ISQLTransaction> CreateChangeLogDBManager(ISQLConnection connection, ISQLConnection nextIdConnection, bool connectionOwned, string aldeLinInstanceId, string dbTypePostFix)
        {
            return new ChangeLogDbManagerMS(connection, nextIdConnection, connectionOwned, aldeLinInstanceId, dbTypePostFix);
        }

        /// <summary>
        /// Every manager except the card manager is given false where a connectionOwned flag is
        /// taken, and CloseDb closes and disposes the connections itself after the managers.
        /// </summary>
        public override void InitDbManagers()
        {
            _SettingDBManager = new SettingDBManagerBaseMS(_Connection, false, _AldeLinInstanceId, DatabaseFileType.Config, _DbTypePostFix);
            _CardDBManager = CreateCardDBManager(_Connection, _NextIdConnection, _AldeLinInstanceId, _DbTypePostFix);
            _UserInfoDBManager = new UserInfoDBManagerMS(_Connection, false, _AldeLinInstanceId, DatabaseFileType.Config, _DbTypePostFix);
            _UserKeySelectionDBManager = new UserKeySelectionDBManagerMS(_Connection, false, _AldeLinInstanceId, _DbTypePostFix);
			_ChangeLogDbManager = CreateChangeLogDBManager(_Connection, _NextIdConnection, false, _AldeLinInstanceId, _DbTypePostFix);
            _ExchangeRateDBManager = new ExchangeRateDBManagerMS(_Connection, false, _AldeLinInstanceId, _DbTypePostFix);
            _GPSTrackingDbManager = new GPSTrackingDbManagerMS(_Connection, false, _AldeLinInstanceId, DatabaseFileType.Config, _DbTypePostFix);
            _NoSeriesDBManager = new NoSeriesDBManager(_Connection, false, _AldeLinInstanceId, _DbTypePostFix);
		    _FlowFilterDBManager = new FlowFilterDBManager(_Connection, false, _AldeLinInstanceId, _DbTypePostFix);
        }

        #region Other Tables
        /// <summary>
        /// Runs the collected create scripts through one DatabaseHelperMS; with a null transaction
        /// the helper is used without one, otherwise the object must be an ISQLTransaction or the
        /// cast throws.
        /// </summary>
        public override void CreateGeneralTables(object transaction)
        {
            // rebuild tables based on their configuration
            IDictionary<string, IList<string>> constructionScripts = CollectGeneralTableCreateScripts();

            DatabaseHelperMS dbhelper = new DatabaseHelperMS(_Connection, _AldeLinInstanceId, _DbFileType, _DbTypePostFix);
            if (transaction != null)
            {
                dbhelper.Transaction = (ISQLTransaction)transaction;
            }

            foreach ( KeyValuePair<string, IList<string>> pair in constructionScripts )
            {
                // Each dictionary key is used as the postfix in the table name, together with the
                // settings manager's PureTableName, so that manager must be a
                // SettingDBManagerBaseMS; with the default collection there is one key,
                // _DbTypePostFix, and one CreateTables call.
                string tableName = DatabaseHelper.BuildTableName(((SettingDBManagerBaseMS)this._SettingDBManager).PureTableName, _AldeLinInstanceId, _DbFileTypeValue, pair.Key, true);
                dbhelper.CreateTables(tableName, pair.Value.ToArray());
            }
        }

        /// <summary>
        /// Virtual so a subclass can return scripts for several postfixes; the default returns one
        /// entry keyed by this instance's postfix.
        /// </summary>
        protected virtual IDictionary<string, IList<string>> CollectGeneralTableCreateScripts()
        {
            var scriptsByPrefix = new Dictionary<string, IList<string>>();
            scriptsByPrefix.Add(_DbTypePostFix, CollectGeneralTableCreateScripts(_DbTypePostFix));

            return scriptsByPrefix;
        }

        /// <summary>
        /// Reads the manager fields, so it needs InitDbManagers to have run; the order of the
        /// AddRange calls is the order the scripts are passed to CreateTables.
        /// </summary>
        protected IList<string> CollectGeneralTableCreateScripts(string dbTypePostFix)
        {
            // put settings table first
            List<string> scripts = new List<string>();
            scripts.AddRange(((ISettingDBManager)this._SettingDBManager).GetCreateSQLs(dbTypePostFix));
            scripts.AddRange(((IUserInfoDBManager)this._UserInfoDBManager).GetCreateSQLs(dbTypePostFix));
            scripts.AddRange(this._ExchangeRateDBManager.GetCreateSQLs(dbTypePostFix));
            scripts.AddRange(this._UserKeySelectionDBManager.GetCreateSQLs(dbTypePostFix));
            scripts.AddRange(this._ChangeLogDbManager.GetCreateSQLs(dbTypePostFix));
            scripts.AddRange(this._NoSeriesDBManager.GetCreateSQLs(dbTypePostFix));
            scripts.AddRange(this._FlowFilterDBManager.GetCreateSQLs(dbTypePostFix));

            return scripts;
        }

        /// <summary>
        /// pages is enumerated twice, once here and once in the migration block, so it must yield
        /// the same items each time.
        /// </summary>
        public override void CreateTableForCards(IEnumerable<Page> pages )
        {
            foreach (Page page in pages)
            {
                var tableName = this._CardDBManager.CreateTable(page);
                // The index is added only when CreateTable returns a table name; a null result
                // skips it.
                if (tableName != null)
                {
                    this._CardDBManager.AddIndexToTable(page);
                }
            }

            // DbVersionCards acts as a one-step schema version for card support: when it is below
            // 1, the last-card-id table is built and filled and the setting is raised to 1, so
            // later calls skip this block.
            var dbVersionCards = base.LoadSettingInt("DbVersionCards");
            if (dbVersionCards < 1)
            {
                // Creating the table, filling it for every page and saving the version are passed
                // as one unit of work, so the version is saved in the same unit as the fill.
                base.RunInTransaction( () =>
                {
                    this._CardDBManager.CreateLastCardIdTable();
                    foreach (Page page in pages)
                    {
                        this._CardDBManager.FillLastCardId(page);
                    }
                    base.SaveSetting("DbVersionCards", 1);
                });            
            }            
        }

        #endregion Other Tables
        #region Transaction

        /// <summary>
        /// Sets the same transaction on every manager so their calls inside work share it; the
        /// finally block clears them even when work throws, in which case Commit is never reached
        /// and the using block disposes the transaction.
        /// </summary>
        public override void RunInTransactionReal(Action work)
        {
            using(var transaction = _Connection.BeginTransaction())
            {
                Trace.LogDebug("Transaction began {0}",this._DbTypePostFix);
                try
                {
                    _SettingDBManager.Transaction = transaction;
                    _CardDBManager.Transaction = transaction;
                    _UserInfoDBManager.Transaction = transaction;
                    _UserKeySelectionDBManager.Transaction = transaction;
                    _ChangeLogDbManager.Transaction = transaction;
                    _ExchangeRateDBManager.Transaction = transaction;
                    _GPSTrackingDbManager.Transaction = transaction;
                    _NoSeriesDBManager.Transaction = transaction;
                    _FlowFilterDBManager.Transaction = transaction;

                    work();
                    transaction.Commit();

                    Trace.LogDebug("Transaction commited {0}", this._DbTypePostFix);
                }
                finally
                {
                    _SettingDBManager.Transaction = null;
                    _CardDBManager.Transaction = null;
                    _UserInfoDBManager.Transaction = null;
                    _UserKeySelectionDBManager.Transaction = null;
                    _ChangeLogDbManager.Transaction = null;
                    _ExchangeRateDBManager.Transaction = null;
                    _GPSTrackingDbManager.Transaction = null;
                    _NoSeriesDBManager.Transaction = null;
                    _FlowFilterDBManager.Transaction = null;
                }
            }
        }

        /// <summary>
        /// Unlike the overload above, this one passes the transaction to work and does not attach
        /// it to the managers, so manager calls inside work are not given it by this method.
        /// </summary>
        public override void RunInTransactionReal(Action<object> work)
        {
            using( var transaction = _Connection.BeginTransaction() )
            {
                Trace.LogDebug("Transaction began {0}", this._DbTypePostFix);
                work(transaction);
                transaction.Commit();
                Trace.LogDebug("Transaction commited {0}", this._DbTypePostFix);
            }
        }

        #endregion Transaction
        #region Helpers

        /// <summary>
        /// this method is called for setting key (index of the table)
        /// </summary>
        protected override string AddFieldToKeyList(string keyList, Field fieldObject, bool ascending)
        {
            if (!String.IsNullOrEmpty(keyList))
            {
                keyList += ", ";
            }
            keyList += SQLScriptGeneratorBase.AddBracketNotation(fieldObject.Name);
            keyList += ascending ? " ASC" : " DESC";
            return keyList;
        }

        /// <summary>
        /// Builds a table name from this instance's id, file type and postfix, the same parts used
        /// for the general tables.
        /// </summary>
        protected string PrefixTableNameWithInstance(string tableName)
        {
            return DatabaseHelper.BuildTableName(tableName, this._AldeLinInstanceId, this._DbFileTypeValue, this._DbTypePostFix, true);
        }

        /// <summary>
        /// Managers are disposed before the connections they use, and each field is set to null so
        /// a repeated call skips what is already closed.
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
                if (_Connection != null)
                {
                    _Connection.Close();
                    _Connection.Dispose();
                    _Connection = null;                    
                }
                if (_NextIdConnection != null)
                {
                    _NextIdConnection.Close();
                    _NextIdConnection.Dispose();
                    _NextIdConnection = null;
                }

                Trace.LogInfo("DbType = " + this._DbTypePostFix);
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so anything after the failing step stays
                // open.
                Trace.LogError(ex);
                throw;
            }
        }

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is ignored; both paths end in CloseDb.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this.CloseDb();
        }


        #endregion Helpers

    }
}
