/*
 * Runs the in-app camera barcode scan. OpenCameraScanner gets camera permission through the
 * current activity and then opens a full-screen modal dialog that holds a
 * CameraBarcodeScannerController. The scan callback and the dialog's close handler share the local
 * barcodeScanned flag. Closing after a scan reports the barcode and then handles it. Any other
 * close reports a cancelled scan to BarcodeManager.CameraReaderInstance. HandleResult applies the
 * same success or cancel reporting to a result delivered as a KeyValuePairs.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using AldeLin.Barcode.Exceptions;
using AldeLin.Resources.Strings;
using AldeLin.Settings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using Plugin.CurrentActivity;
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing;

namespace AldeLin.Barcode
{
    public class BarcodeReaderCamera : BarcodeReaderCameraBase
	{
		public const string ALL_CODE_TYPES = null;

		public BarcodeReaderCamera()
		{
		}

        protected override void OpenCameraScanner(object owner, bool scanQRCodeOnly)
        {
            base.OpenCameraScanner(owner, scanQRCodeOnly);

            // When RequestCameraPermissions returns true, scanning starts at once. Otherwise the
            // callback runs later: it shows the denied message when deny is true and starts
            // scanning only when it is false.
            if (((MNActivityBase)CrossCurrentActivity.Current.Activity).RequestCameraPermissions(deny =>
            {
                if (deny)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.PERMISSION_MESSAGE_DENIED);
                    return;
                }
                StartCameraScanning(owner, scanQRCodeOnly);
            }))
            {
                StartCameraScanning(owner, scanQRCodeOnly);
            }
        }

        private void StartCameraScanning(object owner, bool scanQRCodeOnly)
        {
            CameraBarcodeScannerViewModel barcodeScanner = new CameraBarcodeScannerViewModel();
            // Declared before Init so that both the scan callback and the Close button lambda can
            // capture it. It is assigned from ShowModalDialog's return value.
            ICloseableDialog dialog = null;

            // Set only by the scan callback. The close handler reads it to tell a completed scan
            // from a plain close of the dialog.
            bool barcodeScanned = false;

            // The scan callback records the barcode and closes the dialog itself; the close
            // handler below decides whether to handle it (it can run within CloseDialog, so the
            // barcode is recorded first).
            barcodeScanner.Init(barcode =>
            {
                barcodeScanned = true;
                BarcodeManager.CameraReaderInstance.OnScanFinished(barcode, true);
                dialog.CloseDialog();
            });

            var modalDlgHandler = MNPlatform.Inst.ModalDialogHandler;
            dialog = modalDlgHandler.ShowModalDialog(owner, "Camera Scanner", new CameraBarcodeScannerController(barcodeScanner), new List<ModalDialogButton>
            {
                new ModalDialogButtonRound(ModalDialogButtonType.Close, (r) =>
                {
                    dialog.CloseDialog();
                })
            }, ModalDialogSize.FullScreen, ModalDialogStyle.AldeLinBlue, closedCallback: (b) =>
            {
                // The Close button and a finished scan both end here. Without a recorded barcode,
                // the close is reported as OnScanFinished(null, false).
                if (barcodeScanned)
                {
                    BarcodeManager.CameraReaderInstance.HandleScan();
                }
                else
                {
                    BarcodeManager.CameraReaderInstance.OnScanFinished(null, false);
                }
            });
        }

        /// <summary>
        /// A null result means nothing is reported. A Key of false reports a cancelled scan. A Key
        /// of true reports Value as scanned and then calls HandleScan, the same order the dialog
        /// close handler uses.
        /// </summary>
        public static void HandleResult(KeyValuePairs<bool, string> result)
        {
            if (result == null)
            {
                return;
            }

            if (result.Key == false)
            {
                BarcodeManager.CameraReaderInstance.OnScanFinished(null, false);
            }
            else
            {
                BarcodeManager.CameraReaderInstance.OnScanFinished(result.Value, true);
                BarcodeManager.CameraReaderInstance.HandleScan();
            }
        }
	}

    /// <summary>
    /// Supplies a BarcodeReaderCamera whenever the base handler asks for a reader, ignoring the
    /// settings object.
    /// </summary>
    public class BarcodeReaderHandlerCamera : BarcodeReaderHandlerCameraBase<object>
    {
        protected override BarcodeReaderBase CreateReaderReal(object settings)
        {
            return new BarcodeReaderCamera();
        }
    }
}
