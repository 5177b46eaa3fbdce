/*
 * Drives the barcode test dialog: it sets up the view for the chosen scanner mode and shows each
 * scanned barcode in it. Camera scanning starts only when the view calls back, and this controller
 * is passed as the listener. Camera and device scans both end in ShowBarcode. RFID callbacks do
 * nothing, and no RFID reader config is supplied.
 */
using AldeLin.Barcode;
using AldeLin.RFID;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AldeLin.Settings
{
    internal class BarcodeTestController : ControllerBase, IBarcodeListener
    {
        public IBarcodeTestView RealView { get { return (IBarcodeTestView)View; } }

        public override bool HasTextInput { get { return true; } }

        public BarcodeTestController(string deviceName, BarcodeScannerMode scannerMode, IBarcodeTestView view) :
            base(view)
        {
            // Camera mode and character mode each turn on one view flag. The view is handed
            // OnCameraScanningStarted to call when the user starts a camera scan.
            view.Init(deviceName, scannerMode == BarcodeScannerMode.Camera, scannerMode == BarcodeScannerMode.CharacterMode, OnCameraScanningStarted, 
                IconFactory.Instance.GetAppImagePath(AppImageType.barcode, IconViewType.DialogContent));
        }

        private void OnCameraScanningStarted()
        {
            BarcodeManager.CameraReaderInstance.StartCameraScan(this);
        }

        RFIDReaderConfig IBarcodeListener.GetRFIDReaderConfig()
        {
            return null;
        }

        void IBarcodeListener.OnBarcodeScannedByCamera(string barcode)
        {
            ShowBarcode(barcode);
        }

        void IBarcodeListener.OnBarcodeScannedByDevice(string barcode, string originalCharacters)
        {
            ShowBarcode(barcode);
        }

        void IBarcodeListener.OnRFIDScanned(IList<RFIDReadItem> items)
        {
        }

        void IBarcodeListener.OnRFIDScanningFinished(RFIDReadItem closestItem)
        {
        }

        void IBarcodeListener.OnRFIDScanningStarted(Action proccesingStarted)
        {
        }

        /// <summary>
        /// Characters below space are shown as their code between ### marks, so a tab becomes
        /// ###9### and a carriage return becomes ###13###. Printable characters pass through
        /// unchanged.
        /// </summary>
        private void ShowBarcode(string barcode)
        {
            var sb = new StringBuilder();
            foreach (var ch in barcode)
            {
                if (ch < ' ')
                {
                    sb.AppendFormat("###{0}###", (int)ch);
                }
                else
                {
                    sb.Append(ch);
                }
            }
            RealView.SetBarcode(sb.ToString());
        }

        /// <summary>
        /// Returns false for every key, so no key press is handled here.
        /// </summary>
        public override bool OnKeyDown(int key)
        {
            return false;
        }
    }
}
