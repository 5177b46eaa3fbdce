/*
 * Abstract base for barcode reader handlers tied to a particular device: it reports the reader
 * type as DeviceSpecific, gives the settings title and names the three setting keys used by this
 * mode.
 */
using System.Collections.Generic;
using AldeLin.Resources.Strings;

namespace AldeLin.Barcode
{
    public abstract class BarcodeReaderHandlerDeviceSpecificBase : BarcodeReaderHandlerBase
    {
        public override BarcodeReaderType Type
        {
            get
            {
                return BarcodeReaderType.DeviceSpecific;
            }
        }

        public override string SettingsTitle
        {
            get { return Strings.SETTINGS_BARCODE_SCANNER_MODE_DEVICE_SPECIFIC; }
        }

        public override List<string> SettingNames
        {
            get
            {
                // A new list is built on each read, so a caller changing it does not affect later
                // reads.
                return new List<string> {
                        "SettingBarcodeDeviceSpecAction",
                        "SettingBarcodeDeviceSpecCategory",
                        "SettingBarcodeDeviceSpecDataID"
                        };
            }
        }
    }
}
