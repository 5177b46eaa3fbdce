/*
 * The shared contract of the 1D and 2D M3 readers. Scanned text arrives through BarcodeScanned
 * only between AddBarcodeScannedHandler and RemoveBarcodeScannedHandler.
 */
using System;

namespace AldeLin.Barcode.BarcodeReaderDevice.BarcodeReaderM3Devices
{
    public interface IBarcodeReaderM3
    {
        event Action<string> BarcodeScanned;

        void AddBarcodeScannedHandler();
        bool Open();
        void SetSymbologyAll();
        void SetEAN8_TransmitCheckDigit();
        void SetEAN13_TransmitCheckDigit();
        void StartScan();
        void RemoveBarcodeScannedHandler();
        void StopScan();
        void Close();
    }
}
