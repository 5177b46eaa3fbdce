/*
 * Runs a login or connection-mode change end to end. It first chooses how to obtain the
 * configuration and data, based on the login type, whether an offline database exists, and a
 * remembered or freshly asked user answer. It then finishes the login by starting GPS and the
 * script engine, loading field formats, creating icons, initializing the barcode scanner and
 * restoring saved pages. A LoginModeChangedException during a login makes Login recompute the
 * connection mode and goal from the new config and call itself again. SynchDown copies the backup
 * database into a second database and replays change logs into it under the live database lock
 * until no changes remain, then makes it the live database. Cancel sets the shared _Cancellation,
 * which SynchDown checks between its steps.
 */
using AldeLin.Barcode;
using AldeLin.Calendar;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using AldeLin.List;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Login;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Pages;
using AldeLin.Resources.Strings;
using AldeLin.State;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using AldeLin.WebService;
using AldeLin.WebService.Caller;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AldeLin
{
    /// <summary>
    /// ConfigurationDownloader downloads the configuration and the data needed for login
    /// </summary>
    public partial class ConfigurationDownloader : ICancelable
    {
        //=====================================
        #region Private Member Variables
        private const string IMG_PNG_ONLY = "PNG_Only";
        /// <summary>
        /// UI used for progress text, yes/no questions and errors; InitializeBarcoding also runs
        /// scanner setup through its InvokeFinished callback.
        /// </summary>
        private IProgressView _ProgressView;
        private LoginConfiguration _LoginConfiguration;
        /// <summary>
        /// Guards only the NotActiveLiveDbManager property, so a thread reading it sees a whole
        /// reference while SynchDown replaces it.
        /// </summary>
        private object _DbManagerLock = new object();
        /// <summary>
        /// Database being built by SynchDown before it becomes live; access it through the property
        /// so the lock is taken.
        /// </summary>
        private IDatabaseManager _NotActiveLiveDbManager;
        /// <summary>
        /// Read by SynchDown for SaveConfiguration and the query id, so it must be set before
        /// SynchDown runs.
        /// </summary>
        private Config _Config;
        private SchemaHandler _SchemaHandler;
        private IFileHelper _FileHelper;
        /// <summary>
        /// Shared by Cancel and every Check in SynchDown, and also handed to the offline file
        /// download, so one Cancel call reaches all of these.
        /// </summary>
        private BackgroundSyncCancellation _Cancellation = new BackgroundSyncCancellation();
        /// <summary>
        /// Reads and stores which database type is the active live one for this login
        /// configuration.
        /// </summary>
        private DatabaseManagerUtils _DatabaseManagerUtils;
        private static string[] _AppImageNames;
        #endregion

        //=====================================
        #region Public Properties

        public IDatabaseManager NotActiveLiveDbManager
        {
            // The getter and setter both lock, because SynchDown assigns the property twice while
            // other code may read it.
            get
            {
                lock (_DbManagerLock)
                {
                    return _NotActiveLiveDbManager;
                }
            }
            // Only this class assigns the manager; SynchDown uses the setter for both its copy
            // step and its replay step.
            private set
            {
                lock (_DbManagerLock)
                {
                    _NotActiveLiveDbManager = value;
                }
            }
        }
        #endregion

        //=====================================
        #region Private Consts
        private const int GRACE_PERIOD_DAYS = 14;
        private const int LICENSE_CHECK_INTERVAL_MONTH = 1;
        #endregion

        //=====================================
        #region Constructor
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="progressView">Reference to UIElement</param>
        /// <param name="loginConfiguration">Login configuration</param>
        public ConfigurationDownloader(IProgressView progressView, LoginConfiguration loginConfiguration)
        {
            _ProgressView = progressView;
            _LoginConfiguration = loginConfiguration;
            // The schema handler, file helper and database utilities are all bound to the same
            // login configuration as the downloader.
            _SchemaHandler = new SchemaHandler(_LoginConfiguration);
            _FileHelper = MNPlatform.Inst.CreateFileHelper(loginConfiguration);
            _DatabaseManagerUtils = new DatabaseManagerUtils(loginConfiguration);
        }

        #endregion
        /// <summary>
        /// Convenience overload for callers that need neither push-notification nor calendar data
        /// and discard the connection-mode and cancel outputs.
        /// </summary>
        public LoginAndDownloadResult Login(LoginInfo loginInfo)
        {
            CurrentConnectionMode newConnectionMode; bool isCancelledByUser;
            return Login(loginInfo, null, null, out newConnectionMode, out isCancelledByUser);
        }

        /// <summary>
        /// Public entry point that passes no InitConfigResult; only the internal retry after a
        /// login-mode change supplies one.
        /// </summary>
        public LoginAndDownloadResult Login(LoginInfo loginInfo, string pushNotificationFieldControl, CalendarCardOpenInfo calendarOpen, out CurrentConnectionMode newConnectionMode, out bool isCancelledByUser)
        {
            return Login(loginInfo, null, pushNotificationFieldControl, calendarOpen, out newConnectionMode, out isCancelledByUser);
        }

        /// <summary>
        /// newConnectionMode starts as the caller's current mode and is overwritten only after
        /// FinishLogin succeeds or by the recursive retry. isCancelledByUser is true when the user
        /// declined a required download or Download returned no configuration.
        /// </summary>
        private LoginAndDownloadResult Login(LoginInfo loginInfo, InitConfigResult configResult, string pushNotificationFieldControl, CalendarCardOpenInfo calendarOpen, out CurrentConnectionMode newConnectionMode, out bool isCancelledByUser)
        {
            Trace.LogInfo("[::] ConfigurationDownloader::Login: called, goal = " + loginInfo.Goal + ", connection mode = " + loginInfo.ConnectionMode + ", current connection mode = " + loginInfo.CurrentConnMode);
            _ProgressView.ProgressMessage = Strings.LOGIN_AUTHENTICATION;
            // Background refreshes leave the server call type alone; for all other goals the Set
            // here is paired with the Remove in the outer finally.
            bool isBgSyncLogin = loginInfo.Goal == LoginGoal.RefreshOfflineBackground || loginInfo.Goal == LoginGoal.RefreshOnlineBackground;
            if (!isBgSyncLogin)
                ServerCallTypeContainer.Inst.Set(ServerCallType.Normal);

            bool syncedDown = false;
            bool isLoginModeChangedDuringLogin = false;
            isCancelledByUser = false;
            newConnectionMode = loginInfo.CurrentConnMode;
            PageActionProcessingResult result = null;
            Configuration configuration = null;
            InitConfigResult newConfigResult = null;
            Dictionary<Page, UnreadCountResult> unreadCountResultsByPage = null;

            try
            {
                // Temp directories are emptied only for foreground runs, so a background sync does
                // not remove files a foreground session may be using.
                if (!loginInfo.IsBgSync)
                {
                    var tempDirectories = _FileHelper.GetTempDirectories();
                    foreach (var directory in tempDirectories)
                    {
                        MNPlatform.Inst.SystemFileHelper.DeleteAllFiles(directory, true);
                    }
                }

                if (loginInfo.IsLogin)
                {
                    // On a real login, remembered answers for online-call prompts are forgotten,
                    // so those questions are asked again in the new session.
                    DontAskOrRememberHelper.ClearPreferences(DontAskOrRememberHelper.IdPrefix.OnlineCall);
                }

                // loginSuccessful goes false only when the user declines or no configuration comes
                // back; loginCompleted goes true only after FinishLogin. The inner finally reads
                // both.
                bool loginSuccessful = true;
                bool loginCompleted = false;
                try
                {
                    if (loginInfo.Type != LoginType.GoOnlineOrLoginOnline)
                    {
                        // Every login type except GoOnlineOrLoginOnline goes through this offline
                        // branch, which first asks whether an offline database already exists.
                        var hasOfflineDatabase = HasOfflineDatabase(SessionManager.Instance.BackupDatabaseManager, _LoginConfiguration);
                        Trace.LogInfo("ConfigurationDownloader::Login: hasOfflineDatabase = " + hasOfflineDatabase);

                        if (hasOfflineDatabase)
                        {
                            if (loginInfo.ForceOffline)
                            {
                                // ForceOffline skips any question and uses the same false-flag
                                // Download call as a user who answers no.
                                configuration = Download(loginInfo, false, configResult, out syncedDown, out unreadCountResultsByPage);
                            }
                            else
                            {
                                // The remember callback persists the answer only when the checkbox
                                // is ticked, so the next login takes the stored-answer branch
                                // instead of asking again.
                                var rememberId = DontAskOrRememberHelper.Id.SyncAtOffline;
                                Action<bool, bool> okActionRememberOption = delegate (bool ok, bool isChecked)
                                {
                                    if (isChecked)
                                    {
                                        DontAskOrRememberHelper.SaveSetting(rememberId, ok);
                                    }
                                };
                                var oldAnswer = DontAskOrRememberHelper.LoadSetting(rememberId);

                                // A stored YES, a refresh, an automatic online/offline login or an
                                // offline-to-offline mode change all download without the flag and
                                // without asking.
                                if (oldAnswer == AnswerStored.YES || loginInfo.Type == LoginType.Refresh || loginInfo.IsAutoOnlineOffline || loginInfo.IsLoginModeChangedFromOfflineToOffline)
                                {
                                    configuration = Download(loginInfo, configResult, out syncedDown, out unreadCountResultsByPage);
                                }
                                else if (oldAnswer == AnswerStored.ASK)
                                {
                                    // With the answer still ASK, a yes selects the same Download
                                    // call as a stored YES; a no selects the false-flag call.
                                    if (_ProgressView.ShowQuestionWithCheckbox(Strings.OFFLINE_DOWNLOAD_DATA_MESSAGE_TITLE, Strings.OFFLINE_DOWNLOAD_DATA_REFRESH, Strings.QUESTION_DIALOG_REMEMBER, okActionRememberOption))
                                    {
                                        configuration = Download(loginInfo, configResult, out syncedDown, out unreadCountResultsByPage);
                                    }
                                    else
                                    {
                                        configuration = Download(loginInfo, false, configResult, out syncedDown, out unreadCountResultsByPage);
                                    }
                                }
                                else
                                {
                                    // Any other stored answer is treated like a no.
                                    configuration = Download(loginInfo, false, configResult, out syncedDown, out unreadCountResultsByPage);
                                }
                            }
                        }
                        else if (loginInfo.Type == LoginType.Refresh || _ProgressView.ShowYesNoQuestion(Strings.OFFLINE_DOWNLOAD_DATA_MESSAGE_TITLE, Strings.OFFLINE_DOWNLOAD_DATA_REQUIRED))
                        {
                            // With no offline database, a refresh proceeds directly; any other
                            // type needs the user's consent, and then downloads with true.
                            configuration = Download(loginInfo, true, configResult, out syncedDown, out unreadCountResultsByPage);
                        }
                        else
                        {
                            // Declining returns an empty result; the inner finally then reports
                            // isCancelledByUser as true and starts no sync.
                            loginSuccessful = false;
                            return new LoginAndDownloadResult();
                        }
                    }
                    else
                    {
                        try
                        {
                            // Online path: the download with true runs first, and the catch below
                            // decides whether an offline fallback applies.
                            configuration = Download(loginInfo, true, configResult, out syncedDown, out unreadCountResultsByPage);
                        }
                        catch (Exception ex)
                        {
                            // The fallback applies only to a LoginOnline goal with an offline
                            // database present, and never to a login-mode change. The method still
                            // leaves through an exception either way: ConfigLoadedException with
                            // Offline mode when the general setting is OnlineOffline, otherwise
                            // the original exception.
                            if (HasOfflineDatabase(SessionManager.Instance.BackupDatabaseManager, _LoginConfiguration) && loginInfo.Goal == LoginGoal.LoginOnline && !(ex is LoginModeChangedException))
                            {
                                configuration = LoadCache(loginInfo);
                                if (SessionManager.Instance.GeneralSetting.ConnectionMode == ConnectionMode.OnlineOffline)
                                {
                                    configuration = Download(new LoginInfo(LoginGoal.LoginOffline, CurrentConnectionMode.Offline, ConnectionMode.OnlineOffline), false, configResult, out syncedDown, out unreadCountResultsByPage);
                                    throw new ConfigLoadedException(ex, CurrentConnectionMode.Offline);
                                }
                            }

                            throw;
                        }

                        // A null configuration from the online download ends the login as not
                        // successful, which the caller sees as a cancel.
                        if (configuration == null)
                        {
                            loginSuccessful = false;
                            return new LoginAndDownloadResult();
                        }
                    }

                    // FinishLogin runs only once a configuration exists; any exception it throws
                    // skips loginCompleted, so no sync is started.
                    result = FinishLogin(loginInfo, pushNotificationFieldControl, configuration, _ProgressView, _LoginConfiguration, _FileHelper, calendarOpen);
                    newConnectionMode = loginInfo.CurrentConnMode;
                    loginCompleted = true;
                }
                catch (LoginModeChangedException ex)
                {
                    // A mode change outside a login (refresh, go online or offline) is passed on
                    // to the caller; only during a login is it turned into a retry below.
                    if (!loginInfo.IsLogin)
                    {
                        throw;
                    }

                    isLoginModeChangedDuringLogin = true;
                    // The new InitConfigResult carried by the exception feeds the mode calculation
                    // and the retry.
                    newConfigResult = ex.InitConfigResult;
                }
                finally
                {
                    if (isLoginModeChangedDuringLogin == true)
                    {
                        // A mode change is not a user cancel; the retry later overwrites this flag
                        // anyway.
                        isCancelledByUser = false;
                    }
                    else
                    {
                        // A sync is started after an offline login that actually synced down, or
                        // after GoOffline, and only when the login finished.
                        if (loginSuccessful && loginCompleted && ((loginInfo.Goal == LoginGoal.LoginOffline && syncedDown) || loginInfo.Goal == LoginGoal.GoOffline))
                        {
                            SessionManager.Instance.LogoutHandler.StartSync();
                        }

                        // Any other exception leaves loginSuccessful true, so it is not reported
                        // as a cancel.
                        isCancelledByUser = !loginSuccessful;
                    }
                }
            }
            finally
            {
                try
                {
                    // Icons are rebuilt from the session's current pages even after a failure;
                    // after a mode change this is skipped because the recursive call's own finally
                    // does it.
                    if (!isLoginModeChangedDuringLogin)
                    {
                        IconFactory.Instance.CreateIcons(SessionManager.Instance != null && SessionManager.Instance.Configuration != null ? SessionManager.Instance.Configuration.Pages : null, _FileHelper);
                    }
                }
                catch (Exception ex)
                {
                    // Icon errors are logged, not thrown, so they cannot replace an exception
                    // already leaving the method.
                    Trace.LogError(ex);
                }

                if (!isBgSyncLogin)
                {
                    ServerCallTypeContainer.Inst.Remove();
                }
            }

            if (isLoginModeChangedDuringLogin && loginInfo.IsLogin)
            {
                // Example: new config OnlineOffline with goal LoginOffline gives Offline, and with
                // goal LoginOnline gives Online. Any other ConnectionMode is cast, which maps by
                // numeric value.
                var newConnMode = newConfigResult.Config.GeneralSettings.ConnectionMode == ConnectionMode.OnlineOffline ?
                                                            (loginInfo.Goal == LoginGoal.LoginOffline ? CurrentConnectionMode.Offline : CurrentConnectionMode.Online) :
                                                            (CurrentConnectionMode)newConfigResult.Config.GeneralSettings.ConnectionMode;
                var newLoginGoal = CalculateLoginGoal(loginInfo, newConnMode);

                // The retry passes the new config result down to Download and keeps the caller's
                // previous current mode as the fourth LoginInfo argument. Its outputs become this
                // call's outputs.
                var newResult = Login(new LoginInfo(
                                                    newLoginGoal,
                                                    newConnMode,
                                                    newConfigResult.Config.GeneralSettings.ConnectionMode,
                                                    loginInfo.CurrentConnMode),
                                        newConfigResult, pushNotificationFieldControl, calendarOpen, out newConnectionMode, out isCancelledByUser);
                return newResult;
            }

            return new LoginAndDownloadResult
            {
                Configuration = configuration,
                ProcessingResult = result,
                UnreadCountResultsByPage = unreadCountResultsByPage
            };
        }

        /// <summary>
        /// Also public and static, so it can finish a login without a downloader instance; all its
        /// state comes from the arguments and SessionManager. It returns null unless the goal is a
        /// login.
        /// </summary>
        public static PageActionProcessingResult FinishLogin(LoginInfo loginInfo, string pushNotificationFieldControl,
            Configuration configuration, IProgressView progressView, LoginConfiguration loginConfiguration, IFileHelper fileHelper,
            CalendarCardOpenInfo calendarOpen)
        {
            Trace.LogInfo("ConfigurationDownloader::FinishLogin: called");

            // Refreshes skip GPS and file cleanup. GPS also does not start for plain GoOnline or
            // GoOffline switches.
            if (loginInfo.Type != LoginType.Refresh)
            {
                if (MNPlatform.Inst.PlatformBehavior.IsGPSSupported && loginInfo.Goal != LoginGoal.GoOnline && loginInfo.Goal != LoginGoal.GoOffline)
                {
                    SessionManager.Instance.GPSTrackingManager.Start(false);
                }

                if (loginInfo.IsLogin)
                {
                    // Only at login are offline-created files whose upload has ended, or whose
                    // change log entry is gone, removed.
                    DeleteOfflineCreatedNotCacheableFiles(fileHelper);
                }
            }

            // The JavaScript engine is set up only for offline-branch login types, on platforms
            // that support it, with a configuration, and not during background sync.
            if (
                loginInfo.Type != LoginType.GoOnlineOrLoginOnline &&
                MNPlatform.Inst.PlatformBehavior.IsJSSupported && configuration != null
                && !loginInfo.IsBgSync
                )
            {
                SessionManager.Instance.JavaScriptExecutor.InitEngine(
                configuration.Pages,
                loginInfo.CurrentConnMode, loginInfo.IsLogin
                );
            }

            if (!loginInfo.IsBgSync)
            {
                // These are static fields, so the per-login formats, server time zone and decimal
                // separator apply to all field values after a foreground login.
                DateTimeFieldValue.UP_FILTER_FORMAT = SessionManager.Instance.SettingsByLogin.LoadSetting("UpDateTimeFormat");
                DateTimeFieldValue.TIME_ZONE = SessionManager.Instance.SettingsByLogin.LoadSetting("ServerTimeZone");
                DateFieldValue.UP_FILTER_FORMAT = SessionManager.Instance.SettingsByLogin.LoadSetting("UpDateFormat");
                DecimalFieldValue.UP_FILTER_SEPARATOR = SessionManager.Instance.SettingsByLogin.LoadSetting("UpDecimalSeparator");
            }
            ThemeManager.Instance.InitConfigStyle(loginConfiguration.ConfigurationName);
            // Uses the session's file helper rather than the fileHelper argument.
            IconFactory.Instance.CreateIcons(configuration.Pages, SessionManager.Instance.FileHelper);

            PageActionProcessingResult totalResult = null;
            if (loginInfo.IsLogin)
            {
                // Barcode setup blocks until any scanner messages are dismissed, so page restore
                // starts only after that.
                InitializeBarcoding(progressView);

                totalResult = RestoreSavedPages(loginInfo, pushNotificationFieldControl, configuration, progressView, loginConfiguration, calendarOpen);
            }

            return totalResult;
        }

        /// <summary>
        /// A saved app state is reused only when its login configuration, connection mode and query
        /// id all match the current login. Otherwise pages are restored from a null state.
        /// </summary>
        private static PageActionProcessingResult RestoreSavedPages(LoginInfo loginInfo, string pushNotificationFieldControl,
            Configuration configuration, IProgressView progressView, LoginConfiguration loginConfiguration, CalendarCardOpenInfo calendarOpen)
        {
            Trace.LogInfo("ConfigurationDownloader::RestoreSavedPages: called");

            AppState appState = null;
            if (StateRestoreHelper.Instance == null)
            {
                // The helper is created on demand, with false, when no instance exists yet.
                StateRestoreHelper.Create(false);
            }
            // The error callback shows load errors in the progress view; a false return leaves
            // appState null.
            if (StateRestoreHelper.Instance.LoadAndDeleteAppState(error => progressView.Show(Strings.ERROR_TITLE, error)))
            {
                if (StateRestoreHelper.Instance.AppState.Session.LoginConfiguration.Equals(loginConfiguration))
                {
                    // The query id must match the one stored in the backup database, so a state
                    // saved against a different query is discarded.
                    if (StateRestoreHelper.Instance.AppState.Session.CurrentConnectionMode == loginInfo.CurrentConnMode &&
                        StateRestoreHelper.Instance.AppState.Session.QueryId == SessionManager.Instance.BackupDatabaseManager.LoadSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID))
                    {
                        appState = StateRestoreHelper.Instance.AppState;
                    }
                    else
                    {
                        // A mismatch in mode or query id deletes the saved state. A state saved
                        // for another login configuration is skipped without this explicit delete.
                        StateRestoreHelper.Instance.DeleteSavedAppState();
                    }
                }
            }

            // Restore uses a no-op focus callback, an empty controller list and an empty callback;
            // only the result listener is read afterwards.
            FocusManager focusManager = new FocusManager(null, focusInfosByPage =>
            {
                // Handling focus is not needed
            });
            PageActionResultListener resultListener = new PageActionResultListener();
            PageActionStarter starter = new PageActionStarter(new List<ViewModelController.PageControllerBase>(), resultListener, focusManager,
                    progressView, () => { });
            // The RFID flag comes from per-login settings; appState may be null here.
            starter.RestorePages(appState, true, configuration, loginInfo.CurrentConnMode,
                pushNotificationFieldControl, SessionManager.Instance.SettingsByLogin.LoadSettingBool("SettingRFIDEnabled"), false, null, calendarOpen);
            return resultListener.Res;
        }

        public static void InitializeBarcoding(IProgressView progressView)
        {
            // Blocks the calling thread until scanner setup finishes and the last shown message is
            // dismissed; errors are collected and shown only after the wait.
            ManualResetEvent readyEvent = new ManualResetEvent(false);
            Exception exBarcode = null;
            // Counts messages opened during setup. Only a dismissal whose number still equals the
            // count releases the wait. Example: two warnings give count 2; closing the first (1)
            // does nothing, closing the second (2) sets the event.
            int msgBoxCount = 0;

            // Setup runs inside the progress view's callback while this thread waits on readyEvent
            // below.
            progressView.InvokeFinished(p =>
            {
                try
                {
                    BarcodeHelper.InitializeScanner((text, finished) =>
                    {
                        int msgBoxCountlLoc = ++msgBoxCount;
                        MNPlatform.Inst.MessageBoxHelper.ShowWarning(text, () =>
                        {
                            try
                            {
                                // An error from the scanner's continuation is logged and kept, so
                                // it is shown after the wait instead of being lost in the
                                // callback.
                                ActionHelper.Call(finished);
                            }
                            catch (Exception ex)
                            {
                                Trace.LogError(ex);
                                exBarcode = ex;
                            }

                            // A message opened later raises msgBoxCount, so this older dismissal
                            // no longer matches and does not release the wait.
                            if (msgBoxCount == msgBoxCountlLoc)
                            {
                                readyEvent.Set();
                            }
                        });
                    }, (error, finished) =>
                    {
                        int msgBoxCountlLoc = ++msgBoxCount;
                        ErrorHelper.ShowError(error, () =>
                        {
                            try
                            {
                                ActionHelper.Call(finished);
                            }
                            catch (Exception ex)
                            {
                                Trace.LogError(ex);
                                exBarcode = ex;
                            }

                            if (msgBoxCount == msgBoxCountlLoc)
                            {
                                readyEvent.Set();
                            }
                        });
                    }, () => readyEvent.Set());

                    // If setup opened no message synchronously, nothing would set the event, so it
                    // is set here.
                    if (msgBoxCount == 0)
                    {
                        readyEvent.Set();
                    }
                }
                catch (Exception ex)
                {
                    // Setup failures release the wait and are reported after it.
                    Trace.LogError(ex);
                    exBarcode = ex;
                    readyEvent.Set();
                }
            }, null);

            // Waits with no timeout; it returns only when a success, dismissal or failure path
            // sets the event.
            readyEvent.WaitOne();

            // The session can be torn down while waiting for a dialog, so continuing would use a
            // disposed session.
            if (SessionManager.Instance == null)
            {
                throw new Exception("App has already been killed");
            }
            if (exBarcode != null)
            {
                progressView.ShowError(exBarcode, null);
            }
        }

        /// <summary>
        /// Maps the login type and target mode to a goal. Login gives LoginX, Refresh gives
        /// RefreshX or RefreshXBackground depending on IsBgSync, and anything else gives GoX. Any
        /// mode other than Online counts as offline.
        /// </summary>
        private static LoginGoal CalculateLoginGoal(LoginInfo loginInfo, CurrentConnectionMode currentConnMode)
        {
            if (currentConnMode == CurrentConnectionMode.Online)
            {
                if (loginInfo.IsLogin)
                {
                    return LoginGoal.LoginOnline;
                }
                else if (loginInfo.Type == LoginType.Refresh)
                {
                    if (loginInfo.IsBgSync) {
                        return LoginGoal.RefreshOnlineBackground;
                    }
                    else
                    {
                        return LoginGoal.RefreshOnline;
                    }
                }
                else
                {
                    return LoginGoal.GoOnline;
                }
            }
            else
            {
                if (loginInfo.IsLogin)
                {
                    return LoginGoal.LoginOffline;
                }
                else if (loginInfo.Type == LoginType.Refresh)
                {
                    if (loginInfo.IsBgSync) {
                        return LoginGoal.RefreshOfflineBackground;
                    }
                    else
                    {
                        return LoginGoal.RefreshOffline;
                    }
                }
                else
                {
                    return LoginGoal.GoOffline;
                }
            }
        }

        /// <summary>
        /// Deletes the offline files of a change log id when its item no longer exists, or when it
        /// is a blob upload that was synchronized or dismissed. Other items keep their files.
        /// </summary>
        private static void DeleteOfflineCreatedNotCacheableFiles(IFileHelper fileHelper)
        {
            foreach (var offlineFileChangeLogId in SessionManager.Instance.CacheableFileDownloader.GetOfflineFileChangeLogIds())
            {
                var changeLogItem = SessionManager.Instance.DatabaseManager.GetChangeLogItem(offlineFileChangeLogId, false);
                if (changeLogItem == null || (changeLogItem.Type == CLType.BlobUpload && (changeLogItem.IsStatusSynchronized || changeLogItem.IsStatusDismissed)))
                {
                    SessionManager.Instance.CacheableFileDownloader.DeleteOfflineFiles(offlineFileChangeLogId);
                }
            }
        }

        /// <summary>
        /// Only sets the flag; work stops at SynchDown's next Check, or inside the offline file
        /// download that was given the same object.
        /// </summary>
        public void Cancel()
        {
            Trace.LogInfo("ConfigurationDownloader::Cancel: called");

            _Cancellation.Cancel();
        }

        /// <summary>
        /// Builds a second database from the backup and replays pending live changes into it until
        /// none remain, then switches the live manager to it. Returns unread counts for offline
        /// main lists.
        /// </summary>
        private Dictionary<Page, UnreadCountResult> SynchDown(bool isOffline, bool isBgSync, CurrentConnectionMode currentConnectionMode, Configuration configuration)
        {
            Trace.LogInfo("ConfigurationDownloader::SynchDown: called");

            _Cancellation.Check();

            // In offline mode, the configuration is saved before the pages that are stored against
            // it.
            if (isOffline)
            {
                SaveConfiguration(_Config, false, null, isBgSync);
                Trace.LogInfo("ConfigurationDownloader::SynchDown: config saved");
            }

            _Cancellation.Check();

            DatabaseType dbType;
            // dbType names the database built here; after the switch it is recorded as the active
            // live type.
            _DatabaseManagerUtils.GetActiveLiveDbType(out dbType);
            // Resets the replay timestamp in the backup, which is then copied into the new
            // database.
            SessionManager.Instance.BackupDatabaseManager.SaveSetting("ChangeLogLastReplayTime", 0);
            // The returned offline pages are kept for the unread count step at the end.
            var offlinePages = SaveOfflineAndCacheablePages(!isOffline, _Config.ConfigInfo.QueryID, _Config, SessionManager.Instance.BackupDatabaseManager, configuration.Pages);

            _Cancellation.Check();

            Trace.LogInfo("ConfigurationDownloader::SynchDown: offline pages downloaded");

            // Assigning through the property lets other threads see the manager during the copy.
            // The using block disposes it once the backup has been copied.
            using (NotActiveLiveDbManager = MNPlatform.Inst.CreateDatabaseManager(dbType, _LoginConfiguration))
            {
                SessionManager.Instance.BackupDatabaseManager.CopyTo(NotActiveLiveDbManager);
                Trace.LogInfo("ConfigurationDownloader::SynchDown: backup db copied to not active live");
            }

            _Cancellation.Check();

            if (isOffline)
            {
                // Offline files are downloaded into the backup only in offline mode, and the
                // download can be cancelled through the shared object.
                SessionManager.Instance.CacheableFileDownloader.DownloadOfflineFiles(_ProgressView, configuration.Pages, _Cancellation,
                    SessionManager.Instance.BackupDatabaseManager);
                Trace.LogInfo("ConfigurationDownloader::SynchDown: offline files downloaded");
            }

            _Cancellation.Check();

            _ProgressView.ProgressMessage = Strings.PLEASE_WAIT;
            // Reopens the copied database for replay; this instance stays open and becomes the
            // live one on success.
            NotActiveLiveDbManager = MNPlatform.Inst.CreateDatabaseManager(dbType, _LoginConfiguration);
            bool lockObtainedForReplaying = false;
            Dictionary<Page, UnreadCountResult> pagesWithUnreadRecordCount;
            try
            {
                try
                {
                    _Cancellation.Check();

                    bool hadChanges;
                    bool hadChangedFlowFilterChanges;
                    bool hadChangedUserKeySelectionChanges;

                    List<UnifiedCardId> replayableChangeLogsCardIds = new List<UnifiedCardId>();
                    List<ChangeLogItem> cacheableOfflineUploadItems = new List<ChangeLogItem>();

                    var isFirstReplayLoop = true;
                    var firstCopyFlowFilters = true;
                    var firstCopyUserKeySelections = true;
                    // Replays change logs until none are found, then copies flow filters, then
                    // user key selections. Any change restarts the loop, so it ends only when all
                    // three report none.
                    do
                    {
                        hadChanges = false;
                        hadChangedFlowFilterChanges = false;
                        hadChangedUserKeySelectionChanges = false;

                        // Later passes first wait about one second (4 × 250 ms) and check for
                        // cancel after each quarter, so a cancel is noticed quickly.
                        if (!isFirstReplayLoop)
                        {
                            // Sleep for 1 sec with a few cancellation checks
                            for (int i = 0; i < 4; i++)
                            {
                                MNPlatform.Inst.Sleep(250);
                                _Cancellation.Check();
                            }
                        }

                        // The live lock is taken before replaying. The replay and copy helpers
                        // receive the flag by ref and may release it, in which case the next pass
                        // takes it again.
                        if (!lockObtainedForReplaying)
                        {
                            SessionManager.Instance.DatabaseManager.AcquireLock(true);
                            lockObtainedForReplaying = true;
                            Trace.LogInfo("ConfigurationDownloader::SynchDown: locked for replaying");
                        }

                        // The card id and upload lists persist across passes, so later replays add
                        // to what earlier ones collected.
                        hadChanges = ReplayChangeLogs(NotActiveLiveDbManager, isFirstReplayLoop,
                            replayableChangeLogsCardIds, cacheableOfflineUploadItems, ref lockObtainedForReplaying);
                        isFirstReplayLoop = false;
                        Trace.LogInfo("ConfigurationDownloader::SynchDown: ReplayChangeLogs finished " + hadChanges.ToString());

                        if (!hadChanges)
                        {
                            //User filters and flow filters copy start
                            hadChangedFlowFilterChanges = CopyChangedFlowFilters(NotActiveLiveDbManager, firstCopyFlowFilters, ref lockObtainedForReplaying);
                            firstCopyFlowFilters = false;
                            Trace.LogInfo("ConfigurationDownloader::SynchDown: CopyChangedFlowFilters finished " + hadChangedFlowFilterChanges.ToString());
                            if (!hadChangedFlowFilterChanges)
                            {
                                hadChangedUserKeySelectionChanges = CopyChangedUserKeySelections(NotActiveLiveDbManager, firstCopyUserKeySelections, ref lockObtainedForReplaying);
                                firstCopyUserKeySelections = false;
                                Trace.LogInfo("ConfigurationDownloader::SynchDown: CopyChangedUserKeySelections finished " + hadChangedUserKeySelectionChanges.ToString());
                            }
                        }
                    }
                    while (hadChanges || hadChangedFlowFilterChanges || hadChangedUserKeySelectionChanges);

                    // The last background sync error is carried over from the live database so it
                    // survives the switch.
                    NotActiveLiveDbManager.SaveSetting("BGSyncLastError",
                                                        SessionManager.Instance.DatabaseManager.LoadSetting("BGSyncLastError"));
                    NotActiveLiveDbManager.SaveSetting("BGSyncLastErrorType",
                                                        SessionManager.Instance.DatabaseManager.LoadSetting("BGSyncLastErrorType"));
                }
                catch (Exception exc)
                {
                    Trace.LogError(exc);
                    // Only on failure before the switch is the new manager disposed here; after
                    // the switch the live manager uses it.
                    NotActiveLiveDbManager.Dispose();
                    throw;
                }

                // The switch happens while the lock is still held, and the type is stored only
                // after the switch.
                SessionManager.Instance.DatabaseManager.ChangeDbType(NotActiveLiveDbManager);
                _DatabaseManagerUtils.SetActiveLiveDbType(dbType);

                if (isOffline)
                {
                    // Records that offline data is present in the backup.
                    SessionManager.Instance.BackupDatabaseManager.SaveSetting("SETTINGS_OFFLINE_DATA_DOWNLOADED", true);
                }

                pagesWithUnreadRecordCount = SessionManager.Instance.UnreadTrackingManager.
                    CalculateAndStoreUnreadCountForOfflineMainLists(offlinePages, configuration, currentConnectionMode);

                Trace.LogInfo("ConfigurationDownloader::SynchDown: db type changed to not active live: " + dbType.ToString());
            }
            finally
            {
                // The finally releases the lock whenever the flag shows it is held, including
                // after a cancel or error.
                if (lockObtainedForReplaying)
                {
                    SessionManager.Instance.DatabaseManager.ReleaseLock(true);
                    Trace.LogInfo("ConfigurationDownloader::SynchDown: unlocked for replaying");
                }
            }

            return pagesWithUnreadRecordCount;
        }

        /// <summary>
        /// Runs once per backup database, guarded by the LastCardIdsMerged setting. For each table
        /// in the live database it keeps the larger last card id. Example: live 10 and backup 12
        /// give 12; live 15 and backup 12 give 15. Tables found only in the backup are not in the
        /// dictionary passed to ResetLastCardIds.
        /// </summary>
        private static void MergeLastCardIdsToBackupDb()
        {
            if (SessionManager.Instance.BackupDatabaseManager.LoadSettingBool("LastCardIdsMerged"))
            {
                return;
            }

            SessionManager.Instance.BackupDatabaseManager.RunInTransaction(delegate
            {
                IDictionary<string, OfflineCardId> liveLastIdDict = SessionManager.Instance.DatabaseManager.GetLastCardIds();
                IDictionary<string, OfflineCardId> backupLastIdDict = SessionManager.Instance.BackupDatabaseManager.GetLastCardIds();
                Dictionary<string, OfflineCardId> newLastIdDict = new Dictionary<string, OfflineCardId>();

                foreach (String tableName in liveLastIdDict.Keys)
                {
                    // A table missing from the backup takes the live value.
                    if (backupLastIdDict.ContainsKey(tableName) && backupLastIdDict[tableName].Value > liveLastIdDict[tableName].Value)
                    {
                        Trace.LogInfo("SynchDown: last card id used from backup - {0} - {1}", tableName, backupLastIdDict[tableName].ToString());
                        newLastIdDict[tableName] = backupLastIdDict[tableName];
                    }
                    else
                    {
                        newLastIdDict[tableName] = liveLastIdDict[tableName];
                    }
                }

                SessionManager.Instance.BackupDatabaseManager.ResetLastCardIds(newLastIdDict);
                Trace.LogInfo("SynchDown: last card ids copied to backup");
            });

            // The done flag is written after the transaction completes, so if the merge throws, it
            // runs again next time.
            SessionManager.Instance.BackupDatabaseManager.SaveSetting("LastCardIdsMerged", true);
        }
    }
}
