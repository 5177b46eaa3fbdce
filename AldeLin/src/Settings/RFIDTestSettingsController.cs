/*
 * Listens during the RFID test dialog: when an RFID scan finishes it shows the text of the closest
 * tag in the view. Barcode scans and the other RFID events are ignored. Its reader config asks for
 * inventory reading.
 */
using System;
using AldeLin.Barcode;
using AldeLin.RFID;
using AldeLin.ViewModelController;

namespace AldeLin.Settings
{
    public class RFIDTestSettingsController : ViewModelController.ControllerBase, IBarcodeListener
    {
        private IRFIDTestSettingsView _View;

        public RFIDTestSettingsController(IRFIDTestSettingsView view)
            : base(view)
        {
            _View = view;
        }

        public void OnBarcodeScannedByCamera(string barcode)
        {
        }

        public void OnBarcodeScannedByDevice(string barcode, string originalCharacters)
        {
        }

        public void OnRFIDScanned(System.Collections.Generic.IList<RFIDReadItem> items)
        {
        }

        public void OnRFIDScanningFinished(RFIDReadItem closestItem)
        {
            // A scan that returns no closest tag leaves the text already shown in place.
            if (closestItem != null)
            {
                _View.ReadTagContent = closestItem.Text;
            }
        }

        public void OnRFIDScanningStarted(Action proccesingStarted)
        {
        }

        public RFIDReaderConfig GetRFIDReaderConfig()
        {
            return new RFIDReaderConfig(RFIDReadingMode.Inventory, null);
        }
    }
}
