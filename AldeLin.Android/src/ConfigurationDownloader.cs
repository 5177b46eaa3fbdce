/*
 * Drives login and refresh. It picks a download path from the login type, whether an offline
 * database exists, and the user's stored or asked answer, then sets up GPS tracking, the
 * JavaScript engine and the static field-value formats. SynchDown saves the downloaded
 * configuration and pages into the backup database and copies that into the inactive live
 * database. It then replays pending change logs, flow filters and user key selections into it
 * under a write lock on the current live database, and switches the live manager to it. Cancel
 * sets a shared cancellation object that SynchDown checks between these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using AldeLin.Login;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Script;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.WebService.Caller;

namespace AldeLin
{
    // ConfigurationDownloader acts as a mediator between AldeLin and Config and DbManager
    public partial class ConfigurationDownloader : ICancelable
    {
        private const int GRACE_PERIOD_DAYS = 14;
        private const int LICENSE_CHECK_INTERVAL_MONTH = 1;

        private IProgressView _ProgressView;
        private LoginConfiguration _LoginConfiguration;
        private O365AuthResult _O365AuthResult;
        /// <summary>
        /// Guards only _NotActiveLiveDbManager, through the NotActiveLiveDbManager property, so a
        /// reader on another thread gets the whole reference SynchDown last assigned.
        /// </summary>
        private object _DbManagerLock = new object();
        private IDatabaseManager _NotActiveLiveDbManager;
        /// <summary>
        /// Cancel sets this and SynchDown calls Check on it between steps. It is also handed to
        /// DownloadOfflineFiles, so one request reaches the file download too.
        /// </summary>
        private BackgroundSyncCancellation _Cancellation = new BackgroundSyncCancellation();

        private Config _Config;
        /// <summary>
        /// Holds the pages from the latest Download call that returns a list. Login returns it, and
        /// it is passed to the JavaScript engine and to the offline file download.
        /// </summary>
        List<Page> _Pages;

        private SchemaHandler _SchemaHandler;
        private IFileHelper _FileHelper;
        private DatabaseManagerUtils _DatabaseManagerUtils;

        /// <summary>
        /// Both get and set take _DbManagerLock. The setter is private, so only SynchDown replaces
        /// the manager, while outside code may read it.
        /// </summary>
        public IDatabaseManager NotActiveLiveDbManager
        {
            get
            {
                lock (_DbManagerLock)
                {
                    return _NotActiveLiveDbManager;
                }
            }
            private set
            {
                lock (_DbManagerLock)
                {
                    _NotActiveLiveDbManager = value;
                }
            }
        }

        /// <summary>
        /// All helpers are built from the same loginConfiguration, so file paths, schema and
        /// database type choices refer to one login.
        /// </summary>
        public ConfigurationDownloader(IProgressView progressView, LoginConfiguration loginConfiguration, O365AuthResult o365AuthResult)
        {
            _ProgressView = progressView;
            _LoginConfiguration = loginConfiguration;
            _O365AuthResult = o365AuthResult;
            _SchemaHandler = new SchemaHandler(_LoginConfiguration);
            _FileHelper = MNPlatform.Inst.CreateFileHelper(loginConfiguration);
            _DatabaseManagerUtils = new DatabaseManagerUtils(loginConfiguration);
        }

        /// <summary>
        /// Discards the connection mode and cancel flag and passes no preloaded InitConfigResult,
        /// so the private overload starts without a configuration from the server.
        /// </summary>
        public List<Page> Login(LoginInfo loginInfo)
        {
            CurrentConnectionMode dummyCurrConnMode;
            bool dummyIsCancelledByUser;
            return Login(loginInfo, null, out dummyCurrConnMode, out dummyIsCancelledByUser);
        }

        public List<Page> Login(LoginInfo loginInfo, out CurrentConnectionMode newConnectionMode, out bool isCancelledByUser)
        {
            return Login(loginInfo, null, out newConnectionMode, out isCancelledByUser);
        }

        /// <summary>
        /// configResult is non-null only on the recursive call made after a
        /// LoginModeChangedException, which reuses the configuration carried by the exception. Null
        /// is returned when the user declines the required offline download or the online Download
        /// returns null. In both cases isCancelledByUser ends up true; when an exception escapes it
        /// stays false.
        /// </summary>
        private List<Page> Login(LoginInfo loginInfo, InitConfigResult configResult, out CurrentConnectionMode newConnectionMode, out bool isCancelledByUser)
        {
            Trace.LogInfo("ConfigurationDownloader::Login: called");
            _ProgressView.ProgressMessage = Strings.LOGIN_AUTHENTICATION;

            // Resets the server caller to normal calls before any download in this login starts.
            SessionManager.Instance.ServerCaller.SetCallType(ServerCallType.Normal);
            var isNavTotallyOffline = false;
            var loginModeChanged = false;
            var isCancelledAfterModeChange = false;

            // Assigned before the try so every return path, including the null returns, reports a
            // mode; on success it is set again from the same loginInfo.
            newConnectionMode = loginInfo.CurrentConnMode;

            // Temporary directories are emptied, including subdirectories, only for foreground
            // logins; a background sync leaves them alone.
            if (!loginInfo.IsBgSync)
            {
                foreach (var dir in _FileHelper.GetTempDirectories())
                {
                    MNPlatform.Inst.SystemFileHelper.DeleteAllFiles(dir, deleteDirectories: true);
                }
            }

            if (loginInfo.IsLogin)
            {
                // Only a real login forgets the remembered answers to online-call prompts;
                // refreshes and mode switches keep them.
                DontAskOrRememberHelper.ClearPreferences(DontAskOrRememberHelper.IdPrefix.OnlineCall);
            }

            // True means the flow was not stopped by the user. Only the two null returns set it
            // false, and finally turns it into isCancelledByUser = !canceledBeforeFinish.
            var canceledBeforeFinish = true;
            try
            {
                if (loginInfo.Type != LoginType.Online)
                {
                    // Every non-online type, refresh included, first asks whether the backup
                    // database already holds offline data.
                    var hasOfflineDatabase = HasOfflineDatabase(SessionManager.Instance.BackupDatabaseManager, _LoginConfiguration);
                    Trace.LogInfo("ConfigurationDownloader::Login: hasOfflineDatabase = " + hasOfflineDatabase);
                    if (hasOfflineDatabase == true)
                    {
                        if (loginInfo.ForceOffline)
                        {
                            // ForceOffline skips both the stored answer and the question and uses
                            // the page-returning Download with false as its second argument.
                            _Pages = Download(loginInfo, false, configResult, out isNavTotallyOffline);
                        }
                        else
                        {
                            var rememberId = DontAskOrRememberHelper.Id.SyncAtOffline;
                            // Called by the question dialog; the Yes/No answer is stored only if
                            // the remember checkbox was ticked, so later logins skip the question.
                            Action<bool, bool> saveRememberSetting = (ok, isChecked) =>
                            {
                                if (isChecked)
                                {
                                    DontAskOrRememberHelper.SaveSetting(rememberId, ok);
                                }
                            };

                            var syncsAtOfflineAnswer = DontAskOrRememberHelper.LoadSetting(rememberId);

                            // Any one of these four conditions runs the bool-returning Download
                            // without asking.
                            if (syncsAtOfflineAnswer == AnswerStored.YES ||
                                loginInfo.Type == LoginType.Refresh ||
                                loginInfo.IsAutoOnlineOffline ||
                                loginInfo.IsLoginModeChangedFromOfflineToOffline)
                            {
                                // This overload yields only the totally-offline flag; _Pages is
                                // not assigned on this line.
                                isNavTotallyOffline = Download(loginInfo, configResult);
                            }
                            else if (syncsAtOfflineAnswer == AnswerStored.NOT_SET &&
                                     _ProgressView.ShowQuestionWithCheckbox(Strings.OFFLINE_DOWNLOAD_DATA_MESSAGE_TITLE,
                                         Strings.OFFLINE_DOWNLOAD_DATA_REFRESH,
                                         Strings.QUESTION_DIALOG_REMEMBER, saveRememberSetting))
                            {
                                // Reached only when no answer is stored and the user answers Yes.
                                // A stored NO, or a No answer, falls through to the else branch
                                // below.
                                isNavTotallyOffline = Download(loginInfo, configResult);
                            }
                            else
                            {
                                _Pages = Download(loginInfo, false, configResult, out isNavTotallyOffline);
                            }
                        }
                    }
                    else //no offline db
                    {
                        //question: 'you have to synchronize before you continue working offline, do you want to continue?'
                        if (loginInfo.Type == LoginType.Refresh ||
                            _ProgressView.ShowYesNoQuestion(Strings.OFFLINE_DOWNLOAD_DATA_MESSAGE_TITLE,
                                Strings.OFFLINE_DOWNLOAD_DATA_REQUIRED))
                        {
                            // A refresh goes straight to the download; a normal login needs the
                            // user's Yes, because no offline data exists yet.
                            _Pages = Download(loginInfo, true, configResult, out isNavTotallyOffline);
                        }
                        else
                        {
                            // User declined: no pages, isCancelledByUser becomes true, and finally
                            // starts no sync.
                            canceledBeforeFinish = false;
                            return null;
                        }
                    }
                }
                else
                {
                    try
                    {
                        // The online path always asks Download for pages with true as its second
                        // argument.
                        _Pages = Download(loginInfo, true, configResult, out isNavTotallyOffline);
                    }
                    catch (Exception ex)
                    {
                        //we went online(clicking ok), but offline we have a db available so we can use that in case of of OnlineOffline
                        if (HasOfflineDatabase(SessionManager.Instance.BackupDatabaseManager, _LoginConfiguration)
                            && loginInfo.Goal == LoginGoal.LoginOnline
                            && !(ex is LoginModeChangedException)) // in LoginModeChangedException case we will login according to new mode
                        {
                            // Fallback applies only to an online login that failed for a reason
                            // other than a mode change, with offline data present. The cache is
                            // loaded first so the connection mode in the general settings can be
                            // read.
                            LoadCache(loginInfo);
                            if (SessionManager.Instance.GeneralSetting.ConnectionMode == ConnectionMode.OnlineOffline)
                            {
                                // Reloads from the offline database with a synthetic offline
                                // login. The ConfigLoadedException then tells the caller that
                                // configuration is loaded but in offline mode, carrying the
                                // original error.
                                _Pages = Download(new LoginInfo(LoginGoal.LoginOffline, CurrentConnectionMode.Offline, ConnectionMode.OnlineOffline), false, configResult, out isNavTotallyOffline);
                                throw new ConfigLoadedException(ex, CurrentConnectionMode.Offline);
                            }
                        }
                        // If the mode is not OnlineOffline, or the conditions fail, the original
                        // exception propagates unchanged.
                        throw;
                    }

                    // A null page list from the online Download counts as a user cancel, the same
                    // as declining the offline question.
                    if (_Pages == null)
                    {
                        canceledBeforeFinish = false;
                        return null;
                    }
                }

                // Refreshes skip GPS start and offline file cleanup; only logins and mode switches
                // run them.
                if (loginInfo.Type != LoginType.Refresh)
                {
                    if (MNPlatform.Inst.PlatformBehavior.IsGPSSupported)
                    {
                        if (loginInfo.Goal != LoginGoal.GoOnline && loginInfo.Goal != LoginGoal.GoOffline)
                        {
                            SessionManager.Instance.GPSTrackingManager.Start(restart: false); // when we switch modes after successful login we keep tracking
                        }
                    }

                    if (loginInfo.Goal == LoginGoal.LoginOffline || loginInfo.Goal == LoginGoal.LoginOnline)
                    {
                        // Runs only for a fresh online or offline login, not for
                        // GoOnline/GoOffline switches.
                        DeleteOfflineCreatedNotCacheableFiles();
                    }
                }

                if (loginInfo.Type != LoginType.Online && MNPlatform.Inst.PlatformBehavior.IsJSSupported &&
                    _Pages != null && !loginInfo.IsBgSync)
                {
                    // Needs pages, so the offline branches that assign only isNavTotallyOffline
                    // leave the engine uninitialised on this call.
                    SessionManager.Instance.JavaScriptExecutor.InitEngine(_Pages, loginInfo.CurrentConnMode, loginInfo.IsLogin);
                }

                if (!loginInfo.IsBgSync)
                {
                    // These are static fields, so the server formats loaded here apply to every
                    // field value in the process until the next foreground login overwrites them.
                    DateTimeFieldValue.UP_FILTER_FORMAT = SessionManager.Instance.SettingsByLogin.LoadSetting("UpDateTimeFormat");
                    DateTimeFieldValue.TIME_ZONE = SessionManager.Instance.SettingsByLogin.LoadSetting("ServerTimeZone");
                    DateFieldValue.UP_FILTER_FORMAT = SessionManager.Instance.SettingsByLogin.LoadSetting("UpDateFormat");

                    DecimalFieldValue.UP_FILTER_SEPARATOR = SessionManager.Instance.SettingsByLogin.LoadSetting("UpDecimalSeparator");
                }

                newConnectionMode = loginInfo.CurrentConnMode;
            }
            catch (LoginModeChangedException ex) //only separate exception if it came from server during login
            {
                if (loginInfo.IsLogin)
                {
                    loginModeChanged = true;
                    // Worked case: the server says OnlineOffline and the goal was LoginOffline, so
                    // the mode is Offline, otherwise Online. For any other server mode the
                    // ConnectionMode value is cast directly to CurrentConnectionMode, which relies
                    // on the two enums sharing numeric values.
                    var curConnMode = ex.InitConfigResult.Config.GeneralSettings.ConnectionMode == ConnectionMode.OnlineOffline
                        ? (loginInfo.Goal == LoginGoal.LoginOffline ? CurrentConnectionMode.Offline : CurrentConnectionMode.Online)
                        : (CurrentConnectionMode)ex.InitConfigResult.Config.GeneralSettings.ConnectionMode;
                    var loginGoal = CalculateLoginGoal(loginInfo, curConnMode);

                    // Retries the whole login with the server's mode and configuration, passing
                    // the old mode as the fourth argument. The retry's cancel flag is reported
                    // through isCancelledAfterModeChange.
                    return Login(
                        new LoginInfo(
                            loginGoal,
                            curConnMode,
                            ex.InitConfigResult.Config.GeneralSettings.ConnectionMode,
                            loginInfo.CurrentConnMode),
                        ex.InitConfigResult,
                        out newConnectionMode,
                        out isCancelledAfterModeChange);
                }

                // Outside a real login, a mode change is not handled here and propagates.
                throw;
            }
            finally
            {
                // Runs on every exit, exceptions included. After a mode change the recursive call
                // has already done its own finally work, so only its cancel flag is copied.
                if (loginModeChanged)
                {
                    isCancelledByUser = isCancelledAfterModeChange;
                }
                else
                {
                    if (canceledBeforeFinish)
                    {
                        // A sync is started for a totally offline LoginOffline or any GoOffline,
                        // even when an exception is on its way out, but not after a user cancel.
                        if ((loginInfo.Goal == LoginGoal.LoginOffline && isNavTotallyOffline == true) || loginInfo.Goal == LoginGoal.GoOffline)
                        {
                            SessionManager.Instance.LogoutHandler.StartSync();
                        }
                    }
                    isCancelledByUser = !canceledBeforeFinish;
                }
            }

            return _Pages;
        }

        /// <summary>
        /// Online: login gives LoginOnline, refresh gives RefreshOnlineBackground or RefreshOnline,
        /// anything else GoOnline; offline mirrors this. IsLogin is checked before Type, so a login
        /// is never classed as a refresh.
        /// </summary>
        private static LoginGoal CalculateLoginGoal(LoginInfo loginInfo, CurrentConnectionMode currentConnMode)
        {
            if (currentConnMode == CurrentConnectionMode.Online)
            {
                if (loginInfo.IsLogin)
                {
                    return LoginGoal.LoginOnline;
                }
                if (loginInfo.Type == LoginType.Refresh)
                {
                    if (loginInfo.IsBgSync)
                    {
                        return LoginGoal.RefreshOnlineBackground;
                    }
                    return LoginGoal.RefreshOnline;
                }
                return LoginGoal.GoOnline;
            }
            if (loginInfo.IsLogin)
            {
                return LoginGoal.LoginOffline;
            }
            if (loginInfo.Type == LoginType.Refresh)
            {
                if (loginInfo.IsBgSync)
                {
                    return LoginGoal.RefreshOfflineBackground;
                }
                return LoginGoal.RefreshOffline;
            }
            return LoginGoal.GoOffline;
        }

        //it helps to avoid uploading an offline created file more the one time to the server
        private void DeleteOfflineCreatedNotCacheableFiles()
        {
            foreach (var changeLogId in SessionManager.Instance.CacheableFileDownloader.GetOfflineFileChangeLogIds())
            {
                var clItem = SessionManager.Instance.DatabaseManager.GetChangeLogItem(changeLogId, false);
                if (clItem == null || clItem.Type == CLType.BlobUpload && (clItem.Status == CLStatus.Synchronized || clItem.Status == CLStatus.SynchDismissed))
                {
                    var offlineFileHelper = new OfflineFileHelper(_FileHelper);
                    offlineFileHelper.DeleteFile(changeLogId);
                    SessionManager.Instance.CacheableFileDownloader.DeleteOfflineFiles(changeLogId);
                }
            }
        }

        /// <summary>
        /// Only flags the request; running work stops at its next Check on _Cancellation.
        /// </summary>
        public void Cancel()
        {
            AldeLin.Utils.Trace.LogInfo("ConfigurationDownloader::Cancel: called");
            _Cancellation.Cancel();
        }

        /// <summary>
        /// Order matters: configuration and pages go into the backup database, the backup is copied
        /// into the inactive live database, offline files are fetched, then pending local changes
        /// are replayed into the copy under the live write lock before the live manager is
        /// switched. isOffline adds the configuration save, the offline file download and the
        /// downloaded flag.
        /// </summary>
        private void SynchDown(bool isOffline, bool isBgSync)
        {
            Trace.LogInfo("ConfigurationDownloader::SynchDown: called");
            _Cancellation.Check();

            if (isOffline)
            {
                SaveConfiguration(_Config, false, null, isBgSync);
                Trace.LogInfo("ConfigurationDownloader::SynchDown: config saved");
            }

            _Cancellation.Check();

            DatabaseType activeLiveDbType;
            // The type obtained here is used to create the target manager and, after the switch,
            // is stored as the active type.
            _DatabaseManagerUtils.GetActiveLiveDbType(out activeLiveDbType);

            //last replay time should be set to 0 before copying back up db -> it should be used the latest changelogs that can be applied
            SessionManager.Instance.BackupDatabaseManager.SaveSetting("ChangeLogLastReplayTime", 0);

            // The first argument is the inverse of isOffline; the pages are written into the
            // backup database, not the live one.
            SaveOfflineAndCacheablePages(!isOffline, _Config.ConfigInfo.QueryID, _Config, SessionManager.Instance.BackupDatabaseManager);

            _Cancellation.Check();
            Trace.LogInfo("ConfigurationDownloader::SynchDown: offline pages downloaded");

            //copy backup db -> not active live
            using (NotActiveLiveDbManager = MNPlatform.Inst.CreateDatabaseManager(activeLiveDbType, _LoginConfiguration))
            {
                SessionManager.Instance.BackupDatabaseManager.CopyTo(NotActiveLiveDbManager);
                Trace.LogInfo("ConfigurationDownloader::SynchDown: backup db copied to not active live");
            }

            _Cancellation.Check();

            if (isOffline)
            {
                SessionManager.Instance.CacheableFileDownloader.DownloadOfflineFiles(_ProgressView, _Pages, _Cancellation, SessionManager.Instance.BackupDatabaseManager);
                Trace.LogInfo("ConfigurationDownloader::SynchDown: offline files downloaded");
            }

            _Cancellation.Check();

            _ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            NotActiveLiveDbManager = MNPlatform.Inst.CreateDatabaseManager(activeLiveDbType, _LoginConfiguration);

            // True while this method holds the live write lock. Replay helpers take it by ref and
            // may clear it, and finally releases it only if it is still held.
            var lockLiveDb = false;
            try
            {
                try
                {
                    _Cancellation.Check();

                    var copiedIds = new List<UnifiedCardId>();
                    var processedChangeLogItems = new List<ChangeLogItem>();
                    var first = true;
                    var firstFlowFilters = true;
                    var firstUserKeySelections = true;
                    bool chageLogReplaySuccessfull, flowFiltersReplaySuccessfull, userKeySelectionsReplaySuccessfull;
                    // Each pass tries change logs first, flow filters only when change logs
                    // returned false, and user key selections only when flow filters also returned
                    // false. Example: logs true, then logs false with filters true, then all false
                    // stops after three passes, with a 1 s cancellable wait before the second and
                    // third.
                    do
                    {
                        chageLogReplaySuccessfull = flowFiltersReplaySuccessfull = userKeySelectionsReplaySuccessfull = false;
                        if (!first)
                        {
                            for (int i = 0; i < 1000 / 250; i++) // during 1s - so app not busy - we check cancel 4 times
                            {
                                MNPlatform.Inst.Sleep(250);
                                _Cancellation.Check();
                            }
                        }
                        // Re-takes the write lock at the start of a pass if a helper cleared
                        // lockLiveDb in the previous one.
                        if (!lockLiveDb)
                        {
                            SessionManager.Instance.DatabaseManager.AcquireLock(forWriting: true);
                            lockLiveDb = true;
                            Trace.LogInfo("ConfigurationDownloader::SynchDown: locked for replaying");
                        }

                        chageLogReplaySuccessfull = ReplayChangeLogs(NotActiveLiveDbManager, first, copiedIds, processedChangeLogItems, ref lockLiveDb);
                        first = false;

                        Trace.LogInfo("ConfigurationDownloader::SynchDown: ReplayChangeLogs finished " + chageLogReplaySuccessfull);

                        // COPY FLOW FILTERS
                        if (chageLogReplaySuccessfull == false)
                        {
                            flowFiltersReplaySuccessfull = CopyChangedFlowFilters(NotActiveLiveDbManager, firstFlowFilters, ref lockLiveDb);
                            firstFlowFilters = false;
                            Trace.LogInfo("ConfigurationDownloader::SynchDown: CopyChangedFlowFilters finished " + flowFiltersReplaySuccessfull);

                            if (flowFiltersReplaySuccessfull == false)
                            {
                                userKeySelectionsReplaySuccessfull = CopyChangedUserKeySelections(NotActiveLiveDbManager, firstUserKeySelections, ref lockLiveDb);
                                firstUserKeySelections = false;
                                Trace.LogInfo("ConfigurationDownloader::SynchDown: CopyChangedUserKeySelections finished " + userKeySelectionsReplaySuccessfull);
                            }
                        }
                    } while (chageLogReplaySuccessfull || flowFiltersReplaySuccessfull || userKeySelectionsReplaySuccessfull); // some change logs or flow filters or user key selections were not read in one iteration (because of skip)

                    // Copies the background-sync error settings from the current live database so
                    // they survive the switch.
                    NotActiveLiveDbManager.SaveSetting("BGSyncLastError", SessionManager.Instance.DatabaseManager.LoadSetting("BGSyncLastError"));
                    NotActiveLiveDbManager.SaveSetting("BGSyncLastErrorType", SessionManager.Instance.DatabaseManager.LoadSetting("BGSyncLastErrorType"));
                }
                catch (Exception ex)
                {
                    // On any failure the new manager is disposed and the live database is not
                    // switched; finally still releases the lock.
                    Trace.LogError(ex);
                    NotActiveLiveDbManager.Dispose();
                    throw;
                }

                // The switch happens while the write lock is still held, so no writes reach the
                // old live database between the last replay and the switch.
                SessionManager.Instance.DatabaseManager.ChangeDbType(NotActiveLiveDbManager);
                _DatabaseManagerUtils.SetActiveLiveDbType(activeLiveDbType);
                if (isOffline)
                {
                    SessionManager.Instance.BackupDatabaseManager.SaveSetting("SETTINGS_OFFLINE_DATA_DOWNLOADED", true);
                }

                Trace.LogInfo("ConfigurationDownloader::SynchDown: db type changed to not active live: " + activeLiveDbType);
            }
            finally
            {
                if (lockLiveDb)
                {
                    SessionManager.Instance.DatabaseManager.ReleaseLock(forWriting: true);
                    Trace.LogInfo("ConfigurationDownloader::SynchDown: unlocked for replaying");
                }
            }
        }

        /// <summary>
        /// Runs once per backup database, guarded by the LastCardIdsMerged flag. For each key in
        /// the live database the higher id is kept: live 5 and backup 8 gives 8, live 5 and backup
        /// 3 gives 5. Keys present only in the backup are not in the dictionary passed to
        /// ResetLastCardIds.
        /// </summary>
        private static void MergeLastCardIdsToBackupDb()
        {
            // below chunk is temporary fix for supporting cards created offline in disabled data conditions case
            if (SessionManager.Instance.BackupDatabaseManager.LoadSettingBool("LastCardIdsMerged")) 
                return;

            SessionManager.Instance.BackupDatabaseManager.RunInTransaction(() =>
            {
                var cidsLive = SessionManager.Instance.DatabaseManager.GetLastCardIds();
                var cidsBackup = SessionManager.Instance.BackupDatabaseManager.GetLastCardIds();
                var mergedCids = new Dictionary<string, OfflineCardId>();
                foreach (var key in cidsLive.Keys)
                {
                    if (cidsBackup.ContainsKey(key) && cidsBackup[key].Value > cidsLive[key].Value)
                    {
                        Trace.LogInfo("SynchDown: last card id used from backup - {0} - {1}", key, cidsBackup[key].ToString());
                        mergedCids[key] = cidsBackup[key];
                    }
                    else
                    {
                        mergedCids[key] = cidsLive[key];
                    }
                }
                SessionManager.Instance.BackupDatabaseManager.ResetLastCardIds(mergedCids);
                Trace.LogInfo("SynchDown: last card ids copied to backup");
            });
            // The flag is saved after RunInTransaction returns, so a merge that throws is not
            // marked as done.
            SessionManager.Instance.BackupDatabaseManager.SaveSetting("LastCardIdsMerged", true);
        }
    }
}
