/*
 * Holds the per-login session state as a single process-wide instance reached through a
 * platform-supplied instance handler, whose Lock and Release bracket reading the instance and
 * replacing it in Create. The constructor builds its collaborators in a fixed order: file helper
 * and login settings store, then the server caller wired to a logout handler, then the app, live
 * and backup databases, then the file-backed managers. If a step throws, the stores opened so far
 * are closed before the exception is rethrown. Create disposes the current instance before
 * building a new one. The Recreate overloads then call InitWithConfiguration, which needs the
 * managers the constructor made. Dispose releases the databases, tracking manager, server caller
 * and script engine, and clears the remaining references.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using AldeLin.Utils;
using AldeLin.Favorite;
using AldeLin.List.Filter;
using AldeLin.Card;
using AldeLin.GPSTracking;
using AldeLin.Login;
using AldeLin.Database;
using AldeLin.WebService;
using AldeLin.Model.Configuration;
using AldeLin.Shortcut;
using AldeLin.Printer;

namespace AldeLin
{
    public class SessionManager : ISessionManager, IDisposable
    {
        /// <summary>
        /// Holds the current session and the lock around it. Instance and Create take that lock;
        /// Destroy runs inside it when called from Create.
        /// </summary>
        private static ISingletonInstance<SessionManager> _InstanceHandler;

        /// <summary>
        /// Read by the CacheableFileDownloader property and assigned in the constructor, both
        /// inside lock (CacheableFileDownloader.Lock).
        /// </summary>
        private CacheableFileDownloader _CacheableFileDownloader;

        /// <summary>
        /// ActiveMetadata
        /// </summary>
        public Configuration Configuration { get; protected set; }
        public ServerCaller ServerCaller { get; private set; }
        public AldeLin.Login.O365AuthResult O365AuthResult
        {
            // Delegates to ServerCaller, so it fails once Dispose has set ServerCaller to null.
            get { return this.ServerCaller.O365AuthResult; }
        }
        public AldeLin.Login.LogoutHandler LogoutHandler { get; private set; }

        /// <summary>
        /// Database Managers:
        /// </summary>
        public IDatabaseManager DatabaseManager { get; protected set; }
        /// <summary>
        /// Always opened with DatabaseType.Backup, next to DatabaseManager, whose type comes from
        /// the activeLiveDbType argument.
        /// </summary>
        public IDatabaseManager BackupDatabaseManager { get; protected set; }
        public IAppDBManager AppDataBaseManager { get; private set; }
        
        /// <summary>
        /// Setting for current login (serverAddress, username, license, ...)
        /// </summary>
        public LoginConfiguration LoginConfiguration { get; private set; }
        public ILoginSettingDatabaseManager SettingsByLogin { get; protected set; }
        /// <summary>
        /// Keeps the type passed to the constructor; Recreate(LoginConfiguration) derives the type
        /// again through DatabaseManagerUtils instead of reading this property.
        /// </summary>
        public DatabaseType ActiveLiveDbType { get; private set; }

        public FavoritesManager FavoritesManager { get; private set; }
        public SavedFiltersManager SavedFiltersManager { get; private set; }
        public LastUsedFilterOptionManager LastUsedFilterOptionManager { get; private set; }
        public NavPanelVisibilityManager NavPanelVisibilityManager { get; private set; }
        /// <summary>
        /// Has a public setter, yet Dispose still disposes whatever manager is assigned here.
        /// </summary>
        public GPSTrackingManagerBase GPSTrackingManager { get; set; }

        // information about the user: e.g. logged in user's real name, language settings, etc.
        public Dictionary<string, string> UserInfos { get; set; }

        public ShortcutSettingsManager ShortcutSettingsManager { get; private set; }

        public CacheableFileDownloader CacheableFileDownloader
        {
            get
            {
                // Uses the same lock as the constructor's assignment, so a reader waits for any
                // assignment in progress.
                lock (CacheableFileDownloader.Lock)
                {
                    return _CacheableFileDownloader;
                }
            }
        }
        public GeneralSetting GeneralSetting { get; set; }

        public AldeLin.Offline.JavaScriptExecutor JavaScriptExecutor { get; private set; }

        public Dictionary<string, Object> ImageResourceCache { get; private set; }
        public PrinterManager PrinterManager { get; private set; }
        public IFileHelper FileHelper { get; private set; }

        /// <summary>
        /// Set to false by the constructor and to true by Recreate, only after
        /// InitWithConfiguration and the feature list have been applied.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public bool Initialized { get; set; }

        public ShowHideFieldManager ShowHideFieldManager { get; private set; }

        /// <summary>
        /// The constructor never sets this, so a new instance starts as false; Recreate copies the
        /// previous instance's value across.
        /// </summary>
        public bool IsLoggedIn { get; set; }

        public AddonVersionHelper AddonVersionHelper { get; set; }
        public IList<MNFeature> Features { get; set; }

        public AldeLin.List.UnreadStateTrackingManager UnreadTrackingManager { get; private set; }

        public static SessionManager Instance
        {
            get
            {
                // Release sits in finally so the lock is freed even if reading throws; a later
                // Create may still dispose the returned reference.
                _InstanceHandler.Lock();

                try
                {
                    return _InstanceHandler.Instance;
                }
                finally
                {
                    _InstanceHandler.Release();
                }
            }
        }

        static SessionManager()
        {
            // Runs before any static member is first used, so the handler exists before Instance,
            // Create or Destroy run.
            _InstanceHandler = AldeLin.Utils.MNPlatform.Inst.CreateSessionManagerInstanceHandler();
        }

        /// <summary>
        /// Reachable only from derived types; it initializes nothing, so every manager property
        /// stays null.
        /// </summary>
        protected SessionManager()
        {
            return;
        }

        /// <summary>
        /// Creates all databases
        /// </summary>
        /// <param name="loginConfig">the login configuration with which the sessionmanager should be initialized</param>
        /// <param name="activeLiveDbType">the type for LiveDatabase (OnlineCache or Backup)</param>
        /// <param name="o365AuthResult">the result of the user authentication in case of O365 authentication</param>
        public SessionManager(LoginConfiguration loginConfig, DatabaseType activeLiveDbType, O365AuthResult o365AuthResult, string serverLocaleId)
        {
            this.Initialized = false;
            LoginConfiguration = loginConfig;
            
            // These two come first: the server caller takes SettingsByLogin, and the managers
            // loaded further down read through FileHelper.
            FileHelper = MNPlatform.Inst.CreateFileHelper.Invoke(loginConfig);
            SettingsByLogin = MNPlatform.Inst.CreateLoginSettingDBManager.Invoke(loginConfig);

            // The handler and the server caller refer to each other: the handler is created first
            // so it can be passed in, then gets its back-reference.
            LogoutHandler = new LogoutHandler();
            ServerCaller = MNPlatform.Inst.CreateServerCaller.Invoke(loginConfig, LogoutHandler, SettingsByLogin, o365AuthResult, serverLocaleId);
            LogoutHandler.ServerCaller = ServerCaller;
            // Each database step has its own catch, which closes exactly the stores opened before
            // it and rethrows. A failed constructor therefore leaves none of those databases open.
            try
            {
                AppDataBaseManager = MNPlatform.Inst.CreateAppDBManager.Invoke();
            }
            catch (Exception)
            {
                SettingsByLogin.CloseDb();
                throw;
            }
            try
            {
                DatabaseManager = MNPlatform.Inst.CreateDatabaseManager.Invoke(
                    activeLiveDbType, loginConfig);
            }
            catch (Exception)
            {
                SettingsByLogin.CloseDb();
                AppDataBaseManager.CloseDb();
                throw;
            }
            
            try
            {
                BackupDatabaseManager = MNPlatform.Inst.CreateDatabaseManager.Invoke(
                    DatabaseType.Backup, 
                    loginConfig);
            }
            catch (Exception)
            {
                SettingsByLogin.CloseDb();
                AppDataBaseManager.CloseDb();
                DatabaseManager.CloseDb();
                throw;
            }

            try
            {
                // From here on, a failure is logged and all four database managers are closed
                // before rethrowing; the earlier catches rethrow without logging.
                ActiveLiveDbType = activeLiveDbType;
                FavoritesManager = new FavoritesManager();
                FavoritesManager.Load(FileHelper);
                FavoritesManager.Save();   // so that it is saved if there was no favorite file
                SavedFiltersManager = new SavedFiltersManager();
                LastUsedFilterOptionManager = new LastUsedFilterOptionManager();
                NavPanelVisibilityManager = new NavPanelVisibilityManager();
                NavPanelVisibilityManager.Load(FileHelper);
                GPSTrackingManager =  MNPlatform.Inst.CreateGPSTrackingManager();
                ShortcutSettingsManager = new ShortcutSettingsManager();
                // Shortcut settings read from both the login settings store and the file helper.
                ShortcutSettingsManager.Load(SettingsByLogin, FileHelper);
                // Assigned under the same lock that the CacheableFileDownloader getter takes.
                lock (CacheableFileDownloader.Lock)
                {
                    _CacheableFileDownloader = new CacheableFileDownloader(FileHelper);
                }
                JavaScriptExecutor = new AldeLin.Offline.JavaScriptExecutor();
                ImageResourceCache = new Dictionary<string, object>();
                PrinterManager = new PrinterManager();
                PrinterManager.Load(); // If there are printers in the file, we want to load them. If the list is uninitialized, this will create an empty list.
                PrinterManager.Save(); // So if there are no printers in the file, we want to create an empty file with empty list.
                ShowHideFieldManager = new ShowHideFieldManager();
                UnreadTrackingManager = new AldeLin.List.UnreadStateTrackingManager(FileHelper);
                UnreadTrackingManager.Load();
                // Reads the add-on version from the live database, so it must come after
                // DatabaseManager is created.
                this.AddonVersionHelper = new AddonVersionHelper(this.DatabaseManager.AddonVersion);
                    
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                SettingsByLogin.CloseDb();
                AppDataBaseManager.CloseDb();
                DatabaseManager.CloseDb();
                BackupDatabaseManager.CloseDb();
                throw;
            }
        }
        [ExcludeFromCodeCoverage]
        public static void Create(LoginConfiguration loginConfig, DatabaseType activeLiveDbType, O365AuthResult o365AuthResult, string serverLocaleId)
        {
            // The lock is held across Destroy and construction, so Instance readers block until
            // the swap ends. If the constructor throws, the old instance is already destroyed and
            // Instance stays null.
            _InstanceHandler.Lock();

            try
            {
                Destroy();
                _InstanceHandler.Instance = new SessionManager(loginConfig, activeLiveDbType, o365AuthResult, serverLocaleId);
            }
            finally
            {
                _InstanceHandler.Release();
            }
        }
        [ExcludeFromCodeCoverage]
        public static void Recreate(Configuration config, Dictionary<string, string> userInfo, GeneralSetting generalSetting, DatabaseType activeLiveDbType, O365AuthResult o365AuthResult, bool connectionStateChangedCallNeeded, IList<MNFeature> features, string serverLocaleId)
        {
            // Needs a current instance, because its LoginConfiguration is read before Create
            // replaces it.
            Recreate(_InstanceHandler.Instance.LoginConfiguration, config, userInfo, generalSetting, activeLiveDbType, o365AuthResult, connectionStateChangedCallNeeded, features, serverLocaleId);
        }
        [ExcludeFromCodeCoverage]
        public static void Recreate(LoginConfiguration configuration, Configuration config, Dictionary<string, string> userInfo, GeneralSetting generalSetting, DatabaseType activeLiveDbType, O365AuthResult o365AuthResult, bool connectionStateChangedCallNeeded, IList<MNFeature> features, string serverLocaleId)
        {
            // Captured before Create, because Create disposes the old instance and the new one
            // starts with IsLoggedIn false.
            var wasLoggedIn = _InstanceHandler.Instance.IsLoggedIn;
            Create(configuration, activeLiveDbType, o365AuthResult, serverLocaleId);

            // These steps run after Create has released the lock. Initialized becomes true only
            // after InitWithConfiguration has loaded filters and shortcuts.
            _InstanceHandler.Instance.UserInfos = userInfo;
            _InstanceHandler.Instance.GeneralSetting = generalSetting;

            _InstanceHandler.Instance.InitWithConfiguration(config);
            _InstanceHandler.Instance.ServerCaller.ConnectionStateChangedCallNeeded = connectionStateChangedCallNeeded;
            _InstanceHandler.Instance.Features = features;
            _InstanceHandler.Instance.Initialized = true;
            _InstanceHandler.Instance.IsLoggedIn = wasLoggedIn;
        }
        /// <summary>
        /// used only when session is restored
        /// </summary>
        /// <param name="loginConfig"></param>
        [ExcludeFromCodeCoverage]
        public static void Recreate(LoginConfiguration loginConfig)
        {
            // Every argument, including LoadGeneralSetting and GetServerLocaleId, is evaluated
            // from the old instance before the inner Recreate runs. This matters because Create
            // then disposes that instance and clears its SettingsByLogin and ServerCaller.
            Configuration config = _InstanceHandler.Instance.Configuration;
            
            var userInfo = _InstanceHandler.Instance.SettingsByLogin.GetUserInfo();
            // Derived from the old instance's LoginConfiguration, not from the loginConfig
            // argument.
            DatabaseType activeLiveDbType = new DatabaseManagerUtils(_InstanceHandler.Instance.LoginConfiguration).GetActiveLiveDbType();
            O365AuthResult o365AuthResult = _InstanceHandler.Instance.O365AuthResult;
            Recreate(
                loginConfig,
                config,
                userInfo,
                new LoginSettingDatabaseHelper(_InstanceHandler.Instance.SettingsByLogin).LoadGeneralSetting(),
                activeLiveDbType, 
                o365AuthResult, 
                true,
                FeatureHelper.LoadFeatures(),
                _InstanceHandler.Instance.ServerCaller.GetServerLocaleId());
        }

        [ExcludeFromCodeCoverage]
        public static void Destroy()
        {
            // The early return lets Create call Destroy unconditionally, including when no session
            // exists yet.
            if (_InstanceHandler.Instance == null)
            {
                return;
            }
            _InstanceHandler.Instance.Dispose();
            _InstanceHandler.Instance = null;
        }

        /// <summary>
        /// Must follow the constructor, because it loads into managers created there. Server
        /// filters are merged after Load so they join the filters just read, and CheckShortcuts
        /// runs last against the Configuration set first.
        /// </summary>
        public void InitWithConfiguration(Configuration config)
        {
            Configuration = config; // init cal not needed in mono android, since configuration is loaded when needed with lazy loading.
            ServerCaller.SetMetadataInfo(config.MetadataInfo);
            ShowHideFieldManager.Load(FileHelper);
            SavedFiltersManager.Load(FileHelper);
            SavedFiltersManager.MergeServerFilters(FileHelper);
            LastUsedFilterOptionManager.Load(FileHelper);

            ShortcutSettingsManager.CheckShortcuts(this.Configuration);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted. Each owned resource is null-checked, released and
        /// nulled, so a second call only reassigns nulls.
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
            if (AppDataBaseManager != null)
            {
                AppDataBaseManager.Dispose();
                AppDataBaseManager = null;
            }
            if (GPSTrackingManager != null)
            {
                GPSTrackingManager.Dispose();
                GPSTrackingManager = null;
            }
            if (SettingsByLogin != null)
            {
                SettingsByLogin.Dispose();
                SettingsByLogin = null;
            }
            Configuration = null;
            LogoutHandler = null;
            if (this.ServerCaller != null)
            {
                // The server caller is released through Destroy rather than Dispose.
                this.ServerCaller.Destroy();
                this.ServerCaller = null;
            }
            LoginConfiguration = null;
            FavoritesManager = null;
            SavedFiltersManager = null;
            NavPanelVisibilityManager = null;
            UserInfos = null;
            GeneralSetting = null;
            ShortcutSettingsManager = null;
            this._CacheableFileDownloader = null;
            PrinterManager = null;
            FileHelper = null;
            ShowHideFieldManager = null;
            Features = null;
            if (this.JavaScriptExecutor != null)
            {
                // The script engine is destroyed through DestroyEngine before the reference is
                // dropped.
                this.JavaScriptExecutor.DestroyEngine();
                this.JavaScriptExecutor = null;
            }
            UnreadTrackingManager = null;
        }
    }
}
