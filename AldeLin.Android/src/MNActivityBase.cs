using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AldeLin.Barcode;
using AldeLin.Card;
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;
using System;
using AldeLin.Utils.ModalMenu;
using AldeLin.And.Native.Utils.Modal;
using Android.Content.PM;
using AndroidX.AppCompat.App;
using Android.Content.Res;
using Plugin.CurrentActivity;
using Permission = Android.Content.PM.Permission;

namespace AldeLin
{
    public class MNActivityBase : AppCompatActivity
    {
        protected PermissionManager _PermissionManager;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this._PermissionManager = new PermissionManager(this);
        }

        public bool RequestCameraPermissions(Action<bool> callback)
        {
            return _PermissionManager.RequestTakePicturePermissions(callback);
        }

        public bool HandleOnBackPressed()
        {
            // Order matters: an open menu is closed first, then a message box, then the topmost
            // dialog; each step consumes the back press only if it handled it.
            if (((ModalMenuHandler)MNPlatform.Inst.ModalMenuHandler).HideMenu())
                return true;
            if (MNPlatform.Inst.MessageBoxHelper.IsDisplayed)
                return PopupHelper.Instance.HandleOnBackPressed();
            // Closing is only tried while a dialog shows; a false result from the close lets the
            // press fall through to the caller.
            if (MNPlatform.Inst.ModalDialogHandler.IsModalDialogShowing && ((ModalDialogHandler)MNPlatform.Inst.ModalDialogHandler).CloseTopMostDialog(false))
                return true;
            return false;
        }

        /// <summary>
        /// Keys other than back go to the open modal dialog, else to the activity's view model (the pages behind a dialog
        /// take no keys: a keyboard-wedge scan read twice, by the dialog and by the pages, was lost). Each event
        /// carries the character of its key (UniKeyCode, which the keyboard-wedge reader reads), and a key down that
        /// types a character is followed by its KeyPress (the events that the wedge reader and its configuration
        /// build the barcode from).
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back)
                return base.DispatchKeyEvent(e);
            bool handled = HandleKeyEvent(e.Action == KeyEventActions.Down ? MNKeyEventType.KeyDown : MNKeyEventType.KeyUp, (int)e.KeyCode, e.UnicodeChar);
            if (e.Action == KeyEventActions.Down && e.UnicodeChar != 0)
                handled = HandleKeyEvent(MNKeyEventType.KeyPress, e.UnicodeChar, e.UnicodeChar) || handled;
            return handled || base.DispatchKeyEvent(e);
        }

        private bool HandleKeyEvent(MNKeyEventType type, int keyCode, int unicodeChar)
        {
            var data = new MNKeyEventData(type, keyCode, DateTime.Now) { UniKeyCode = unicodeChar };
            if (MNPlatform.Inst.ModalDialogHandler.IsModalDialogShowing)
                return ((ModalDialogHandler)MNPlatform.Inst.ModalDialogHandler).HandleKeyEvent(data);
            return HandleKeyEvent(data);
        }

        /// <summary>
        /// The activity's view model handles the key.
        /// </summary>
        protected virtual bool HandleKeyEvent(MNKeyEventData data)
        {
            return false;
        }

        /// <summary>
        /// A camera scan and a picked file answer the activity in front, whichever started them.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == RequestCode.BARCODE)
                OldBarcodeReaderCamera.HandleResult(OldBarcodeReaderCamera.ParseActivityResult(requestCode, resultCode, data));
            else if (requestCode == RequestCode.BLOB && resultCode == Result.Ok && data?.Data != null)
                ((FileOpenSaveHandler)MNPlatform.Inst.FileOpenSaveHandler).OnFileSelected?.Invoke(FilesHelper.GetActualPathForFile(data.Data, this));
        }

        public static bool IsLargeLayout(Context context)
        {
            // The size class is masked out of the layout flags; large and above counts, so
            // extra-large screens also pass.
            return ((int)context.Resources.Configuration.ScreenLayout & (int)ScreenLayout.SizeMask) >= (int)ScreenLayout.SizeLarge;
        }

        public static bool IsXLargeLayout(Context context)
        {
            // A non-activity context falls back to the current activity, which is passed to the
            // tablet check.
            Activity activity = context is Activity
                ? (Activity)context
                : CrossCurrentActivity.Current.Activity;
            // Split-screen never counts as extra-large, whatever the physical screen size.
            if (IsMultiWindowMode(context))
            {
                return false;
            }
            int screenSize = (int)context.Resources.Configuration.ScreenLayout & (int)ScreenLayout.SizeMask;
            var isLargeScreen = screenSize >= (int)ScreenLayout.SizeLarge;
            var isXLargeScreen = screenSize >= (int)ScreenLayout.SizeXlarge;
            // An extra-large size class always qualifies; a large one qualifies only when the
            // device is also a tablet.
            bool isXLarge =  isXLargeScreen || (isLargeScreen && UIHelper.IsDeviceTablet(activity));
            return isXLarge;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Convert the Permission[] to int[]
            List<int> grantResultsInt = new List<int>();
            foreach(Permission status in grantResults)
            {
                grantResultsInt.Add((int) status);
            }
            this._PermissionManager.OnRequestPermissionsResult(requestCode, permissions, grantResultsInt.ToArray());
        }

        public static bool IsMultiWindowMode(Context context)
        {
            // Versions up to and including M always report false without touching an activity.
            if ((int)Build.VERSION.SdkInt <= (int)BuildVersionCodes.M)
            {
                // Multi-window mode only works for Nougat (24) and up
                // We assume false in cases where the app is running on <= M
                return false;
            }

            Activity activity = context is Activity
                ? (Activity)context
                : CrossCurrentActivity.Current.Activity;

            return activity.IsInMultiWindowMode;
        }

        public void HandleCalendarPermission(Action<bool> callback)
        {
            this._PermissionManager.RequestCalendarPermission(callback);
        }

        /// <summary>
        /// Handles permissions for bluetooth in android. Will call a library that will request permissions
        /// </summary>
        /// <param name="callback">Callback to let you know if the permission is granted or not.
        /// Can't assume this will be called immediately and return true when it has already been called one so just return false to be sure.</param>
        /// <returns>Have we already have the permission? if this return is true, the code will NOT call the callback and the return will be true;</returns>
        public bool RequestBluetoothPermission(Action<bool> callback)
        {
            // A true result means the permission is already held and the callback is not invoked.
            return this._PermissionManager.RequestBluetoothPermission(callback);
        }
    }

}
