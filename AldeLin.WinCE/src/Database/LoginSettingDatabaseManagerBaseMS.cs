/*
 * Stores login-time data in one SQL database: named settings, a user-info dictionary and GPS
 * tracking positions. The work is delegated to three sub-managers that share this object's
 * connection. Each settings, user-info and GPS method first reaches Initialize. On first use,
 * Initialize creates the sub-managers and their tables, and it recreates or reopens the connection
 * if needed. CloseDb and Dispose dispose the sub-managers, so the next data call builds them
 * again. General settings go through LoginSettingDatabaseHelper, and AcquireLock/ReleaseLock
 * expose a monitor for callers that need to serialize several calls.
 */
using System;
using System.Collections.Generic;
 using AldeLin.Database;
 using AldeLin.GPSTracking;
 using AldeLin.Login;
 using AldeLin.Model.Configuration;
 using AldeLin.Utils;

namespace AldeLin.Database 
{
    public abstract class LoginSettingDatabaseManagerBaseMS : DBManagerBaseMS, ILoginSettingDatabaseManager 
    {
        /// <summary>
        /// The three sub-managers are created together in Initialize and set back to null together
        /// by CloseManagers. When all three are non-null, the manager counts as initialized.
        /// </summary>
        private ISettingDBManagerTransaction<ISQLTransaction> _SettingDBManager = null;
        private IUserInfoDBManagerTransaction<ISQLTransaction> _UserInfoDBManager = null;
        private IGPSTrackingDBManager<ISQLTransaction> _GPSTrackingDbManager = null;
        private LoginConfiguration _LoginConfig;
        /// <summary>
        /// create real connection here
        /// </summary>
        /// <returns></returns>
        protected abstract ISQLConnection CreateConnection(LoginConfiguration loginConfig);

        public virtual string GetOldFilePath()
        {
            return null;
        }

        public virtual string GetFilePath(bool inCurrent)
        {
            return null;
        }

        /// <summary>
        /// The given connection is opened at once, but the sub-managers and tables are not created
        /// until the first Initialize.
        /// </summary>
        public LoginSettingDatabaseManagerBaseMS(ISQLConnection connection, string aldeLinInstanceId, LoginConfiguration loginConfig)
            : base(connection, null, true, aldeLinInstanceId, DatabaseFileType.Login, null)
        {
            _LoginConfig = loginConfig;
            connection.Open();
            Trace.LogInfo("loginSetting");

        }
        
        public void Initialize()
        {
            // Returns early only when all three sub-managers exist. If any one is null, all three
            // are rebuilt and table creation runs again.
            if (_SettingDBManager != null && _UserInfoDBManager != null && _GPSTrackingDbManager != null)
            {
                return;
            }
            if (_Connection == null)
            {
                _Connection = CreateConnection(_LoginConfig);
            }
            if (!_Connection.IsOpen)
            {
                _Connection.Open();
            }

            // All three share this object's connection, instance id and file type.
            _SettingDBManager = new SettingDBManagerBaseMS(_Connection, false, _AldeLinInstanceId, _DbFileType, null);
            _UserInfoDBManager = new UserInfoDBManagerMS(_Connection, false, _AldeLinInstanceId, _DbFileType, null);
            _GPSTrackingDbManager = new GPSTrackingDbManagerMS(_Connection, false, _AldeLinInstanceId, _DbFileType, null);

            // Settings and user-info scripts are created in one batch under the settings table
            // name. GPS scripts follow in a second batch under their own table name, and reading
            // that name needs the cast to the concrete type.
            List<string> createSqls = new List<string>();
            createSqls.AddRange(_SettingDBManager.GetCreateSQLs(null));
            createSqls.AddRange(_UserInfoDBManager.GetCreateSQLs(null));
            var dbHelper = new DatabaseHelperMS(_Connection, _AldeLinInstanceId, _DbFileType, _DbTypePostFix);
            dbHelper.CreateTables(_SettingDBManager.TableName, createSqls.ToArray());

            createSqls.Clear();
            createSqls.AddRange(_GPSTrackingDbManager.GetCreateSQLs(null));
            dbHelper.CreateTables(((GPSTrackingDbManagerMS)_GPSTrackingDbManager).TableName, createSqls.ToArray());
        }

        public string LoadSetting(string name)
        {
            Initialize();
            return _SettingDBManager.LoadSetting(name);
        }

        public string LoadSetting(string name, string defaultValue)
        {
            // A null or empty stored value returns defaultValue instead.
            string res=LoadSetting(name);
            if (string.IsNullOrEmpty(res))
                return defaultValue;
            return res;
        }

        public void SaveSetting(string name, string value)
        {
            Initialize();
            _SettingDBManager.SaveSetting(name, value);
        }

        private void ClearSetting(string name)
        {
            Initialize();
            _SettingDBManager.ClearSetting(name);
        }

        public void SaveSetting(string name, DateTime value)
        {
            Initialize();
            _SettingDBManager.SaveSetting(name, value);
        }

        public void SaveSetting(string name, int value)
        {
            Initialize();
            _SettingDBManager.SaveSetting(name, value);
        }

        public void SaveSetting(string name, bool value)
        {
            Initialize();
            _SettingDBManager.SaveSetting(name, value);
        }


        public int LoadSettingInt(string name)
        {
            Initialize();
            return _SettingDBManager.LoadSettingInt(name);
        }

        public int LoadSettingInt(string name, int defaultValue)
        {
            Initialize();
            return _SettingDBManager.LoadSettingInt(name, defaultValue);
        }

        public Boolean LoadSettingBool(string name)
        {
            Initialize();
            return _SettingDBManager.LoadSettingBool(name);
        }

        public Boolean LoadSettingBool(string name, Boolean defaultValue)
        {
            Initialize();
            return _SettingDBManager.LoadSettingBool(name, defaultValue);
        }
        public DateTime LoadSettingDateTime(string name)
        {
            Initialize();
            return _SettingDBManager.LoadSettingDateTime(name);
        }

        public void ClearSettingStartsWith(string rememberId)
        {
            Initialize();
            _SettingDBManager.ClearSettingStartsWith(rememberId);
        }

        public void InsertUserInfo(Dictionary<string, string> userInfos)
        {
            Initialize();
            _UserInfoDBManager.Insert(userInfos);
        }

        public void DeleteAllUserInfo()
        {
            Initialize();
            _UserInfoDBManager.DeleteAll();
        }

        public Dictionary<string, string> GetUserInfo()
        {
            Initialize();
            return _UserInfoDBManager.Get();
        }

        private readonly object _Lock = new object();

        /// <summary>
        /// Reentrant; each call must be matched by a ReleaseLock on the same thread.
        /// </summary>
        public void AcquireLock()
        {
            // No data method in this class takes this lock, so the callers decide what it guards.
            System.Threading.Monitor.Enter(_Lock);
        }

        public void ReleaseLock()
        {
            System.Threading.Monitor.Exit(_Lock);
        }

        public void SaveGeneralSetting(GeneralSetting generalSetting)
        {
            // A new helper wrapping this manager is created for each call.
            new LoginSettingDatabaseHelper(this).SaveGeneralSetting(generalSetting);
        }

        public GeneralSetting LoadGeneralSetting()
        {
            return new LoginSettingDatabaseHelper(this).LoadGeneralSetting();
        }


        public void InsertGPSTrackingPosition(GPSTrackingPosition pos)
        {
            Initialize();
            _GPSTrackingDbManager.InsertPosition(pos);
        }

        public System.Collections.Generic.IList<GPSTrackingPosition> GetGPSTrackingPositions(DateTime to)
        {
            Initialize();
            return _GPSTrackingDbManager.GetPositions(to);;
        }

        public void DeleteGPSTrackingPositions(DateTime to)
        {
            Initialize();
            _GPSTrackingDbManager.DeletePositions(to);
        }

        public GPSTrackingPosition GetLastGPSLocation()
        {
            Initialize();
            return _GPSTrackingDbManager.GetLastPosition();
        }




        /// <summary>
        /// Returns true if at least one sub-manager was open. Each one is disposed and set to null
        /// so that a later Initialize recreates it.
        /// </summary>
        private bool CloseManagers()
        {
            bool ret = false;
            if (_SettingDBManager != null)
            {
                _SettingDBManager.Dispose();
                _SettingDBManager = null;
                ret = true;
            }

            if (_UserInfoDBManager != null)
            {
                _UserInfoDBManager.Dispose();
                _UserInfoDBManager = null;
                ret = true;
            }

            if (_GPSTrackingDbManager != null)
            {
                _GPSTrackingDbManager.Dispose();
                _GPSTrackingDbManager = null;
                ret = true;
            }

            return ret;
        }

        public void CloseDb()
        {
            CloseDb(false);
        }
        /// <summary>
        /// The managers are closed before the connection, and keepConnection is passed on to
        /// CloseConnection. Failures are logged and then rethrown.
        /// </summary>
        public void CloseDb(bool keepConnection)
        {
            try
            {
                CloseManagers();
                CloseConnection(keepConnection);
            }
            catch(Exception ex)
            {
                Trace.LogError(ex);
                throw;
            }
        }

        /// <summary>
        /// Only the sub-managers are closed here; anything else is left to the base class's
        /// Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            CloseManagers();
            base.Dispose(disposing);
        }
    }
}
