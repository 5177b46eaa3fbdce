/*
 * Wraps an ImagerNet Imager behind IBarcodeReaderM3 and mirrors the 1D scanner wrapper. Image data
 * events with empty ScanData are dropped, and the rest raise BarcodeScanned while the handler is
 * attached. The EAN methods read the parameters, set bXCD and write them back.
 */
using System;
using ImagerNet;

namespace AldeLin.Barcode.BarcodeReaderDevice.BarcodeReaderM3Devices
{
    public class BarcodeReaderM3_2D : IBarcodeReaderM3
    {
        public event Action<string> BarcodeScanned;
        Imager _Imager;

        public BarcodeReaderM3_2D()
            : base()
        {
            _Imager = new Imager();
        }

        void _Imager_ImagerDataEvent(object sender, ImagerDataArgs e)
        {
            if (string.IsNullOrEmpty(e.ScanData))
                return;

            // The event is copied to a local, so the null test and the call see the same delegate.
            Action<string> onBarcodeScanned = BarcodeScanned;
            if (onBarcodeScanned != null)
                onBarcodeScanned(e.ScanData);
        }

        public void AddBarcodeScannedHandler()
        {
            _Imager.ImagerDataEvent += _Imager_ImagerDataEvent;
        }

        /// <summary>
        /// Unlike the 1D reader, this registers no hot key and lets exceptions from Open propagate.
        /// </summary>
        public bool Open()
        {
            return _Imager.Open();
        }

        public void SetSymbologyAll()
        {
            _Imager.SetSymbologyAll();
        }

        public void SetEAN8_TransmitCheckDigit()
        {
            // Reading first keeps every EAN-8 setting except bXCD unchanged.
            EAN8_PARAMS param = new EAN8_PARAMS();
            _Imager.GetEAN8(ref param);

            // set Transmit Check Digit on
            param.bXCD = true;

            _Imager.SetEAN8(ref param);
        }

        public void SetEAN13_TransmitCheckDigit()
        {
            EAN13_PARAMS param = new EAN13_PARAMS();
            _Imager.GetEAN13(ref param);

            // set Transmit Check Digit on
            param.bXCD = true;

            _Imager.SetEAN13(ref param);
        }

        public void StartScan()
        {
            _Imager.Read();
        }

        public void RemoveBarcodeScannedHandler()
        {
            _Imager.ImagerDataEvent -= _Imager_ImagerDataEvent;
        }

        public void StopScan()
        {
            _Imager.ReadCancel();
        }

        public void Close()
        {
            _Imager.Close();
        }
    }
}
