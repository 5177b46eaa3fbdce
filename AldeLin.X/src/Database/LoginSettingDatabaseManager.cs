/*
 * Gives the login layer one lock-guarded entry point to a per-login-configuration SQLite file that
 * holds settings, user info and GPS tracking positions. Three sub-managers share the single
 * connection this class opens. Initialize opens that connection lazily on first use and creates
 * the tables, and most public methods call it inside the lock before delegating. CloseDb and
 * Dispose dispose the sub-managers and clear the initialized flag, so a later setting or user-info
 * call opens the file and rebuilds the managers again.
 */
using AldeLin.GPSTracking;
using AldeLin.Login;
using AldeLin.Utils;
using System;
using System.Collections.Generic;

namespace AldeLin.Database
{
    public class LoginSettingDatabaseManager : TraceDBManagerBase, ILoginSettingDatabaseManager, IDisposable
    {
        private SettingDBManager _SettingDBManager;
        private UserInfoDBManager _UserInfoDBManager;
        private GPSTrackingDbManager _GPSTrackingDbManager;
        LoginConfiguration _LoginConfig;
        /// <summary>
        /// Set only after the connection is open and all tables exist; CloseManagers clears it so
        /// the next Initialize call reopens the database.
        /// </summary>
        bool _Initialized;

        public LoginSettingDatabaseManager(LoginConfiguration loginConfig)
        {
            _LoginConfig = loginConfig;
        }


        /// <summary>
        /// Derives the database path from the login configuration, opens the connection on it, then
        /// builds the three sub-managers on that one connection. Their table statements are
        /// gathered and run together, with null passed as the type postfix. It runs once until
        /// CloseManagers resets the flag, and it takes no lock of its own, so the public wrappers
        /// call it inside _Lock.
        /// </summary>
        public void Initialize()
        {
            if (_Initialized) {
                return;
            }

            var loginConfigHelper = MNPlatform.Inst.CreateFileHelper(_LoginConfig);
            OpenConnection(MNPlatform.Inst.SystemFileHelper.GetFullPath(loginConfigHelper.GetLoginSettingDbFilePathInLoginConfigDir()));
            _SettingDBManager = new SettingDBManager(_Connection);
            _UserInfoDBManager = new UserInfoDBManager(_Connection);
            _GPSTrackingDbManager = new GPSTrackingDbManager(_Connection);
            // Despite its name, the list holds the statements returned by each manager's
            // GetCreateSQLs, not table names.
            var tableNameForCreation = new List<String>();
            tableNameForCreation.AddRange(_SettingDBManager.GetCreateSQLs(null));
            tableNameForCreation.AddRange(_UserInfoDBManager.GetCreateSQLs(null));
            tableNameForCreation.AddRange(_GPSTrackingDbManager.GetCreateSQLs(null));
            var dbHelper = new DatabaseHelper(_Connection);
            dbHelper.CreateTables(tableNameForCreation.ToArray());

            _Initialized = true;
        }

        #region Setting

        public string LoadSetting(string name)
        {
            lock (_Lock)
            {
                Initialize();
                return _SettingDBManager.LoadSetting(name);
            }
        }

        /// <summary>
        /// If the setting value is null or empty, defaultValue will be return
        /// </summary>
        public string LoadSetting(string name, string defaultValue)
        {
            lock (_Lock)
            {
                // A C# lock may be re-entered by the same thread, so calling the one-argument
                // overload here does not deadlock.
                var value = LoadSetting(name);
                if (String.IsNullOrEmpty(value)) return defaultValue;
                return value;
            }
        }

        public void SaveSetting(string name, string value)
        {
            lock (_Lock)
            {
                Initialize();
                _SettingDBManager.SaveSetting(name, value);
            }
        }

        void ClearSetting(string name)
        {
            lock (_Lock)
            {
                Initialize();
                // delete it now
                _SettingDBManager.ClearSetting(name);
            }
        }

        public void SaveSetting(string name, DateTime value)
        {
            lock (_Lock)
            {
                Initialize();
                _SettingDBManager.SaveSetting(name, value);
            }
        }

        public void SaveSetting(string name, int value)
        {
            lock (_Lock)
            {
                Initialize();
                _SettingDBManager.SaveSetting(name, value);
            }
        }

        public void SaveSetting(string name, bool value)
        {
            lock (_Lock)
            {
                Initialize();
                _SettingDBManager.SaveSetting(name, value);
            }
        }


        public int LoadSettingInt(string name)
        {
            lock (_Lock)
            {
                Initialize();
                return _SettingDBManager.LoadSettingInt(name);
            }
        }

        public int LoadSettingInt(string name, int defaultValue)
        {
            lock (_Lock)
            {
                Initialize();
                return _SettingDBManager.LoadSettingInt(name, defaultValue);
            }
        }

        public bool LoadSettingBool(string name)
        {
            lock (_Lock)
            {
                Initialize();
                return _SettingDBManager.LoadSettingBool(name);
            }
        }

        public bool LoadSettingBool(string name, bool defaultValue)
        {
            lock (_Lock)
            {
                Initialize();
                return _SettingDBManager.LoadSettingBool(name, defaultValue);
            }
        }

        public DateTime LoadSettingDateTime(string name)
        {
            lock (_Lock)
            {
                Initialize();
                return _SettingDBManager.LoadSettingDateTime(name);
            }
        }



        public void ClearSettingStartsWith(string rememberId)
        {
            lock (_Lock)
            {
                Initialize();
                _SettingDBManager.ClearSettingStartsWith(rememberId);
            }
        }


        /// <summary>
        /// Initialize runs first, so the user-info table exists even on the very first call.
        /// </summary>
        public void InsertUserInfo(Dictionary<string, string> userInfos)
        {
            lock (_Lock)
            {
                Initialize();
                _UserInfoDBManager.Insert(userInfos);
            }
        }

        public void DeleteAllUserInfo()
        {
            lock (_Lock)
            {
                Initialize();
                _UserInfoDBManager.DeleteAll();
            }
        }

        public Dictionary<string, string> GetUserInfo()
        {
            lock (_Lock)
            {
                Initialize();
                return _UserInfoDBManager.Get();
            }
        }

        /// <summary>
        /// Unlike this method and the setting methods, the other GPS methods do not call Initialize,
        /// so they throw a NullReferenceException if called before initialization or after CloseDb.
        /// </summary>
        public void InsertGPSTrackingPosition(GPSTrackingPosition pos)
        {
            lock (_Lock)
            {
                Initialize();
                _GPSTrackingDbManager.InsertPosition(pos);
            }
        }

        public IList<GPSTrackingPosition> GetGPSTrackingPositions(DateTime to)
        {
            lock (_Lock)
            {
                return _GPSTrackingDbManager.GetPositions(to);
            }
        }

        public void DeleteGPSTrackingPositions(DateTime to)
        {
            lock (_Lock)
            {
                _GPSTrackingDbManager.DeletePositions(to);
            }
        }

        public GPSTrackingPosition GetLastGPSLocation()
        {
            lock (_Lock)
            {
                return _GPSTrackingDbManager.GetLastPosition();
            }
        }


        #endregion

        #region DB Handling

        /// <summary>
        /// Disposes each sub-manager that exists and nulls its field, so a second call does nothing
        /// and returns false. Resetting _Initialized makes the next wrapped call run Initialize
        /// again and build fresh managers. The SettingDBManager was built on the shared connection,
        /// so disposing it does not close that connection.
        /// </summary>
        bool CloseManagers()
        {
            var managerClosed = false;

            if (_SettingDBManager != null)
            {
                _SettingDBManager.Dispose();
                _SettingDBManager = null;
                managerClosed = true;
            }

            if (_UserInfoDBManager != null)
            {
                _UserInfoDBManager.Dispose();
                _UserInfoDBManager = null;
                managerClosed = true;
            }

            if (_GPSTrackingDbManager != null)
            {
                _GPSTrackingDbManager.Dispose();
                _GPSTrackingDbManager = null;
                managerClosed = true;
            }

            _Initialized = false;

            return managerClosed;
        }


        public void CloseDb()
        {
            CloseDb(false);
        }

        /// <summary>
        /// Managers are closed before the connection, and any failure is logged through Trace and
        /// rethrown to the caller. Afterwards, setting and user-info calls reopen the database
        /// through Initialize.
        /// </summary>
        public void CloseDb(bool keepConnection)
        {
            lock (_Lock)
            {
                try
                {
                    CloseManagers();
                    CloseConnection();
                }
                catch (Exception e)
                {
                    Trace.LogError(e);
                    throw;
                }
            }
        }


        /// <summary>
        /// Releases the sub-managers first and then lets the base class finish disposal; unlike
        /// CloseDb it does not take _Lock.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            CloseManagers();
            base.Dispose(disposing);
        }
        #endregion
    }
}
