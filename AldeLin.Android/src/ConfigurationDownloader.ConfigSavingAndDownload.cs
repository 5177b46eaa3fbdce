/*
 * Fetches the server configuration for a login, saves it into the backup database and per-login
 * settings, and then either downloads a new schema and syncs down or falls back to the locally
 * cached schema. Download(loginInfo, configResult) drives the out-parameter Download overload,
 * which compares the stored query ID with the one the server returns: a different ID leads to
 * database deletion, SaveConfiguration, DownloadSchema and SynchDown, and an equal ID leads to
 * LoadCache. SaveConfiguration uploads user key selections and records upload timestamps, so later
 * calls send only newer changes. The methods share the _Config and _Pages fields and the current
 * SessionManager.Instance. Failures are rethrown, wrapped in LoginException, or turned into
 * ConfigLoadedException after a cache load.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Common;
using AldeLin.Database;
using AldeLin.Utils;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.Download;
using AldeLin.Synchronization;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.WebService.Exceptions;
using AldeLin.Login;

namespace AldeLin
{
    public partial class ConfigurationDownloader : ICancelable
    {
        /// <summary>
        /// Asks the server for the configuration with the user name from CreateEncryptedUserName.
        /// When the call fails with EXTENSION_AUTHENTICATION_ERROR, it retries once with the
        /// CreateWeakEncryptedUserName form. Only after that retry returns does it store
        /// WeakUserNameEncryption = true for later requests. Any other error, or a failure of the
        /// retry itself, propagates to the caller.
        /// </summary>
        Config GetConfigurationWithAddonExtensionRetry(string oldQueryID, LoginInfo loginInfo, string flowFiltersStringToUpload, string offlinePagesLastSyncDT, int functionVersion, string schemaVersion)
        {
            try
            {
                return _Cancellation.CallSoap<Config>(() => SessionManager.Instance.ServerCaller.GetConfiguration(oldQueryID, DeviceHelper.GetDeviceId(), schemaVersion, loginInfo.IsOffline, loginInfo.IsAutoOnlineOffline, CreateEncryptedUserName(), flowFiltersStringToUpload, offlinePagesLastSyncDT, functionVersion));
            }
            catch (Exception ex)
            {
                // The match is on the message text only; inner exceptions are not examined here.
                if (ex.Message.Contains("EXTENSION_AUTHENTICATION_ERROR"))
                {
                    Config config = GetConfigurationWithWeakEncryption(oldQueryID, loginInfo, flowFiltersStringToUpload, offlinePagesLastSyncDT, functionVersion, schemaVersion);

                    //If we made it here, EXTENSION_AUTHENTICATION_ERROR was the issue. Set SETTINGS_WEAK_USERNAME_ENCRYPTION for future requests
                    SessionManager.Instance.SettingsByLogin.SaveSetting("WeakUserNameEncryption", true);
                    return config;
                }
                else
                    throw;

            }
        }


        /// <summary>
        /// Makes the same server call as the first attempt, differing only in the user name
        /// argument. That name is built once, before the cancellable call is made.
        /// </summary>
        Config GetConfigurationWithWeakEncryption(string oldQueryID, LoginInfo loginInfo, string flowFiltersStringToUpload, string offlinePagesLastSyncDT, int functionVersion, string schemaVersion)
        {
            string encryptedUserName = CreateWeakEncryptedUserName();
            return _Cancellation.CallSoap<Config>(() => SessionManager.Instance.ServerCaller.GetConfiguration(oldQueryID, DeviceHelper.GetDeviceId(), schemaVersion, loginInfo.IsOffline, loginInfo.IsAutoOnlineOffline, encryptedUserName.ToString(), flowFiltersStringToUpload, offlinePagesLastSyncDT, functionVersion));
        }

        private string CreateWeakEncryptedUserName()
        {
            return CreateWeakEncryptedUserName(CreateUserData());
        }

        /// <summary>
        /// Static entry point for callers that have a login configuration and an O365 result
        /// instead of an instance.
        /// </summary>
        public static string CreateWeakEncryptedUserName(LoginConfiguration loginConfig, O365AuthResult o365Result)
        {
            return CreateWeakEncryptedUserName(CreateUserData(loginConfig, o365Result));
        }

        /// <summary>
        /// Base64-encodes the user data, strips the trailing '=' padding, and appends one random
        /// base64-alphabet character after every original character. The result is then padded with
        /// '=' to a multiple of four. Example: "abc=" trims to "abc" (3 chars), grows to 6 chars
        /// such as "aXbYcZ", and is padded to 8 as "aXbYcZ==". The original characters sit at the
        /// even positions. Because the filler is random, the output differs between calls for the
        /// same input.
        /// </summary>
        private static string CreateWeakEncryptedUserName(string userData)
        {
            string valueAsBase64 = StringHelper.Base64Encode(userData);
            StringBuilder encryptedTextBuilder = new StringBuilder();
            Random rnd = new Random();

            string encryptedText = valueAsBase64.TrimEnd('=');

            char[] possibilities = { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z','a','b','c','d','e','f','g','h','i','j','k','l','m','n','o','p','q','r','s','t','u','v','w','x','y','z','0','1','2','3','4','5','6','7','8','9','+','/'};

            for (int i = 0; i < encryptedText.Length; i++)
            {
                char chr = encryptedText[i];
                encryptedTextBuilder.Append(chr);
                encryptedTextBuilder.Append(possibilities[rnd.Next(possibilities.Length)]);
            }

            // The interleaved length is always even, so the loop adds either zero or two '='
            // characters.
            while (encryptedTextBuilder.Length % 4 != 0)
            {
                encryptedTextBuilder.Append("=");
            }

            return encryptedTextBuilder.ToString();
        }

        /// <summary>
        /// Builds one "PageName&lt;TAB&gt;lastSync" line for each offline page that has a recorded
        /// last-modified setting, joined by line breaks. Pages whose stored value is the minimum
        /// date are skipped as never synced. The result is an empty string when no page qualifies.
        /// </summary>
        private string BuildOfflinePageLastSyncDTString(IDatabaseManager dbManager)
        {
            var pageLastSyncDTs = new List<KeyValuePair<Page, string>>();
            var offlinePages = _SchemaHandler.LoadOfflinePages();
            foreach (Page page in offlinePages)
            {
                var lastSyncDT = new DateTimeFieldValue(dbManager.LoadSettingPageLastModified(page));
                if (!lastSyncDT.IsMinValue)
                    pageLastSyncDTs.Add(new KeyValuePair<Page, string>(page, lastSyncDT.GetReal()));
            }
            StringBuilder output = new StringBuilder();
            for(int i=0; i<pageLastSyncDTs.Count; i++)
            {
                var pageLastSyncDT = pageLastSyncDTs[i];
                output.AppendFormat("{0}\t{1}", pageLastSyncDT.Key.Name, pageLastSyncDT.Value);
                // Leaves no line break after the last entry.
                if (i != (pageLastSyncDTs.Count - 1))
                    output.AppendLine();
            }
            return output.ToString();
        }

        /// <summary>
        /// Finds the flow filters modified after FFLastUploadTime and collects the pages they
        /// belong to. It then serializes every filter of those pages, not just the changed ones, so
        /// each affected page is sent as a complete set. The time is read from the passed
        /// dbManager, but the filters come from the session's DatabaseManager. newestModifiedTime
        /// is the largest changed ModifiedTime, or null when nothing changed; SaveConfiguration
        /// stores it as FFLastUploadTime only when it is non-null.
        /// </summary>
        private static string BuildFlowFiltersToUploadString(IDatabaseManager dbManager, out long? newestModifiedTime)
        {
            long lastUploadTime = (long)dbManager.LoadSettingULong("FFLastUploadTime");
            IList<FlowFilterItem> localFlowFilters = SessionManager.Instance.DatabaseManager.GetFlowFilters();
            // A filter with a null ModifiedTime compares as false through the lifted operator, so
            // it never counts as changed.
            var changedFlowFilters = localFlowFilters.Where(ff => ff.ModifiedTime > lastUploadTime).ToList();
            newestModifiedTime = null;
            if (changedFlowFilters.Count() == 0)
                return string.Empty;
            // Every remaining item has a ModifiedTime, so Max yields a value here.
            newestModifiedTime = changedFlowFilters.Max(ff => ff.ModifiedTime).Value;
            var changedPages = new List<string>();
            // Removes duplicate page names and keeps them in first-seen order; changed filters on
            // pages A, B, A give [A, B].
            foreach (var changedFlowFilter in changedFlowFilters)
                if (!changedPages.Any(pageName => pageName == changedFlowFilter.PageName))
                    changedPages.Add(changedFlowFilter.PageName);
            var changedPageFlowFilters = new List<FlowFilterItem>();
            foreach (var changedPage in changedPages)
                changedPageFlowFilters.AddRange(localFlowFilters.Where(ff => ff.PageName == changedPage));
            StringBuilder output = new StringBuilder();
            for(int i=0; i<changedPageFlowFilters.Count; i++)
            {
                FlowFilterItem changedPageFlowFilter = changedPageFlowFilters[i];
                // Each line carries four tab-separated fields: page, field, real value and visible
                // value.
                output.AppendFormat("{0}\t{1}\t{2}\t{3}", changedPageFlowFilter.PageName, changedPageFlowFilter.FieldName, changedPageFlowFilter.RealValue, changedPageFlowFilter.VisibleValue);
                if(i != (changedPageFlowFilters.Count - 1))
                    output.AppendLine();
            }
            return output.ToString();
        }

        /// <summary>
        /// Applies the same FFLastUploadTime rule as BuildFlowFiltersToUploadString. It returns
        /// both the full filter list and the changed subset, and excludes items whose ModifiedTime
        /// is null.
        /// </summary>
        private static void GetModifiedFlowFilters(IDatabaseManager lastTimeDbManager, out IList<FlowFilterItem> flowFilters, out IList<FlowFilterItem> changedFlowFilters)
        {
            long lastUploadTime = (long)lastTimeDbManager.LoadSettingULong("FFLastUploadTime");
            flowFilters = SessionManager.Instance.DatabaseManager.GetFlowFilters();
            changedFlowFilters = flowFilters.Where(ff =>
                                                       {
                                                           long? modifiedTime = ff.ModifiedTime;
                                                           return modifiedTime > lastUploadTime && modifiedTime.HasValue;
                                                       }).ToList();
        }

        /// <summary>
        /// Persists a downloaded configuration. Outside background sync it first replaces the
        /// stored user info, with a delete before the insert, and the theme colors. It always
        /// writes the add-on version, number series, flow filters, exchange rates, user key
        /// selections and server time to the backup database. Outside background sync it also saves
        /// the general and format settings, and it updates the process-wide format statics that
        /// later value parsing reads.
        /// </summary>
        void SaveConfiguration(Config config, bool uploadAlso, long? ffNewestModifiedTime, bool isBgSync)
        {
            Trace.LogInfo("ConfigurationDownloader::SaveConfiguration: called");

            if (!isBgSync)
            {
                SessionManager.Instance.SettingsByLogin.DeleteAllUserInfo();
                SessionManager.Instance.SettingsByLogin.InsertUserInfo(config.UserInfo);
                SessionManager.Instance.SettingsByLogin.InsertThemeColors(config.ThemeColors);
            }

            // Version.Build is stored under AddonVersionRevision and Version.Revision under
            // AddonVersionBuildNumber, so readers of these keys must use the same mapping.
            SessionManager.Instance.BackupDatabaseManager.SaveSetting("AddonVersionMajor", config.ConfigInfo.AddonVersion.Major);
            SessionManager.Instance.BackupDatabaseManager.SaveSetting("AddonVersionMinor", config.ConfigInfo.AddonVersion.Minor);
            SessionManager.Instance.BackupDatabaseManager.SaveSetting("AddonVersionRevision", config.ConfigInfo.AddonVersion.Build);
            SessionManager.Instance.BackupDatabaseManager.SaveSetting("AddonVersionBuildNumber", config.ConfigInfo.AddonVersion.Revision);

            SessionManager.Instance.BackupDatabaseManager.InsertNoSeries(config.NoSeries);
            SessionManager.Instance.BackupDatabaseManager.InsertFlowFilters(config.FlowFilters);
            // A null value leaves the previous FFLastUploadTime in place, so the same filters
            // still count as changed next time.
            if (ffNewestModifiedTime != null)
                SessionManager.Instance.BackupDatabaseManager.SaveSetting("FFLastUploadTime", (ulong)ffNewestModifiedTime.Value);
            SessionManager.Instance.BackupDatabaseManager.InsertExchangeRates(config.ExchangeRates);

            // Pending GPS data is uploaded only when uploads are requested and the platform
            // supports GPS.
            if (uploadAlso && MNPlatform.Inst.PlatformBehavior.IsGPSSupported)
                SessionManager.Instance.GPSTrackingManager.UploadAndDelete();
            
            // Merges local key selections into config.UserKeySelections and saves the merged list,
            // uploading local changes first when uploadAlso is set.
            UploadAndSaveUserKeySelections(config, uploadAlso, SessionManager.Instance.BackupDatabaseManager);

            SessionManager.Instance.BackupDatabaseManager.SaveSetting("ServerTime", DateTimeFieldValue.DateToRealValue(config.ConfigInfo.ServerDate));

            if (!isBgSync)
            {
                SessionManager.Instance.SettingsByLogin.SaveGeneralSetting(config.GeneralSettings);
                SessionManager.Instance.SettingsByLogin.SaveSetting("ServerTimeZone", config.ConfigInfo.ServerTimeZone);
                SessionManager.Instance.SettingsByLogin.SaveSetting("UpDateFormat", config.ConfigInfo.UPDateFormat);
                SessionManager.Instance.SettingsByLogin.SaveSetting("UpDateTimeFormat", config.ConfigInfo.UPDateTimeFormat);
                SessionManager.Instance.SettingsByLogin.SaveSetting("UpDecimalSeparator", config.ConfigInfo.UPDecimalSeparator);
                SessionManager.Instance.SettingsByLogin.SaveSetting("UpMessagePartDoesNotExists", config.ConfigInfo.UPMessagePartAlreadyDeleted);
                SessionManager.Instance.SettingsByLogin.SaveSetting("UpMessagePartOtherUser", config.ConfigInfo.UPMessagePartOtherUserHasModified);

                // These are static fields shared by every later parse and format in the process.
                // Skipping them during background sync keeps a background run from changing them.
                DateTimeFieldValue.UP_FILTER_FORMAT = config.ConfigInfo.UPDateTimeFormat;
                DateTimeFieldValue.TIME_ZONE = config.ConfigInfo.ServerTimeZone;
                DateFieldValue.UP_FILTER_FORMAT = config.ConfigInfo.UPDateFormat;
                DecimalFieldValue.UP_FILTER_SEPARATOR = config.ConfigInfo.UPDecimalSeparator;
            }

            Trace.LogInfo("ConfigurationDownloader::SaveConfiguration: finished");
        }

        /// <summary>
        /// Walks the local modified selections in ascending ModifiedTime order. When uploading, it
        /// sends each one modified after UKSBeforeLastUploadTime, so currentUploadTime ends at the
        /// newest uploaded time, or at "now" if nothing was sent. Each local selection overrides
        /// the server entry with the same PageNo, or is appended as NotModified. Afterwards the two
        /// timestamps shift forward by one generation. Example: before=100 and last=200, with local
        /// times 150 and 250; both are sent, and the stored values become before=200, last=250.
        /// </summary>
        private void UploadAndSaveUserKeySelections(Config config, bool uploadAlso, IDatabaseManager backupDbManager)
        {
            //collect
            IList<UserKeySelection> modifiedLocalKeyselections = SessionManager.Instance.DatabaseManager.GetModifiedUserKeySelections().OrderBy(uks => uks.ModifiedTime).ToList();
            List<UserKeySelection> serverKeyselections = config.UserKeySelections;

            //compare
            long beforeThisLastUploadTime = (long)backupDbManager.LoadSettingULong("UKSBeforeLastUploadTime");
            long lastUploadTime = (long)backupDbManager.LoadSettingULong("UKSLastUploadTime");
            // Current UTC ticks, kept only when no selection is uploaded in the loop below.
            long currentUploadTime = DateTime.Now.ToUniversalTime().Ticks;
            foreach (UserKeySelection localKeySelection in modifiedLocalKeyselections)
            {
                //do upload
                if (uploadAlso)
                {
                    long? modifiedTime = localKeySelection.ModifiedTime;
                    // A selection with a null ModifiedTime is never uploaded.
                    if (modifiedTime > beforeThisLastUploadTime && modifiedTime.HasValue)
                    {
                        _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.UploadUserKeySelection(localKeySelection.PageNo, localKeySelection.KeyNo, localKeySelection.Ascending));
                        currentUploadTime = localKeySelection.ModifiedTime.Value;
                    }
                }
                //update in memory
                bool foundKeyselection = false;
                // Matches on PageNo alone and updates only the first match. It mutates the objects
                // inside config.UserKeySelections.
                foreach (UserKeySelection serverKeySelection in serverKeyselections)
                {
                    if (localKeySelection.PageNo == serverKeySelection.PageNo)
                    {
                        serverKeySelection.KeyNo = localKeySelection.KeyNo;
                        serverKeySelection.Ascending = localKeySelection.Ascending;
                        foundKeyselection = true;
                        break;
                    }
                }
                if (!foundKeyselection)
                {
                    UserKeySelection newUserKeySelection = new UserKeySelection()
                                                               {
                                                                   PageNo = localKeySelection.PageNo,
                                                                   KeyNo = localKeySelection.KeyNo,
                                                                   Ascending = localKeySelection.Ascending,
                                                                   Status = UserKeySelection.State.NotModified
                                                               };
                    serverKeyselections.Add(newUserKeySelection);
                }
            }

            // Checking for cancellation here means a cancel after the uploads writes neither the
            // merged list nor the new timestamps.
            _Cancellation.Check();

            //save
            backupDbManager.InsertUserKeySelections(serverKeyselections);

            if (uploadAlso)
            {
                backupDbManager.SaveSetting("UKSBeforeLastUploadTime", (ulong)lastUploadTime);
                backupDbManager.SaveSetting("UKSLastUploadTime", (ulong)currentUploadTime);
            }
        }

        /// <summary>
        /// An offline database counts as present only when the schema exists and the
        /// offline-data-downloaded flag is set.
        /// </summary>
        public static bool HasOfflineDatabase(IDatabaseManager backupDbManager, LoginConfiguration loginConfig)
        {
            return new SchemaHandler(loginConfig).DoesExist() && backupDbManager.LoadSettingBool("SETTINGS_OFFLINE_DATA_DOWNLOADED");
        }

        private bool ArePendingOfflineChanges()
        {
            return SessionManager.Instance.DatabaseManager.ArePendingOfflineChanges();
        }

        /// <summary>
        /// Checks the fixed text in the exception and in one level of InnerException, so the error
        /// still matches after being wrapped once.
        /// </summary>
        private static bool IsThereArePendingUploadedModificationsException(Exception ex)
        {
            return ex.Message.Contains("Offline Admin Error: There are any pending log entries.") || (ex.InnerException != null && ex.InnerException.Message.Contains("Offline Admin Error: There are any pending log entries."));
        }

        /// <summary>
        /// Returns _Pages, or null when the user declines to lose offline changes on a schema
        /// change. serverCalled reports whether the server was contacted.
        /// </summary>
        List<Page> Download(LoginInfo loginInfo, bool download, InitConfigResult configResult, out bool serverCalled)
        {
            Trace.LogInfo("ConfigurationDownloader::Download: called");

            serverCalled = false;
            bool uploadOfflineUpdateLostButConfigDowloaded = false;
            bool securityCheckPerformed = false;
            try
            {
                // Clearing the field keeps a configuration from an earlier run from being reused;
                // the download branch fetches again only while it is null.
                _Config = null;

                bool nonZeroConfigQueryId = true;
                // An online login in an initialized session fetches the configuration up front.
                // The query ID is looked up in the backup database, then the live database, then
                // defaults to "0". Setting nonZeroConfigQueryId to false keeps the user from being
                // asked about losing offline changes a second time below.
                if (loginInfo.Type == LoginType.Online && SessionManager.Instance.Initialized)
                {
                    nonZeroConfigQueryId = false;
                    string loadedQueryId = "0";
                    string oldQueryID = SessionManager.Instance.BackupDatabaseManager.LoadSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID);
                    if (string.IsNullOrEmpty(oldQueryID))
                        oldQueryID = SessionManager.Instance.DatabaseManager.LoadSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID);
                    if (!string.IsNullOrEmpty(oldQueryID))
                        loadedQueryId = oldQueryID;
                    serverCalled = true;
                    _Config = GetConfiguration(loadedQueryId, loginInfo, configResult);
                    if (loadedQueryId != _Config.ConfigInfo.QueryID && !ShowOfflineChangesLoseOnDownloadingSchema())
                        return null;
                }

                // Recreates the session for every login type except Refresh and carries over the
                // existing O365 auth result. All later SessionManager.Instance calls use the new
                // instance.
                if (loginInfo.Type != LoginType.Refresh)
                {
                    DatabaseType activeType = _DatabaseManagerUtils.GetActiveLiveDbType();

                    O365AuthResult authResult = SessionManager.Instance == null ? null : SessionManager.Instance.O365AuthResult;
                    SessionManager.Create(_LoginConfiguration, activeType, authResult);
                }

                // Background syncs keep the user info and general settings already in memory.
                if (_Config != null && !loginInfo.IsBgSync)
                {
                    SessionManager.Instance.UserInfos = _Config.UserInfo;
                    SessionManager.Instance.GeneralSetting = _Config.GeneralSettings;
                }

                if (download)
                {
                    // Uses the same lookup order as above: backup database, live database, then
                    // "0".
                    string oldQueryID = SessionManager.Instance.BackupDatabaseManager.LoadSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID);
                    if (string.IsNullOrEmpty(oldQueryID))
                        oldQueryID = SessionManager.Instance.DatabaseManager.LoadSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID);
                    if (string.IsNullOrEmpty(oldQueryID))
                        oldQueryID = "0";

                    if (_Config == null)
                    {
                        serverCalled = true;
                        _Config = GetConfiguration(oldQueryID, loginInfo, configResult);
                    }
                    // Marks that a configuration has been obtained; this flag is passed to
                    // LoginException for non-background logins.
                    securityCheckPerformed = true;

                    bool updateResultForPendingModificationsIssueLogged = false;
                    // When the query ID has changed, a background sync aborts with
                    // ConfigChangedException. For online or offline logins not already asked, a
                    // refusal to lose offline changes either loads the cache (offline) or returns
                    // null (online). Otherwise the database is deleted, logos are fetched unless
                    // login is optimized, the configuration is saved with uploads, and the new
                    // schema is downloaded.
                    if (oldQueryID != _Config.ConfigInfo.QueryID)
                    {
                        if (loginInfo.IsBgSync)
                            throw new ConfigChangedException();

                        if (loginInfo.Type == LoginType.Online || loginInfo.Type == LoginType.Offline)
                        {
                            if (nonZeroConfigQueryId)
                            {
                                if (!ShowOfflineChangesLoseOnDownloadingSchema())
                                {
                                    if (loginInfo.Type == LoginType.Offline)
                                    {
                                        LoadCache(loginInfo);
                                        updateResultForPendingModificationsIssueLogged = true;
                                    }
                                    else
                                    {
                                        return null;
                                    }
                                }
                            }
                        }
                        if (!updateResultForPendingModificationsIssueLogged)
                        {
                            DeleteDatabaseAndFiles(_Config.ConfigInfo.IsDbSchemaChanged);
                            if (!_Config.IsLoginOptimized)
                                DownloadLogos(_Config);
                            SaveConfiguration(_Config, true, null, loginInfo.IsBgSync);
                            serverCalled = true;
                            DownloadSchema(_Config.ConfigInfo.QueryID, loginInfo);
                        }
                    }
                    else
                    {
                        // The query ID is unchanged, so the cached schema is reused without saving
                        // the configuration again.
                        LoadCache(loginInfo);
                    }
                    if (!updateResultForPendingModificationsIssueLogged)
                    {
                        serverCalled = true;

                        // For offline-related goals, the statuses of pending change-log items are
                        // refreshed before syncing down.
                        if (loginInfo.Goal == LoginGoal.LoginOffline || loginInfo.Goal == LoginGoal.Offline || loginInfo.Goal == LoginGoal.GoOffline || loginInfo.Goal == LoginGoal.GoOnline)
                        {
                            new OfflineChangeUploader(null, _ProgressView).RefreshStatusesSync(new ChangeLogItemLoader().LoadChangeLogItems(UploadNeededType.UploadedNeededPendingOnly));
                        }
                        // The first argument is true for every login type other than Online.
                        SynchDown(loginInfo.Type != LoginType.Online, loginInfo.IsBgSync);
                    }
                }
                else
                {
                    // Without a download, an offline login is checked only by comparing the
                    // password with the stored login configuration.
                    if (loginInfo.Goal == LoginGoal.LoginOffline)
                    {
                        var loginConfigFromStore = LoginConfigurationHelper.GetConfiguration(_LoginConfiguration.ConfigurationName);

                        if (_LoginConfiguration.Password != loginConfigFromStore.Password)
                        {
                            throw new InvalidCredentialsException();
                        }
                    }

                    LoadCache(loginInfo);
                }
            }
            catch (Exception e)
            {
                // Cancellation is rethrown unchanged. Invalid credentials, a login-mode change,
                // background syncs and pending-modification errors are rethrown as they are,
                // before any cache fallback. Other errors for non-online logins that have an
                // offline database load the cache and surface as ConfigLoadedException.
                Trace.LogError(e);

                if (e is CancelledException)
                    throw;
                try
                {
                    if (e is InvalidCredentialsException)
                        throw;

                    if (e is LoginModeChangedException)
                    {
                        uploadOfflineUpdateLostButConfigDowloaded = true;
                        throw;
                    }

                    if (loginInfo.IsBgSync)
                        throw;

                    if (IsThereArePendingUploadedModificationsException(e))
                        throw;

                    bool isLoginByCacheAvailable = false;
                    try
                    {
                        // An error while checking for the offline database is logged and treated
                        // as "not available".
                        isLoginByCacheAvailable = loginInfo.Type != LoginType.Online && HasOfflineDatabase(SessionManager.Instance.BackupDatabaseManager, _LoginConfiguration);
                    }
                    catch (Exception ex)
                    {
                        Trace.LogError(ex);
                    }
                    if (isLoginByCacheAvailable)
                    {
                        LoadCache(loginInfo);
                        throw new ConfigLoadedException(e);
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception e2)
                {
                    // LoginException, LoginModeChangedException and errors outside a login pass
                    // through; everything else is wrapped in a LoginException.
                    if (e2 is LoginException || e2 is LoginModeChangedException || !loginInfo.IsLogin)
                        throw e2;
                    else
                        throw new LoginException(loginInfo.IsBgSync ? false : securityCheckPerformed, e2, SessionManager.Instance.LoginConfiguration);
                }
            }
            finally
            {
                // Runs on success, on a null return and on most failures, writing the stored query
                // ID back to the login configuration. It is skipped only after a login-mode
                // change.
                if (!uploadOfflineUpdateLostButConfigDowloaded)
                    LoginConfigurationManager.Instance.Update(_LoginConfiguration, SessionManager.Instance.BackupDatabaseManager.LoadSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID), _LoginConfiguration.ConfigurationName);
            }
            // _Pages holds whatever the cache load or the later steps left in the field.
            return _Pages;
        }

        /// <summary>
        /// Tries a full download first. A pending-uploaded-modifications error shows a warning and
        /// retries with download=false, which loads the cache. In that case serverCalled comes from
        /// the second attempt.
        /// </summary>
        bool Download(LoginInfo loginInfo, InitConfigResult configResult)
        {
            bool serverCalled;
            try
            {
                _Pages = Download(loginInfo, true, configResult, out serverCalled);
            }
            catch (Exception e)
            {
                if (!IsThereArePendingUploadedModificationsException(e))
                    throw;
                _ProgressView.ShowWarning(Strings.OFFLINE_MODIFICATION_SYNCH_NEEDED_WARNING);
                _Pages = Download(loginInfo, false, configResult, out serverCalled);
            }
            return serverCalled;
        }

        /// <summary>
        /// A background sync reuses the pages of the current configuration. Otherwise the schema is
        /// loaded through InitSessionManager, the theme is initialized, and card tables are created
        /// in the backup and live databases.
        /// </summary>
        void LoadCache(LoginInfo loginInfo)
        {
            Trace.LogInfo("ConfigurationDownloader::LoadCache: called");

            _ProgressView.ProgressMessage = Strings.LOGIN_LOAD;
            // Checked before any schema or database work starts.
            _Cancellation.Check();
            if (loginInfo.IsBgSync)
                _Pages = SessionManager.Instance.Configuration.Pages.ToList();
            else
            {
                _Pages = InitSessionManager(loginInfo, _LoginConfiguration);
                ThemeManager.Instance.Initialize(SessionManager.Instance.SettingsByLogin);
                CreateTableForCards(SessionManager.Instance.BackupDatabaseManager, SessionManager.Instance.DatabaseManager);
            }

            // On Portal, card tables are also created in the database of the type returned through
            // the out parameter; that manager is disposed right after.
            if (MNPlatform.Inst.PlatformType == MNPlatformType.Portal)
            {
                DatabaseType activeDbType;
                _DatabaseManagerUtils.GetActiveLiveDbType(out activeDbType);
                using (NotActiveLiveDbManager = MNPlatform.Inst.CreateDatabaseManager(activeDbType, _LoginConfiguration))
                    CreateTableForCards(NotActiveLiveDbManager);
            }
            // Only logins merge the last card IDs into the backup database.
            if (loginInfo.IsLogin)
                MergeLastCardIdsToBackupDb();

            Trace.LogInfo("ConfigurationDownloader::LoadCache: finished");
        }

        /// <summary>
        /// Loads the pages for the current connection mode into the session. User info is read from
        /// the per-login settings; when none is stored, it falls back to the database and copies
        /// that into the settings. Initialized is set last, so a failure earlier in the method
        /// leaves it unset.
        /// </summary>
        public static List<Page> InitSessionManager(LoginInfo loginInfo, LoginConfiguration loginConfig)
        {
            List<Page> pages = new SchemaHandler(loginConfig).Load(loginInfo.CurrentConnMode);
            SessionManager.Instance.InitWithConfiguration(new Configuration(pages));
            SessionManager.Instance.UserInfos = SessionManager.Instance.SettingsByLogin.GetUserInfo();
            if (SessionManager.Instance.UserInfos.Count == 0)
            {
                SessionManager.Instance.UserInfos = SessionManager.Instance.DatabaseManager.GetUserInfo();
                SessionManager.Instance.SettingsByLogin.InsertUserInfo(SessionManager.Instance.UserInfos);
            }
            SessionManager.Instance.GeneralSetting = SessionManager.Instance.SettingsByLogin.LoadGeneralSetting();
            SessionManager.Instance.Initialized = true;

            return pages;
        }
    }
}
