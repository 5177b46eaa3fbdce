/*
 * Decides when the app must show a full-screen lock view and shows it. Activity is recorded by
 * SaveBusyTime, which stores a "LastBusyTime" setting for the logged-in session. LockIfNeeded
 * compares that time with a configurable idle interval and either reports the session as unlocked
 * at once or opens the lock view. The Lock overloads open the view unconditionally. Every path
 * that shows the view goes through ShowLockView, which reports the controller's LockResult to the
 * caller's callback when the dialog closes.
 */
using AldeLin.Database;
using AldeLin.Login;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using System;
using System.Linq;

namespace AldeLin.Lock
{
    /// <summary>
    /// Outcome handed to lock callbacks: whether the user got past the lock, plus any password or
    /// O365 data the lock view gathered.
    /// </summary>
    public class LockResult
    {
        public bool IsUnlocked { get; set; }
        public string Password { get; set; }
        public O365AuthResult O365AuthResult { get; set; }
        public bool AskO365Pin { get; set; }
        public bool PasswordChanged { get; set; }
    }

    public class LockManager
    {
        private static LockManager __Instance;
        /// <summary>
        /// Lazily created singleton; creation is not synchronized, so it is meant to be reached
        /// from one thread.
        /// </summary>
        public static LockManager Instance { get { return __Instance ?? (__Instance = new LockManager()); } }

        /// <summary>
        /// Locking applies only when the login does not save the password, which matches the early
        /// exit in LockIfNeeded.
        /// </summary>
        public bool IsEnabled()
        {
            return !SessionManager.Instance.LoginConfiguration.SavePassword;
        }

        /// <summary>
        /// Shows the lock view without checking idle time, as a logged-in user and offline when the
        /// connection mode is offline.
        /// </summary>
        public void Lock(object modalOwner, Action<LockResult> lockViewClosedAction)
        {
            ShowLockView(modalOwner, true, SessionManager.Instance.LoginConfiguration,
                ConnectionStateManager.Inst.CurrentConnectionMode == CurrentConnectionMode.Offline,
                false, false, lockViewClosedAction);
        }

        /// <summary>
        /// Chooses the dialog owner: the topmost message box if there is one, otherwise the last
        /// shown modal controller, which may be null.
        /// </summary>
        public void LockIfNeeded(Action<LockResult> lockViewClosedAction)
        {
            object modalOwner = MNPlatform.Inst.MessageBoxHelper.GetTopMost();
            if (modalOwner == null)
            {
                modalOwner = MNPlatform.Inst.ModalDialogHandler.GetShownControllers().LastOrDefault();
            }

            LockIfNeeded(modalOwner, lockViewClosedAction);
        }

        public void LockIfNeeded(object modalOwner, Action<LockResult> lockViewClosedAction)
        {
            LockIfNeeded(modalOwner, SessionManager.Instance.SettingsByLogin,
                true, ConnectionStateManager.Inst.CurrentConnectionMode == CurrentConnectionMode.Offline, SessionManager.Instance.LoginConfiguration,
                lockViewClosedAction);
        }

        /// <summary>
        /// The callback gets IsUnlocked = true at once when no lock is due. If a lock view is
        /// already open, it returns without calling the callback, so the caller's continuation does
        /// not run.
        /// </summary>
        public void LockIfNeeded(object modalOwner, ILoginSettingDatabaseManager loginSettingDb, bool isLoggedIn, bool isOfflineLogin, LoginConfiguration loginConfig,
            Action<LockResult> lockViewClosedAction)
        {
            // Setting is stored in tenths of a minute: the default 10 gives 1.0 minute, and 25
            // gives 2.5 minutes.
            float waitingTimeMin = LoadLockWaitIntervalMin(loginSettingDb);

            LockResult lockResult = new LockResult { IsUnlocked = true };

            // An interval of 0 or a saved password turns locking off.
            if (waitingTimeMin == 0 || loginConfig.SavePassword)
            {
                lockViewClosedAction(lockResult);
                return;
            }

            DateTime lastTime = loginSettingDb.LoadSettingDateTime("LastBusyTime");
            // No busy time has been recorded yet, so there is nothing to measure idleness against.
            if (lastTime == DateTime.MinValue)
            {
                lockViewClosedAction(lockResult);
                return;
            }

            // Still inside the idle window: with a last time of 10:00 and 2.5 minutes, any check
            // before 10:02:30 UTC passes without a lock.
            if (DateTime.UtcNow < lastTime.AddMinutes(waitingTimeMin))
            {
                lockViewClosedAction(lockResult);
                return;
            }

            // Prevents a second lock view from stacking on one that is already open.
            if (MNPlatform.Inst.ModalDialogHandler.IsAlreadyShowing(typeof(LockViewController)))
            {
                return;
            }

            ShowLockView(modalOwner, isLoggedIn, loginConfig, isOfflineLogin, false, false, lockViewClosedAction);
        }

        /// <summary>
        /// Opens the view as not logged in, letting the caller force password-only mode and allow
        /// offline login.
        /// </summary>
        public void Lock(object owner, LoginConfiguration loginConfiguration, bool isOfflineLogin, bool withPasswordOnly, bool ableTologinOffline, 
            Action<LockResult> lockViewClosedAction)
        {
            ShowLockView(owner, false, loginConfiguration, isOfflineLogin, 
                withPasswordOnly, ableTologinOffline,
                (LockResult lockResult) =>
                {
                    ActionHelper.Call(lockViewClosedAction, lockResult);
                });
        }


        public void SaveBusyTime()
        {
            // Without a logged-in session there is no per-login settings store to write to.
            if (SessionManager.Instance == null || !SessionManager.Instance.IsLoggedIn)
            {
                return;
            }

            SessionManager.Instance.SettingsByLogin.SaveSetting("LastBusyTime", DateTime.Now);
        }

        private void ShowLockView(object modalOwner, bool isLoggedIn, LoginConfiguration loginConfig, bool isOfflineLogin, 
            bool withPasswordOnly, bool ableToLoginOffline, Action<LockResult> lockViewClosedAction)
        {
            // For O365 logins with a PIN, the token is refreshed first. If the refresh fails, the
            // error is logged and the view falls back to password-only mode rather than offering
            // the PIN.
            if (loginConfig.IsO365Auth && !String.IsNullOrEmpty(loginConfig.PIN))
            {
                IADAuthenticator authenticator = MNPlatform.Inst.CreateADAuthenticatorFunc(loginConfig);
                try
                {
                    authenticator.RefreshToken(loginConfig.O365User);
                }
                catch (Exception ex)
                {
                    withPasswordOnly = true;
                    Trace.LogError(ex);
                }
            }

            // The close lambda captures dialog before it is assigned and reads it only when it
            // runs. The controller must not close the dialog before ShowModalDialog returns.
            ICloseableDialog dialog = null;
            ILockView lockView = MNPlatform.Inst.ViewFactory.CreateLockView();
            LockViewController lockController = new LockViewController(lockView, loginConfig, () => { dialog.CloseDialog(); }, 
                isLoggedIn, isOfflineLogin, withPasswordOnly, ableToLoginOffline);
            dialog = MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(modalOwner, loginConfig.ConfigurationName,
                lockController, lockController.GetModalDialogButtons(isLoggedIn),
                ModalDialogSize.FullScreen, ModalDialogStyle.Basic,
                (bool byButton) =>
                {
                    // Whatever way the dialog closes, the callback receives the controller's
                    // current LockResult.
                    ActionHelper.Call(lockViewClosedAction, lockController.LockResult);
                }, isMessageBox: false, isPage: false, isLockView: true);
        }

        private float LoadLockWaitIntervalMin(ILoginSettingDatabaseManager loginSettingDb)
        {
            int iDefaultWaitInterval = loginSettingDb.LoadSettingInt("LockWaitInterval", 10);
            // Float division keeps fractional minutes; integer division would turn 25 into 2.
            return iDefaultWaitInterval / 10.0F;
        }
    }
}
