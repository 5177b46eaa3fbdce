/*
 * Marks character-mode handlers and names the four settings they own, while SettingsTitle stays
 * abstract.
 */
using System.Collections.Generic;

namespace AldeLin.Barcode
{
    public abstract class BarcodeReaderHandlerKeyboardBase : BarcodeReaderHandlerDeviceBase
    {
        public override BarcodeReaderType Type => BarcodeReaderType.CharacterMode;

        /// <summary>
        /// Builds a new list on each get, so callers can modify the result freely.
        /// </summary>
        public override List<string> SettingNames => new List<string>
        {
            "SettingBarcodePrefix",
            "SettingBarcodePostfix",
            "SettingBarcodeMaxTimeDelta",
            "SettingBarcodeTranslations",
        };
    }
}
