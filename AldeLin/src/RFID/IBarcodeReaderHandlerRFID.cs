/*
 * RFIDScannerMode adds NotSet and Off around the five RFIDReaderType kinds, so Zebra is 1 here but
 * 0 there.
 */
using AldeLin.Barcode;

namespace AldeLin.RFID
{
    public enum RFIDScannerMode
    {
        NotSet,
        Zebra,
        TSL,
        DeviceSpecific,
        File,
        Emulation,
        Off
    }

    public interface IBarcodeReaderHandlerRFID : IBarcodeReaderHandler
    {
        RFIDReaderType RFIDType { get; }
        bool IsRFIDLocateModeAvailable { get; }
    }
}
