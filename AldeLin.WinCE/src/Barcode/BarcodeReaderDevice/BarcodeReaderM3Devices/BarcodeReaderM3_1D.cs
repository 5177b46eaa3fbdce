/*
 * Wraps a ScannerNet Scanner behind IBarcodeReaderM3. Calls are meant to run in this order:
 * AddBarcodeScannedHandler, Open, the symbology and EAN settings, StartScan and StopScan, then
 * RemoveBarcodeScannedHandler and Close. Data events reach subscribers of BarcodeScanned only
 * while the handler is attached, and events with empty ScanData are dropped. Open chooses the hot
 * key by device type and returns false instead of throwing. The EAN methods read the current
 * parameters, switch on check-digit transmission and write them back.
 */
using System;
using ScannerNet;

namespace AldeLin.Barcode.BarcodeReaderDevice.BarcodeReaderM3Devices
{
    public class BarcodeReaderM3_1D : IBarcodeReaderM3
    {
        public event Action<string> BarcodeScanned;

        /// <summary>
        /// Open registers 133 for the imager and camera device types and 125 for every other type.
        /// </summary>
        const int _HotKeyCE = 133;

        const int _HotKeyWM = 125;


        /// <summary>
        /// Nothing here assigns _SyncMode, so RegHotKey always receives its default, false.
        /// </summary>
        bool _SyncMode;
        Scanner _Scanner;
                
        public BarcodeReaderM3_1D()
            : base()
        {
            _Scanner = new Scanner();
        }

        void _Scanner_ScannerDataEvent(object sender, ScannerDataArgs e)
        {
            if (string.IsNullOrEmpty(e.ScanData)) 
                return;

            // The event is copied to a local before the null test, so a handler removed on another
            // thread cannot leave a null delegate between the test and the call.
            Action<string> onBarcodeScanned = BarcodeScanned;
            if (onBarcodeScanned != null)
                onBarcodeScanned(e.ScanData);
        }

        /// <summary>
        /// Each call adds another subscription, so calling it twice makes every scan raise
        /// BarcodeScanned twice.
        /// </summary>
        public void AddBarcodeScannedHandler()
        {
            _Scanner.ScannerDataEvent += _Scanner_ScannerDataEvent;
        }

        public bool Open()
        {
            try
            {
                // isCE is true only for the four imager and camera types listed below and false
                // for any other type.
                bool isCE = false;
                
                SCAN_DEVICE_TYPE type = _Scanner.GetDeviceType();
                switch(type)
                {
                    case SCAN_DEVICE_TYPE.DEVICE_IMAGER:
                    case SCAN_DEVICE_TYPE.DEVICE_IMAGER_2D:
                    case SCAN_DEVICE_TYPE.DEVICE_CAMERA_1D:
                    case SCAN_DEVICE_TYPE.DEVICE_CAMERA_2D:
                        isCE = true;
                        break;
                    default:
                        break;
                }
            
                // The hot key is registered whether or not Open succeeded, and Open's own result
                // is what gets returned.
                bool result = _Scanner.Open();

                if (isCE)
                    _Scanner.RegHotKey(1, (uint)(_HotKeyCE), _SyncMode);
                else
                    _Scanner.RegHotKey(1, (uint)(_HotKeyWM), _SyncMode);
                    
                return result;
            }
            catch (Exception)
            {
                // Any exception from the type query, from opening or from hot-key registration
                // becomes false.
                return false;
            }
        }

        public void SetSymbologyAll()
        {
            _Scanner.SetSymbologyAll();
        }

        public void SetEAN8_TransmitCheckDigit()
        {
            // The current EAN-8 settings are read first, so only bXCD changes when they are
            // written back.
            EAN8_PARAMS param = new EAN8_PARAMS();
            _Scanner.GetEAN8(ref param);

            // set Transmit Check Digit on
            param.bXCD = true;

            _Scanner.SetEAN8(ref param);
        }

        public void SetEAN13_TransmitCheckDigit()
        {
            // The same read-modify-write as for EAN-8, applied to the EAN-13 parameters.
            EAN13_PARAMS param = new EAN13_PARAMS();
            _Scanner.GetEAN13(ref param);

            // set Transmit Check Digit on
            param.bXCD = true;

            _Scanner.SetEAN13(ref param);
        }

        public void StartScan()
        {
            _Scanner.Read();
        }

        public void RemoveBarcodeScannedHandler()
        {
            _Scanner.ScannerDataEvent -= _Scanner_ScannerDataEvent;
        }

        public void StopScan()
        {
            _Scanner.ReadCancel();
        }

        public void Close()
        {
            _Scanner.Close();
        }
    }
}
