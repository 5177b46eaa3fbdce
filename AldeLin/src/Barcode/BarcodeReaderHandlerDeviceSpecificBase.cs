/*
 * Fixes the handler type to DeviceSpecific and gives it a localized settings title.
 */
using AldeLin.Resources.Strings;
using System.Collections.Generic;

namespace AldeLin.Barcode
{
    public abstract class BarcodeReaderHandlerDeviceSpecificBase : BarcodeReaderHandlerBase
    {
        public override BarcodeReaderType Type => BarcodeReaderType.DeviceSpecific;
        public override string SettingsTitle => Strings.SETTINGS_BARCODE_SCANNER_MODE_DEVICE_SPECIFIC;

        /// <summary>
        /// Returns a new list on every get, so a caller may change it without affecting later
        /// reads.
        /// </summary>
        public override List<string> SettingNames => new List<string>
        {
            "SettingBarcodeDeviceSpecAction",
            "SettingBarcodeDeviceSpecCategory",
            "SettingBarcodeDeviceSpecDataID",
        };
    }
}
