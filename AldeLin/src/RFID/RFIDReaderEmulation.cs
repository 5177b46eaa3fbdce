/*
 * RFID reader with no behaviour of its own beyond the shared base.
 */
namespace AldeLin.RFID
{
    internal class RFIDReaderEmulation : BarcodeReaderRFIDBase
    {
        public RFIDReaderEmulation() { }
    }
}
