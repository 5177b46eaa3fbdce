/*
 * Shared base for the keyboard and RFID handler bases, adding no members of its own.
 */
namespace AldeLin.Barcode
{
    public abstract class BarcodeReaderHandlerDeviceBase : BarcodeReaderHandlerBase
    {
    }
}
