/*
 * Runs the login screen: it chooses and themes the login configuration, starts the login, and
 * either opens the home pages or handles the failure. The constructor sets up the title bar,
 * registers callbacks with the view, and applies the stored configuration. A login request goes
 * from StartLogin, which picks the starting connection mode and passes through the lock screen or
 * an O365 token fetch, to StartLoginAction, which runs Login on a background worker and hands the
 * outcome to OnLoginFinished. OnLoaded can skip the form entirely by restoring saved app state
 * after a lock check. _LoginConfiguration is the shared current configuration that most methods
 * read and several replace, while _IsLoginActived marks a login in progress. Calendar links and
 * activated files also come in here, selecting a configuration before login or opening the
 * configuration list dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AldeLin.Calendar;
using AldeLin.Controls;
using AldeLin.Database;
using AldeLin.Lock;
using AldeLin.Model.Configuration;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.State;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.Utils.Modal;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using AldeLin.WebService;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;
using AldeLin.Resources.Strings;

namespace AldeLin.Login
{
    /// <summary>
    /// The login flow works like following:
    ///
    /// In case of explicit login:
    /// StartLogin -> Login -> OnLoginFinished -> ShowHomeForm -> OnLoggedOut
    ///
    /// In case of restore login:
    /// SuppendHandler.Restart -> StateRestoreHelper.Restore -> ShowHomeForm -> OnLoggedOut
    ///
    /// In case of successful login, ConfigurationDownloader.ProcessConfiguration gets called last, this works as a restore last, it marks as if it were a restore login process
    /// BackgroundSynchronizer gets also initialized at the end of ConfigurationDownloader.ProcessConfiguration
    /// </summary>
    public partial class LoginController: ControllerBase
    {
        /// <summary>
        /// Result of CheckCalendarOpenInfo: Ok means exactly one link entry whose page exists and
        /// is valid for the saved connection mode, MoreFound means several entries matched, and
        /// Error covers no entries, a configuration never logged in, or a missing or invalid page.
        /// </summary>
        private enum CalendarOpenCheckResult
        {
            Ok, MoreFound, Error
        }

        /// <summary>
        /// The same view that is passed to the base constructor; used for progress, the login
        /// fields, title bar updates and as the owner of background work.
        /// </summary>
        private ILoginView _View;
        /// <summary>
        /// Configuration the screen is built around. InitLoginConfiguration, OnLoginConfigsClosed,
        /// Login and a failed lock replace it. Code that changes fields for display or for one
        /// login attempt first makes a copy with the copy constructor, so the stored instance is
        /// not changed by those edits.
        /// </summary>
        private LoginConfiguration _LoginConfiguration;
        /// <summary>
        /// Controller of the open configuration list dialog, or null when none is open.
        /// OnShowLoginConfigsClicked reuses it, and OnLoginConfigsClosed and
        /// ClearLoginListController set it back to null.
        /// </summary>
        private LoginConfigurationListController _LoginListController;
        /// <summary>
        /// Navigation target handed to MNPlatform.Inst.Navigate whenever the home pages are shown,
        /// both after login and after a restore.
        /// </summary>
        private object _Frame;
        /// <summary>
        /// Has a value only when the three-argument constructor was used; StartLogin then ignores
        /// the saved connection mode settings and forces this mode.
        /// </summary>
        private CurrentConnectionMode? _DefaultCurrentConnectionMode;
        /// <summary>
        /// Set at the start of StartLogin; in this file it returns to false only in OnLoaded, when
        /// the pin prompt is cancelled, and when the lock reports neither an unlock nor a pin
        /// request. While true, Enter does nothing and IsUserBusy reports busy.
        /// </summary>
        private bool _IsLoginActived;
        private bool _IsLoaded;
        /// <summary>
        /// Built over _TitleChanges. Each update clears that list, sets descriptor properties and
        /// then sends the list to the view, so the view gets what was set since the clear.
        /// </summary>
        private TitlebarDescriptor _TitlebarDescriptor;

        /// <summary>
        /// True whenever the user may be in the middle of something: a login running, a session
        /// already existing, no platform instance, a modal dialog or message box open, or progress
        /// showing. CheckQuestionnaire passes it as a callback, so it is evaluated when the handler
        /// asks and not once at the call.
        /// </summary>
        public bool IsUserBusy
        {
            get
            {
                // The null test on MNPlatform.Inst comes before the checks that dereference it;
                // with short-circuit ||, a missing platform returns true without touching
                // ModalDialogHandler.
                bool isUserBusy = _IsLoginActived ||
                    SessionManager.Instance != null ||
                    MNPlatform.Inst == null ||
                    MNPlatform.Inst.ModalDialogHandler.IsModalDialogShowing ||
                    MNPlatform.Inst.MessageBoxHelper.IsDisplayed ||
                    _View.IsProgressVisible;

                return isUserBusy;
            }
        }

        /// <summary>
        /// Returns the live field and not a copy, so a caller's changes show up in later logins.
        /// </summary>
        public LoginConfiguration LoginConfiguration
        {
            get
            {
                return _LoginConfiguration;
            }
        }


        /// <summary>
        /// Runs the full two-argument constructor first and only then stores the mode that
        /// StartLogin will force in place of the saved settings.
        /// </summary>
        public LoginController(ILoginView view, object frame, CurrentConnectionMode defaultCurrentConnectionMode) : this(view, frame)
        {
            _DefaultCurrentConnectionMode = defaultCurrentConnectionMode;
        }

        /// <summary>
        /// Registered only when the platform allows exiting from the login screen; the rectangle
        /// argument is not used.
        /// </summary>
        private void OnRightIconClicked(MNRect rect)
        {
            MNPlatform.Inst.ExitApplication();
        }

        /// <summary>
        /// Property changes collected between StartTitlebarChanges and SpreadTitlebarChanges; the
        /// same list is given to _TitlebarDescriptor and to the view.
        /// </summary>
        List<TitlebarProperty> _TitleChanges = new List<TitlebarProperty>();
        /// <summary>
        /// Sets up the thread name, the title bar icons and the view callbacks, then loads and
        /// applies the stored configuration. ApplyConfigStyle runs after _View.Init, so the view
        /// already has its callbacks and descriptor when title changes and the configuration are
        /// pushed to it.
        /// </summary>
        public LoginController(ILoginView view, object frame) : base(view)
        {
            // Clears the parent in the thread hierarchy and names this thread "mn";
            // StartLoginAction later names its worker thread "lgn".
            ThreadHierarchy.Inst.Set(null);
            ThreadHierarchy.Inst.SetName("mn");

            _View = view;
            _Frame = frame;

            _TitlebarDescriptor = new TitlebarDescriptor(_TitleChanges);
            // All icons start hidden or disabled; only the platform check below turns the right
            // icon back on.
            _TitlebarDescriptor.IsRightIconVisible = false;
            _TitlebarDescriptor.IsRightIconEnabled = false;
            _TitlebarDescriptor.IsLeftIconEnabled = false;

            if (MNPlatform.Inst.PlatformBehavior.CanExitFromLogin)
            {
                _TitlebarDescriptor.IsRightIconVisible = true;
                _TitlebarDescriptor.IsRightIconEnabled = true;
                _TitlebarDescriptor.IsDefaultCloseVisible = true;

                // Only the right icon gets a handler; the left one gets null.
                _TitlebarDescriptor.SetIconClickedActions(null, OnRightIconClicked);
            }

            // The configuration list callback passes a null stream, so the dialog opens without
            // importing anything.
            _View.Init(OnLoginClicked, () => OnShowLoginConfigsClicked(null), OnShowAboutClicked, OnFileActivated, OnCalendarEventClicked, OnLoaded, _TitlebarDescriptor, OnEnterPressed);
            // InitLoginConfiguration returns a display copy with the password possibly blanked;
            // ApplyConfigStyle shows that copy but takes the theme from _LoginConfiguration.
            ApplyConfigStyle(InitLoginConfiguration());
        }

        /// <summary>
        /// Enter starts a login only when none is running and no modal dialog or message box is
        /// open, so a key press behind a dialog cannot start a second login. It goes through
        /// OnLoginClicked with a null password, the same as the button.
        /// </summary>
        private void OnEnterPressed(string language, MNRect rect)
        {
            if (!_IsLoginActived && !MNPlatform.Inst.ModalDialogHandler.IsModalDialogShowing && !MNPlatform.Inst.MessageBoxHelper.IsDisplayed)
            {
                OnLoginClicked(null, language, rect);
            }               
        }

        /// <summary>
        /// Called when the view has loaded. It clears the login flag, creates the restore helper,
        /// and tries to restore saved app state; if a state is loaded, the lock callback below
        /// decides between showing the restored pages and discarding the state, and the
        /// questionnaire check is skipped.
        /// </summary>
        private void OnLoaded()
        {
            Trace.LogDebug("LoginController::OnLoaded: called");
            _IsLoginActived = false;

            _IsLoaded = true;

            // we need to create this always even if we will not use it, because LockManager.Lock needs it, retore after locking is not good, race conditions
            StateRestoreHelper.Create(false);

            if (StateRestoreHelper.Instance.LoadStateIfAvailable(state =>
                {
                    // Lock outcome for a restored state. Unlocked: optionally rebuild the session,
                    // then navigate straight to the pages with the saved state. Not unlocked: stop
                    // the services on a background worker and delete the saved state, showing any
                    // error.
                    Action<LockResult> lockFinished = (result) =>
                    {
                        if (result.IsUnlocked)
                        {
                            // if unlocked, we do not need to restore service state
                            if (result.PasswordChanged)
                            {
                                if (SessionManager.Instance.Initialized)
                                {
                                    // The configuration is looked up again by the saved session's
                                    // name and the session is recreated from that stored copy
                                    // after a password change, rather than kept as restored.
                                    LoginConfiguration tmpLoginConfiguration = (LoginConfiguration) LoginConfigurationManager.Instance.Get(state.Session.LoginConfiguration.ConfigurationName);
                                    SessionManager.Recreate(tmpLoginConfiguration);
                                }
                            }

                            // The saved state is the navigation parameter; OnLoggedOut runs when
                            // the pages return to login.
                            MNPlatform.Inst.Navigate(_Frame, NavigationViewType.Pages, state, OnLoggedOut);
                        }
                        else
                        {
                            BackgroundWorkStarter.Start(_View, (p) =>
                                {
                                    p.ProgressMessage = Strings.PLEASE_WAIT;

                                    try
                                    {
                                        // The delete is in finally, so the saved state is removed
                                        // even if stopping the services throws; the error still
                                        // reaches the completion callback and is shown.
                                        SuspendHandler.StopServices();
                                    }
                                    finally
                                    {
                                        StateRestoreHelper.Instance.DeleteSavedAppState();
                                    }

                                },
                                ex =>
                                {
                                    if (ex != null)
                                    {
                                        Trace.LogError(ex);
                                        ErrorHelper.ShowError(ex);
                                    }
                                });
                        } 
                    };

                    // Without a saved password the lock is always shown; with one, LockIfNeeded
                    // decides whether it is needed.
                    if (!state.Session.LoginConfiguration.SavePassword)
                    {
                        LockManager.Instance.Lock(null, lockFinished);
                    }
                    else
                    {
                        LockManager.Instance.LockIfNeeded(null, lockFinished);
                    }

                }))
            {
                // A saved state was found, and the restore callback above owns what happens next.
                return;
            }

            CheckQuestionnaire();
        }

        /// <summary>
        /// Passes IsUserBusy as a callback, so the questionnaire handler can check whether the user
        /// is busy when it asks.
        /// </summary>
        public void CheckQuestionnaire()
        {
            QuestionnaireHandler.CheckQuestionnaire(() =>
            {
                return IsUserBusy;
            });
        }

        /// <summary>
        /// Reads the name of the last selected configuration from the app database and loads it. It
        /// falls back to the demo server when that name is the demo name or no configuration is
        /// stored under it. The demo is added and saved as the selection only when the manager
        /// holds no configurations; otherwise it is used without being saved. Returns a copy whose
        /// password is blanked unless SavePassword is set.
        /// </summary>
        public LoginConfiguration InitLoginConfiguration()
        {
            LoginConfiguration uiLoginConfig = null;

            using (IAppDBManager appDb = MNPlatform.Inst.CreateAppDBManager())
            {
                string name = appDb.LoadSetting("LoginConfigSelectedName");
                _LoginConfiguration = LoginConfigurationManager.Instance.Get(name);
                Trace.LogDebug("LoginController::InitLoginConfiguration: last login config = " + name);

                if (name == LoginConfigurationHelper.DemoServerLoginConfigName || _LoginConfiguration == null)
                {
                    Trace.LogDebug("LoginController::InitLoginConfiguration: change to demo server");
                    _LoginConfiguration = LoginConfigurationHelper.GetDemoServerConfig();

                    // Example: the selected configuration was deleted and two others remain, so
                    // the count is 2, the demo is shown, and nothing is written.
                    int count = LoginConfigurationManager.Instance.GetSortedNames().Count;

                    if (count == 0)
                    {
                        // lets save demo server to config
                        LoginConfigurationManager.Instance.AddAndRenameIfNeeded(_LoginConfiguration);
                        appDb.SaveSetting("LoginConfigSelectedName", _LoginConfiguration.ConfigurationName);
                    }
                }

                // The display copy can have its password blanked without changing
                // _LoginConfiguration, which login still uses.
                uiLoginConfig = new LoginConfiguration(_LoginConfiguration);

                if (!uiLoginConfig.SavePassword)
                {
                    uiLoginConfig.Password = "";
                }
            }

            return uiLoginConfig;
        }


        /// <summary>
        /// O365 configurations show the O365 user id under the O365 caption; all others show the
        /// username. The left title icon is set to the small logo, which IconFactory must already
        /// have loaded, and then the view gets the configuration.
        /// </summary>
        private void DisplayLoginConfig(LoginConfiguration uiLoginConfig)
        {
            string userIDCaption = uiLoginConfig.IsO365Auth ? Strings.O365_USER_ID : Strings.LOGIN_USERNAME;
            string userID = uiLoginConfig.IsO365Auth ? uiLoginConfig.O365UserID : uiLoginConfig.Username;

            string logoPath = IconFactory.Instance.GetLogoImagePath(LogoSize.Small, IconViewType.SmallLogo);

            // Clearing first means only the icon path set below is sent to the view.
            StartTitlebarChanges();
            _TitlebarDescriptor.LeftIconPath = logoPath;

            SpreadTitlebarChanges();            

            _View.SetLoginConfig(uiLoginConfig, userIDCaption, userID);
        }

        /// <summary>
        /// Sends the changes gathered since the last StartTitlebarChanges; the list is not cleared
        /// here.
        /// </summary>
        private void SpreadTitlebarChanges()
        {
            _View.ShowTitlebarChanges(_TitleChanges);
        }

        /// <summary>
        /// Drops earlier changes so the next send carries only new ones.
        /// </summary>
        private void StartTitlebarChanges()
        {
            _TitleChanges.Clear();
        }

        /// <summary>
        /// Button handler: a normal login with no forced offline mode, no push notification or
        /// calendar target, and no forced lock view.
        /// </summary>
        private void OnLoginClicked(string password, string language, MNRect rect)
        {
            Trace.LogInfo("[::] Login started");
            StartLogin(password, language, false, rect, null, null, false);
        }

        /// <summary>
        /// Starts a login on a copy of _LoginConfiguration with the chosen language. The starting
        /// connection mode is the forced default if one is set, otherwise the saved setting, and
        /// Online with OnlineOffline for a configuration never logged in. Then the lock screen path
        /// or the background token path runs, and both continue in StartLoginAction. The password
        /// argument is not read here.
        /// </summary>
        private void StartLogin(string password, 
            string language, 
            bool forceOfflineWithoutO365Login,
            MNRect rect, 
            string pushNotificationFieldControl, 
            CalendarCardOpenInfo calendarOpen,
            bool forceLockView)
        {
            _IsLoginActived = true;

            LoginConfiguration loginConfiguration = new LoginConfiguration(_LoginConfiguration);
            // An empty or null language falls back to the current language; otherwise the helper
            // maps the requested one.
            loginConfiguration.Language = string.IsNullOrEmpty(language) ? LoginConfigurationHelper.GetCurrentLanguage() : LoginConfigurationHelper.GetCurrentLanguage(language);

            if (!LoginConfigurationHelper.CheckLoginConfigurationFields(loginConfiguration, false, this))
            {
                return;
            }

            new DatabaseManagerUtils(loginConfiguration).GetActiveLiveDbType();

            CurrentConnectionMode lastCurrentConnectionMode;
            ConnectionMode lastConnectionMode;
            if (!_DefaultCurrentConnectionMode.HasValue)
            {
                // These settings belong to this login configuration and not to the app as a whole.
                using (ILoginSettingDatabaseManager appSettings = MNPlatform.Inst.CreateLoginSettingDBManager(loginConfiguration)) // to skip CheckOnline __PRODUCT_SETTING__
                {
                    // A missing entry, not a stored value, marks a configuration that has never
                    // been logged in; LoadSettingInt alone could not tell that apart from a stored
                    // Online.
                    if (appSettings.LoadSetting("CurrentConnectionMode", null) == null)
                    {
                        // no login was done before with this login configuration
                        lastCurrentConnectionMode = CurrentConnectionMode.Online;
                        lastConnectionMode = ConnectionMode.OnlineOffline;
                    }
                    else
                    {
                        // Both modes are stored as integers and cast back, with Online and
                        // OnlineOffline used when the value cannot be read.
                        lastCurrentConnectionMode = (CurrentConnectionMode)appSettings.LoadSettingInt("CurrentConnectionMode", (int)CurrentConnectionMode.Online);
                        lastConnectionMode = (ConnectionMode)appSettings.LoadSettingInt("GeneralSetting_ConnMode", (int)ConnectionMode.OnlineOffline);
                    }
                }
            }
            else
            {
                // if we restore from offline, then we start with that
                lastCurrentConnectionMode = _DefaultCurrentConnectionMode.Value;
                // A forced default maps Online to Online and any other current mode to plain
                // Offline.
                lastConnectionMode = lastCurrentConnectionMode == CurrentConnectionMode.Online ? ConnectionMode.Online : ConnectionMode.Offline;
            }

            // Forcing offline only downgrades an Online start; an Offline start stays as it is.
            if (forceOfflineWithoutO365Login && lastCurrentConnectionMode == CurrentConnectionMode.Online)
            {
                lastCurrentConnectionMode = CurrentConnectionMode.Offline;
            }

            // True exactly when the controller was built with a default connection mode.
            bool forceCurrentConnectionMode = _DefaultCurrentConnectionMode.HasValue;
            LoginInfo loginInfo = CreateLoginInfo(lastCurrentConnectionMode, lastConnectionMode, forceCurrentConnectionMode, forceOfflineWithoutO365Login);

            // The lock screen path is taken when the password is not saved or a lock view is
            // forced, but never when forcing offline, because those callers have already passed
            // the pin check. Example: after InvalidCredentialsException, forceLockView is true, so
            // the lock is shown even with a saved password.
            if ((!loginConfiguration.SavePassword || forceLockView) && !forceOfflineWithoutO365Login)
            {
                // we start with al least Auto ODATA / Offline
                bool isOfflineConnection = loginInfo.ConnectionMode == ConnectionMode.Offline;
                // The pin is asked first only when an offline database exists, the mode is not
                // pure Online, and a pin is stored. Example: Offline mode with a backup database
                // and a stored pin gives true; Online mode gives false whatever else holds.
                bool askO365PinFirst = HasOfflineDatabase(loginConfiguration) && loginInfo.ConnectionMode != ConnectionMode.Online && !string.IsNullOrEmpty(loginConfiguration.O365PIN);

                // The lock reports one of three outcomes: unlocked, which logs in with its O365
                // result; a pin request; or neither, which ends this attempt.
                LockManager.Instance.Lock(null, loginConfiguration, isOfflineConnection, forceLockView, askO365PinFirst, (lockResult) =>
                {
                    if (lockResult.IsUnlocked)
                    {
                        StartLoginAction(forceOfflineWithoutO365Login, rect, pushNotificationFieldControl, calendarOpen, loginConfiguration, lastCurrentConnectionMode, lastConnectionMode, loginInfo, lockResult.O365AuthResult);
                    }
                    else if (lockResult.AskO365Pin)
                    {
                        // Pin accepted without an unlock: the attempt switches to forced offline,
                        // sets ForceOffline on loginInfo unless it is auto online/offline, closes
                        // any session and databases, and continues with the lock's O365 result.
                        AskingO365Pin((ok) =>
                        {
                            if (ok)
                            {
                                // we are not unlocked, but pin ok, so force offline login with offline database
                                forceOfflineWithoutO365Login = true;
                                loginInfo.SetForceOffline(!loginInfo.IsAutoOnlineOffline); // force ODATA / Offline

                                CloseDatabasesAndSession();

                                StartLoginAction(forceOfflineWithoutO365Login, rect, pushNotificationFieldControl, calendarOpen, loginConfiguration, lastCurrentConnectionMode, lastConnectionMode, loginInfo, lockResult.O365AuthResult);
                            }
                            else
                            {
                                _IsLoginActived = false;
                            }
                        });
                    }
                    else
                    {
                        // login with new configuration instead, current configuration name was bad
                        _LoginConfiguration = loginConfiguration;
                        _IsLoginActived = false;
                    }
                });
            }
            else
            {
                // Fetches the O365 token on a background worker before the login itself. In forced
                // offline mode the result is built locally from the stored user, without calling
                // the authenticator. For non-O365 configurations the result stays null.
                BackgroundWorkStarter.StartWithRet<O365AuthResult>(
                    _View,
                    (p) =>
                    {
                        p.ProgressMessage = Strings.LOGIN_AUTHENTICATION;

                        O365AuthResult o365AuthResult = null;

                        if (forceOfflineWithoutO365Login)
                        {
                            string user = LoginConfigurationHelper.GetO365User(_LoginConfiguration, null, false);
                            o365AuthResult = new O365AuthResult("", user);
                        }
                        else if (_LoginConfiguration.IsO365Auth)
                        {
                            string user = LoginConfigurationHelper.GetO365User(_LoginConfiguration, null, false);
                            IADAuthenticator authenticator = MNPlatform.Inst.CreateADAuthenticatorFunc(_LoginConfiguration);
                            try
                            {
                                // With a saved password and a known user id, a silent token
                                // refresh is tried first; if it throws, the error is logged and
                                // the interactive GetToken runs.
                                if (_LoginConfiguration.SavePassword && !string.IsNullOrEmpty(loginConfiguration.O365UserID))
                                {
                                    try
                                    {
                                        o365AuthResult = authenticator.RefreshToken(user);
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.LogError(ex);
                                        // on device it asks ...
                                        o365AuthResult = authenticator.GetToken(user);
                                    }
                                }
                                else
                                {
                                    o365AuthResult = authenticator.GetToken(user);
                                }
                            }
                            catch (Exception ex)
                            {
                                // An inner NullReferenceException is replaced by the generic O365
                                // failure message. Every failure is wrapped as
                                // O365AuthenticationFailedException, which OnLoginFinished may
                                // answer by offering an offline login after the pin.
                                if (ex.InnerException != null && ex.InnerException is System.NullReferenceException)
                                {
                                    ex = new Exception(Strings.ERROR_O365_AUTH_FAILED);
                                }

                                throw new O365AuthenticationFailedException(ex);
                            }

                            // If a user was expected and the configuration already has a user id,
                            // a token for a different user is rejected. OnLoginFinished answers
                            // InvalidCredentialsException by showing the error and restarting with
                            // the lock view forced.
                            if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(loginConfiguration.O365UserID) && user != o365AuthResult.User)
                            {
                                throw new InvalidCredentialsException();
                            }
                        }

                        return o365AuthResult;
                    },
                    (p, o365Result) =>
                    {
                        // Runs once the token step has returned its result.
                        StartLoginAction(forceOfflineWithoutO365Login, rect, pushNotificationFieldControl, calendarOpen, loginConfiguration, lastCurrentConnectionMode, lastConnectionMode, loginInfo, o365Result);
                    });
            }
        }

        /// <summary>
        /// Runs on a background worker: it checks calendar availability, resets the calendar once
        /// if needed, and then logs in. The completion passes the exception or result to
        /// OnLoginFinished together with every original argument, so retries started from there
        /// reuse them.
        /// </summary>
        private void StartLoginAction(bool forceOfflineWithoutO365Login, MNRect rect, string pushNotificationFieldControl, CalendarCardOpenInfo calendarOpen, LoginConfiguration loginConfiguration, CurrentConnectionMode lastCurrentConnectionMode, ConnectionMode lastConnectionMode, LoginInfo loginInfo, O365AuthResult o365AuthResult)
        {
            BackgroundWorkStarter.StartWithRet<LoginResult>(
                                _View,
                                (p) =>
                                {
                                    ThreadHierarchy.Inst.SetName("lgn");

                                    // The availability check runs before the reset decision, so an
                                    // unavailable calendar is recorded as disabled first.
                                    CheckIsCalendarAvailable(loginConfiguration);

                                    if (IsCalendarResetNeeded())
                                    {
                                        ResetCalendarSync();
                                    }
                                    // Do the real login
                                    return Login(p, loginConfiguration, loginInfo, forceOfflineWithoutO365Login, pushNotificationFieldControl, calendarOpen, o365AuthResult);
                                },
                                (ex, res) =>
                                {
                                    OnLoginFinished(ex, lastConnectionMode, lastCurrentConnectionMode, res, loginConfiguration, loginInfo, forceOfflineWithoutO365Login, rect, pushNotificationFieldControl, calendarOpen);
                                });
        }

        /// <summary>
        /// The goal follows the current mode: Online gives GetOnlineConnection and any other mode
        /// GetOfflineConnection. Example: a saved Offline current mode with OnlineOffline gives
        /// GetOfflineConnection.
        /// </summary>
        private LoginInfo CreateLoginInfo(CurrentConnectionMode lastCurrentConnectionMode, ConnectionMode lastConnectionMode, bool forceCurrentConnectionMode, bool forceOfflineWithoutO365Login)
        {
            LoginGoal goal = lastCurrentConnectionMode == CurrentConnectionMode.Online ? LoginGoal.GetOnlineConnection : LoginGoal.GetOfflineConnection;

            return new LoginInfo(goal, lastCurrentConnectionMode, lastConnectionMode, forceCurrentConnectionMode, forceOfflineWithoutO365Login);
        }

        /// <summary>
        /// This method let to log in (sync). It does not check all cases:
        ///     - it does not check (so displaying the modal dialog and ask for new download/extract) when the server config has changed on login
        /// This function return a RestoreResult, so re have to process the result in case of meta config create/PageCard, ...
        /// The same behaviour we have in case of restoring login process. ConfigurationDownloader.ProcessConfiguration gets called by ConfigurationDownloader.FinishLogin, this emplemnts the rest
        /// </summary>
        private LoginResult Login(IProgressView progressView, LoginConfiguration loginConfiguration, LoginInfo loginInfo, bool forceOfflineWithoutO365Login, string pushNotificationFieldControl, CalendarCardOpenInfo calendarOpen, O365AuthResult o365AuthResult)
        {
            progressView.ProgressMessage = Strings.LOGIN_AUTHENTICATION;

            // The attempt's copy becomes current before any step that can throw, so later reads of
            // the field, such as the export in OnLoginFinished, use this attempt's configuration.
            _LoginConfiguration = loginConfiguration;
            
            Trace.LogInfo("[::] Login, Config name = \"{0}\", IsODataChecked = {1}, IsOData = {2}, ", _LoginConfiguration.ConfigurationName, _LoginConfiguration.IsODataChecked.ToString(), _LoginConfiguration.IsOData.ToString());

            String locale;
            DatabaseType databaseType;
            CurrentConnectionMode currentConnectionMode;
            bool onlyVarDownloaded;
            LoginResult loginResult = null;

            // Monitor timing and the server locale come from this configuration's settings; the
            // locale is passed to SessionManager.Create below.
            using (ILoginSettingDatabaseManager appSettings = MNPlatform.Inst.CreateLoginSettingDBManager(_LoginConfiguration))
            {
                ConnectionStateMonitor.Instance.TimeoutSec = ConnectionStateMonitorHelper.LoadTimeoutFromDb(appSettings);
                ConnectionStateMonitor.Instance.IntervalSec = ConnectionStateMonitorHelper.LoadIntervalFromDb(appSettings);
                locale = appSettings.LoadSetting("ServerLocaleId", null);
            }

            // we need Odata for aldeLin Server but other associations also, so for now we check ODATA all time (it is better, than it is issue to change to ODATA connection)
            if (!loginConfiguration.IsODataChecked)
            {
                Trace.LogInfo("[::] Odata checking during login");

                CheckOData(loginConfiguration, o365AuthResult); // we can update lgoinConfig.IsOdata, but we wanna return the analized login configuration if login failed witn an error, this config contains important informartion regarding why login failed, for example isOdata
                _LoginConfiguration = new LoginConfiguration(loginConfiguration); 
            }

            DatabaseManagerUtils databaseManagerUtils = new DatabaseManagerUtils(_LoginConfiguration);
            databaseType = databaseManagerUtils.GetActiveLiveDbType();
            // The session is created after the OData check because the database type comes from
            // the updated field.
            SessionManager.Create(_LoginConfiguration, databaseType, o365AuthResult, locale);

            // if Online connection and o365 login, then refresh token now, so we will have a valid token when sync will run (login is blocking)
             if (!forceOfflineWithoutO365Login && _LoginConfiguration.IsO365Auth)
            {
                try
                {
                    string newO365UserID = SessionManager.Instance.ServerCaller.GetUserId();

                    if (loginConfiguration.O365UserID != newO365UserID)
                    {
                        if (!string.IsNullOrEmpty(loginConfiguration.O365UserID))
                        {
                            // server has returned with invalid uid
                            throw new InvalidCredentialsException();
                        }

                        loginConfiguration.O365UserID = newO365UserID;
                        loginConfiguration.O365User = o365AuthResult.User;

                        LoginConfigurationManager.Instance.Update(loginConfiguration, "", loginConfiguration.ConfigurationName);
                        _LoginConfiguration = new LoginConfiguration(loginConfiguration);
                    }
                }
                catch (O365AuthenticationFailedException ex)
                {
                    // in case of an offline error this get again auth by using pin, so old pin, expired offileth ErrorEsg is ok
                    Trace.LogError(ex);
                    throw new InvalidCredentialsException();
                }
                catch (Exception ex)
                {
                    // The InvalidCredentialsException thrown inside the try also lands here; it is
                    // not a disconnect, so it is rethrown unchanged. A disconnect, whether in the
                    // exception or in its inner one, becomes O365AuthenticationFailedException so
                    // OnLoginFinished can offer the offline pin path.
                    Trace.LogError(ex);

                    if (AldeLinServiceCaller.IsDisconnectedException(ex) || ex.InnerException != null && AldeLinServiceCaller.IsDisconnectedException(ex.InnerException))
                    {
                        throw new O365AuthenticationFailedException(ex);                            
                    }
                    else
                    {
                        throw;
                    }                        
                }
            }

            // The downloader does the server login and configuration download, and reports the
            // mode reached and whether only variables were downloaded.
            ConfigurationDownloader configurationDownloader = new ConfigurationDownloader(progressView, _LoginConfiguration);
            LoginAndDownloadResult loginAndDownloadResult = configurationDownloader.Login(loginInfo, pushNotificationFieldControl, calendarOpen, out currentConnectionMode, out onlyVarDownloaded);

            // OnLoginFinished shows the home pages only when the session is initialized and has
            // pages; otherwise it closes the session.
            if (!onlyVarDownloaded)
            {
                // in this case ConfigurationDownloader.FinishLogin will do the restore (put the main page in view stack, ...)
                SessionManager.Instance.InitWithConfiguration(loginAndDownloadResult.Configuration);
                SessionManager.Instance.Initialized = true;
            }

            // RestoreResult is what ShowHomeForm later navigates with.
            loginResult = new LoginResult { 
                CurrentConnectionMode = currentConnectionMode,
                RestoreResult = loginAndDownloadResult.ProcessingResult
            };

            return loginResult;
        }

        /// <summary>
        /// Marks the configuration as checked, takes IsOData from the server check, and stores it
        /// under its own name, so later logins skip the check. If the controller call throws,
        /// nothing is marked or stored.
        /// </summary>
        public static void CheckOData(LoginConfiguration loginConfiguration, O365AuthResult o365AuthResult)
        {
            CheckODataResult checkODataResult = LoginConfigurationController.CheckOData(loginConfiguration, o365AuthResult);
            loginConfiguration.IsODataChecked = true;
            loginConfiguration.IsOData = checkODataResult.IsOData;
            LoginConfigurationManager.Instance.Update(loginConfiguration, "", loginConfiguration.ConfigurationName);
        }


        /// <summary>
        /// Handles the end of a login. The effective mode is the result's, or the last mode when
        /// there is no result. Errors are routed to an offline pin re-login, a finish with a loaded
        /// configuration, a credential retry, or an error dialog. On success the home pages are
        /// shown only when a configuration with pages is loaded.
        /// </summary>
        private void OnLoginFinished(Exception ex, ConnectionMode connectionMode, CurrentConnectionMode lastCurrentConnectionMode, LoginResult loginResult, LoginConfiguration loginConfig, LoginInfo loginInfo, bool isForcedO365OfflineLogin, MNRect rect, string pushNotificationFieldControl, CalendarCardOpenInfo calendarOpen)
        {
            CurrentConnectionMode currentConnectionMode = loginResult == null ? lastCurrentConnectionMode : loginResult.CurrentConnectionMode;

            Trace.LogInfo("[::] Login finished");

            // if we are using CurrentConnectionMode.Offline
            //      and there is an exception, then we may display the application in offline mode
            //      and we have to check server connection IF AUTO_ODATA_OFFLINE and IF IN BACKGROUND MODE
            //      and CHECK ONLINE IS IN BACKGROUND: use it, do not check it everytime
            //      and we connect with No_SpecialDownload
            //      so, {T}(true; CurrentConnectionMode.Offline) -> ShowHomeForm (...; true (disconnected); ...)            
            // if we are using CurrentConnectionMode.Online
            //      and there is an exception, then we have to logout and show exception (it should exit from application on show exception)
            //      so, {X} -> OnLoggedOut
            if (ex != null)
            {
                // realEx is the exception shown to the user. isAnalyzed is true for a
                // LoginException from an authenticated user with a configuration attached and no
                // license failure, and only then is the export option offered.
                Exception realEx = ex;
                bool isAnalyzed = false;
                LoginException loginEx = null;
                // Computed on the outer exception before unwrapping; a ConfigLoadedException uses
                // it to decide whether the error is passed on to the connection monitor.
                bool isDisconnectedException = AldeLinServiceCaller.IsDisconnectedException(ex);
                if (ex is LoginException)
                {
                    loginEx = (LoginException) ex;
                    realEx = loginEx.InnerException;

                    isAnalyzed = (loginEx.UserAuthenticated && loginEx.LoginConfiguration != null && (realEx == null || !(realEx is InvalidLicenseException)));
                }
                else if (ex is O365AuthenticationFailedException)
                {
                    // With an offline database and a mode other than Online, the session is closed
                    // and the user is asked whether to log in again offline; yes leads to the pin
                    // and then StartLogin with forced offline, and no leaves the login screen as
                    // it is. Otherwise the inner exception falls through to the general handling
                    // below.
                    realEx = ex.InnerException;

                    if (!HasOfflineDatabase(loginConfig) || connectionMode == ConnectionMode.Online)
                    {
                        // no need to ask pin, full login process will do it, if it is needed
                    }
                    else
                    {
                        CloseDatabasesAndSession();

                        // ask offline ok
                        string errorMsg = ErrorHelper.GetErrorMessage(realEx).ToString();

                        MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.ERROR_TITLE,
                            string.Format("{0}\n{1}\n\n{2}", Strings.ERROR_O365_AUTH_FAILED, errorMsg, Strings.O365_AUTH_FAILED_RELOGIN),
                            (yes) =>
                        {
                            if (yes)
                            {
                                AskingO365Pin((ok) =>
                                {
                                    if (ok)
                                    {
                                        StartLogin(loginConfig.Password, loginConfig.Language, true, rect, pushNotificationFieldControl, calendarOpen, false);
                                    }
                                });
                            }
                        });

                        // The question dialog owns the flow from here, so the general error
                        // handling is skipped.
                        return;
                    }
                }

                // The configuration loaded despite the error. After the message and a pin check,
                // the login is finished with the mode from the exception if it carries one, else
                // the computed mode. A cancelled pin closes the session.
                if (realEx is ConfigLoadedException)
                {
                    ConfigLoadedException configLoadedExc = (ConfigLoadedException)realEx;

                    realEx = ErrorHelper.GetRealExFromConfigLoadedError(configLoadedExc);

                    ErrorHelper.ShowConfigLoadedException(realEx, () =>
                    {
                        AskingO365Pin((ok) =>
                        {
                            if (ok)
                            {
                                // Only a disconnect error is forwarded, and it ends up in
                                // ConnectionStateMonitorHelper.Start through ShowHomeForm; other
                                // errors pass null.
                                FinishLoginIfConfigLoaded(configLoadedExc.CurrentConnectionMode.HasValue ? configLoadedExc.CurrentConnectionMode.Value : currentConnectionMode, isDisconnectedException, isDisconnectedException ? realEx : null, loginInfo, loginConfig);
                            }
                            else
                            {
                                CloseDatabasesAndSession();
                            }
                        });
                    });
                }
                else if (realEx is InvalidCredentialsException)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(realEx.Message, () =>
                    {
                        StartLogin(loginConfig.Password, loginConfig.Language, false, rect, pushNotificationFieldControl, calendarOpen, true);
                    });
                }
                else
                {
                    // Any other error closes the session before showing anything.
                    CloseDatabasesAndSession();

                    if (isAnalyzed)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithButtons(Strings.ERROR_TITLE, ErrorHelper.GetErrorMessage(realEx).ToString(), new[]{ new ModalDialogButtonText(ModalDialogButtonType.OK), 
                        new ModalDialogButtonText(Strings.EXPORT_APP_DATA, null)}, (index, isChecked) =>
                        {
                            // Index 0 is the OK button; any other index exports the app data,
                            // using the attempt's file helper and the current configuration's
                            // name.
                            if (index == 0)
                            {
                                return;
                            }

                            IFileHelper fileHelper = MNPlatform.Inst.CreateFileHelper(loginConfig);
                            AppDataExporter aie = new AppDataExporter(fileHelper, false);
                            aie.StartExport(_View, rect, _LoginConfiguration.ConfigurationName);
                        }, null);
                    }
                    else
                    {
                        ErrorHelper.ShowError(realEx);
                    }
                }
            }
            else
            {
                // A login that returned no error but loaded no pages closes the session instead of
                // showing the home pages.
                if (SessionManager.Instance.Initialized && SessionManager.Instance.Configuration.Pages != null)
                {
                    bool isDisconnected;
                    // A forced offline login in auto online/offline mode counts as disconnected
                    // whatever the monitor says; otherwise the monitor's online state decides.
                    if (isForcedO365OfflineLogin && ConnectionModeHelper.IsCurrentConnectionModeAutoOnlineOffline(currentConnectionMode))
                    {
                        // if we are in a case of say this, then in RestoreState in PageState we have to ForceOffline, if it is EnableAutoODATAOffline
                        isDisconnected = true;
                    }
                    else
                    {
                        isDisconnected = !ConnectionStateMonitor.Instance.IsOnline;
                    }                    

                    ShowHomeForm(currentConnectionMode, isDisconnected, null, loginResult != null ? loginResult.RestoreResult : null);
                }
                else
                {
                    CloseDatabasesAndSession();
                }
            }
        }

        /// <summary>
        /// Opens the backup database manager for the configuration only for this check and disposes
        /// it afterwards.
        /// </summary>
        private bool HasOfflineDatabase(LoginConfiguration loginConfig)
        {
            using (IDatabaseManager dbManager = MNPlatform.Inst.CreateDatabaseManager(DatabaseType.Backup, loginConfig))
            {
                return ConfigurationDownloader.HasOfflineDatabase(dbManager, loginConfig);
            }
        }

        /// <summary>
        /// Does nothing without a session. Otherwise it closes the login settings, live and backup
        /// databases, each only if present, and then destroys the session, so the closes happen
        /// while the session still holds them.
        /// </summary>
        private void CloseDatabasesAndSession()
        {
            if (SessionManager.Instance != null)
            {
                if (SessionManager.Instance.SettingsByLogin != null)
                {
                   SessionManager.Instance.SettingsByLogin.CloseDb(true);
                }

                if (SessionManager.Instance.DatabaseManager != null)
                {
                    SessionManager.Instance.DatabaseManager.CloseDb();
                }

                if (SessionManager.Instance.BackupDatabaseManager != null)
                {
                    SessionManager.Instance.BackupDatabaseManager.CloseDb();
                }

                SessionManager.Destroy();
            }
        }


        /// <summary>
        /// Reports success at once, without a prompt, unless the configuration uses O365, has no
        /// saved password, and has a non-empty pin. Example: a non-O365 configuration calls
        /// finishedAction(true) immediately.
        /// </summary>
        private void AskingO365Pin(Action<bool> finishedAction)
        {
            if (!_LoginConfiguration.IsO365Auth || _LoginConfiguration.SavePassword || string.IsNullOrEmpty(_LoginConfiguration.O365PIN))
            {
                finishedAction(true);
            }
            else
            {
                AskingO365Pin(_LoginConfiguration.O365PIN, finishedAction);
            }            
        }

        /// <summary>
        /// Shows a pin input dialog. A matching value reports true; a wrong value shows an error
        /// and then opens a new prompt with the same pin and callback; Cancel reports false. The
        /// callback runs only on a match or on Cancel.
        /// </summary>
        private void AskingO365Pin(string pin, Action<bool> finishedAction)
        {
            IInputView model = MNPlatform.Inst.ViewFactory.CreateInputView();
            model.Init("", Strings.PROVIDE_O365_PIN, true, null, false);

            ControllerWithViewBase ctrl = new ControllerWithViewBase(model);

            // The dialog title is the pin label with any leading or trailing colons trimmed.
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.O365_PIN.Trim(':'), ctrl, ModalDialogButtonListHelper.GetOKCancelButtons(
                (rect) =>
            {
                if (model.Value == pin)
                {
                    finishedAction(true);
                }
                else
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.INVALID_PIN, () =>
                    {
                        AskingO365Pin(pin, finishedAction);
                    });
                }

            }, (rect) =>
            {
                finishedAction(false);
            }), ModalDialogSize.Normal, ModalDialogStyle.AldeLinBlue, null, false);
        }

        /// <summary>
        /// Finishes a login whose configuration loaded with an error, using the session's
        /// configuration and file helper on a background worker. An error is shown; otherwise the
        /// home pages open with the given mode, disconnected flag and original exception.
        /// </summary>
        private void FinishLoginIfConfigLoaded(CurrentConnectionMode connectionMode, bool disconnected, Exception exOri, LoginInfo loginInfo, LoginConfiguration loginConfig)
        {
            BackgroundWorkStarter.StartWithRet<PageActionProcessingResult>(
                _View,
                (p) =>
                {
                    return ConfigurationDownloader.FinishLogin(loginInfo, null, SessionManager.Instance.Configuration, _View, loginConfig, SessionManager.Instance.FileHelper, null);
                },
                (ex, res) =>
                {
                    if (ex != null)
                    {
                        ErrorHelper.ShowError(ex);
                    }
                    else
                    {
                        ShowHomeForm(connectionMode, disconnected, exOri, res);
                    }
                });
        }

        /// <summary>
        /// Saves the connection mode in this login's settings, which StartLogin reads as
        /// CurrentConnectionMode on the next login, and marks the session logged in. It then
        /// reapplies the configuration style, starts connection state, background sync and the
        /// monitor, and navigates to the pages.
        /// </summary>
        private void ShowHomeForm(CurrentConnectionMode connectionMode, bool disconnected, Exception ex, PageActionProcessingResult restoreResult)
        {
            Trace.LogInfo("[::] Show home");

            SessionManager.Instance.SettingsByLogin.SaveSetting("CurrentConnectionMode", (int)connectionMode);
            SessionManager.Instance.IsLoggedIn = true;

            // reinit the instance to reload settings from the database
            // we have to do it here, on login to have theme before page creation
            ApplyConfigStyle(InitLoginConfiguration());

            // ActionSanitizer.ConnectionStateChanged may called later, do not call it imeddiately
            SessionManager.Instance.ServerCaller.ConnectionStateChangedCallNeeded = true;

            // The second argument is the connected state, the opposite of disconnected.
            ConnectionStateManager.Create(connectionMode, !disconnected);

            BackgroundSynchronizerHelper.Start();

            // ex is the original error from FinishLoginIfConfigLoaded, or null.
            ConnectionStateMonitorHelper.Start(ex, true);

            // OnLoggedOut runs when the pages return to the login screen.
            MNPlatform.Inst.Navigate(_Frame, NavigationViewType.Pages, restoreResult, OnLoggedOut);
            MNPlatform.Inst.TraceHandler.LogSystemInformation();
        }

        /// <summary>
        /// Only _LoginConfiguration is refreshed; the returned display copy is not shown and the
        /// theme is not reapplied here.
        /// </summary>
        private void OnLoggedOut()
        {
            // reinit the instance to reload settings from the database
            InitLoginConfiguration();
        }

        /// <summary>
        /// Only MENU_ABOUT is handled; other ids do nothing, and exceptions are shown instead of
        /// thrown.
        /// </summary>
        private void OnMenuClicked(string menuId)
        {
            try
            {
                if (menuId == "MENU_ABOUT")
                {
                    OnShowAboutClicked();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Drops the reference without calling Destroy on the controller.
        /// </summary>
        public void ClearLoginListController()
        {
            _LoginListController = null;
        }

        /// <summary>
        /// Opens the configuration list dialog, or reuses the one already open, and imports the
        /// given stream into it when one is passed.
        /// </summary>
        private void OnShowLoginConfigsClicked(MemoryStream loginConfigsXmlStream)
        {
            ILoginConfigurationListView view = MNPlatform.Inst.ViewFactory.CreateLoginConfigurationListView();

            // Only one profile list dialog exists at a time. A second activation that arrives
            // while it is open reuses it, so an imported file goes to the dialog already shown. If
            // the dialog cannot be shown, the controller is destroyed. In that case the Import
            // call below is skipped.
            if (_LoginListController == null)
            {
                _LoginListController = new LoginConfigurationListController(view, _LoginConfiguration.ConfigurationName);
                if (MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(null, Strings.MENU_LOGIN_CONFIGS, _LoginListController, _LoginListController.GetButtons(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue,
                        (b) =>
                        {
                            // The close callback reads the current and selected names from the
                            // controller; OnLoginConfigsClosed then clears the field in its
                            // finally block.
                            OnLoginConfigsClosed(_LoginListController.CurrentLoginConfigName, _LoginListController.SelectedConfigName);
                        }) == null)
                {
                    _LoginListController.Destroy();
                    _LoginListController = null;
                }
            }

            if (loginConfigsXmlStream != null && _LoginListController != null)
            {                
                _LoginListController.Import(loginConfigsXmlStream);
            }
        }

        /// <summary>
        /// Applies the dialog's outcome. A selection replaces the configuration and counts as a
        /// change if the name or content differs. A failed selection falls back to the demo server.
        /// A renamed current configuration is reloaded by its new name. Otherwise it is reloaded to
        /// pick up imports. The selection is then stored, and the style is reapplied only on a
        /// change. Errors are shown, and the list field is cleared in every case.
        /// </summary>
        private void OnLoginConfigsClosed(string currentLoginConfigName, string selectedConfigName)
        {
            try
            {
                bool isChanged = false;

                if (selectedConfigName != null)
                {
                    LoginConfiguration selectedConfig = LoginConfigurationHelper.GetConfiguration(selectedConfigName);
                    isChanged = selectedConfigName != _LoginConfiguration.ConfigurationName || !selectedConfig.Equals(_LoginConfiguration, false);
                    _LoginConfiguration = selectedConfig;
                }
                else if (currentLoginConfigName == null)
                {
                    // selection failed
                    isChanged = true;
                    _LoginConfiguration = LoginConfigurationHelper.GetDemoServerConfig();
                }
                else if (_LoginConfiguration.ConfigurationName != currentLoginConfigName)
                {
                    _LoginConfiguration = LoginConfigurationHelper.GetConfiguration(currentLoginConfigName);
                }
                else
                {
                    //login configuration data might changed by import
                    _LoginConfiguration = LoginConfigurationHelper.GetConfiguration(_LoginConfiguration.ConfigurationName);
                }

                // The display copy gets a blanked password when it is not saved, the same as in
                // InitLoginConfiguration.
                LoginConfiguration uiLoginConfig = new LoginConfiguration(_LoginConfiguration);

                if (!_LoginConfiguration.SavePassword)
                {
                    uiLoginConfig.Password = "";
                }

                using (IAppDBManager dbManager = MNPlatform.Inst.CreateAppDBManager())
                {
                    dbManager.SaveSetting("LoginConfigSelectedName", _LoginConfiguration.ConfigurationName);

                    using (ILoginSettingDatabaseManager appSettings = MNPlatform.Inst.CreateLoginSettingDBManager(_LoginConfiguration)) // just read-only
                    {
                        // The stored setting is inverted. Example: a missing setting reads as
                        // true, so external storage for cacheable files is turned off.
                        MNPlatform.Inst.SystemFileHelper.UseExternalStorageForCacheableFiles = !appSettings.LoadSettingBool("CacheableImagesLocation", true);
                    }
                }

                if (isChanged)
                {
                    ApplyConfigStyle(uiLoginConfig);
                }
            }
            catch (Exception ex)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message);
            }
            finally
            {
                _LoginListController = null;
            }
        }

        /// <summary>
        /// Loads the theme for _LoginConfiguration: demo styles when no schema exists, else styles
        /// from its settings. It then updates the title bar and reloads icons for the display
        /// configuration before showing it. Theme and icons can come from different instances,
        /// since uiConfig is a copy that may differ from the field.
        /// </summary>
        private void ApplyConfigStyle(LoginConfiguration uiConfig)
        {
            SchemaHandler schemaHandler = new SchemaHandler(_LoginConfiguration);
            if (!schemaHandler.DoesExist(new Version(0, 0)))
            {
                ThemeManager.Instance.LoadDemoStyles();
            }
            else
            {
                using (ILoginSettingDatabaseManager appSettings = MNPlatform.Inst.CreateLoginSettingDBManager(_LoginConfiguration)) // just read-only
                {
                    ThemeManager.Instance.Initialize(appSettings);
                    ThemeManager.Instance.ApplyConfigStyles(_LoginConfiguration.ConfigurationName);
                }
            }

            StartTitlebarChanges();

            _TitlebarDescriptor.SetTitle(Strings.LOGIN_TITLE, null);
            _TitlebarDescriptor.FirstLineStyle = ThemeManager.Instance.TitleFontStyle;
            _TitlebarDescriptor.ButtonSize = ThemeManager.Instance.ScaledIconSizes.TitleBarIconSize;

            SpreadTitlebarChanges();

            IFileHelper fileHelper = MNPlatform.Inst.CreateFileHelper(uiConfig);

            // Icon state is cleared before icons are loaded for this configuration.
            IconFactory.Instance.ClearState();
            IconFactory.Instance.LoadOrCreateIcons(fileHelper, null);

            // Runs after the icon reload because DisplayLoginConfig asks IconFactory for the logo
            // path.
            DisplayLoginConfig(uiConfig);

            if (MNPlatform.Inst.PlatformBehavior.IsStyleAndIconsSupported)
            {
                MNPlatform.Inst.ModalMenuHandler.SetGroupSignImagePath(IconFactory.Instance.GetAppImagePath(AppImageType.ea_drilldown, IconViewType.ContextMenu, fileHelper));
            }
        }

        /// <summary>
        /// Handles an activated file on the UI thread through BeginInvoke. The import is refused
        /// with a toast when a modal dialog other than the configuration list, a message box,
        /// progress, the list's configuration editor, or a file dialog is showing. An open
        /// configuration list is allowed, so the file goes to it.
        /// </summary>
        public void OnFileActivated(MemoryStream stream)
        {
            Trace.LogInfo("LoginController::OnFileActivated: called");

            MNPlatform.Inst.BeginInvoke(() =>
            {
                if ((MNPlatform.Inst.ModalDialogHandler.IsModalDialogShowing && _LoginListController == null) ||
                    MNPlatform.Inst.MessageBoxHelper.IsDisplayed ||
                    _View.IsProgressVisible ||
                    (_LoginListController != null && _LoginListController.IsConfigurationEditorShown) ||
                    MNPlatform.Inst.FileOpenSaveHandler.IsDialogVisible)
                {
                    Trace.LogInfo("LoginController::OnFileActivated: failed");
                    MNPlatform.Inst.ToastHelper.ShowWithForce(Strings.IMPORT_FAILED);

                    return;
                }

                OnShowLoginConfigsClicked(stream);
            });
        }

        /// <summary>
        /// Treats the name as if it were selected in the dialog with the current name unchanged,
        /// then logs in with the password in the view, the login button's rectangle, and the newly
        /// selected configuration's language.
        /// </summary>
        public void SelectConfigurationAndLogin(string configurationName, string pushNotificationFieldControl, CalendarCardOpenInfo calendarOpen)
        {
            OnLoginConfigsClosed(_LoginConfiguration.ConfigurationName, configurationName);
            StartLogin(_View.GetPassword(), _LoginConfiguration.Language, false, _View.GetLoginButtonRect(), pushNotificationFieldControl, calendarOpen, false);
        }

        /// <summary>
        /// Builds open entries from the link and checks them on the calling thread, then reacts on
        /// the UI thread: Error shows a toast, MoreFound asks the user to log in manually, and Ok
        /// selects the single entry's configuration and logs in with it.
        /// </summary>
        public void OnCalendarEventClicked(string url)
        {
            IList<CalendarCardOpenInfo> calendarOpens;

            using (IAppDBManager appDBManager = MNPlatform.Inst.CreateAppDBManager())
            {
                calendarOpens = MNPlatform.Inst.CalendarManager.CreateCalendarCardOpenInfo(url, false, appDBManager);
            }

            CalendarOpenCheckResult res = CheckCalendarOpenInfo(calendarOpens);

            MNPlatform.Inst.BeginInvoke(() =>
            {
                if (res == CalendarOpenCheckResult.Error)
                {
                    MNPlatform.Inst.ToastHelper.Show(Strings.CALENDAR_CAN_NOT_EXECUTED);
                    return;
                }
                if (res == CalendarOpenCheckResult.MoreFound)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.CALENDAR_PLEASE_LOG_IN);
                    return;
                }

                CalendarCardOpenInfo calendarOpen = calendarOpens[0];
                SelectConfigurationAndLogin(calendarOpen.ConfigName, null, calendarOpen);
            });
        }

        /// <summary>
        /// Returns from the entry count before touching any database. Example: two entries give
        /// MoreFound and one entry goes on to the checks. A configuration with no saved connection
        /// mode has never been logged in and gives Error. The page must exist in the schema loaded
        /// for the saved mode and the backup database's addon version, and be valid for that mode.
        /// </summary>
        private static CalendarOpenCheckResult CheckCalendarOpenInfo(IList<CalendarCardOpenInfo> calendarOpens)
        {
            if (calendarOpens.Count == 0)
            {
                return CalendarOpenCheckResult.Error;
            }
            else if (calendarOpens.Count > 1)
            {
                return CalendarOpenCheckResult.MoreFound;
            }

            CalendarCardOpenInfo calendarOpen = calendarOpens[0];
            LoginConfiguration loginConfig = LoginConfigurationManager.Instance.Get(calendarOpen.ConfigName);

            CurrentConnectionMode lastCurrentConnectionMode;
            using (ILoginSettingDatabaseManager appSettings = MNPlatform.Inst.CreateLoginSettingDBManager(loginConfig))
            {
                if (appSettings.LoadSetting("CurrentConnectionMode", null) == null)
                {
                    return CalendarOpenCheckResult.Error;
                }
                else
                {
                    lastCurrentConnectionMode = (CurrentConnectionMode)appSettings.LoadSettingInt("CurrentConnectionMode", (int)CurrentConnectionMode.Online);
                }
            }
            
            Version addonVersion;
            using (IDatabaseManager dbManager = MNPlatform.Inst.CreateDatabaseManager(DatabaseType.Backup, loginConfig))
            {
                addonVersion = dbManager.AddonVersion;
            }
            Page page = new SchemaHandler(loginConfig).Load(lastCurrentConnectionMode, addonVersion).FirstOrDefault(p => p.Name == calendarOpen.PageName);
            if (page == null || !Configuration.IsPagePageIsValidForConnectionMode(page, lastCurrentConnectionMode))
            {
                return CalendarOpenCheckResult.Error;
            }

            return CalendarOpenCheckResult.Ok;
        }

        /// <summary>
        /// With the integration disabled, the reset flag is stored as true and no reset is needed.
        /// With it enabled, a reset is needed until the flag is true, and ResetCalendarSync stores
        /// true in its finally block, so later logins skip the reset.
        /// </summary>
        private static bool IsCalendarResetNeeded()
        {
            if (!CalendarIntegration.IsEnabled())
            {
                // if the integration is not enabled, we have nothing to reset, ever
                // we start with all false, that must be good for calendar reset       
                using (IAppDBManager appDBManager = MNPlatform.Inst.CreateAppDBManager())
                {
                    appDBManager.SaveSetting("IsCalendarReset", true);
                }

                return false;
            }

            using (IAppDBManager appDBManager = MNPlatform.Inst.CreateAppDBManager())
            {
                return !appDBManager.LoadSettingBool("IsCalendarReset");
            }
        }

        /// <summary>
        /// Does nothing on platforms without calendar support or when the calendar is available.
        /// Otherwise it turns support off for this process and stores the integration as disabled
        /// for this configuration, so later calls return at the first check.
        /// </summary>
        private static void CheckIsCalendarAvailable(LoginConfiguration loginConfiguration)
        {
            if (!MNPlatform.Inst.PlatformBehavior.IsCalendarIntegrationSupported)
            {
                return;
            }

            if (MNPlatform.Inst.CalendarManager.IsAvailable())
            {
                return;
            }

            MNPlatform.Inst.PlatformBehavior.IsCalendarIntegrationSupported = false;

            using (ILoginSettingDatabaseManager appSettings = MNPlatform.Inst.CreateLoginSettingDBManager(loginConfiguration))
            {
                appSettings.SaveSetting("CalendarIntegrationEnabled", false);
            }
        }

        /// <summary>
        /// Runs the reset on a background worker and calls finished whether or not it failed.
        /// </summary>
        private void ResetCalendarAsync(Action finished)
        {
            BackgroundWorkStarter.Start(
                _View,
                (p) =>
                {
                    ResetCalendarSync();
                },
                (ex) =>
                {
                    ActionHelper.Call(finished);
                });
        }

        /// <summary>
        /// Resets all calendar data with the current enabled state. A failure is logged and shown
        /// in the view, and the reset flag is still stored in finally, so a failing reset is not
        /// repeated on every login.
        /// </summary>
        private void ResetCalendarSync()
        {
            try
            {
                bool enabled = CalendarIntegration.IsEnabled();
                using (IAppDBManager appDBManager = MNPlatform.Inst.CreateAppDBManager())
                {
                    MNPlatform.Inst.CalendarManager.ResetAll(appDBManager, enabled);
                }
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                _View.ShowError(ex, null);
            }
            finally
            {
                using (IAppDBManager appDBManager = MNPlatform.Inst.CreateAppDBManager())
                {
                    appDBManager.SaveSetting("IsCalendarReset", true);
                }
            }
        }

        /// <summary>
        /// What Login hands to OnLoginFinished: the connection mode reached and the processing
        /// result that ShowHomeForm navigates with.
        /// </summary>
        public class LoginResult
        {
            public CurrentConnectionMode CurrentConnectionMode { get; set; }
            public PageActionProcessingResult RestoreResult { get; set; }
        }
    }
}
