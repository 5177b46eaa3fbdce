/*
 * Keeps the app's barcode scanner preferences in one shared instance and moves them between an
 * MNBarcodeSettings object and the session's key-value app settings store. LoadSettings builds a
 * fresh Settings object, and the save methods write from it, so they need Settings to be loaded or
 * assigned first. GetPrefixFirstCharacter reads the active reader's key-event prefix instead of
 * the stored settings.
 */
using System;
using System.Linq;
using AldeLin.Barcode;
using AldeLin.Common.ViewModelController;
using AldeLin.Database;
using AldeLin.Database.Managers;

namespace AldeLin.Settings
{
    public class BarcodeSettingsManager
    {
        private static BarcodeSettingsManager _Instance;
        /// <summary>
        /// Created lazily on first access, with no locking.
        /// </summary>
        public static BarcodeSettingsManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new BarcodeSettingsManager();
                }
                return _Instance;
            }
        }
        public MNBarcodeSettings Settings { get; set; }
        private BarcodeSettingsManager()
        {
        }
        public void LoadSettings()
        {
            Settings = new MNBarcodeSettings();
            string behaviour = SessionManager.Instance.AppSettings.LoadSetting("BarcodeFocusBehavior");
            // With no stored focus behavior, the boolean next-field setting picks between the two
            // edit-page field behaviors.
            if (string.IsNullOrEmpty(behaviour))
            {
                var nextFieldAfterScan = SessionManager.Instance.AppSettings.LoadSettingBool("SettingNextFieldAfterScan");
                Settings.FocusBehavior = nextFieldAfterScan ? BarcodeFocusBehavior.NextEditPageField : BarcodeFocusBehavior.CurrentEditPageField;
            }
            else
            {
                // The stored text must parse as an integer, or int.Parse throws.
                Settings.FocusBehavior = (BarcodeFocusBehavior)int.Parse(behaviour);
            }

            int scannerMode = SessionManager.Instance.AppSettings.LoadSettingInt("SettingBarcodeScannerMode");
            // A value of -1 maps to Default; any other integer is cast to the enum unchecked.
            Settings.BarcodeScannerMode = scannerMode == -1 ? BarcodeScannerMode.Default : (BarcodeScannerMode)scannerMode;
            Settings.IsNfcEnabled = SessionManager.Instance.AppSettings.LoadSettingBool("SettingBarcodeNfcEnabled");
        }

        public void SaveSettings()
        {
            ISettingDBManager appSettings = SessionManager.Instance.AppSettings;
            appSettings.SaveSetting("BarcodeFocusBehavior", (int)Settings.FocusBehavior);
            appSettings.SaveSetting("SettingBarcodeScannerMode", (int)Settings.BarcodeScannerMode);
            appSettings.SaveSetting("SettingBarcodeNfcEnabled", Settings.IsNfcEnabled);
        }

        /// <summary>
        /// Writes only the NFC flag and focus behavior and leaves the scanner mode untouched.
        /// </summary>
        public void SaveNFCSettings()
        {
            var appSettings = SessionManager.Instance.AppSettings;
            appSettings.SaveSetting("SettingBarcodeNfcEnabled", Settings.IsNfcEnabled);
            appSettings.SaveSetting("BarcodeFocusBehavior", (int)this.Settings.FocusBehavior);
        }

        public char? GetPrefixFirstCharacter()
        {
            var barcodeReader = BarcodeManager.GetBarcodeReaderHandlerWithKeyEventPrefix();

            if (barcodeReader == null || barcodeReader.Prefix == null)
                return null;

            // Only the first KeyPress event counts; other event types in the prefix are skipped.
            MNKeyEventData charEvent = barcodeReader.Prefix.FirstOrDefault(k => k.EventType == MNKeyEventType.KeyPress);

            if (charEvent == null)
                return null;

            // The key code is cast straight to a char and uppercased, so 97 becomes 'A'.
            return char.ToUpper((char)charEvent.KeyCode);
        }
    }
}
