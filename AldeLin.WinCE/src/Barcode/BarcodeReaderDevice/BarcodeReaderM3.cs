/*
 * Wraps an M3 scanner behind the device base class. It picks the 1D or 2D driver from the
 * BarcodeSDKSubType setting, opens it, and forwards each scanned string to OnTagRead. Without the
 * setting, it tries 2D first and falls back to 1D when Open returns false. Dispose stops scanning
 * and detaches the handler before closing the driver.
 */
using AldeLin.Barcode.BarcodeReaderDevice.BarcodeReaderM3Devices;

namespace AldeLin.Barcode.BarcodeReaderDevice
{
    public class BarcodeReaderM3 : BarcodeReaderDeviceBase
    {
        private IBarcodeReaderM3 _BarcodeReader;
        
        public BarcodeReaderM3()
        {
            var gsSubType = Utils.AppSettings.Settings["BarcodeSDKSubType"];



            if (string.IsNullOrEmpty(gsSubType))
            {
                _BarcodeReader = new BarcodeReaderM3_2D();
                if (!_BarcodeReader.Open())
                {
                    _BarcodeReader = new BarcodeReaderM3_1D();
                    _BarcodeReader.Open();
                }
            }
            else if (gsSubType == "1D")
            {
                _BarcodeReader = new BarcodeReaderM3_1D();
                _BarcodeReader.Open();
            }
            else if (gsSubType == "2D")
            {
                _BarcodeReader = new BarcodeReaderM3_2D();
                _BarcodeReader.Open();
            }

            
            // This wiring runs after whichever Open call was made, and Dispose undoes it in
            // reverse order.
            _BarcodeReader.AddBarcodeScannedHandler();
            _BarcodeReader.BarcodeScanned += _BarcodeReader_BarcodeScanned;
            _BarcodeReader.SetSymbologyAll();
        }

        void _BarcodeReader_BarcodeScanned(string barcode)
        {
            // The same scanned string fills the first and third arguments, and the middle one is
            // null.
            OnTagRead(barcode, null, barcode);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_BarcodeReader != null)
                {
                    _BarcodeReader.StopScan();
                    _BarcodeReader.RemoveBarcodeScannedHandler();
                    _BarcodeReader.Close();
                    _BarcodeReader = null;
                }
            }
            base.Dispose(disposing);

        }

        public override void StartDeviceScan()
        {
            _BarcodeReader.StartScan();
        }

        public override bool IsScanButtonConfigurable()
        {
            return true;
        }
    }
}
