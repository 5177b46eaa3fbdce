/*
 * Downloads or loads the configuration that a login, refresh or background sync needs, and brings
 * the local databases in line with it. The central Download method compares the query ID stored in
 * the backup database with the one the server returns. When they differ, it wipes local databases
 * and files and calls DownloadSchema. When they match, it loads the schema already saved locally
 * through LoadCache. It then syncs data down and works out unread counts. Work is shared through
 * the _Config field and the SessionManager.Instance singleton, which Download may recreate part
 * way through, and failures are mapped to login exceptions or fall back to the offline cache.
 * CheckConfiguration separately asks the server whether the stored query ID is still current.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using AldeLin.Common;
using AldeLin.Database;
using AldeLin.List;
using AldeLin.Login;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using AldeLin.WebService;
using AldeLin.WebService.Exceptions;
using AldeLin.WebService.Parser;
using Newtonsoft.Json;

namespace AldeLin
{
    public partial class ConfigurationDownloader : ICancelable
    {
        /// <summary>
        /// Core worker. When download is true, it fetches the server configuration and either
        /// rebuilds the schema or loads the cache; when false, it only loads the local cache.
        /// serverCalled is set to true just before each server request. unreadCountResultsByPage is
        /// filled only on the path that syncs data down and is null otherwise. A null return means
        /// the user declined to lose pending offline changes.
        /// </summary>
        private Configuration Download(LoginInfo loginInfo, bool download, InitConfigResult configResult, out bool serverCalled, out Dictionary<Page, UnreadCountResult> unreadCountResultsByPage)
        {
            Trace.LogInfo("ConfigurationDownloader::Download: called");
            serverCalled = false;
            // isLoginConfigModified is read in the finally block to skip updating the login
            // configuration after a LoginModeChangedException; isConfigurationNeeded is passed
            // into the LoginException built in the outer handler.
            bool isLoginConfigModified = false, isConfigurationNeeded = false;
            Configuration config = null;
            unreadCountResultsByPage = null;
            try
            {
                // Cleared so that the later null checks on _Config mean "not yet fetched in this
                // call".
                _Config = null;
                bool isMetadataHashChanged = false;
                bool isFirstPartDownloadingNeeded = true;

                // For a Login with an already initialized session, the configuration is fetched
                // here, before the session is recreated below, so its locale ID can be used.
                // isFirstPartDownloadingNeeded becomes false so the query-ID branch further down
                // does not ask the user a second time.
                if (loginInfo.Type == LoginType.Login && SessionManager.Instance.Initialized)
                {
                    isFirstPartDownloadingNeeded = false;
                    var currentQueryId = "0";
                    // The stored query ID is read from the backup database first, then from the
                    // live database, and stays "0" if both are empty. For example, an empty backup
                    // value and "57" in the live database give "57".
                    var querySettings = SessionManager.Instance.BackupDatabaseManager.LoadSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID);
                    if (string.IsNullOrEmpty(querySettings))
                    {
                        querySettings = SessionManager.Instance.DatabaseManager.LoadSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID);
                    }

                    if (!string.IsNullOrEmpty(querySettings))
                    {
                        currentQueryId = querySettings;
                    }

                    serverCalled = true;
                    _Config = GetConfiguration(currentQueryId, loginInfo, configResult);
                    // A different query ID on the server means the schema will be rebuilt, which
                    // loses pending offline changes, so the user is asked first; declining ends
                    // the call with null, and the finally block still runs.
                    if (currentQueryId != _Config.ConfigInfo.QueryID)
                    {
                        if (!ShowOfflineChangesLoseOnDownloadingSchema())
                        {
                            return null;
                        }
                        isMetadataHashChanged = true;
                    }
                }

                // Refresh keeps the current session. Every other type recreates SessionManager, so
                // the logged-in flag and the O365 result are captured from the old instance first
                // and carried over.
                if (loginInfo.Type != LoginType.Refresh)
                {
                    var databaseType = _DatabaseManagerUtils.GetActiveLiveDbType();
                    var isLoggedIn = SessionManager.Instance?.IsLoggedIn;
                    var o365AccessToken = SessionManager.Instance?.O365AuthResult;

                    // The locale comes from the configuration fetched above, else from the one
                    // passed in as configResult, else from a server request.
                    var localeId = _Config != null
                        ? _Config.ConfigInfo.LocaleId
                        : configResult != null
                            ? configResult.Config.ConfigInfo.LocaleId
                            : SessionManager.Instance.ServerCaller.GetServerLocaleId();
                    SessionManager.Create(_LoginConfiguration, databaseType, o365AccessToken, localeId);
                    SessionManager.Instance.IsLoggedIn = isLoggedIn ?? false;
                }

                // Background sync leaves the session's user info, general settings and features as
                // they are.
                if (_Config != null && !loginInfo.IsBgSync)
                {
                    SessionManager.Instance.UserInfos = _Config.UserInfo;
                    SessionManager.Instance.GeneralSetting = _Config.GeneralSettings;
                    SessionManager.Instance.Features = _Config.Features;
                }

                if (download)
                {
                    // The query ID is resolved again, through the possibly recreated session, with
                    // the same backup, then live, then "0" fallback.
                    var queryId = SessionManager.Instance.BackupDatabaseManager.LoadSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID);
                    if (string.IsNullOrEmpty(queryId))
                    {
                        queryId = SessionManager.Instance.DatabaseManager.LoadSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID);
                    }

                    if (string.IsNullOrEmpty(queryId))
                    {
                        queryId = "0";
                    }

                    // The configuration is fetched only if the Login branch above did not already
                    // do so.
                    if (_Config == null)
                    {
                        serverCalled = true;
                        _Config = GetConfiguration(queryId, loginInfo, configResult);
                    }

                    isConfigurationNeeded = true;

                    bool isLoadingCachedConfiguration = false;

                    // A mismatch with the stored query ID triggers a full schema rebuild.
                    if (queryId != _Config.ConfigInfo.QueryID)
                    {
                        // A background sync cannot rebuild the schema, so it reports the change to
                        // its caller instead.
                        if (loginInfo.IsBgSync)
                        {
                            throw new ConfigChangedException();
                        }

                        LoginSettingDatabaseHelper.UpgradePlaySoundSettings(SessionManager.Instance.SettingsByLogin);

                        // The question is asked here only when it was not already asked above. On
                        // a no, Offline loads the cached configuration and skips the rebuild and
                        // the sync-down below, while Login returns null; other login types go
                        // ahead without asking.
                        if ((loginInfo.Type == LoginType.Login || loginInfo.Type == LoginType.Offline) && isFirstPartDownloadingNeeded && !ShowOfflineChangesLoseOnDownloadingSchema())
                        {
                            if (loginInfo.Type == LoginType.Offline)
                            {
                                config = LoadCache(loginInfo);
                                isLoadingCachedConfiguration = true;
                            }
                            else
                            {
                                return null;
                            }
                        }

                        isMetadataHashChanged = true;

                        // Rebuild order matters: databases and files are deleted first, so the
                        // tables and files created by DownloadSchema land in clean storage. The
                        // backup database survives unless the configuration reports
                        // IsDbSchemaChanged.
                        if (!isLoadingCachedConfiguration)
                        {
                            bool isAppImageDownloadingNeeded;
                            bool isAppIconDownloadingNeeded = IsAppIconsDownloadingNeeded(_Config, out isAppImageDownloadingNeeded);

                            DeleteDatabaseAndFiles(_Config.ConfigInfo.IsDbSchemaChanged, isAppIconDownloadingNeeded, true);

                            try
                            {
                                if (!_Config.IsLoginOptimized)
                                {
                                    DownloadLogos(_Config);
                                }
                                SaveConfiguration(_Config, true, null, loginInfo.IsBgSync);

                                serverCalled = true;
                                config = DownloadSchema(_Config.ConfigInfo.QueryID, loginInfo, _Config.ConfigInfo.AddonVersion, isAppIconDownloadingNeeded);
                                SessionManager.Instance.ServerCaller.SetMetadataInfo(config.MetadataInfo);
                            }
                            catch (Exception ex)
                            {
                                Trace.LogError(ex);
                                if (!loginInfo.IsLogin)
                                {
                                    throw new ConfigurationDownloadFatalException();
                                }
                                throw ex;
                            }
                        }
                    }
                    else
                    {
                        //Query ID equals
                        bool isNewIconSetDownloadNeeded = ThemeManager.Instance.IsNewIconSetDownloadNeeded(_Config);
                        // When the query ID is unchanged, the locally saved schema is used. For
                        // Refresh, reloadConfig is false, so the session's existing configuration
                        // is reused instead of being read again.
                        config = LoadCache(loginInfo, loginInfo.Type != LoginType.Refresh);

                        if (!loginInfo.IsBgSync)
                        {
                            // The icon set check was made before the cache was loaded; when it
                            // applies, only the optimized blobs are downloaded again for the
                            // cached pages.
                            if (isNewIconSetDownloadNeeded)
                            {
                                DownloadOptimizedConfigBlobs(false, config.Pages.ToList(), SessionManager.Instance.AddonVersionHelper.Version, true);
                            }

                            // For OData, a metadata hash that differs from the stored one triggers
                            // a new metadata download. The metadata and hash are saved, the
                            // configuration is rebuilt with the new metadata, and the previous
                            // progress message is put back afterwards.
                            if (_LoginConfiguration.IsOData && (_Config.ConfigInfo.MetadataHashOData != _SchemaHandler.LoadMetadataHash(SessionManager.Instance.BackupDatabaseManager)))
                            {
                                var prevMessage = _ProgressView.ProgressMessage;
                                _ProgressView.ProgressMessage = Strings.LOGIN_DOWNLOAD_SCHEMA;

                                var metadataInfo = SessionManager.Instance.ServerCaller.GetMetadataInfo();

                                Trace.LogInfo("OData metadata downloaded, hash = " + _Config.ConfigInfo.MetadataHashOData);
                                _SchemaHandler.SaveMetadataInfo(metadataInfo);
                                _SchemaHandler.SaveMetadataHash(_Config.ConfigInfo.MetadataHashOData, SessionManager.Instance.BackupDatabaseManager);

                                config = new Configuration(config.Pages, metadataInfo);
                                SessionManager.Instance.ServerCaller.SetMetadataInfo(metadataInfo);

                                _ProgressView.ProgressMessage = prevMessage;
                            }
                        }
                    }

                    // This step is skipped only when an offline login fell back to the cache after
                    // the user declined the rebuild.
                    if (!isLoadingCachedConfiguration)
                    {
                        serverCalled = true;

                        // For these goals, the statuses of pending change-log items are refreshed
                        // with the server before data is synced down.
                        if (loginInfo.Goal == LoginGoal.LoginOffline || loginInfo.Goal == LoginGoal.Login ||
                            loginInfo.Goal == LoginGoal.GoOffline || loginInfo.Goal == LoginGoal.GoOnline)
                        {
                            new OfflineChangeUploader(null, _ProgressView).RefreshStatusesSync(
                                    (new ChangeLogItemLoader()).LoadChangeLogItems(UploadNeededType.UploadedNeededPendingOnly),
                                    false);
                        }

                        // The first argument is true for every login type except Login. The
                        // dictionary returned here is then added to by the unread-count step
                        // below.
                        unreadCountResultsByPage = SynchDown(loginInfo.Type != LoginType.Login, loginInfo.IsBgSync, loginInfo.CurrentConnMode, config);

                        try
                        {
                            // A calendar sync failure is logged and swallowed, so it never fails
                            // the download.
                            SyncCalendar(loginInfo, config, isMetadataHashChanged);
                        }
                        catch (Exception e)
                        {
                            Trace.LogError(e);
                        }

                        //Calculate all unread counts for the online main lists, store them in session, and return them for the login success view:
                        foreach (var pair in SessionManager.Instance.UnreadTrackingManager.CalculateAndStoreUnreadCountForOnlineMainLists(config, loginInfo.CurrentConnMode))
                        {
                            // Counts for online main lists replace any entry for the same page or
                            // add new ones.
                            unreadCountResultsByPage[pair.Key] = pair.Value;
                        }

                        //Log calculated unread counts:
                        if (unreadCountResultsByPage != null && unreadCountResultsByPage.Count > 0)
                        {
                            Trace.LogInfo("Unread counts calculated by download");

                            foreach (var pair in unreadCountResultsByPage)
                            {
                                if (pair.Value != null && pair.Value.UnreadCount != null)
                                {
                                    Trace.LogInfo("Unread count = " + pair.Value.UnreadCount.Value.ToString() + " (" + pair.Key.Name + ")");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // In the branch without a download, an offline login compares the entered
                    // password with the saved one, because they can drift apart while offline.
                    if (loginInfo.Goal == LoginGoal.LoginOffline)
                    {
                        //Check if the user name and password are in sync (because they can be saved when connected, and changed when offline):
                        var savedLoginConfiguration = LoginConfigurationHelper.GetConfiguration(_LoginConfiguration.ConfigurationName);
                        if (_LoginConfiguration.Password != savedLoginConfiguration.Password)
                        {
                            throw new InvalidCredentialsException();
                        }
                    }

                    // Without a download, the configuration always comes from the local cache.
                    config = LoadCache(loginInfo);
                }
                return config;
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);

                // Cancellation is rethrown unchanged, without any wrapping or offline fallback.
                if (ex is Common.CancelledException)
                {
                    throw;
                }

                // The inner try only decides which exception to throw; the handler just below then
                // decides whether it gets wrapped in a LoginException.
                try
                {
                    if (ex is InvalidCredentialsException)
                    {
                        throw ex;
                    }
                    else if (ex is LoginModeChangedException)
                    {
                        // Marking this stops the finally block from writing the login
                        // configuration.
                        isLoginConfigModified = true;
                        throw ex;
                    }
                    else if (loginInfo.IsBgSync)
                    {
                        throw ex;
                    }
                    else if (IsThereArePendingUploadedModificationsException(ex))
                    {
                        throw ex;
                    }
                    else
                    {
                        // Any other error falls back to the offline cache when the login type is
                        // not Login and an offline database exists. The cache is loaded into the
                        // session and ConfigLoadedException carries the original error. If the
                        // offline check itself fails, it is logged and treated as having no
                        // offline database.
                        bool hasOffline = false;
                        try
                        {
                            hasOffline = loginInfo.Type != LoginType.Login && HasOfflineDatabase(SessionManager.Instance.BackupDatabaseManager, _LoginConfiguration);
                        }
                        catch (Exception e)
                        {
                            Trace.LogError(e);
                        }

                        if (hasOffline)
                        {
                            config = LoadCache(loginInfo);
                            throw new ConfigLoadedException(ex);
                        }

                        throw ex;
                    }
                }
                catch (Exception ex2)
                {
                    // LoginException, LoginModeChangedException and every non-login failure pass
                    // through as they are. Other login failures are wrapped, with
                    // isConfigurationNeeded forced to false for background sync.
                    if (ex2 is LoginException || ex2 is LoginModeChangedException || !loginInfo.IsLogin)
                    {
                        throw ex2;
                    }
                    throw new LoginException(loginInfo.IsBgSync ? false : isConfigurationNeeded, ex2, SessionManager.Instance.LoginConfiguration);
                }
            }
            finally
            {
                // This always runs, including after a null return or an exception. It sets the
                // theme's addon version and, unless the login mode changed, stores the backup
                // database's current query ID in the login configuration.
                ThemeManager.Instance.SetAddonVersion(SessionManager.Instance.AddonVersionHelper.Version);

                if (!isLoginConfigModified)
                {
                    LoginConfigurationManager.Instance.Update(_LoginConfiguration, SessionManager.Instance.BackupDatabaseManager.LoadSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID), _LoginConfiguration.ConfigurationName);
                }
            }
        }

        /// <summary>
        /// The first try performs the full download. If it fails with the
        /// pending-uploaded-modifications exception, a warning is shown and the call is repeated
        /// with download false, so it loads the cache only. Every other exception propagates
        /// unchanged.
        /// </summary>
        private Configuration Download(LoginInfo loginInfo, InitConfigResult configResult, out bool serverCalled, out Dictionary<Page, UnreadCountResult> unreadCountResultsByPage)
        {
            try
            {
                return Download(loginInfo, true, configResult, out serverCalled, out unreadCountResultsByPage);
            }
            catch (Exception ex)
            {
                if (!IsThereArePendingUploadedModificationsException(ex))
                {
                    throw;
                }

                _ProgressView.ShowWarning(Strings.OFFLINE_MODIFICATION_SYNCH_NEEDED_WARNING);
                return Download(loginInfo, false, configResult, out serverCalled, out unreadCountResultsByPage);
            }
        }

        /// <summary>
        /// Always reloads the configuration from local storage rather than reusing the session's.
        /// </summary>
        private Configuration LoadCache(LoginInfo loginInfo)
        {
            return LoadCache(loginInfo, true);
        }

        /// <summary>
        /// Outside background sync, this initializes the session from the local schema, shows any
        /// saved-filter errors, applies the connection timeout and theme, and makes sure card
        /// tables exist in the backup and live databases. Background sync reuses the session's
        /// configuration. A cancellation request is checked before any of this work starts.
        /// </summary>
        private Configuration LoadCache(LoginInfo loginInfo, bool reloadConfig)
        {
            Trace.LogInfo("ConfigurationDownloader::LoadCache: called");

            _ProgressView.ProgressMessage = Strings.LOGIN_LOAD;
            _Cancellation.Check();

            Configuration config;
            if (!loginInfo.IsBgSync)
            {
                config = InitSessionManager(loginInfo, _LoginConfiguration, reloadConfig);
                
                if (SessionManager.Instance.SavedFiltersManager.ErrorMessages.Length > 0)
                {
                    _ProgressView.ShowWarning(SessionManager.Instance.SavedFiltersManager.ErrorMessages.ToString());
                    // The messages are cleared after they are shown so the same warning does not
                    // appear on the next load.
                    SessionManager.Instance.SavedFiltersManager.ErrorMessages.Remove(0, SessionManager.Instance.SavedFiltersManager.ErrorMessages.Length);
                }
                ConnectionStateMonitor.Instance.TimeoutSec = SessionManager.Instance.GeneralSetting.ConnectionStateMonitoringTimeout.Value;
                ThemeManager.Instance.Initialize(SessionManager.Instance.SettingsByLogin);
                CreateTableForCards(new IDatabaseManager[] { SessionManager.Instance.BackupDatabaseManager, SessionManager.Instance.DatabaseManager }, config.Pages);
            }
            else
            {
                config = SessionManager.Instance.Configuration;
            }

            if (MNPlatform.Inst.PlatformType == MNPlatformType.Portal)
            {
                DatabaseType notUsedDbType;
                _DatabaseManagerUtils.GetActiveLiveDbType(out notUsedDbType);

                // On Portal, the database manager for the inactive live database type is created,
                // stored in NotActiveLiveDbManager, given card tables, and disposed at the end of
                // the block.
                using (var databaseManager = NotActiveLiveDbManager = MNPlatform.Inst.CreateDatabaseManager(notUsedDbType, _LoginConfiguration))
                {
                    CreateTableForCards(new IDatabaseManager[] { NotActiveLiveDbManager }, config.Pages);
                }
                 
            }

            if (loginInfo.IsLogin)
            {
                // On login, the last card IDs are merged into the backup database after the tables
                // exist.
                MergeLastCardIdsToBackupDb();
            }

            Trace.LogInfo("ConfigurationDownloader::LoadCache: finished");

            return config;
        }

        /// <summary>
        /// Builds the session from a configuration. It reuses the session's configuration only when
        /// reloadConfig is false and one exists; otherwise it loads the schema and metadata saved
        /// by SchemaHandler. It sets Initialized, which Download checks to decide whether to fetch
        /// the configuration early.
        /// </summary>
        public static Configuration InitSessionManager(LoginInfo loginInfo, LoginConfiguration loginConfig, bool reloadConfig)
        {
            Configuration config;
            if (!reloadConfig && SessionManager.Instance != null && SessionManager.Instance.Configuration != null)
            {
                config = SessionManager.Instance.Configuration;
            }
            else
            {
                var schemaHandler = new SchemaHandler(loginConfig);
                var loadResult = schemaHandler.Load(loginInfo.CurrentConnMode, SessionManager.Instance.AddonVersionHelper.Version);
                config = new Configuration(loadResult, schemaHandler.LoadMetadataInfo());
            }

            SessionManager.Instance.InitWithConfiguration(config);
            SessionManager.Instance.UserInfos = SessionManager.Instance.SettingsByLogin.GetUserInfo();
            // When the login settings hold no user info, it is read from the live database and
            // copied into the settings for next time.
            if (SessionManager.Instance.UserInfos.Count == 0)
            {
                SessionManager.Instance.UserInfos = SessionManager.Instance.DatabaseManager.GetUserInfo();
                SessionManager.Instance.SettingsByLogin.InsertUserInfo(SessionManager.Instance.UserInfos);
            }
            SessionManager.Instance.GeneralSetting = new LoginSettingDatabaseHelper(SessionManager.Instance.SettingsByLogin).LoadGeneralSetting();
            SessionManager.Instance.Features = FeatureHelper.LoadFeatures();
            SessionManager.Instance.Initialized = true;
            return config;
        }

        /// <summary>
        /// Downloads and parses every schema item type. For OData, it also fetches metadata before
        /// saving, then assembles the pages, creates card tables and downloads blobs and scripts.
        /// The query ID is saved only after all of these steps finish, so a failure part way leaves
        /// the old ID, and the next Download sees the mismatch again.
        /// </summary>
        private Configuration DownloadSchema(string currentQueryID, LoginInfo loginInfo, Version addonVersion, bool forceToDownloadPictures)
        {
            Trace.LogInfo("ConfigurationDownloader::DownloadSchema: called");
            _ProgressView.ProgressMessage = Strings.LOGIN_DOWNLOAD_SCHEMA;

            bool hasLimited = false;

            SchemaItems<AldeLinPage> pages;
            SchemaItems<AldeLinField> fields;
            SchemaItems<AldeLinRelation> relations;
            SchemaItems<AldeLinCondition> conditions;
            SchemaItems<AldeLinOperation> operations;
            SchemaItems<AldeLinFilter> filters;
            SchemaItems<AldeLinAdditionalCodeField> additionalCodeFields;

            // Each out parameter receives one parsed schema item collection, and these are handed
            // unchanged to SaveAndAssemble below.
            _SchemaHandler.DownloadAndParse(currentQueryID, addonVersion, out pages, out fields, out relations, out conditions, out operations, out filters, out additionalCodeFields);

            MetadataInfo metadataInfo = null;
            if (_LoginConfiguration.IsOData)
            {
                metadataInfo = SessionManager.Instance.ServerCaller.GetMetadataInfo();
                Trace.LogInfo("OData metadata downloaded, hash = " + _Config.ConfigInfo.MetadataHashOData);
            }

            _ProgressView.ProgressMessage = Strings.LOGIN_SAVE;
            
            var offlinePages = _SchemaHandler.SaveAndAssemble(
                pages,
                fields,
                relations,
                conditions,
                operations,
                filters,
                additionalCodeFields,
                loginInfo.CurrentConnMode,
                SessionManager.Instance.AddonVersionHelper.Version);

            if (_LoginConfiguration.IsOData)
            {
                _SchemaHandler.SaveMetadataInfo(metadataInfo);
                _SchemaHandler.SaveMetadataHash(_Config.ConfigInfo.MetadataHashOData, SessionManager.Instance.BackupDatabaseManager);
            }

            // Card tables are created in both the backup and live databases for the offline pages
            // just assembled.
            CreateTableForCards(new IDatabaseManager[] { SessionManager.Instance.BackupDatabaseManager, SessionManager.Instance.DatabaseManager }, offlinePages);

            if (MNPlatform.Inst.PlatformType == MNPlatformType.Portal)
            {
                DatabaseType notUsedDbType;
                _DatabaseManagerUtils.GetActiveLiveDbType(out notUsedDbType);

                using (var databaseManager = NotActiveLiveDbManager = MNPlatform.Inst.CreateDatabaseManager(notUsedDbType, _LoginConfiguration))
                {
                    CreateTableForCards(new IDatabaseManager[] { NotActiveLiveDbManager }, offlinePages);
                }
            }

            if (loginInfo.IsLogin)
            {
                MergeLastCardIdsToBackupDb();
            }

            // When the login is not optimized, all pictures, printing templates and script
            // templates are downloaded. Otherwise, the optimized variants are used, and icon
            // pictures can be forced by forceToDownloadPictures.
            if (!_Config.IsLoginOptimized)
            {
                DownloadConfigBlobs(hasLimited, offlinePages, addonVersion);

                if (MNPlatform.Inst.PlatformBehavior.IsJSSupported)
                {
                    // The global template is downloaded and the templates are merged into the
                    // pages only when the page templates were downloaded.
                    if (DownloadScriptTemplates(hasLimited, offlinePages))
                    {
                        DownloadGlobalScriptTemplate();
                        JavaScriptExecutor.MergeScriptTemplates(offlinePages);
                    }
                }
            }
            else
            {
                DownloadOptimizedConfigBlobs(hasLimited, offlinePages, addonVersion, forceToDownloadPictures);

                if (MNPlatform.Inst.PlatformBehavior.IsJSSupported)
                {
                    DownloadOptimizedScriptTemplates(hasLimited, offlinePages);
                }
            }

            // This stored value is what Download compares with the server's query ID on the next
            // run.
            SessionManager.Instance.BackupDatabaseManager.SaveSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID, currentQueryID);
            LoginConfigurationManager.Instance.Update(_LoginConfiguration, currentQueryID, _LoginConfiguration.ConfigurationName);
            SessionManager.Instance.Initialized = true;
            Trace.LogInfo("ConfigurationDownloader::DownloadSchema: finished");

            return new Configuration(offlinePages, metadataInfo);
        }

        /// <summary>
        /// Downloads pictures first and printing templates second for the given pages.
        /// </summary>
        private void DownloadConfigBlobs(bool forceRefresh, List<Page> pages, Version addonVersion)
        {
            DownloadPictures(forceRefresh, pages, addonVersion);
            DownloadPrintingTemplates(forceRefresh, pages);
        }

        /// <summary>
        /// Only pages marked as offline get card tables, and the same filtered set is passed to
        /// each database manager.
        /// </summary>
        private void CreateTableForCards(IDatabaseManager[] dbManagers, IList<Page> pages)
        {
            var offlinePages = pages.Where(p => p.IsOffline);
            foreach (var dbManager in dbManagers)
            {
                dbManager.CreateTableForCards(offlinePages);
            }
        }

        /// <summary>
        /// With all set, the backup database and cacheable files are deleted as well; without it,
        /// the backup database is only closed and reopened. The addon version is read before
        /// RecreateDatabases runs, and the schema stored for that version is deleted. Settings
        /// starting with "HIDDENFIELDS_", offline files, logos and script templates are always
        /// removed. The icons directory is removed only when app icons must be downloaded again.
        /// </summary>
        private void DeleteDatabaseAndFiles(bool all, bool isAppIconDownloadingNeeded, bool isPageIconsClearNeeded)
        {
            var addonVersion = SessionManager.Instance.BackupDatabaseManager.AddonVersion;
            RecreateDatabases(false, !all);
            _SchemaHandler.Delete(addonVersion);
            SessionManager.Instance.AppDataBaseManager.ClearSettingStartsWith("HIDDENFIELDS_");
            new OfflineFileHelper(_FileHelper).DeleteAll();
            if (all)
            {
                SessionManager.Instance.CacheableFileDownloader.DeleteFiles(false);
            }

            foreach (var path in _FileHelper.GetLogoImagePathes())
            {
                MNPlatform.Inst.SystemFileHelper.DeleteFile(path);
            }

            foreach (var path in _FileHelper.GetScriptTemplates())
            {
                MNPlatform.Inst.SystemFileHelper.DeleteFile(path);
            }

            if (isAppIconDownloadingNeeded)
            {
                MNPlatform.Inst.SystemFileHelper.DeleteDirectory(_FileHelper.GetIconsDirectory());
            }

            IconFactory.Instance.Clear(true, isAppIconDownloadingNeeded, isPageIconsClearNeeded, false, true, _FileHelper);
        }

        /// <summary>
        /// Three databases are handled in turn: live, backup and inactive live. Each is closed,
        /// deleted unless closeOnly is set (the backup is also kept when keepBackup is set), and
        /// initialized again. For example, closeOnly false with keepBackup true deletes the live
        /// and inactive live databases but only reopens the backup.
        /// </summary>
        private void RecreateDatabases(bool closeOnly, bool keepBackup)
        {
            SessionManager.Instance.DatabaseManager.CloseDb();
            if (!closeOnly)
            {
                SessionManager.Instance.DatabaseManager.DatabaseBackupHandler.DeleteDatabase(SessionManager.Instance.DatabaseManager.DbTypePostFix);
            }

            SessionManager.Instance.DatabaseManager.Initialize();

            SessionManager.Instance.BackupDatabaseManager.CloseDb();
            if (!closeOnly && !keepBackup)
            {
                SessionManager.Instance.BackupDatabaseManager.DatabaseBackupHandler.DeleteDatabase(SessionManager.Instance.BackupDatabaseManager.DbTypePostFix);
            }

            SessionManager.Instance.BackupDatabaseManager.Initialize();

            DatabaseType notUsedDbType;
            _DatabaseManagerUtils.GetActiveLiveDbType(out notUsedDbType);

            // The manager for the inactive live database is created just for this step, kept in
            // NotActiveLiveDbManager, and disposed at the end of the block.
            using (var databaseManager = NotActiveLiveDbManager = MNPlatform.Inst.CreateDatabaseManager(notUsedDbType, _LoginConfiguration))
            {
                NotActiveLiveDbManager.CloseDb();
                if (!closeOnly)
                {
                    NotActiveLiveDbManager.DatabaseBackupHandler.DeleteDatabase(NotActiveLiveDbManager.DbTypePostFix);
                }

                NotActiveLiveDbManager.Initialize();
            }
        }

        /// <summary>
        /// Returns true when there are no pending offline changes or the user answers yes; false
        /// means the user chose to keep the changes.
        /// </summary>
        private bool ShowOfflineChangesLoseOnDownloadingSchema()
        {
            if (ArePendingOfflineChanges())
            {
                var message = Strings.OFFLINE_CHANGES_LOSE_ON_DOWNLOADING_SCHEMA_CHECK_CONFIGURATION;
                return _ProgressView.ShowYesNoQuestion(Strings.WARNING_TITLE, message);
            }
            return true;
        }

        /// <summary>
        /// Nothing is done when the configuration has no logo versions. The small logo is always
        /// handled, and the large one everywhere except on phones.
        /// </summary>
        private void DownloadLogos(Config config)
        {
            if (config.LogoVersions == null)
            {
                return;
            }

            DownloadNewLogo(config.LogoVersions.Small, AldeLin.Utils.LogoSize.Small);
            if (MNPlatform.Inst.PlatformType != MNPlatformType.Phone)
            {
                DownloadNewLogo(config.LogoVersions.Large, AldeLin.Utils.LogoSize.Large);
            }
        }

        /// <summary>
        /// A version of 0 maps to NoFile. Otherwise, the existing logo files are listed once,
        /// lazily, and both path variants for that size and version are looked up. For example,
        /// {Small: 3} with only the variant-true file present gives No.
        /// </summary>
        private IDictionary<LogoSize, DownloadNeeded> IsNewLogosDownloadNeeded(IDictionary<LogoSize, int> versions)
        {
            var result = new Dictionary<LogoSize, DownloadNeeded>();

            List<string> files = null;

            foreach (var pair in versions)
            {
                if (pair.Value == 0)
                {
                    result[pair.Key] = DownloadNeeded.NoFile;
                }
                else
                {
                    if (files == null)
                        files = _FileHelper.GetLogoImagePathes();

                    bool found = files.Contains(_FileHelper.GetLogoImagePath(pair.Key, pair.Value, false));
                    if (!found)
                    {
                        found = files.Contains(_FileHelper.GetLogoImagePath(pair.Key, pair.Value, true));
                    }

                    result[pair.Key] = found ? DownloadNeeded.No : DownloadNeeded.Yes;

                }
            }

            return result;
        }

        /// <summary>
        /// For Yes or NoFile, every stored logo of that size is deleted; only Yes then downloads
        /// the new logo to the variant-false path. Returns true only when a download was made.
        /// </summary>
        private bool DownloadNewLogo(int version, LogoSize size)
        {
            DownloadNeeded result = IsNewLogosDownloadNeeded(new Dictionary<LogoSize, int> { { size, version } })[size];

            if ((result == DownloadNeeded.Yes) || (result == DownloadNeeded.NoFile))
            {
                foreach (var path in _FileHelper.GetLogoImagePathes(size))
                {
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(path);
                }
            }

            if (result != DownloadNeeded.Yes)
            {
                return false;
            }

            var filePath = _FileHelper.GetLogoImagePath(size, version, false);
            _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.GetLogoPicture(size, filePath));

            return true;
        }

        /// <summary>
        /// Defaults to checking only while the connection state is offline.
        /// </summary>
        public void CheckConfiguration()
        {
            CheckConfiguration(true);
        }

        /// <summary>
        /// With offlineOnly set, the check runs only while offline. The query ID is read from the
        /// live database and compared with the ID the server reports, and a difference raises
        /// ConfigChangedException.
        /// </summary>
        public void CheckConfiguration(bool offlineOnly)
        {
            if (offlineOnly && !ConnectionStateManager.Inst.IsOffline)
            {
                return;
            }

            var currentQueryId = SessionManager.Instance.DatabaseManager.LoadSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID);
            string newConfigId;

            try
            {
                newConfigId = _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.CheckConfiguration(
                currentQueryId, DeviceHelper.GetDeviceId(), GetSchemaVersionForAddon(), CreateEncryptedUserName));
            }
            catch (Exception e)
            {
                // An error whose message contains "Method" and "is invalid!" is logged, and the
                // configuration is treated as unchanged. EXTENSION_AUTHENTICATION_ERROR saves the
                // WeakUserNameEncryption setting and retries once with the weak encrypted user
                // name, and a failure of that retry propagates. Any other error is rethrown.
                if (e.Message.Contains("Method") && e.Message.Contains("is invalid!"))
                {
                    Trace.LogError(e);
                    return;
                }
                else
                if (e.Message.Contains("EXTENSION_AUTHENTICATION_ERROR"))
                {
                    SessionManager.Instance.SettingsByLogin.SaveSetting("WeakUserNameEncryption", true);
                    newConfigId = _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.CheckConfiguration(
                        currentQueryId, DeviceHelper.GetDeviceId(), GetSchemaVersionForAddon(), CreateWeakEncryptedUserName));
                }
                else
                {
                    throw;
                }
            }

            if (currentQueryId != newConfigId)
            {
                throw new ConfigChangedException();
            }
        }

        /// <summary>
        /// Upper-cases the name and adds a suffix for the platform's image size. For example,
        /// "logo" at Double size becomes "LOGO@2x"; Normal and unknown sizes add no suffix.
        /// </summary>
        private static string GetImageNameWithSize(string name)
        {
            name = name.ToUpper();
            switch (MNPlatform.Inst.GetImageSize())
            {
                case ImageSize.Normal:
                    return name;
                case ImageSize.Double:
                    return name + "@2x";
                case ImageSize.Triple:
                    return name + "@3x";
                default:
                    return name;
            }
        }

        /// <summary>
        /// Built on first access from the AppImageType enum values returned by StringHelper, then
        /// cached in the static _AppImageNames field for later calls.
        /// </summary>
        public static string[] AppImageNames
        {
            get
            {
                // do not localize this
                if (_AppImageNames == null)
                {
                    var dtos = new List<string>();
                    foreach (var dto in StringHelper.GetEnumValues(AppImageType.add))
                    {
                        dtos.Add(dto);
                    }
                    _AppImageNames = dtos.ToArray();
                }
                return _AppImageNames;
            }
        }
    }
}
