/*
 * Adapts the DecodeApi scanner to the base reader device. The constructor enables decoding for all
 * symbologies, turns prefix and postfix off and subscribes to OnScanned. Scans with a nonzero
 * error code are dropped, and the others reach OnTagRead only while IsEnabled.
 */
using DecodeApi.net;

namespace AldeLin.Barcode.BarcodeReaderDevice
{
    public class BarcodeReaderDelfi : BarcodeReaderDeviceBase
    {
		CDecodeApi _Scanner;
		
		public BarcodeReaderDelfi()
            : base()
        {
			_Scanner = new CDecodeApi();
			_Scanner.aDecodeSetDecodeEnable(1);
			_Scanner.aDecodeSymSetEnableAll(1);
			_Scanner.aDecodeSetPrefixEnable(0);
			_Scanner.aDecodeSetPostfixEnable(0);
			_Scanner.OnScanned += new ScannerEventHandler(_Scanner_OnScanned);
        }

		void _Scanner_OnScanned(string strScanData, uint nLen, uint barType, int errCode)
		{
			// Any nonzero errCode discards the scan without a callback.
			if (errCode != 0)
				return;

			if (IsEnabled)
				OnTagRead(strScanData, null, strScanData);
		}

        protected override void Dispose(bool disposing)
        {
			// The null test makes a second Dispose skip this block, because _Scanner is cleared
			// after it is released.
			if (disposing && _Scanner != null)
			{
				_Scanner.Close();
				_Scanner.OnScanned -= new ScannerEventHandler(_Scanner_OnScanned);
				_Scanner.Dispose();
				_Scanner = null;
			}
			base.Dispose(disposing);
		}		
    }
}
