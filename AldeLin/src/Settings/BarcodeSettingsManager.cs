/*
 * Loads the barcode, NFC and RFID reader settings from the app database into one shared
 * MNBarcodeSettings object, and writes them back. A single instance holds that object in Settings.
 * LoadSettings replaces the object, so a load must set it before either save method runs. Most
 * keys use the app database, but the RFID-enabled flag is read and written through the per-login
 * settings store.
 */
using AldeLin.Barcode;
using AldeLin.Common.ViewModelController;
using AldeLin.Database;
using System.Linq;

namespace AldeLin.Settings
{
    public class BarcodeSettingsManager
    {
        private static BarcodeSettingsManager _Instance;
        public MNBarcodeSettings Settings { get; set; }

        private BarcodeSettingsManager()
        {
        }

        /// <summary>
        /// Created on first access and reused on every later access.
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

        public void LoadSettings()
        {
            Settings = new MNBarcodeSettings();

            string focusBehavior = SessionManager.Instance.AppDataBaseManager.LoadSetting("BarcodeFocusBehavior");
            // When the newer key holds no value, the older boolean key decides: true means move to
            // the next field, false means keep focus on the current one.
            if (string.IsNullOrEmpty(focusBehavior))
            {
                bool isNextFieldFocusedStr = SessionManager.Instance.AppDataBaseManager.LoadSettingBool("SettingNextFieldAfterScan");
                Settings.FocusBehavior = isNextFieldFocusedStr ? BarcodeFocusBehavior.MoveToNextField : BarcodeFocusBehavior.KeepFocusOnCurrentField;
            }
            else
            {
                // The stored text is the enum's integer value, as SaveSettings writes it; a
                // non-numeric value makes int.Parse throw.
                Settings.FocusBehavior = (BarcodeFocusBehavior)int.Parse(focusBehavior);
            }
            int barcodeScannerMode = SessionManager.Instance.AppDataBaseManager.LoadSettingInt("SettingBarcodeScannerMode");
            // A stored -1 maps to NoReading; any other number is cast to the enum as it is.
            Settings.BarcodeScannerMode = barcodeScannerMode == -1 ? BarcodeScannerMode.NoReading : (BarcodeScannerMode)barcodeScannerMode;

            Settings.IsNfcEnabled = SessionManager.Instance.AppDataBaseManager.LoadSettingBool("SettingBarcodeNfcEnabled");
            Settings.IsRFIDEnabled = SessionManager.Instance.SettingsByLogin.LoadSettingBool("SettingRFIDEnabled");
            int rfidMode = SessionManager.Instance.AppDataBaseManager.LoadSettingInt("SettingRFIDScannerMode");
            // For -1, the mode keeps the default of the RFIDDeviceSettings that the
            // MNBarcodeSettings constructor creates.
            if (rfidMode != -1)
            {
                Settings.RFIDSettings.Mode = (RFID.RFIDScannerMode)rfidMode;
            }
        }

        public void SaveSettings()
        {
            var db = SessionManager.Instance.AppDataBaseManager;
            db.SaveSetting("BarcodeFocusBehavior", (int)Settings.FocusBehavior);
            db.SaveSetting("SettingBarcodeScannerMode", (int)Settings.BarcodeScannerMode);
            db.SaveSetting("SettingBarcodeNfcEnabled", Settings.IsNfcEnabled);

            db.SaveSetting("SettingRFIDScannerMode", (int)Settings.RFIDSettings.Mode);
            SessionManager.Instance.SettingsByLogin.SaveSetting("SettingRFIDEnabled", Settings.IsRFIDEnabled);
        }

        /// <summary>
        /// Writes only the NFC flag and the focus behaviour, leaving the scanner mode and RFID keys
        /// as stored.
        /// </summary>
        public void SaveNFCSettings()
        {
            var db = SessionManager.Instance.AppDataBaseManager;
            db.SaveSetting("SettingBarcodeNfcEnabled", Settings.IsNfcEnabled);
            db.SaveSetting("BarcodeFocusBehavior", (int)Settings.FocusBehavior);
        }

        
        /// <summary>
        /// Returns the upper-cased first KeyPress key of the prefix of the handler that uses a
        /// key-event prefix. It returns null when there is no such handler, no prefix, or no
        /// KeyPress in it. For example, a KeyPress with key code 97 yields 'A'.
        /// </summary>
        public char? GetPrefixFirstCharacter()
        {
            var handler = BarcodeManager.GetBarcodeReaderHandlerWithKeyEventPrefix();
            if (handler != null && handler.Prefix != null)
            {
                var firstprefix = handler.Prefix.FirstOrDefault(k => k.EventType == MNKeyEventType.KeyPress);
                if (firstprefix != null)
                {
                    return char.ToUpper((char)firstprefix.KeyCode);
                }
            }
            return null;
        }

    }
}
