/*
 * Shows a modal dialog for editing the device-specific scanner's action, category and data ID. It
 * starts from the current settings. OK builds a new ReaderSettingsDeviceSpecific from the view and
 * returns whatever okClicked returns. Cancel reports onSettingsSet(false).
 */
using AldeLin.Resources.Strings;
using AldeLin.Settings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;

namespace AldeLin.Barcode
{
    public static class DeviceSpecificDialog
    {
        public static void ShowDeviceSpecificDialog(object owner, Action<bool> onSettingsSet, ReaderSettingsDeviceSpecific currentSettings, Func<ReaderSettingsDeviceSpecific, bool> okClicked)
        {
            IBarcodeDeviceSpecificSettingsView vm = MNPlatform.Inst.ViewFactory.CreateBarcodeDeviceSpeicifcSettingsView();
            vm.Action = currentSettings.DeviceSpecAction;
            vm.Category = currentSettings.DeviceSpecCategory;
            vm.DataID = currentSettings.DeviceSpecDataID;

            var barcodeDeviceSpecificSettingsCtrl = new BarcodeDeviceSpecificSettingsController(vm);

            // The OK callback reads the view fields only when OK is pressed, so edits made in the
            // dialog are captured. Its return value is okClicked's result.
            bool ModalCallbackAction(MNRect rect)
            {
                var deviceSettings = new ReaderSettingsDeviceSpecific
                {
                    DeviceSpecAction = vm.Action,
                    DeviceSpecCategory = vm.Category,
                    DeviceSpecDataID = vm.DataID,
                };
                return okClicked(deviceSettings);
            }

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(owner, Strings.SETTINGS_BARCODE_SCANNER_MODE_DEVICE_SPECIFIC, barcodeDeviceSpecificSettingsCtrl, new List<ModalDialogButton>
            {
                { new ModalDialogButtonRound(ModalDialogButtonType.OK, null, ModalCallbackAction) },
                { new ModalDialogButtonRound(ModalDialogButtonType.Cancel, (rect) => onSettingsSet(false)) },
            }, ModalDialogSize.Normal, ModalDialogStyle.Basic);
        }
    }
}
