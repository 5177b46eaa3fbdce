/*
 * Builds and tears down the per-login session state: the server link, the setting and data
 * databases, and the managers for favorites, filters, shortcuts, printers, GPS and cached
 * downloads. The constructor opens these resources in a fixed order. If a step throws, it closes
 * the ones already opened and rethrows. Create disposes the old instance and then stores a new one
 * in a singleton handler supplied by the platform. Recreate rebuilds the session from the current
 * login and carries over configuration, user info and general settings. InitWithConfiguration must
 * run after construction, and Dispose releases resources and clears references.
 */
using AldeLin.Basis;
using AldeLin.Basis.Setup;
using AldeLin.Card;
using AldeLin.CodeWindow;
using AldeLin.Controls.Basic.Calendar.Manager;
using AldeLin.Database;
using AldeLin.Favorite;
using AldeLin.GPSTracking;
using AldeLin.Light.Basis.Setup;
using AldeLin.Login;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Printer;
using AldeLin.Resources;
using AldeLin.Runtime;
using AldeLin.Shortcut;
using AldeLin.Utils;
using AldeLin.WebService;
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.List.Filter;

namespace AldeLin
{
    /// <summary>
    /// Singleton class, holds references to configuration,link and authentification.
    /// </summary>
    public class SessionManager : IDisposable
    {
        /// <summary>
        /// Holder of the current instance, created by the platform. Instance, Create and Destroy
        /// all read or replace it, so the stored instance is null between Destroy and a successful
        /// Create.
        /// </summary>
        private static ISingletonInstance<SessionManager> _InstanceHandler;
        static SessionManager()
        {
            // Runs once before any static member is used, so the handler exists before Instance,
            // Create or Destroy touch it.
            _InstanceHandler = MNPlatform.Inst.CreateSessionManagerInstanceHandler();
        }

        /// <summary>
        /// Configuration object.
        /// </summary>
        public Configuration Configuration { get; protected set; }

        /// <summary>
        /// Object for communicating with the web server.
        /// </summary>
        public ServerCaller ServerCaller { get; private set; }

        /// <summary>
        ///     Result of the O365 authentication
        /// </summary>
        public O365AuthResult O365AuthResult
        {
            // Reads through ServerCaller, which Dispose sets to null, so this getter throws
            // NullReferenceException on a disposed session.
            get { return ServerCaller.O365AuthResult; }
        }

        /// <summary>
        /// Object handling the server logout operation.
        /// </summary>
        public LogoutHandler LogoutHandler { get; private set; }

        /// <summary>
        /// Handler for database data.(Manager pattern.)
        /// </summary>
        public IDatabaseManager DatabaseManager { get; protected set; }

        /// <summary>
        /// Handler for database data.(Manager pattern.)
        /// </summary>
        public IDatabaseManager BackupDatabaseManager { get; protected set; }

        public ISettingDBManager AppSettings { get; private set; }

        /// <summary>
        /// Contains connection parameters comming from log in.
        /// </summary>
        public LoginConfiguration LoginConfiguration { get; private set; }

        /// <summary>
        ///     Handles settings database
        /// </summary>
        public ILoginSettingDatabaseManager SettingsByLogin { get; protected set; }

        /// <summary>
        /// Holds which database is the currently active live database.
        /// </summary>
        public DatabaseType ActiveLiveDbType { get; private set; }

        public FavoritesManager FavoritesManager { get; private set; }

        public SavedFiltersManager SavedFiltersManager { get; private set; }

        public LastUsedFilterOptionManager LastUsedFilterOptionManager { get; private set; }

        public NavPanelVisibilityManager NavPanelVisibilityManager { get; private set; }

        public GPSTrackingManagerBase GPSTrackingManager { get; set; }

        public Dictionary<string, string> UserInfos { get; set; }

        public ShortcutSettingsManager ShortcutSettingsManager { get; private set; }

        public CacheableFileDownloader CacheableFileDownloader
        {
            get
            {
                CacheableFileDownloader sessionCacheableFileDownloader;
                // Takes the same shared lock that the constructor holds when it assigns the field.
                // A reader therefore gets either null or the fully assigned downloader.
                lock (CacheableFileDownloader.Lock)
                {
                    sessionCacheableFileDownloader = _CacheableFileDownloader;
                }
                return sessionCacheableFileDownloader;
            }
        }

        private CacheableFileDownloader _CacheableFileDownloader;

        public GeneralSetting GeneralSetting { get; set; }

        public JavaScriptExecutor JavaScriptExecutor { get; private set; }

        /// <summary>
        ///     Holds the ImageResources saved with cache when working offline.
        ///     Images in this dictionary are added and are removed in generation time.
        ///     As they are generated from reports and each report is separatedly deleted
        ///     all the related images are removed as well.
        /// </summary>
        public Dictionary<string,object> ImageResourceCache { get; private set; }

        public PrinterManager PrinterManager { get; private set; }

        /// <summary>
        /// Helper class to files.
        /// </summary>
        public IFileHelper FileHelper { get; private set; }

        /// <summary>
        /// False while the constructor runs. Recreate sets it to true only after
        /// InitWithConfiguration and the connection-state flag are in place.
        /// </summary>
        public bool Initialized { get; set; }

        public static SessionManager Instance
        {
            get { return _InstanceHandler.Instance; }
        }

        /// <summary>
        /// Performs no setup, for subclasses that fill the protected setters themselves.
        /// </summary>
        protected SessionManager()
        {
        }

        public SessionManager(LoginConfiguration loginConfig, DatabaseType activeLiveDbType, O365AuthResult o365AuthResult)
        {
            Initialized = false;
            LoginConfiguration = loginConfig;
            // The file helper and the login settings database come first because the server caller
            // and most managers below take them as input.
            FileHelper = MNPlatform.Inst.CreateFileHelper(loginConfig);
            SettingsByLogin = MNPlatform.Inst.CreateLoginSettingDBManager(loginConfig);

            // LogoutHandler and ServerCaller refer to each other. The handler is created first so
            // it can be passed in, and then it receives the caller back.
            LogoutHandler = new LogoutHandler();
            ServerCaller = MNPlatform.Inst.CreateServerCaller(loginConfig, LogoutHandler, SettingsByLogin, o365AuthResult);
            LogoutHandler.ServerCaller = ServerCaller;

            // Each try block below covers one more resource. Its catch closes everything opened
            // before it and rethrows, so the cleanup list grows by one resource with each block.
            try
            {
                AppSettings = MNPlatform.Inst.CreateSettingDBManager();
            }
            catch (Exception)
            {
                SettingsByLogin.CloseDb();
                throw;
            }

            try
            {
                DatabaseManager = MNPlatform.Inst.CreateDatabaseManager(activeLiveDbType, loginConfig);
            }
            catch (Exception)
            {
                SettingsByLogin.CloseDb();
                AppSettings.Dispose();
                throw;
            }

            try
            {
                BackupDatabaseManager = MNPlatform.Inst.CreateDatabaseManager(DatabaseType.Backup, loginConfig);
            }
            catch (Exception)
            {
                SettingsByLogin.CloseDb();
                AppSettings.Dispose();
                DatabaseManager.CloseDb();
                throw;
            }

            // Managers are built here and most are loaded from FileHelper. SavedFiltersManager and
            // LastUsedFilterOptionManager are only created; loading them waits for
            // InitWithConfiguration.
            try
            {
                ActiveLiveDbType = activeLiveDbType;
                FavoritesManager = new FavoritesManager();
                FavoritesManager.Load(FileHelper);
                FavoritesManager.Save();

                SavedFiltersManager = new SavedFiltersManager();
                LastUsedFilterOptionManager = new LastUsedFilterOptionManager();
                NavPanelVisibilityManager = new NavPanelVisibilityManager();

                NavPanelVisibilityManager.Load(FileHelper);

                GPSTrackingManager = MNPlatform.Inst.CreateGPSTrackingManager();
                ShortcutSettingsManager = new ShortcutSettingsManager();
                ShortcutSettingsManager.Load(SettingsByLogin, FileHelper);

                // Assigned under the same lock that the CacheableFileDownloader getter reads with.
                lock (CacheableFileDownloader.Lock)
                {
                    _CacheableFileDownloader = new CacheableFileDownloader(FileHelper);
                }
                JavaScriptExecutor = new JavaScriptExecutor();

                ImageResourceCache = new Dictionary<string, object>();

                PrinterManager = new PrinterManager();
                PrinterManager.Load();
                PrinterManager.Save();

            }
            catch (Exception e)
            {
                // Only this block logs the error before cleaning up; the earlier blocks rethrow
                // without logging.
                Trace.LogError(e);
                SettingsByLogin.CloseDb();
                AppSettings.Dispose();
                DatabaseManager.CloseDb();
                BackupDatabaseManager.CloseDb();
                throw;
            }
        }

        public static void Create(LoginConfiguration loginConfig, DatabaseType activeLiveDbType, O365AuthResult o365AuthResult)
        {
            // The old session's databases are released before the new session opens its own.
            Destroy();
            // If the constructor throws, the handler keeps null, because Destroy has already
            // cleared any previous instance.
            _InstanceHandler.Instance = new SessionManager(loginConfig, activeLiveDbType, o365AuthResult);
        }

        public static void Recreate(Configuration config, Dictionary<string, string> userInfo, GeneralSetting generalSetting, DatabaseType activeLiveDbType, O365AuthResult o365AuthResult, bool connectionStateChangedCallNeeded)
        {
            // Expects a current instance. Its LoginConfiguration is evaluated as an argument
            // before Create calls Destroy, so the login is still passed on even though Dispose
            // clears it on the old instance.
            Create(_InstanceHandler.Instance.LoginConfiguration, activeLiveDbType, o365AuthResult);
            _InstanceHandler.Instance.UserInfos = userInfo;
            _InstanceHandler.Instance.GeneralSetting = generalSetting;
            // Configuration is applied after UserInfos and GeneralSetting are set on the new
            // instance.
            _InstanceHandler.Instance.InitWithConfiguration(config);
            _InstanceHandler.Instance.ServerCaller.ConnectionStateChangedCallNeeded = connectionStateChangedCallNeeded;
            _InstanceHandler.Instance.Initialized = true;
        }


        public static void Destroy()
        {
            // With no session it returns at once, so Create can call it unconditionally.
            if (_InstanceHandler.Instance == null)
                return;

            _InstanceHandler.Instance.Dispose();
            _InstanceHandler.Instance = null;
        }

        public void InitWithConfiguration(Configuration config)
        {
            Configuration = config;
            // Needs the managers the constructor created. They load their per-login data through
            // FileHelper.
            SavedFiltersManager.Load(FileHelper);
            LastUsedFilterOptionManager.Load(FileHelper);

            // Needs Configuration assigned first, because it is passed in to check the shortcut
            // settings against it.
            ShortcutSettingsManager.CheckShortcuts(Configuration);
        }

        public void Dispose()
        {
            Dispose(true);
            // The class declares no finalizer, so suppressing finalization only matters for a
            // subclass that adds one.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Ignores the disposing flag and releases everything on each call. Each disposable is
        /// disposed and its property set to null, so a second call finds nulls and skips them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (DatabaseManager != null)
            {
                DatabaseManager.Dispose();
                DatabaseManager = null;
            }

            if (BackupDatabaseManager != null)
            {
                BackupDatabaseManager.Dispose();
                BackupDatabaseManager = null;
            }

            if (AppSettings != null)
            {
                AppSettings.Dispose();
                AppSettings = null;
            }

            if(GPSTrackingManager != null)
            {
                GPSTrackingManager.Dispose();
                GPSTrackingManager = null;
            }

            if (SettingsByLogin != null)
            {
                SettingsByLogin.Dispose();
                SettingsByLogin = null;
            }

            // Configuration and LogoutHandler hold no close call and are simply dropped.
            Configuration = null;
            LogoutHandler = null;

            if (ServerCaller != null)
            {
                // Torn down with its own Destroy method rather than Dispose.
                ServerCaller.Destroy();
                ServerCaller = null;
            }

            LoginConfiguration = null;

            // These managers are dropped without any close or save call.
            FavoritesManager = null;
            SavedFiltersManager = null;
            NavPanelVisibilityManager = null;
            UserInfos = null;

            GeneralSetting = null;

            ShortcutSettingsManager = null;

            // The downloader, printer manager and file helper are released by dropping the
            // references.
            _CacheableFileDownloader = null;
            PrinterManager = null;
            FileHelper = null;

            if (JavaScriptExecutor != null)
            {
                // The script engine is destroyed explicitly before the reference is cleared.
                JavaScriptExecutor.DestroyEngine();
                JavaScriptExecutor = null;
            }
        }
    }
}
