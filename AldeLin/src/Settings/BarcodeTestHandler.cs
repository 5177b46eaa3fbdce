/*
 * Opens the barcode test dialog, first restarting the barcode reader when the scanner mode has
 * changed or the current handler reports changed configuration. Test chooses the path.
 * ChangeBarcodeMode destroys the current reader and starts one for the new settings, and the
 * dialog opens only when that reports success. Errors are shown to the user and end the flow
 * without a dialog.
 */
using System;
using System.Collections.Generic;
using AldeLin.Barcode;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;

namespace AldeLin.Settings
{
    class BarcodeTestHandler
    {
        private object _ModalOwner;
        private IProgressView _ProgressView;

        public BarcodeScannerMode ScannerMode { get; set; }

        public BarcodeTestHandler(object modalOwner, IProgressView progressView, BarcodeScannerMode scannerMode)
        {
            _ModalOwner = modalOwner;
            _ProgressView = progressView;
            ScannerMode = scannerMode;
        }

        public void Test(MNBarcodeSettings origSetting, MNBarcodeSettings newSetting)
        {
            // Same mode and unchanged configuration: the running reader is tested as it is,
            // without a restart.
            if (origSetting.BarcodeScannerMode == newSetting.BarcodeScannerMode && !BarcodeManager.ReaderHandler.IsConfigurationChanged)
            {
                ShowBarcodeTestDialog();
            }
            else
            {
                ChangeBarcodeMode(newSetting, (success) =>
                {
                    if (success)
                    {
                        ShowBarcodeTestDialog();
                    }
                });
            }
        }

        private void ShowBarcodeTestDialog()
        {
            var view = MNPlatform.Inst.ViewFactory.CreateBarcodeTestView();
            // No device name is given to the test view, only the scanner mode.
            var controller = new BarcodeTestController(null, ScannerMode, view);
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(_ModalOwner, Strings.PRINT_TEST, controller,
                new List<ModalDialogButton>() { new ModalDialogButtonRound(ModalDialogButtonType.Close) }, Utils.Modal.ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue);
        }

        private void ChangeBarcodeMode(MNBarcodeSettings setting, Action<bool> finished)
        {
            try
            {
                BarcodeManager.DestroyReader();
                // For NoReading the reader stays destroyed and finished is never called, so no
                // test dialog opens.
                if (setting.BarcodeScannerMode != BarcodeScannerMode.NoReading)
                {
                    BarcodeHelper.InitializeBarcodeReader(setting, (ex, f) =>
                    {
                        // An init error is shown first, and finished(false) runs after it, so the
                        // dialog is skipped.
                        ErrorHelper.ShowError(ex, () => { finished(false); });
                    }, () =>
                    {
                        finished(true);
                    });
                }
            }
            catch (Exception ex)
            {
                // Errors thrown while destroying or starting the reader take the same path as init
                // errors.
                ErrorHelper.ShowError(ex, () => { finished(false); });
            }
        }
    }
}
