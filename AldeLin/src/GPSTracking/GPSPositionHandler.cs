using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;

namespace AldeLin.GPSTracking
{
    /// <summary>
    /// Decides whether a GPS position dialog is shown before an action runs.
    /// </summary>
    public class GPSPositionHandler
    {
        /// <summary>
        /// Shows a warning as a side effect when this returns false.
        /// </summary>
        public static bool CheckMapAPIKeyIsAvailable
        {
            get
            {
                if (!MNPlatform.Inst.PlatformBehavior.IsAPIKeyNeededForMapView)
                {
                    return true;
                }

                if (!string.IsNullOrEmpty(SessionManager.Instance.GeneralSetting.BingMapsApiKey))
                {
                    return true;
                }

                MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.CURRENT_GPS_BING_MAP_APIKEY_MISSING);
                return false;
            }
        }

        /// <summary>
        /// If recording is off or GPS is not supported, the action runs at once with a null
        /// position.
        /// </summary>
        public static void HandleGPSRecordIfNeeded(bool isRecordGPS, Action<GPSTrackingPosition> executeFunctionAction)
        {
            if(!isRecordGPS || !MNPlatform.Inst.PlatformBehavior.IsGPSSupported)
            {
                executeFunctionAction(null);
                return;
            }

            ShowGPS(executeFunctionAction);
        }

        private static void ShowGPS(Action<GPSTrackingPosition> executeFunctionAction)
        {
            // When the key is missing, the action is never called.
            if (!CheckMapAPIKeyIsAvailable)
            {
                return;
            }

            IGPSPositionView viewModel = MNPlatform.Inst.ViewFactory.CreateGPSPositionView();

            GPSPositionController controller = new GPSPositionController(viewModel);

            List<ModalDialogButton> buttons = new List<ModalDialogButton>();

            buttons.Add(new ModalDialogButtonText(Strings.CURRENT_GPS_USE,
                ModalDialogButtonType.Apply,
                (MNRect r) => executeFunctionAction(viewModel.CurrentLocation),
                (MNRect r) =>
                {
                    controller.StopObtainingLocation();
                    if (viewModel.CurrentLocation == null)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.CURRENT_GPS_NOT_AVAILABLE);
                        return false;
                    }

                    return !viewModel.IsInProgress;
                }));

            buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.Cancel,
                (MNRect r) => { },
                (MNRect r) =>
                {
                    controller.StopObtainingLocation();
                    return !viewModel.IsInProgress;
                }));

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.CURRENT_GPS_TITLE, controller, buttons,
                ModalDialogSize.FullScreen);
        }
    }
}
