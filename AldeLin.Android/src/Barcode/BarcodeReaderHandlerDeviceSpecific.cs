/*
 * Configures the device-specific broadcast reader. It loads and saves the intent action, category
 * and data ID under three setting keys. It shows a dialog to edit them and creates a
 * BarcodeReaderDeviceSpecific from the resulting settings. Values picked in the dialog are held in
 * _ConfiguredSettings until SetAndSaveConfiguredSettings copies them into Settings and writes them
 * to the database.
 */
using Android.App;
using AldeLin.Database;
using AldeLin.Settings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;

namespace AldeLin.Barcode
{
    public class BarcodeReaderHandlerDeviceSpecific : BarcodeReaderHandlerDeviceSpecificBase<ReaderSettingsDeviceSpecific>
    {
        public BarcodeReaderHandlerDeviceSpecific()
            : base()
        {
            // Starts with an empty settings object, so Settings is non-null before LoadSettings
            // fills it.
            Settings = new ReaderSettingsDeviceSpecific();
        }

        protected override BarcodeReaderBase CreateReaderReal(ReaderSettingsDeviceSpecific settings)
        {
            return new BarcodeReaderDeviceSpecific(settings);
        }

        public override bool IsConfigurable => true;

        public override BarcodeReaderDeinitializationBeforeConfig BarcodeReaderDeinitializationBeforeConfig => BarcodeReaderDeinitializationBeforeConfig.Disable;

        public override void LoadSettings(IAppDBManager settingDb)
        {
            // Reads the same three keys that SetAndSaveConfiguredSettings writes. A missing or
            // empty action falls back to the built-in default action string. Category and data ID
            // fall back to empty.
            Settings.DeviceSpecAction = LoadSettingString("SettingBarcodeDeviceSpecAction", "hu.lanvarel.aldelin.barcode", settingDb);
            Settings.DeviceSpecCategory = LoadSettingString("SettingBarcodeDeviceSpecCategory", "", settingDb);
            Settings.DeviceSpecDataID = LoadSettingString("SettingBarcodeDeviceSpecDataID", "", settingDb);
        }

        protected override void SetAndSaveConfiguredSettings(IAppDBManager settingDb)
        {
            // Applies the values stored by the dialog's OK callback to the live settings, then
            // persists them. Saving an empty action means the next LoadSettings returns the
            // default action again.
            Settings.DeviceSpecAction = _ConfiguredSettings.DeviceSpecAction;
            Settings.DeviceSpecCategory = _ConfiguredSettings.DeviceSpecCategory;
            Settings.DeviceSpecDataID = _ConfiguredSettings.DeviceSpecDataID;

            settingDb.SaveSetting("SettingBarcodeDeviceSpecAction", _ConfiguredSettings.DeviceSpecAction);
            settingDb.SaveSetting("SettingBarcodeDeviceSpecCategory", _ConfiguredSettings.DeviceSpecCategory);
            settingDb.SaveSetting("SettingBarcodeDeviceSpecDataID", _ConfiguredSettings.DeviceSpecDataID);
        }

        protected override void ShowConfigurationDialogReal(object owner, System.Action<bool> onSettingsSet, ActualSettings actualSettings, System.Action<int?, IProgressView, object> testClickedAction)
        {
            // The dialog is pre-filled from CurrentSettings. On OK the new values are only stored
            // in _ConfiguredSettings, and onSettingsSet(true) reports the change. Cancel is
            // handled inside the dialog by calling onSettingsSet(false).
            DeviceSpecificDialog.ShowDeviceSpecificDialog(owner, onSettingsSet, CurrentSettings, okClicked: (deviceSettings) =>
            {
                _ConfiguredSettings = deviceSettings;
                onSettingsSet(true);
                return true;
            });
        }

        /// <summary>
        /// Null and empty stored values both count as missing. For example, a stored "" with
        /// defValue "x" returns "x".
        /// </summary>
        public static string LoadSettingString(string key, string defValue, IAppDBManager settingDb)
        {
            var ret = settingDb.LoadSetting(key);
            if (string.IsNullOrEmpty(ret))
            {
                return defValue;
            }

            return ret;
        }
    }
}
