/*
 * Receiver of scan results: barcodes from the camera or a device, and RFID reads with their start
 * and finish.
 */
using System.Collections.Generic;
using AldeLin.RFID;

namespace AldeLin.Barcode
{
    public interface IBarcodeListener
    {
        void OnBarcodeScannedByCamera(string barcode);
        /// <summary>
        /// Gets the original characters alongside the barcode.
        /// </summary>
        void OnBarcodeScannedByDevice(string barcode, string originalCharacters);

        void OnRFIDScanned(IList<RFIDReadItem> items);

        void OnRFIDScanningStarted(System.Action processingStarted);

        void OnRFIDScanningFinished(RFIDReadItem closestItem);

        RFIDReaderConfig GetRFIDReaderConfig();
    }
}
