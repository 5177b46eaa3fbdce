/*
 * Runs a lock screen that unlocks an existing login by PIN, by password or by an O365 sign-in. The
 * constructor picks the starting mode, loads the remaining PIN tries from the login settings
 * database and wires the view's callbacks. The unlock button goes through the modal button
 * callback, and the dialog button's handler calls Unlock, which dispatches to the PIN or password
 * handler and then to CheckLogin. CheckLogin does its work in a background job that fills
 * LockResult; its completion callback shows errors, or on success resets the retry counter, stores
 * a changed password and closes the dialog. Wrong PINs count down a persisted counter, and
 * reaching zero clears the PIN and switches to password or O365 mode.
 */
using System;
using System.Collections.Generic;
using AldeLin.Database;
using AldeLin.Login;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.Utils.Modal;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using AldeLin.WebService;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;

namespace AldeLin.Lock
{
    public class LockViewController : ControllerBase, IModalControllerBase
    {
        /// <summary>
        /// Number of wrong PIN attempts allowed. It is also the value saved whenever the counter is
        /// reset or runs out.
        /// </summary>
        private const int PIN_RETRY_LIMIT_DEFAULT_VALUE = 3;
        private AuthType _AuthType;
        private readonly ILockView _View;
        private Action<int, MNRect> _ModalButtonPressed;
        /// <summary>
        /// When true, CheckLogin checks the password against the stored configuration and makes no
        /// server login.
        /// </summary>
        private bool _IsOfflineLogin;
        /// <summary>
        /// Set the first time the typed PIN reaches the stored PIN's length, so typing triggers at
        /// most one automatic unlock attempt per controller.
        /// </summary>
        private bool _IsPinAlreadyChecked;
        private Action _CloseDialog;

        private string _PIN;
        private bool _IsO365;
        private LoginConfiguration _LoginConfiguration;
        /// <summary>
        /// Password typed in password mode; it is compared with the stored password and used for
        /// the server login.
        /// </summary>
        private string _TempPassword;
        private bool _AbleToLoginOffline;

        /// <summary>
        /// Outcome of the lock screen, filled in by CheckLogin and its completion callback: unlock
        /// state, password, password-changed flag, O365 result and the request to ask for the O365
        /// PIN.
        /// </summary>
        public LockResult LockResult { get; private set; }
        public MNColor BackgroundColor => new MNColor(MNColorType.WindowBackground);
        public bool IsFullScreen => true;
        public bool IsTitleBarVisible => true;

        
        public string TitleIconPath { get; set; }
        public bool IsButtonBarVisible => false;
        private int _PinRetryLimitLeft = PIN_RETRY_LIMIT_DEFAULT_VALUE;

        public LockViewController(ILockView view, LoginConfiguration loginConfiguration, Action closeDialog,
            bool isLoggedIn, bool isOfflineLogin, bool withPasswordOnly, bool ableToLoginOffline)
            : base(view)
        {
            _View = view;
            LockResult = new LockResult();
            string logoPath = IconFactory.Instance.GetLogoImagePath(LogoSize.Small, IconViewType.SmallLogo);
            TitleIconPath = logoPath;
            _IsOfflineLogin = isOfflineLogin;
            _CloseDialog = closeDialog;
            _LoginConfiguration = loginConfiguration;
            _PIN = loginConfiguration.PIN;
            _IsO365 = loginConfiguration.IsO365Auth;

            // PIN mode is chosen only when a PIN is stored and password-only is not requested.
            // Example: PIN "1234" with withPasswordOnly false gives PIN; an empty PIN with O365
            // configured gives O365.
            _AuthType = (string.IsNullOrEmpty(_PIN) | withPasswordOnly) ? (_IsO365 ? AuthType.O365 : AuthType.Password) : AuthType.PIN;

            string leftButtonText = (isLoggedIn) ? Strings.LOG_OUT_TEXT : Strings.CANCEL_BUTTON_TEXT;
            _AbleToLoginOffline = ableToLoginOffline;

            using (var loginSetDB = MNPlatform.Inst.CreateLoginSettingDBManager.Invoke(loginConfiguration))
            {
                // Remaining tries survive across lock screens; the default of 3 is used when
                // nothing has been saved.
                _PinRetryLimitLeft = loginSetDB.LoadSettingInt("PinTryLeft", PIN_RETRY_LIMIT_DEFAULT_VALUE);
            }

            // The tries-left label appears only once some tries have been used, for example "2
            // left" after one wrong PIN.
            if (_AuthType == AuthType.PIN && _PinRetryLimitLeft != PIN_RETRY_LIMIT_DEFAULT_VALUE)
            {
                _View.SetPinLabel(string.Format(Strings.PIN_TRY_LEFT, _PinRetryLimitLeft));
            }

            _View.Init(_AuthType, OnUnlockButtonClicked, OnCancelOrLogoutClicked, OnSwitchModeClicked,
                OnPinChanged, logoPath, _AuthType == AuthType.PIN, GetAuthLabel(_AuthType),
                GetInputScope(_AuthType), leftButtonText, OnEnterPressed, OnLoaded);
        }

        /// <summary>
        /// In O365 mode, sign-in starts as soon as the view has loaded, without waiting for the
        /// unlock button.
        /// </summary>
        void OnLoaded()
        {
            if (_IsO365 && _AuthType == AuthType.O365)
            {
                CheckLogin();
            }
        }

        /// <summary>
        /// The dialog is unlocked only when no message box is showing; otherwise Enter is ignored.
        /// </summary>
        void OnEnterPressed()
        {
            //If the message box dialog is currently shown, the enter key must not affect it.
            if(MNPlatform.Inst.MessageBoxHelper.IsDisplayed){
                return;
            }

            OnUnlockButtonClicked();
        }

        public List<ModalDialogButton> GetModalDialogButtons(bool isLoggedIn)
        {
            return new List<ModalDialogButton>()
            {
                new ModalDialogButtonText(Strings.PIN_UNLOCK,null,
                    r =>
                    {
                        Unlock();
                        return LockResult.IsUnlocked;
                    }),
                new ModalDialogButtonText(isLoggedIn ? Strings.LOG_OUT_TEXT : Strings.CLOSE_BUTTON_TEXT, ModalDialogButtonType.Cancel)
            };
        }

        /// <summary>
        /// OnUnlockButtonClicked passes index 0 to this callback and OnCancelOrLogoutClicked passes
        /// 1.
        /// </summary>
        public void SetModalButtonPressed(Action<int, MNRect> pressed)
        {
            _ModalButtonPressed = pressed;
        }

        private void OnPinChanged(string pin)
        {
            if (_AuthType != AuthType.PIN)
            {
                return;
            }

            // A wrong PIN typed here does not use up a try; tries are counted only by
            // HandlePinUnlock.
            if (!_IsPinAlreadyChecked && pin.Length == _PIN.Length)
            {
                _IsPinAlreadyChecked = true;
                if (pin == _PIN)
                {
                    CheckLogin();
                }
            }
        }

        private void Unlock()
        {
            switch (_AuthType)
            {
                case AuthType.PIN:
                    HandlePinUnlock();
                    break;
                case AuthType.Password:
                    HandlePassword();
                    break;
                case AuthType.O365:
                    CheckLogin();
                    break;
            }
        }

        private void CheckLogin()
        {
            // Set inside the background work and read in the completion callback, which persists
            // the new password only after the login succeeds.
            bool passwordChanged = false;

            // Login attempts run on a separate LoginConfiguration built from the stored one. The
            // stored configuration is changed only for the OData results and, after success, the
            // password.
            LoginConfiguration tempLoginConfig = new LoginConfiguration(_LoginConfiguration);

            var dbmu = new DatabaseManagerUtils(tempLoginConfig);
            // The database type is resolved before the background work starts; it is used later in
            // the completion callback.
            var dbType = dbmu.GetActiveLiveDbType();
            
            BackgroundWorkStarter.Start(_View, p =>
            {
                p.ProgressMessage = Strings.PLEASE_WAIT;

                // Reaching CheckLogin in PIN mode means the PIN already matched, so no server call
                // is made. For O365 the result carries only the configured user.
                if (_AuthType == AuthType.PIN)
                {
                    if (_IsO365) 
                    {
                        var o365User = LoginConfigurationHelper.GetO365User(_LoginConfiguration, null,false);
                        LockResult.O365AuthResult = new O365AuthResult(string.Empty,o365User);    
                    }

                    LockResult.IsUnlocked = true;

                    return;
                }

                O365AuthResult o365AuthResult = null;
                // The O365 token is obtained before the offline check, so an O365 failure is
                // raised even for offline logins.
                if (_IsO365)
                {
                    o365AuthResult = GetO365AuthResult();
                }
                
                if (_IsOfflineLogin)
                {
                    // An offline password login succeeds only if the typed password equals the
                    // stored one.
                    if (_AuthType == AuthType.Password && _TempPassword != _LoginConfiguration.Password)
                    {
                        throw new InvalidCredentialsException();
                    }

                    LockResult.IsUnlocked = true;
                    return;
                }

                string serverLocaleId;

                // Connection monitor timeout and interval, along with the server locale, are
                // loaded from the login settings before the server is contacted.
                using (var loginSetDB = MNPlatform.Inst.CreateLoginSettingDBManager.Invoke(_LoginConfiguration))
                {
                    ConnectionStateMonitor.Instance.TimeoutSec = ConnectionStateMonitorHelper.LoadTimeoutFromDb(loginSetDB);
                    ConnectionStateMonitor.Instance.IntervalSec = ConnectionStateMonitorHelper.LoadIntervalFromDb(loginSetDB);
                    serverLocaleId = loginSetDB.LoadSetting("ServerLocaleId", null);
                }

                p.ProgressMessage = Strings.LOGIN_AUTHENTICATION;

                if (_AuthType == AuthType.Password)
                {
                    if (_TempPassword != _LoginConfiguration.Password)
                    {
                        passwordChanged = true;
                    }

                    tempLoginConfig.Password = _TempPassword;
                    LockResult.Password = tempLoginConfig.Password;
                }
                
                // The OData check runs only while it has not been done yet, and its results are
                // copied back to the stored configuration at once.
                if (!tempLoginConfig.IsODataChecked)
                {
                    Trace.LogInfo("[::] Odata checking during Lockview");
                    LoginController.CheckOData(tempLoginConfig,o365AuthResult);
                    _LoginConfiguration.IsODataChecked = true;
                    _LoginConfiguration.IsOData = tempLoginConfig.IsOData;
                    _LoginConfiguration.CompanyId = tempLoginConfig.CompanyId;
                }
  
                var serverCaller = MNPlatform.Inst.CreateServerCaller.Invoke(
                    tempLoginConfig, new LogoutHandler(),
                    MNPlatform.Inst.CreateLoginSettingDBManager.Invoke(tempLoginConfig),o365AuthResult,serverLocaleId);
                // O365 logins are validated by fetching the user id from the server; basic logins
                // call GetSchemaId instead.
                if (tempLoginConfig.IsO365Auth)
                {
                    GetUserId(o365AuthResult, serverCaller);
                    LockResult.O365AuthResult = o365AuthResult;
                }
                else
                {
                    //Download metadata/about metadata only when using basic authentication
                    serverCaller.GetSchemaId(false, false);
                }

                LockResult.IsUnlocked = true;
            }, ex =>
            {
                // A non-null exception means the background work failed; otherwise success is
                // judged by LockResult.IsUnlocked.
                if (ex != null)
                {
                    // The re-login question is shown only for an O365 authentication failure when
                    // offline login is possible. Answering yes sets AskO365Pin with the configured
                    // user and closes the dialog.
                    if(tempLoginConfig.IsO365Auth && ex is O365AuthenticationFailedException && _AbleToLoginOffline){

                        var exc = ex;
                        // The inner exception's message is preferred when one exists.
                        if (ex.InnerException != null)
                        {
                            exc = ex.InnerException;
                        }

                        string errMsg = ErrorHelper.GetErrorMessage(exc).ToString();

                        MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(
                        Strings.ERROR_TITLE,
                        string.Format("{0}\n{1}\n\n{2}", Strings.ERROR_O365_AUTH_FAILED,errMsg, Strings.O365_AUTH_FAILED_RELOGIN),
                        (yes) =>
                        {
                            if (!yes) return;
                            
                            var o365User = LoginConfigurationHelper.GetO365User(_LoginConfiguration, null, false);
                            this.LockResult.O365AuthResult = new O365AuthResult(string.Empty, o365User);
                            this.LockResult.AskO365Pin = true;
                            _CloseDialog.Invoke();
                        });    
                    }
                    else
                    {
                         MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message);        
                    }
                   
                }
                else if (LockResult.IsUnlocked)
                {
                    //Reset retry
                    SavePinRetries(PIN_RETRY_LIMIT_DEFAULT_VALUE);
                    if (_IsO365)
                    {
                        using (var sm = MNPlatform.Inst.CreateDatabaseManager.Invoke(dbType, tempLoginConfig))
                        {
                            // Clears the stored background sync error only when its saved error
                            // type is 4.
                            if (sm.LoadSettingInt("BGSyncLastErrorType") == 4)
                            {
                                sm.SaveSetting("BGSyncLastError", string.Empty);
                            }
                        }
                    }

                    // The changed password is written to the configuration manager and to the
                    // in-memory configuration only after a successful unlock.
                    if (passwordChanged)
                    {
                        LoginConfigurationManager.Instance.Update(tempLoginConfig);
                        LockResult.PasswordChanged = true;
                        _LoginConfiguration.Password = _TempPassword;
                    }
                    // The null-conditional call skips closing when Destroy has already cleared the
                    // callback.
                    _CloseDialog?.Invoke();
                }
            });
        }

        /// <summary>
        /// PIN mode first tries a silent token refresh and falls back to an interactive GetToken;
        /// the other modes call GetToken directly. Every failure is wrapped in
        /// O365AuthenticationFailedException, and an inner NullReferenceException is replaced by
        /// the generic O365 failure message.
        /// </summary>
        private O365AuthResult GetO365AuthResult()
        {
            O365AuthResult o365AuthResult;

            string o365UserFromConfig = LoginConfigurationHelper.GetO365User(_LoginConfiguration, null,false);
            IADAuthenticator adAuthenticator = MNPlatform.Inst.CreateADAuthenticatorFunc(_LoginConfiguration);

            try
            {
                if (_AuthType == AuthType.PIN)
                {
                    try
                    {
                        o365AuthResult = adAuthenticator.RefreshToken(o365UserFromConfig);
                    }
                    catch (Exception e)
                    {
                        Trace.LogError(e);
                        o365AuthResult = adAuthenticator.GetToken(o365UserFromConfig);
                    }
                }
                else
                {
                    o365AuthResult = adAuthenticator.GetToken(o365UserFromConfig);
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null && ex.InnerException is NullReferenceException)
                {
                    ex = new Exception(Strings.ERROR_O365_AUTH_FAILED);
                }
                throw new O365AuthenticationFailedException(ex);
            }

            //the user has logged in with a user different from the one set in the fn connection dialog        
            if (!string.IsNullOrEmpty(o365UserFromConfig) && !string.IsNullOrEmpty(_LoginConfiguration.O365UserID) &&
                o365UserFromConfig != o365AuthResult.User)
            {
                throw new InvalidCredentialsException();
            }

            return o365AuthResult;
        }

        /// <summary>
        /// The first successful O365 login stores the server's user id and user name; later logins
        /// must return the same id or they fail with InvalidCredentialsException.
        /// </summary>
        private void GetUserId(O365AuthResult o365AuthResult, ServerCaller serverCaller)
        {
            try
            {
                //can throw O365AuthenticationFailedException or others
                string userId = serverCaller.GetUserId();

                if (_LoginConfiguration.O365UserID != userId)
                {
                    if (!string.IsNullOrEmpty(_LoginConfiguration.O365UserID))
                    {
                        throw new InvalidCredentialsException();
                    }
                    else
                    {
                        _LoginConfiguration.O365UserID = userId;
                        _LoginConfiguration.O365User = o365AuthResult.User;
                        LoginConfigurationManager.Instance.Update(_LoginConfiguration, string.Empty,
                            _LoginConfiguration.ConfigurationName);
                    }
                }
            }
            catch (O365AuthenticationFailedException e)
            {
                Trace.LogError(e);
                throw new InvalidCredentialsException();
            }
            catch (Exception e)
            {
                Trace.LogError(e);
                // Disconnection errors, directly or as the inner exception, are turned into
                // O365AuthenticationFailedException, so the completion callback can offer the
                // offline re-login question.
                if (AldeLinServiceCaller.IsDisconnectedException(e) ||
                    (e.InnerException != null && AldeLinServiceCaller.IsDisconnectedException(e.InnerException)))
                {
                    throw new O365AuthenticationFailedException(e.Message);
                }
                // Other errors are rethrown unchanged, keeping their stack trace.
                throw;
            }
        }

        private void HandlePassword()
        {
            // An empty password shows an error and does not start a login.
            _TempPassword = _View.GetPassword();
            if (string.IsNullOrEmpty(_TempPassword))
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_LOGIN_PASSWORD_MANDATORY);
                return;
            }
            CheckLogin();
        }

        private void HandlePinUnlock()
        {
            var pin = _View.GetPin();
            // A PIN shorter than 4 digits is rejected without using up a try.
            if (pin.Length < 4)
            {
                _View.SetPinLabel(Strings.INVALID_PIN);
                return;
            }

            if (pin == _PIN)
            {
                CheckLogin();
                return;
            }
            
            // Example with 3 tries: after the third wrong PIN the counter reaches 0, the PIN is
            // cleared and the mode switches with switching disallowed. The saved value becomes 3
            // again, and the label shows 0 tries left.
            _PinRetryLimitLeft--;

            if (_PinRetryLimitLeft == 0)
            {
                ResetPin();
                SwitchAuthenticationMode(false);
            }

            SavePinRetries(_PinRetryLimitLeft);

            _View.SetPinLabel(string.Format(Strings.PIN_TRY_LEFT, _PinRetryLimitLeft));
        }

        /// <summary>
        /// Zero is stored as the default, so the counter starts full again on the next lock screen.
        /// </summary>
        private void SavePinRetries(int pinRetryLeft)
        {
            using (var loginSetDB = MNPlatform.Inst.CreateLoginSettingDBManager.Invoke(_LoginConfiguration))
            {
                loginSetDB.SaveSetting("PinTryLeft",
                    pinRetryLeft == 0 ? PIN_RETRY_LIMIT_DEFAULT_VALUE : pinRetryLeft);
            }
        }

        /// <summary>
        /// Clears the PIN in the stored configuration and saves IsPINSetViewShown as false.
        /// </summary>
        private void ResetPin()
        {
            _LoginConfiguration.PIN = string.Empty;
            LoginConfigurationManager.Instance.Update(_LoginConfiguration, string.Empty, _LoginConfiguration.ConfigurationName);

            using (var loginSetDB = MNPlatform.Inst.CreateLoginSettingDBManager.Invoke(_LoginConfiguration))
            {
                loginSetDB.SaveSetting("IsPINSetViewShown", false);
            }
        }

        /// <summary>
        /// Toggles between PIN and either O365 or password, depending on the configuration.
        /// allowSwitch is passed to the view along with the matching label and input scope.
        /// </summary>
        private void SwitchAuthenticationMode(bool allowSwitch)
        {
            if (_AuthType == AuthType.PIN)
            {
                _AuthType = _IsO365 ? AuthType.O365 : AuthType.Password;
            }
            else
            {
                _AuthType = AuthType.PIN;
            }

            _View.SetAuthenticationType(_AuthType, allowSwitch,
                GetAuthLabel(_AuthType), GetInputScope(_AuthType));
        }

        private static MNInputScope GetInputScope(AuthType authType)
        {
            return (authType == AuthType.PIN) ? MNInputScope.NumberInteger : MNInputScope.Text;
        }

        /// <summary>
        /// Returns null for any auth type other than the three handled.
        /// </summary>
        private static string GetAuthLabel(AuthType authType)
        {
            return
                authType == AuthType.PIN ?
                    Strings.PIN_ENTER_PIN :
                    authType == AuthType.Password ?
                        Strings.PIN_ENTER_PASSWORD :
                        authType == AuthType.O365 ?
                            Strings.PIN_UNLOCK_O365 : null;
        }

        private void OnUnlockButtonClicked()
        {
            if (_ModalButtonPressed != null)
            {
                _ModalButtonPressed(0, null);
            }
        }

        private void OnCancelOrLogoutClicked()
        {
            if (_ModalButtonPressed != null)
            {
                _ModalButtonPressed(1, null);
            }
        }

        private void OnSwitchModeClicked()
        {
            SwitchAuthenticationMode(true);
        }

        public override bool OnKeyDown(int key)
        {
            return false;
        }

        public override bool OnKeyUp(int key)
        {
            return true;
        }

        /// <summary>
        /// Clears both callbacks after the base teardown, so later presses or completions no longer
        /// reach the dialog through them.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            _CloseDialog = null;
            _ModalButtonPressed = null;
        }
    }
}
