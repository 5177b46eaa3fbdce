/*
 * Barcode handler for character mode: it keeps the keyboard handler's settings check, additionally
 * requires a barcode prefix, and gives the character-mode settings title.
 */
using AldeLin.Resources.Strings;

namespace AldeLin.Barcode
{
    class BarcodeReaderHandlerCharacter : BarcodeReaderHandlerKeyboard
    {
        public override string SettingsTitle
        {
            get
            {
                return Strings.SETTINGS_BARCODE_SCANNER_MODE_CHARACTER_MODE;
            }
        }

        public override bool IsSettingsValid
        {
            get
            {
                if (!base.IsSettingsValid)
                {
                    return false;
                }

                var setting = CurrentSettings;
                // A null or empty prefix list fails validation.
                return setting.BarcodePrefix != null && setting.BarcodePrefix.Count > 0;
            }
        }
    }
}
