/*
 * Wraps a Datalogic GenericScanner as a barcode reader device. The constructor switches the
 * scanner on, sets its symbology and text options and subscribes to good reads. Each read is
 * forwarded to the base class only while IsEnabled is true. Dispose unsubscribes and releases the
 * scanner before calling the base class.
 */
using datalogic.datacapture;
using datalogic.pdc;

namespace AldeLin.Barcode.BarcodeReaderDevice
{
    public class BarcodeReaderDatalogic : BarcodeReaderDeviceBase
    {
        private GenericScanner _Scanner;

        public BarcodeReaderDatalogic()
        {
            _Scanner = new GenericScanner();
            _Scanner.ScannerEnabled = true;
            // EAN-13 and EAN-8 reads are transmitted with their check digit included.
            _Scanner.SetParameter(BCD_Parameters.BCD_PARAM_EAN_13_CHECK_DIGIT_TRANSMISSION, BCD_Parameters.BCD_PARAM_ENABLE);
            _Scanner.SetParameter(BCD_Parameters.BCD_PARAM_EAN_8_CHECK_DIGIT_TRANSMISSION, BCD_Parameters.BCD_PARAM_ENABLE);
            //Enable Code 128 EAN128
            _Scanner.SetParameter(BCD_Parameters.BCD_PARAM_CODE_128_EAN, BCD_Parameters.BCD_PARAM_ENABLE);
            // Preamble and Postamble built-in functions
            _Scanner.SetPreambleString("");
            // The preamble and postamble are emptied both through the dedicated setters and
            // through the parameter strings, so the decoded text reaches OnTagRead with nothing
            // added around it.
            _Scanner.SetPostambleString("");

            _Scanner.SetParameterString(BCD_Parameters.BCD_PARAM_PREAMBLE_STRING, "");
            _Scanner.SetParameterString(BCD_Parameters.BCD_PARAM_POSTAMBLE_STRING, "");
            _Scanner.GoodReadEvent += _Scanner_GoodReadEvent;
        }

        void _Scanner_GoodReadEvent(ScannerEngine sender)
        {
            if (IsEnabled)
            {
                // The same decoded text is passed as the first and the third argument, with null
                // as the second.
                OnTagRead(_Scanner.BarcodeDataAsText, null, _Scanner.BarcodeDataAsText);
            }
        }        

        protected override void Dispose(bool disposing)
        {
            if (disposing && _Scanner != null)
            {
                // Unhooking before Dispose keeps the scanner from calling this handler afterwards.
                // Setting the field to null makes a second Dispose call skip this block.
                _Scanner.GoodReadEvent -= this._Scanner_GoodReadEvent;
                _Scanner.Dispose();
                _Scanner = null;
            }
            base.Dispose(disposing);
        }
    }
}
