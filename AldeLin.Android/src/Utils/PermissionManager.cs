/*
 * Wraps Android runtime permission checks and requests for one activity, grouped by feature:
 * files, contacts, location, Bluetooth, camera and calendar. Each request method collects the
 * permissions not yet granted and stores the caller's callback. It then records the group in
 * CurrentPermission and asks the system, using that group as the request code. The activity must
 * pass its permission results to OnRequestPermissionsResult, which matches the code against
 * CurrentPermission. From there it either reports success through the callback or shows a dialog
 * that offers to ask again, open app settings, or give up. Only one request is tracked at a time,
 * so a new request replaces the previous callback.
 */
using System;
using Android;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using System.Collections.Generic;
using AldeLin.Resources.Strings;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using AndroidX.Core.App;

namespace AldeLin.Utils
{
    public class PermissionManager
    {
        /// <summary>
        /// Activity used for permission checks, requests, rationale queries and launching the
        /// settings screen.
        /// </summary>
        private Activity _Activity;
        /// <summary>
        /// Group of the outstanding request; its integer value is also the request code, so results
        /// carrying any other code are ignored.
        /// </summary>
        public Permission CurrentPermission;
        /// <summary>
        /// Callback of the latest request; it receives false when every permission ends up granted
        /// and true when the user picks the exit button in the denial dialog.
        /// </summary>
        private Action<bool> _Callback;
        /// <summary>
        /// Selects the exit wording in the denial dialog; only the files request sets it to true.
        /// </summary>
        private bool _IsStoragePermission;


        public PermissionManager(Activity activity)
        {
            _Activity = activity;
            CurrentPermission = Permission.None;
        }

        /// <summary>
        /// Returns true when nothing needs granting, and the callback is not invoked in that case.
        /// Returns false after starting a system request, whose outcome later reaches the callback
        /// through OnRequestPermissionsResult.
        /// </summary>
        public bool RequestFilesPermissions(Action<bool> callback)
        {
            _IsStoragePermission = true;
            _Callback = callback;

            List<string > permissions = new List<string>();

            // API 33 replaced broad storage access with per-media permissions, so a level 33
            // device asks for video and images while a level 32 device asks for read and write
            // storage.
            if ((int)Build.VERSION.SdkInt > 32)
            {
                CheckPermission(permissions, Manifest.Permission.ReadMediaVideo);
                CheckPermission(permissions, Manifest.Permission.ReadMediaImages);
            }
            else
            {
                CheckPermission(permissions, Manifest.Permission.ReadExternalStorage);
                CheckPermission(permissions, Manifest.Permission.WriteExternalStorage);
            }

            if (permissions.Count > 0)
            {
                CurrentPermission = Permission.Files;
                // CurrentPermission must be set before this call because it supplies the request
                // code.
                CheckPermission(permissions);
                return false;
            }
            else
            {
                CurrentPermission = Permission.None;
                return true;
            }
        }

        public bool RequestContactPermissions(Action<bool> callback)
        {
            _IsStoragePermission = false;
            _Callback = callback;

            List<string> permissions = new List<string>();

            CheckPermission(permissions, Manifest.Permission.ReadContacts);
            CheckPermission(permissions, Manifest.Permission.WriteContacts);

            if (permissions.Count > 0)
            {
                CurrentPermission = Permission.Contact;
                CheckPermission(permissions);
                return false;
            }
            else
            {
                CurrentPermission = Permission.None;
                return true;
            }
        }

        private void CheckPermission(List<string> permissions)
        {
            // The request code comes from CurrentPermission, which each caller sets just before;
            // OnRequestPermissionsResult relies on the same value to recognise the answer.
            ActivityCompat.RequestPermissions(_Activity, permissions.ToArray(), (int)CurrentPermission);
        }

        public bool RequestLocationPermissions(Action<bool> callback)
        {
            _IsStoragePermission = false;
            _Callback = callback;

            List<string> permissions = new List<string>();

            CheckPermission(permissions, Manifest.Permission.AccessFineLocation);
            CheckPermission(permissions, Manifest.Permission.AccessCoarseLocation);

            if (permissions.Count > 0)
            {
                CurrentPermission = Permission.Location;
                CheckPermission(permissions);
                return false;
            }
            else
            {
                return true;
            }
        }

        public bool RequestBluetoothPermission(Action<bool> callback)
        {
            // Bluetooth connect and scan are runtime permissions only from API 31, so older
            // devices report success immediately without storing the callback.
            if ((int)Build.VERSION.SdkInt < 31)
            {
                return true;
            }

            _IsStoragePermission = false;
            _Callback = callback;

            List<string> permissions = new List<string>();

            CheckPermission(permissions, Manifest.Permission.BluetoothConnect);
            CheckPermission(permissions, Manifest.Permission.BluetoothScan);

            if (permissions.Count > 0)
            {
                CurrentPermission = Permission.BluetoothConnect;
                CheckPermission(permissions);
                return false;
            }
            else
            {
                return true;
            }
        }

        public bool RequestTakePicturePermissions(Action<bool> callback)
        {
            _IsStoragePermission = false;
            _Callback = callback;

            List<string> permissions = new List<string>();

            CheckPermission(permissions, Manifest.Permission.Camera);

            if (permissions.Count > 0)
            {
                CurrentPermission = Permission.TakePicture;
                CheckPermission(permissions);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Runtime permissions start at API 23, and earlier levels grant everything at install
        /// time, so they report true. Only an explicit Denied result counts as missing.
        /// </summary>
        public bool CheckPermission(string permissionName)
        {
            if ((int)Build.VERSION.SdkInt < 23)
            {
                return true;
            }

            var res = _Activity.CheckSelfPermission(permissionName);

            if (res == Android.Content.PM.Permission.Denied)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the permission only when it is not yet granted, so the list ends up holding exactly
        /// what must still be requested.
        /// </summary>
        private void CheckPermission(List<string> permissions, string permissionName)
        {
            if (!CheckPermission(permissionName))
            {
                permissions.Add(permissionName);
            }
        }

        /// <summary>
        /// Repeats the calendar request with the callback stored by the previous call, so
        /// RequestCalendarPermission must have run first.
        /// </summary>
        public void RequestCalendarPermissionAgain()
        {
            RequestCalendarPermission(_Callback);
        }

        /// <summary>
        /// Unlike the other requests this returns nothing. When both calendar permissions are
        /// already held, it reports success right away by invoking the callback with false.
        /// </summary>
        public void RequestCalendarPermission(Action<bool> callback)
        {
            _IsStoragePermission = false;
            _Callback = callback;

            List<string> permissions = new List<string>();

            CheckPermission(permissions, Manifest.Permission.ReadCalendar);
            CheckPermission(permissions, Manifest.Permission.WriteCalendar);

            if (permissions.Count > 0)
            {
                CurrentPermission = Permission.Calendar;
                CheckPermission(permissions);
            }
            else
            {
                _Callback(false);
            }
        }

        /// <summary>
        /// Opens the system details screen for this app's package so the user can grant permissions
        /// by hand once the system no longer shows its own prompt.
        /// </summary>
        public void ShowAppSettings()
        {
            Intent intent = new Intent();
            intent.SetAction("android.settings.APPLICATION_DETAILS_SETTINGS");
            var uri = Android.Net.Uri.FromParts("package", _Activity.PackageName, null);
            intent.SetData(uri);
            _Activity.StartActivityForResult(intent, RequestCode.SHOW_APP_SETTINGS);
        }

        /// <summary>
        /// Must be called from the activity's permission result handler. Results below API 23, or
        /// with a request code other than the outstanding group, are dropped.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, int[] grantResults)
        {
            if ((int)Build.VERSION.SdkInt < 23)
            {
                return;
            }

            if (requestCode != (int)CurrentPermission)
            {
                return;
            }

            string exitText = _IsStoragePermission ? Strings.PERMISSION_EXIT : Strings.PERMISSION_DENY;
            bool isok = true;

            for (int i = 0, n = permissions.Length; i < n; i++)
            {
                string permission = permissions[i];

                // Only the first denied entry is handled: the loop breaks after showing one
                // dialog, and the callback then waits for the user's choice instead of firing
                // below.
                if (grantResults[i] == (int)Android.Content.PM.Permission.Denied)
                {
                    isok = false;
                    // After a denial, false means the system will not prompt again, so the first
                    // button leads to app settings. True means a new prompt is still possible, so
                    // the first button asks again.
                    bool showRationale = _Activity.ShouldShowRequestPermissionRationale(permission);

                    string permissionText;
                    string ss;

                    if (!showRationale)
                    {
                        permissionText = Strings.PERMISSION_PERMISSIONS;
                        ss = string.Format(Strings.PERMISSION_MESSAGE_PERMISSION, "[" + permissionText + "]");
                    }
                    else
                    {
                        permissionText = Strings.PERMISSION_ASK_AGAIN;
                        ss = string.Format(Strings.PERMISSION_MESSAGE_ASK_AGAIN, "[" + permissionText + "]");
                    }

                    string permissionMessage = string.Format(Strings.PERMISSION_MESSAGE, ss, "[" + exitText + "]");

                    List<ModalDialogButton> buttons = new List<ModalDialogButton>() {
                        new ModalDialogButtonText(permissionText, (MNRect rect) => {})
                        , new ModalDialogButtonText(exitText, (MNRect rect) => {})
                    };

                    MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithButtons(Strings.WARNING_TITLE, permissionMessage, buttons.ToArray()
                        , (index, result) =>
                        {
                            // Index 1 is the exit button: the request is dropped and the callback
                            // receives true.
                            if (index == 1)
                            {
                                CurrentPermission = Permission.None;
                                _Callback?.Invoke(true);
                                return;
                            }

                            if (showRationale)
                            {
                                // Re-requests the whole original list with the same code, so the
                                // answer comes back through this method again.
                                ActivityCompat.RequestPermissions(_Activity, permissions, (int)CurrentPermission);
                                return;
                            }

                            ShowAppSettings();
                        }
                    );

                    break;
                }
            }

            // Still true only when no entry was denied; the group is cleared and the callback
            // receives false.
            if (isok)
            {
                CurrentPermission = Permission.None;
                _Callback?.Invoke(false);
            }
        }

        /// <summary>
        /// Checks only the legacy write-storage permission, with the same pre-API-23 shortcut.
        /// </summary>
        public bool CheckFileWritePermission()
        {
            return CheckPermission(Manifest.Permission.WriteExternalStorage);
        }
    }
}
