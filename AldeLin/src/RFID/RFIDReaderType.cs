/*
 * RFID reader kinds, starting with Zebra at 0.
 */
namespace AldeLin.RFID
{
    public enum RFIDReaderType
    {
        Zebra,
        TSL,
        DeviceSpecific,
        File,
        Emulation
    }
}
