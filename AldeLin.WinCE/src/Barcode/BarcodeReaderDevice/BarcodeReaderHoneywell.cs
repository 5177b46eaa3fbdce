/*
 * Adapts the ManagedLXEAPI Scanner to the base reader device. The constructor turns the scanner
 * keys off and subscribes ScanMessage to BarcodeScan. Each scan event reads the data with GetData
 * and forwards the text to OnTagRead. Disposal unhooks the handler and then releases the scanner.
 */
using System.Windows.Forms;
using ManagedLXEAPI;

namespace AldeLin.Barcode.BarcodeReaderDevice
{
    public class BarcodeReaderHoneywell : BarcodeReaderDeviceBase
    {
		Timer _Timer;
		Scanner _LocalScan;
		
        public BarcodeReaderHoneywell()
            : base()
        {
			_LocalScan = new Scanner();			 
			_LocalScan.ScannerKeysOff();
            _LocalScan.BarcodeScan += new Scanner.ScannerEventHandler(ScanMessage);			
		}

		public void ScanMessage(object sender)
		{
			// 255 is the length handed to GetData by reference.
			int dataLen = 255;

            string barcode = _LocalScan.GetData(ref dataLen);
			OnTagRead(barcode, null, barcode);
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
				// The BarcodeScan handler is removed and the scanner released before the reference is dropped.
				if (_LocalScan != null)
				{
					_LocalScan.BarcodeScan -= new Scanner.ScannerEventHandler(ScanMessage);
					// The cast through object allows an IDisposable test whatever the declared
					// type of Scanner is, and Dispose is called only when the instance implements
					// it.
					System.IDisposable disposableScan = ((object)_LocalScan) as System.IDisposable;
					if (disposableScan != null)
						disposableScan.Dispose();
				}
				_LocalScan = null;
            }
            base.Dispose(disposing);
        }
	}
}
