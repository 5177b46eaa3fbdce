/*
 * Base for RFID reader handlers: it always reports the RFID reader type, makes subclasses name
 * their RFID kind, and reports locate mode as unavailable unless overridden.
 */
using AldeLin.Barcode;

namespace AldeLin.RFID
{
    public abstract class BarcodeReaderHandlerRFIDBase<T> : BarcodeReaderHandlerDeviceBase<T>, IBarcodeReaderHandlerRFID where T : class
    {
        public override BarcodeReaderType Type
        {
            get { return BarcodeReaderType.RFID; }
        }

        public abstract RFIDReaderType RFIDType { get; }

        public virtual bool IsRFIDLocateModeAvailable
        {
            get { return false; }
        }
    }
}
