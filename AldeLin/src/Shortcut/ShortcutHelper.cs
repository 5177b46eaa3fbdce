/*
 * Static checks that read the session's shortcut settings to decide whether shortcut handling
 * applies and what a pressed key code means: closing a dialog, acting on a message box, or
 * locking. The properties return false when there is no session. The methods that take a key code
 * need an existing session. HandleLockShortcut locks through LockManager and hands over the
 * callback stored by SetHandleUnlockResultFunction.
 */
using AldeLin.Barcode;
using AldeLin.Lock;

namespace AldeLin.Shortcut
{
    public static class ShortcutHelper
    {
        public static bool IsAnyShortcutEnabled
        {
            get
            {
                // True only when a user is logged in and at least one of the two features,
                // shortcuts or close-on-Enter/Esc, is turned on.
                if ((SessionManager.Instance == null) || (!SessionManager.Instance.IsLoggedIn) || 
                    (!SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled && 
                    !SessionManager.Instance.ShortcutSettingsManager.CloseWindowOnEnterEscEnabled))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Unlike the other properties, this one does not require a logged-in user.
        /// </summary>
        public static bool IsCloseWindowOnEnterEscEnabled
        {
            get
            {
                if (SessionManager.Instance == null)
                {
                    return false;
                }

                return SessionManager.Instance.ShortcutSettingsManager.CloseWindowOnEnterEscEnabled;
            }
        }

        public static bool IsShortcutEnabled
        {
            get
            {
                return SessionManager.Instance != null && SessionManager.Instance.IsLoggedIn && SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled;
            }
        }

        public static bool IsShortcutHandlingNeeded
        {
            get
            {
                // Shortcuts are also suppressed while the barcode reader is being configured. A
                // missing reader handler counts as not configuring.
                return IsShortcutEnabled && (BarcodeManager.ReaderHandler == null || !BarcodeManager.ReaderHandler.IsConfigurationInProgress);
            }
        }

        /// <summary>
        /// Looks up which global shortcut the key code is bound to and maps it. An unbound key
        /// gives None.
        /// </summary>
        public static DialogCloseShortcutType GetDialogCloseShortcut(int key)
        {
            return GetDialogCloseShortcut((GlobalShortcut?)SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key));
        }

        /// <summary>
        /// Only Ok, Cancel and Reset close a dialog; every other global shortcut maps to None.
        /// </summary>
        public static DialogCloseShortcutType GetDialogCloseShortcut(GlobalShortcut? gSc)
        {
            if(gSc == null  )
            {
                return DialogCloseShortcutType.None;
            }
            else if(gSc == GlobalShortcut.Ok )
            {
                return DialogCloseShortcutType.Ok;
            }
            else if(gSc == GlobalShortcut.Cancel)
            {
                return DialogCloseShortcutType.Cancel;
            }
            else if(gSc == GlobalShortcut.Reset)
            {
                return DialogCloseShortcutType.Reset;
            }
            else
            {
                return DialogCloseShortcutType.None;
            }
        }

        public static bool IsCheckBoxOnMessageBoxShortcut(int key)
        {
            GlobalShortcut? gSc =  SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
            if (gSc == null)
            {
                return false;
            }

            return IsCheckBoxOnMessageBoxShortcut(gSc.Value);
        }

        /// <summary>
        /// Up, Down and the two extra actions are the global shortcuts treated as message-box check
        /// box keys.
        /// </summary>
        public static bool IsCheckBoxOnMessageBoxShortcut(GlobalShortcut shortcut)
        {
            return shortcut == GlobalShortcut.Up || shortcut == GlobalShortcut.Down || shortcut == GlobalShortcut.FirstExtraAction ||
                shortcut == GlobalShortcut.SecondExtraAction;
        }
        
        /// <summary>
        /// Stays null until SetHandleUnlockResultFunction is called. Whatever is stored is passed
        /// to LockManager.Lock unchanged.
        /// </summary>
        static System.Action<LockResult> __HandleUnlockResultFunc = null;

        public static void SetHandleUnlockResultFunction(System.Action<LockResult> func)
        {
            __HandleUnlockResultFunc = func;
        }

        /// <summary>
        /// Returns true only when shortcuts are on, locking is enabled and the key is bound to
        /// Lock, and only after starting the lock.
        /// </summary>
        public static bool HandleLockShortcut(object modalOwner, int key)
        {
            if (!IsShortcutEnabled)
            {
                return false;
            }

            if (!LockManager.Instance.IsEnabled())
            {
                return false;
            }

            GlobalShortcut? gSc = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
            if (gSc != null && gSc.Value == GlobalShortcut.Lock)
            {
                LockManager.Instance.Lock(modalOwner, __HandleUnlockResultFunc);
                return true;
            }

            return false;
        }
    }
}
