/*
 * Supplies the handler for an RFID reader that receives tags through Android broadcast intents,
 * creating RFIDReaderDeviceSpecific readers from the ReaderSettingsDeviceSpecific held in
 * Settings. Loading always puts the built-in action, category and data id into Settings. The
 * configuration dialog stores the user's choice in _ConfiguredSettings, which
 * SetAndSaveConfiguredSettings then copies into Settings and persists. Availability is always
 * reported as Yes, and locate mode as available.
 */
using System;
using AldeLin.Barcode;
using AldeLin.Settings;
using AldeLin.Utils;

using AldeLin.Resources.Strings;
using AldeLin.Database;

namespace AldeLin.RFID
{
    public class BarcodeReaderHandlerRFIDDeviceSpecific : BarcodeReaderHandlerRFIDBase<ReaderSettingsDeviceSpecific>
    {
        #region consts
        public const string SETTING_RFID_DEVICE_SPEC_ACTION = "hu.lanvarel.aldelin.rfid";
        /// <summary>
        /// An empty category means no category is added to the intent filter, since
        /// RFIDReaderDeviceSpecific.Initialize only calls AddCategory for a non-empty value.
        /// </summary>
        public const string SETTING_RFID_DEVICE_SPEC_CATEGORY = "";
        public const string SETTING_RFID_DEVICE_SPEC_DATAID = "tags";
        #endregion

        protected override BarcodeReaderAvailability CheckAvailabilityReal()
        {
            return BarcodeReaderAvailability.Yes;
        }

        public override RFIDReaderType RFIDType
        {
            get
            {
                return RFIDReaderType.DeviceSpecific;
            }
        }

        public override string SettingsTitle
        {
            get { return Strings.HELP_SETTINGS_SCANNERMODE_DEVICE_SPECIFIC_TITLE; }
        }

        public BarcodeReaderHandlerRFIDDeviceSpecific() : base()
        {
            Settings = new ReaderSettingsDeviceSpecific();
        }

        protected override BarcodeReaderBase CreateReaderReal(ReaderSettingsDeviceSpecific settings)
        {
            return new RFIDReaderDeviceSpecific(settings);
        }

        /// <summary>
        /// Ignores settingDb and resets Settings to the constants, so values saved by
        /// SetAndSaveConfiguredSettings are not read back here.
        /// </summary>
        public override void LoadSettings(IAppDBManager settingDb)
        {
            Settings.DeviceSpecAction = SETTING_RFID_DEVICE_SPEC_ACTION;
            Settings.DeviceSpecCategory = SETTING_RFID_DEVICE_SPEC_CATEGORY;
            Settings.DeviceSpecDataID = SETTING_RFID_DEVICE_SPEC_DATAID;
        }

        protected override void SetAndSaveConfiguredSettings(IAppDBManager settingDb)
        {
            Settings.DeviceSpecAction = _ConfiguredSettings.DeviceSpecAction;
            Settings.DeviceSpecCategory = _ConfiguredSettings.DeviceSpecCategory;
            Settings.DeviceSpecDataID = _ConfiguredSettings.DeviceSpecDataID;

            // Persists the same three configured values under fixed keys, after Settings has
            // already been updated in memory.
            settingDb.SaveSetting("SettingBarcodeDeviceSpecAction", _ConfiguredSettings.DeviceSpecAction);
            settingDb.SaveSetting("SettingBarcodeDeviceSpecCategory", _ConfiguredSettings.DeviceSpecCategory);
            settingDb.SaveSetting("SettingBarcodeDeviceSpecDataID", _ConfiguredSettings.DeviceSpecDataID);
        }

        protected override void ShowConfigurationDialogReal(object owner, Action<bool> onSettingsSet, ActualSettings actualSettings, Action<int?, IProgressView, object> testClickedAction)
        {
            // Called by the dialog on confirmation: it keeps the chosen settings in
            // _ConfiguredSettings, which SetAndSaveConfiguredSettings reads, and reports success
            // through onSettingsSet(true).
            Func<ReaderSettingsDeviceSpecific, bool> finished = delegate (ReaderSettingsDeviceSpecific deviceSettings)
            {
                _ConfiguredSettings = deviceSettings;
                onSettingsSet(true);
                return true;
            };
            DeviceSpecificDialog.ShowDeviceSpecificDialog(owner, onSettingsSet, CurrentSettings, finished);
        }

        public override bool IsRFIDLocateModeAvailable => true;

        public override bool IsConfigurable
        {
            get
            {
                return true;
            }
        }
    }
}
