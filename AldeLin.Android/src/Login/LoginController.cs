/*
 * Runs the login page: it picks and displays the stored login configuration, runs the login on a
 * background worker, and then either opens the home pages or reports the failure. The constructor
 * wires the view callbacks, loads the selected configuration and applies its theme. A login click
 * builds a copy of the configuration with the typed password and language, and StartLogin resolves
 * the connection modes. Login then authenticates, creates the session and downloads the
 * configuration in the background, and OnLoginFinished handles the outcome on completion. Field
 * _LoginConfiguration is shared by the login, the configuration list dialog and the O365 PIN
 * check, and each of them can replace it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AldeLin.Resources.Strings;
using AldeLin.Database;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using AldeLin.WebService;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;

namespace AldeLin.Login
{
    /// <summary>
    /// Controller of <see cref="ILoginView"/> interface.
    /// </summary>
    public class LoginController : PageControllerBase
    {
        #region Fields

        /// <summary>
        /// The page view; its callbacks are wired in the constructor, and it is handed to the
        /// background worker starter and to the data exporter.
        /// </summary>
        private ILoginView _View;
        /// <summary>
        /// Currently selected configuration; replaced by InitLoginConfiguration, by Login with the
        /// copy holding the typed password and language, and by the configuration list dialog's
        /// close handler, while AskingO365Pin reads its O365 flags and PIN.
        /// </summary>
        private LoginConfiguration _LoginConfiguration;
        /// <summary>
        /// Non-null only while the configuration list dialog is open, because the dialog's close
        /// handler resets it in its finally block; OnFileActivated uses it to tell whether that
        /// dialog is the modal on screen.
        /// </summary>
        private LoginConfigurationListController _LoginListController;
        /// <summary>
        /// Opaque navigation target passed to MNPlatform.Inst.Navigate when the home pages are
        /// shown.
        /// </summary>
        private object _Frame;
        /// <summary>
        /// When set, StartLogin ignores the stored connection modes and forces this one; it stays
        /// null with the two-argument constructor.
        /// </summary>
        private CurrentConnectionMode? _DefaultCurrentConnectionMode;

        #endregion

        /// <summary>
        /// Initialize a new instance of <see cref="LoginController"/>.
        /// </summary>
        /// <param name="view">An instance of <see cref="ILoginView"/>.</param>
        /// <param name="frame">An instance of Frame.</param>
        /// <param name="defaultCurrentConnectionMode">A default value for what the current connection mode should be set to</param>
        public LoginController(ILoginView view, object frame, CurrentConnectionMode defaultCurrentConnectionMode) : this(view, frame)
        {
            // The chained constructor has already run by now, so the view and the configuration
            // are set up before the forced mode is stored.
            _DefaultCurrentConnectionMode = defaultCurrentConnectionMode;
        }

        /// <summary>
        /// Initialize a new instance of <see cref="LoginController"/>.
        /// </summary>
        /// <param name="view">An instance of <see cref="ILoginView"/>.</param>
        /// <param name="frame">An instance of Frame.</param>
        public LoginController(ILoginView view, object frame) : base(view)
        {
            _View = view;
            _Frame = frame;
            // Registers the login, the configuration list opener (with no import stream), About
            // and file activation callbacks.
            _View.Init(OnLoginClicked, () => OnShowLoginConfigsClicked(null), ShowAbout, OnFileActivated);
            // Must run before the theme setup, because the login settings database below is opened
            // for the configuration chosen here.
            InitLoginConfiguration();
            using (var settingDb = MNPlatform.Inst.CreateLoginSettingDBManager(_LoginConfiguration))
            {
                ThemeManager.Instance.Initialize(settingDb);
            }
            // Colors are applied after the login settings database has been read and disposed.
            ThemeManager.Instance.ApplyColors();
        }

        /// <summary>
        /// Also called from ShowHomeForm, so after a login the page fields reflect values stored
        /// during it, such as a newly learned O365 user id.
        /// </summary>
        public void InitLoginConfiguration()
        {
            using (var settingDbMan = MNPlatform.Inst.CreateSettingDBManager())
            {
                // Name saved the last time a configuration was chosen in the list dialog or
                // created as the demo default.
                var configName = settingDbMan.LoadSetting("LoginConfigSelectedName");
                _LoginConfiguration = LoginConfigurationManager.Instance.Get(configName);
                // A demo name or an unknown name both fall back to the demo server configuration;
                // it is added and made the saved selection only when no configurations exist,
                // otherwise it is shown without being stored.
                if ((configName == LoginConfigurationHelper.DemoServerLoginConfigName) || (_LoginConfiguration == null))
                {
                    _LoginConfiguration = LoginConfigurationHelper.GetDemoServerConfig();
                    if (LoginConfigurationManager.Instance.GetSortedNames().Count == 0)
                    {
                        LoginConfigurationManager.Instance.AddAndRenameIfNeeded(_LoginConfiguration);
                        settingDbMan.SaveSetting("LoginConfigSelectedName", _LoginConfiguration.ConfigurationName);
                    }
                }
                // The password is cleared on a new instance built from the selection, not on
                // _LoginConfiguration, so a login still starts from the selected configuration.
                var displayedLoginConfig = new LoginConfiguration(_LoginConfiguration);

                if (!displayedLoginConfig.SavePassword)
                {
                    displayedLoginConfig.Password = String.Empty;
                }

                DisplayLoginConfig(displayedLoginConfig);
            }
        }

        private void DisplayLoginConfig(LoginConfiguration uiLoginConfig)
        {
            // O365 configurations show the O365 user id under its own label; all others show the
            // plain username.
            var usernameResStr = uiLoginConfig.IsO365Auth ? Strings.O365_USER_ID : Strings.LOGIN_USERNAME;
            var username = uiLoginConfig.IsO365Auth ? uiLoginConfig.O365UserID : uiLoginConfig.Username;
            var iconPath = MNPlatform.Inst.CreateFileHelper(uiLoginConfig).GetAppIconPath();
            _View.SetLoginConfig(uiLoginConfig, usernameResStr, username, iconPath);
        }

        /// <summary>
        /// The normal path passes false for the forced offline flag; only the O365 relogin question
        /// in OnLoginFinished calls StartLogin with true.
        /// </summary>
        private void OnLoginClicked(string password, string language, MNRect rect)
        {
            Trace.LogInfo("[::] Login started");
            StartLogin(password, language, false, rect);
        }

        /// <summary>
        /// Runs on the UI thread: it validates a login copy of the selection, resolves the
        /// connection modes, then runs Login in the background with OnLoginFinished as the
        /// completion handler.
        /// </summary>
        private void StartLogin(string password, string language, bool forceOfflineWithoutO365Login, MNRect rect)
        {
            CurrentConnectionMode lastCurrentConnectionMode;
            ConnectionMode lastConnectionMode;
            var loginConfig = new LoginConfiguration(_LoginConfiguration) {Password = password};
            // An empty or null language falls back to the current language from the helper.
            loginConfig.Language = string.IsNullOrEmpty(language) ? LoginConfigurationHelper.GetCurrentLanguage() : LoginConfigurationHelper.GetCurrentLanguage(language);
            // Returns without starting any background work when the field check fails.
            if (!LoginConfigurationHelper.CheckLoginConfigurationFields(loginConfig, true))
            {
                return;
            }

            //We create this here as we need it in the dummy db converter, so that we avoid double conversions
            new DatabaseManagerUtils(loginConfig).GetActiveLiveDbType();

            // Without a forced mode, the modes come from this configuration's login settings; a
            // missing "CurrentConnectionMode" entry means no earlier login, so it starts Online
            // with OnlineOffline.
            if (!_DefaultCurrentConnectionMode.HasValue)
            {
                using (var settingDb = MNPlatform.Inst.CreateLoginSettingDBManager(loginConfig))
                {
                    var currentMode = settingDb.LoadSetting("CurrentConnectionMode");
                    if (currentMode == null)
                    {
                        lastCurrentConnectionMode = CurrentConnectionMode.Online;
                        lastConnectionMode = ConnectionMode.OnlineOffline;
                    }
                    else
                    {
                        // Both modes are stored as ints; a missing general mode defaults to
                        // OnlineOffline.
                        lastCurrentConnectionMode = (CurrentConnectionMode) settingDb.LoadSettingInt("CurrentConnectionMode", 0);
                        lastConnectionMode = (ConnectionMode) settingDb.LoadSettingInt("GeneralSetting_ConnMode", (int) ConnectionMode.OnlineOffline);
                    }
                }
            }
            else
            {
                lastCurrentConnectionMode = _DefaultCurrentConnectionMode.Value;
                // A forced Online maps to OnlineOnly and any other forced value to OfflineOnly, so
                // a forced mode never allows switching between them.
                lastConnectionMode = (lastCurrentConnectionMode == CurrentConnectionMode.Online ? ConnectionMode.OnlineOnly : ConnectionMode.OfflineOnly);
            }

            // The lambdas capture the resolved locals; whether a mode was forced is passed on as
            // forceCurrentConnectionMode, and the completion handler receives the exception and
            // the returned wrapper.
            BackgroundWorkStarter.StartWithRet(_View, p => Login(p, loginConfig, lastCurrentConnectionMode, lastConnectionMode, _DefaultCurrentConnectionMode.HasValue, forceOfflineWithoutO365Login),
                                            (ex, res) => OnLoginFinished(ex, lastConnectionMode, lastCurrentConnectionMode, res, loginConfig, forceOfflineWithoutO365Login, rect));
        }

        /// <summary>
        /// Background part of the login; failures leave it as exceptions and reach OnLoginFinished
        /// through the worker's completion callback, while success returns the previous connection
        /// mode reported by the downloader.
        /// </summary>
        private ValueTypeWrapper<CurrentConnectionMode> Login(IProgressView progressView, LoginConfiguration loginConfiguration,
            CurrentConnectionMode lastCurrentConnectionMode, ConnectionMode connMode, bool forceCurrentConnectionMode, bool forceOfflineWithoutO365Login)
        {
            progressView.ProgressMessage = Strings.LOGIN_AUTHENTICATION;
            // Stores the copy with the typed password and language as the selection; the rest of
            // this method and AskingO365Pin read it from the field.
            _LoginConfiguration = loginConfiguration;

            O365AuthResult o365AuthResult = null;
            // Forced offline relogin: no token is requested; an empty token with the stored O365
            // user is used, and Online is lowered to Offline so the downloader only checks the
            // offline configuration.
            if (forceOfflineWithoutO365Login)
            {
                //As we doesn't know the currentConnMode, everything is possible at this time
                if (lastCurrentConnectionMode == CurrentConnectionMode.Online)
                {
                    lastCurrentConnectionMode = CurrentConnectionMode.Offline;
                }
                var o365User = LoginConfigurationHelper.GetO365User(_LoginConfiguration);
                o365AuthResult = new O365AuthResult(string.Empty, o365User);
            }
            else if (_LoginConfiguration.IsO365Auth)
            {
                var o365User = LoginConfigurationHelper.GetO365User(_LoginConfiguration);
                var authenticator = MNPlatform.Inst.CreateADAuthenticatorFunc(_LoginConfiguration);
                try
                {
                    // With a saved password and a known user id, a silent token refresh is tried
                    // first, and an interactive GetToken is used if the refresh throws.
                    if (_LoginConfiguration.SavePassword && !string.IsNullOrEmpty(loginConfiguration.O365UserID))
                    {
                        try
                        {
                            o365AuthResult = authenticator.RefreshToken(o365User);
                        }
                        catch (Exception ex)
                        {
                            Trace.LogError(ex);
                            o365AuthResult = authenticator.GetToken(o365User);
                        }
                    }
                    else
                    {
                        o365AuthResult = authenticator.GetToken(o365User);
                    }
                }
                catch (Exception ex)
                {
                    // Any token failure is wrapped in O365AuthenticationFailedException so
                    // OnLoginFinished can offer an offline relogin; an inner
                    // NullReferenceException is replaced by a generic O365 failure message first.
                    if (ex.InnerException != null && ex.InnerException is NullReferenceException)
                    {
                        ex = new Exception(Strings.ERROR_O365_AUTH_FAILED);
                    }
                    throw new O365AuthenticationFailedException(ex);
                }

                // When a user was already known for this configuration, a token issued to a
                // different user is rejected.
                if (!string.IsNullOrEmpty(o365User) && !string.IsNullOrEmpty(loginConfiguration.O365UserID) && o365User != o365AuthResult.User)
                {
                    throw new InvalidCredentialsException();
                }
            }

            // The session is created before the server calls below because the server caller is
            // taken from SessionManager.Instance.
            var databaseType = new DatabaseManagerUtils(_LoginConfiguration).GetActiveLiveDbType();
            SessionManager.Create(_LoginConfiguration, databaseType, o365AuthResult);

            // For an online O365 login the server user id is checked: a stored id that differs is
            // rejected, and an empty stored id is filled with this user and saved to the
            // configuration manager.
            if (!forceOfflineWithoutO365Login && _LoginConfiguration.IsO365Auth)
            {
                try
                {
                    var userId = SessionManager.Instance.ServerCaller.GetUserId();
                    if (loginConfiguration.O365UserID != userId)
                    {
                        if (!string.IsNullOrEmpty(loginConfiguration.O365UserID)) //We logged to a different user
                        {
                            throw new InvalidCredentialsException();
                        }

                        loginConfiguration.O365UserID = userId;
                        loginConfiguration.O365User = o365AuthResult.User;
                        LoginConfigurationManager.Instance.Update(loginConfiguration, string.Empty, loginConfiguration.ConfigurationName);
                    }
                }
                catch (O365AuthenticationFailedException o365Ex)
                {
                    Trace.LogError(o365Ex);
                    throw new InvalidCredentialsException();
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                    // A disconnection, directly or as the inner exception, is turned into an O365
                    // failure so the offline relogin question can be asked; anything else is
                    // rethrown unchanged.
                    if (AldeLinServiceCaller.IsDisconnectedException(ex) ||
                        (ex.InnerException != null && AldeLinServiceCaller.IsDisconnectedException(ex.InnerException)))
                    {
                        throw new O365AuthenticationFailedException(ex);
                    }
                    throw;
                }
            }

            var configDownloader = new ConfigurationDownloader(progressView, _LoginConfiguration, o365AuthResult);
            CurrentConnectionMode previousCurrentConnectionMode;
            bool isQuerylistXmlEmpty;
            // An Online mode asks for a full login, any other mode only checks the offline
            // configuration; the downloader also reports the previous mode and whether the query
            // list was empty.
            var pages = configDownloader.Login(new LoginInfo(
                lastCurrentConnectionMode == CurrentConnectionMode.Online ? LoginGoal.Login : LoginGoal.CheckOfflineConfigurationOnly,
                lastCurrentConnectionMode, connMode, forceCurrentConnectionMode, forceOfflineWithoutO365Login), out previousCurrentConnectionMode, out isQuerylistXmlEmpty);

            // The session is marked initialized only when a query list was received;
            // OnLoginFinished checks this flag to choose between showing the home pages and
            // closing the session.
            if (!isQuerylistXmlEmpty)
            {
                SessionManager.Instance.InitWithConfiguration(new Configuration(pages));
                SessionManager.Instance.Initialized = true;
            }

            // OnLoginFinished treats a null wrapper as no result and falls back to the mode the
            // login started with.
            return new ValueTypeWrapper<CurrentConnectionMode>(previousCurrentConnectionMode);
        }

        /// <summary>
        /// Runs when the background login ends: an error leads to a dialog, an initialized session
        /// with pages leads to the home pages, and anything else closes the session.
        /// </summary>
        private void OnLoginFinished(Exception ex, ConnectionMode connectionMode, CurrentConnectionMode lastCurrentConnectionMode, ValueTypeWrapper<CurrentConnectionMode> newCurrentConnectionMode,
            LoginConfiguration loginConfig, bool isForcedO365OfflineLogin, MNRect rect)
        {
            Trace.LogInfo("[::] Login finished");
            var currentConnectionMode = newCurrentConnectionMode == null ? lastCurrentConnectionMode : newCurrentConnectionMode.Value;
            if (ex != null)
            {
                var realEx = ex;
                var offerExport = false;
                LoginException loginEx = null;
                var isDisconnectedException = AldeLinServiceCaller.IsDisconnectedException(ex);
                if (ex is LoginException)
                {
                    loginEx = (LoginException)ex;
                    realEx = loginEx.InnerException;
                    // Exporting app data is offered only when the user was authenticated, the
                    // failing configuration is known and the cause is not a license error.
                    offerExport = loginEx.UserAuthenticated && (loginEx.LoginConfiguration != null) && ((realEx == null) || !(realEx is InvalidLicenseException));
                }
                else if (ex is O365AuthenticationFailedException)
                {
                    realEx = ex.InnerException;
                    // When an offline database exists and the mode is not OnlineOnly, the session
                    // is closed and the user is asked to log in offline; on yes and a passed PIN
                    // check, StartLogin runs again with the forced offline flag. The early return
                    // skips the other error handling.
                    if (HasOfflineDatabase(loginConfig) && connectionMode != ConnectionMode.OnlineOnly)
                    {
                        CloseDatabasesAndSession();
                        string errMsg = ErrorHelper.GetErrorMessage(realEx).ToString();
                        MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.ERROR_TITLE, $"{errMsg}\n\n{Strings.O365_AUTH_FAILED_RELOGIN}", yes =>
                        {
                            if (!yes)
                            {
                                return;
                            }
                            AskingO365Pin(ok =>
                            {
                                if (ok)
                                {
                                    StartLogin(loginConfig.Password, loginConfig.Language, true, rect);
                                }
                            });
                        });
                        return;
                    }
                }
                // After the message is shown, a passed PIN check opens the home pages with the
                // exception's mode, or the resolved mode when it has none; a disconnection is
                // passed on so the connection monitor starts with it.
                if (realEx is ConfigLoadedException) //LoginErrors.EnteringOfflineMode
                {
                    var configLoadedExc = (ConfigLoadedException)realEx;
                    realEx = ErrorHelper.GetRealExFromConfigLoadedError(configLoadedExc);
                    ErrorHelper.ShowConfigLoadedException(realEx, () => AskingO365Pin(ok =>
                    {
                        if (ok)
                        {
                            ShowHomeForm(configLoadedExc.CurrentConnectionMode ?? currentConnectionMode, isDisconnectedException, isDisconnectedException ? realEx : null);
                        }
                        else
                        {
                            CloseDatabasesAndSession();
                        }
                    }));
                }
                else
                {
                    // The session is closed before any message so a failed login leaves no open
                    // databases behind.
                    CloseDatabasesAndSession();
                    if (offerExport)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithButtons(Strings.ERROR_TITLE, ErrorHelper.GetErrorMessage(realEx).ToString(),
                            new ModalDialogButton[] { new ModalDialogButtonText(ModalDialogButtonType.OK), new ModalDialogButtonText(Strings.EXPORT_APP_DATA) }, (index, isChecked) =>
                            {
                                // Index 0 is the OK button and only closes; index 1 starts the
                                // data export for the selected configuration.
                                if (index == 0)
                                {
                                    return;
                                }
                                var fileHelper = MNPlatform.Inst.CreateFileHelper(loginConfig);
                                var exporter = new AppDataExporter(fileHelper);
                                exporter.StartExport(_View, rect, _LoginConfiguration.ConfigurationName);
                            });
                    }
                    else
                    {
                        ErrorHelper.ShowError(realEx);
                    }
                }
            }
            else if (SessionManager.Instance.Initialized && SessionManager.Instance.Configuration.Pages != null)
            {
                bool connModeWasSetToDisconnected;
                // A forced offline relogin in an automatic online/offline mode starts
                // disconnected; otherwise the connection monitor's current state decides.
                if (isForcedO365OfflineLogin && ConnectionModeHelper.IsCurrentConnectionModeAutoOnlineOffline(currentConnectionMode))
                {
                    connModeWasSetToDisconnected = true;
                }
                else
                {
                    connModeWasSetToDisconnected = !ConnectionStateMonitor.Instance.IsOnline;
                }

                ShowHomeForm(currentConnectionMode, connModeWasSetToDisconnected, null);
            }
            else
            {
                // Reached when the login succeeded but the session was not initialized, for
                // example after an empty query list, so nothing is navigated to.
                CloseDatabasesAndSession();
            }
        }

        /// <summary>
        /// Opens the backup database manager for this configuration only for the check and disposes
        /// it right after.
        /// </summary>
        private bool HasOfflineDatabase(LoginConfiguration loginConfig)
        {
            using (var dbManager = MNPlatform.Inst.CreateDatabaseManager(DatabaseType.Backup, loginConfig))
            {
                return ConfigurationDownloader.HasOfflineDatabase(dbManager, loginConfig);
            }
        }

        /// <summary>
        /// Does nothing without a session; otherwise each database that exists is closed, and then
        /// the session is destroyed.
        /// </summary>
        private void CloseDatabasesAndSession()
        {
            if (SessionManager.Instance == null)
            {
                return;
            }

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

        /// <summary>
        /// The PIN is asked only for O365 configurations without a saved password and with a
        /// non-empty PIN; in every other case the action proceeds as if approved.
        /// </summary>
        private void AskingO365Pin(Action<bool> finishedAction)
        {
            if (!_LoginConfiguration.IsO365Auth || _LoginConfiguration.SavePassword || String.IsNullOrEmpty(_LoginConfiguration.O365PIN))
            {
                finishedAction(true);
                return;
            }

            AskingO365Pin(_LoginConfiguration.O365PIN, finishedAction);
        }

        /// <summary>
        /// Shows a modal input; OK passes only when the typed value equals the PIN, a wrong value
        /// shows an error and asks again, and Cancel reports false, so the loop ends only on a
        /// match or a cancel.
        /// </summary>
        private void AskingO365Pin(string pin, Action<bool> finishedAction)
        {
            var model = MNPlatform.Inst.ViewFactory.CreateInputView();
            model.Init(String.Empty, Strings.PROVIDE_O365_PIN, true);

            var controller = new ControllerWithViewBase(model);
            // Colons are trimmed from both ends of the PIN label for use as the dialog title.
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.O365_PIN.Trim(':'), controller, ModalDialogButtonListHelper.GetOKCancelButtons(rect =>
            {
                if (model.Value == pin)
                {
                    finishedAction(true);
                }
                else
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.INVALID_PIN,
                        () => AskingO365Pin(pin, finishedAction));
                }
            }, rect => finishedAction(false)), ModalDialogSize.Normal, ModalDialogStyle.AldeLinBlue, null, false);
        }

        /// <summary>
        /// Persists the mode, refreshes the login page fields, creates the connection state with
        /// the online flag, starts background synchronization and the connection monitor, and then
        /// navigates to the pages view.
        /// </summary>
        private void ShowHomeForm(CurrentConnectionMode connectionMode, bool disconnected, Exception ex)
        {
            Trace.LogInfo("[::] Show home");
            // Saved so the next StartLogin without a forced mode reads it back from the login
            // settings.
            SessionManager.Instance.SettingsByLogin.SaveSetting("CurrentConnectionMode", (int)connectionMode);

            InitLoginConfiguration();

            SessionManager.Instance.ServerCaller.ConnectionStateChangedCallNeeded = true;
            // The second argument is the online flag, so a disconnected start passes false.
            ConnectionStateManager.Create(connectionMode, !disconnected);
            AldeLin.Synchronization.BackgroundSynchronizerHelper.Start();
            ConnectionStateMonitorHelper.Start(ex);
            MNPlatform.Inst.Navigate(_Frame, NavigationViewType.Pages);
        }

        /// <summary>
        /// Only the About item is handled; any exception from it is shown as an error instead of
        /// propagating to the menu.
        /// </summary>
        private void OnMenuClicked(string menuId)
        {
            try
            {
                if (menuId == "MENU_ABOUT")
                {
                    ShowAbout();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// The login page's main menu holds only the About item.
        /// </summary>
        public override List<MNMenuItem> GetMainMenuItems()
        {
            return new List<MNMenuItem> {GetAboutMenuItem()};
        }

        public override void OnMainMenuItemClicked(string id)
        {
            OnMenuClicked(id);
        }

        /// <summary>
        /// The login page has no title and no page image.
        /// </summary>
        public override string GetTitle()
        {
            return null;
        }

        public override string GetPageImagePath()
        {
            return null;
        }

        #region Login configurations

        /// <summary>
        /// Opens the configuration list dialog unless it is already open; in both cases a given
        /// stream is then imported into the open list controller.
        /// </summary>
        private void OnShowLoginConfigsClicked(MemoryStream loginConfigsXmlStream)
        {
            var view = MNPlatform.Inst.ViewFactory.CreateLoginConfigurationListView();

            if (_LoginListController == null)
            {
                _LoginListController = new LoginConfigurationListController(view, _LoginConfiguration.ConfigurationName);
                MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(null, Strings.MENU_LOGIN_CONFIGS, _LoginListController, _LoginListController.GetButtons(),
                    ModalDialogSize.Normal, ModalDialogStyle.SeeThroughBlue, b =>
                {
                    try
                    {
                        var newConfSelected = false;
                        LoginConfiguration model;
                        // An explicit selection is loaded, and it counts as new when its name
                        // differs or its contents changed; for example, the same name with an
                        // edited field fails Equals, so the theme is reapplied.
                        if (_LoginListController.SelectedConfigName != null)
                        {
                            model = LoginConfigurationHelper.GetConfiguration(_LoginListController.SelectedConfigName);
                            newConfSelected = (_LoginListController.SelectedConfigName != _LoginConfiguration.ConfigurationName)
                                               || !model.Equals(_LoginConfiguration);
                            _LoginConfiguration = model;
                        }
                        else if (_LoginListController.CurrentLoginConfigName == null)
                        {
                            newConfSelected = true;
                            _LoginConfiguration = LoginConfigurationHelper.GetDemoServerConfig();
                        }
                        else
                        {
                            // The list's current configuration is loaded when its name differs
                            // from the field; otherwise the same name is reloaded so edits made in
                            // the dialog are picked up.
                            if (_LoginConfiguration.ConfigurationName != _LoginListController.CurrentLoginConfigName)
                            {
                                _LoginConfiguration = LoginConfigurationHelper.GetConfiguration(_LoginListController.CurrentLoginConfigName);
                            }
                            else
                            {
                                _LoginConfiguration = LoginConfigurationHelper.GetConfiguration(_LoginConfiguration.ConfigurationName);
                            }
                        }

                        var displayedLoginConfig = new LoginConfiguration(_LoginConfiguration);
                        if (!_LoginConfiguration.SavePassword)
                        {
                            displayedLoginConfig.Password = String.Empty;
                        }

                        using (var settingDbMan = MNPlatform.Inst.CreateSettingDBManager())
                        {
                            // The choice is saved so InitLoginConfiguration restores it on the
                            // next start.
                            settingDbMan.SaveSetting("LoginConfigSelectedName", _LoginConfiguration.ConfigurationName);
                            using (var settingDb = MNPlatform.Inst.CreateLoginSettingDBManager(_LoginConfiguration))
                            {
                                // A missing "CacheableImagesLocation" setting reads as true, which
                                // turns external storage off for cacheable files.
                                MNPlatform.Inst.SystemFileHelper.UseExternalStorageForCacheableFiles = !settingDb.LoadSettingBool("CacheableImagesLocation", true);
                            }
                        }

                        // The theme is reloaded only when the selection changed, so closing the
                        // dialog unchanged keeps the current colors.
                        if (newConfSelected)
                        {
                            using (var settingDb = MNPlatform.Inst.CreateLoginSettingDBManager(_LoginConfiguration))
                            {
                                ThemeManager.Instance.Initialize(settingDb);
                                ThemeManager.Instance.ApplyColors();
                            }
                        }

                        DisplayLoginConfig(displayedLoginConfig);
                    }
                    catch (Exception ex)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message);
                    }
                    finally
                    {
                        // Cleared even after an error, so the next request opens a fresh dialog
                        // and OnFileActivated no longer sees the list as open.
                        _LoginListController = null;
                    }
                }, false);
            }

            if (loginConfigsXmlStream != null)
            {
                _LoginListController.Import(loginConfigsXmlStream);
            }
        }

        /// <summary>
        /// Marshals onto the UI thread; the import is refused with a toast while any other modal,
        /// message box, progress, configuration editor or file dialog is showing, while an open
        /// list dialog without its editor receives the stream.
        /// </summary>
        public void OnFileActivated(MemoryStream stream)
        {
            MNPlatform.Inst.BeginInvoke(() =>
            {
                if (((MNPlatform.Inst.ModalDialogHandler.IsModalDialogShowing) && (_LoginListController == null))
                    || (MNPlatform.Inst.MessageBoxHelper.IsDisplayed) || (_View.IsProgressVisible) 
                    || ((_LoginListController != null) && _LoginListController.IsConfigurationEditorShown) 
                    || MNPlatform.Inst.FileOpenSaveHandler.IsDialogVisible)
                {
                    MNPlatform.Inst.ToastHelper.ShowWithForce(Strings.IMPORT_FAILED);
                }
                else
                {
                    OnShowLoginConfigsClicked(stream);
                }
            });
        }

        #endregion
    }
}
