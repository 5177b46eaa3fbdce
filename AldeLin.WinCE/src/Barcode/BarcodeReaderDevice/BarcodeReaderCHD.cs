/*
 * Adapts a BCD.net CBScanner to the reader base class. The constructor enables the scanner,
 * switches the trigger on and off once, and subscribes to scan events. Each error-free scan is
 * normalised and passed to OnTagRead, but only while the reader is enabled. Dispose detaches the
 * handler and then shuts the scanner down.
 */
using System;
using BCD.net;
using System.Threading;

namespace AldeLin.Barcode.BarcodeReaderDevice
{
    public class BarcodeReaderCHD : BarcodeReaderDeviceBase
    {
        private const int CODE_128_TYPE = 9; 

        private CBScanner _Scanner;

        public BarcodeReaderCHD()
        {
           _Scanner = new BCD.net.CBScanner();
            _Scanner.Enable(true);
            _Scanner.TriggerTurnOn(true);
            System.Threading.Thread.Sleep(1);
            _Scanner.TriggerTurnOn(false);
            _Scanner.OnScanned += OnScanned;
        }

        private void OnScanned(string strScanData, uint nLen, int barType, long errCode)
        {
            if (errCode == 0L)
            {
                string tag = strScanData;
                // Only Code 128 data carrying the "]C1" prefix is trimmed, so "]C10123" becomes
                // "0123"; other symbologies, and Code 128 without the prefix, pass through
                // unchanged.
                if (tag != null && barType== CODE_128_TYPE  && tag.StartsWith("]C1"))
                {
                    tag = tag.Substring(3); // Strip the GS1-128 symbology identifier
                }

                if (IsEnabled)
                {
                    OnTagRead(tag, null, tag);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _Scanner != null)
            {
                // The handler is detached before the scanner is disabled and disposed, so
                // OnScanned is no longer wired to the instance being released.
                _Scanner.OnScanned -= OnScanned;
                _Scanner.Enable(false);
                _Scanner.Dispose();
                _Scanner = null;
            }
            base.Dispose(disposing);
        }
    }
}
