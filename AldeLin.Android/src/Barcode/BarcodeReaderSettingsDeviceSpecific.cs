/*
 * Plain holder for three settable device-specific barcode reader strings, with no behavior of its
 * own.
 */
namespace AldeLin.Barcode
{
    public class BarcodeReaderSettingsDeviceSpecific
    {
        public string DeviceSpecAction { get; set; }
        public string DeviceSpecCategory { get; set; }
        public string DeviceSpecDataID { get; set; }
    }
}
