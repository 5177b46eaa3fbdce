/*
 * Holds the user's barcode reader settings, with the RFID device settings nested inside them. The
 * constructor creates an empty RFIDDeviceSettings, so its Mode can be set straight after
 * construction. Copy returns a new RFIDDeviceSettings carrying the same mode, device name and
 * connection string.
 */
using AldeLin.Barcode;
using AldeLin.RFID;

namespace AldeLin.Settings
{
    public class MNBarcodeSettings
    {
        public BarcodeFocusBehavior FocusBehavior { get; set; }
        public BarcodeScannerMode BarcodeScannerMode { get; set; }
        public int? SelectedBarcodeModeIndex { get; set; }
        public bool IsNfcEnabled { get; set; }
        public bool IsRFIDEnabled { get; set; }
        public RFIDDeviceSettings RFIDSettings { get; set; }

        public MNBarcodeSettings()
        {
            RFIDSettings = new RFIDDeviceSettings()
            {
            };
        }
    }

    public class RFIDDeviceSettings
    {
        public RFIDScannerMode Mode { get; set; }
        public string DeviceName { get; set; }
        public string ConnectionString { get; set; }

        public RFIDDeviceSettings Copy()
        {
            return new RFIDDeviceSettings()
            {
                Mode = Mode,
                DeviceName = DeviceName,
                ConnectionString = ConnectionString
            };
        }
    }

}
