/*
 * Handles configuration and storage of a barcode reader that reads key events. It loads prefix and
 * postfix key sequences, a maximum time gap and a key-code translation table from a settings
 * store, and passes its live settings object to each reader it creates. The configuration dialog
 * fills a separate pending settings object. SaveConfiguredSettings copies that object onto the
 * live settings, writes it and clears it. Validity checks look at the pending settings while one
 * exists. Settings are stored as strings in which entries are separated by ';' and the two numbers
 * inside an entry by ','.
 */
using System.Collections.Generic;
using AldeLin.Common.ViewModelController;
using AldeLin.Database;
using AldeLin.Resources.Strings;
using AldeLin.Settings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;

namespace AldeLin.Barcode
{
	public class BarcodeReaderHandlerKeyboard : BarcodeReaderHandlerKeyboardBase, IBarcodeReaderHandlerWithPrefixPostfix, IBarcodeReaderHandlerWithKeyEventPrefix 
	{
        /// <summary>
        /// Live settings. CreateReaderReal hands this same instance to the reader, so changes to
        /// its properties reach a reader that already exists.
        /// </summary>
        protected BarcodeReaderSettingsKeyboard _Settings;
        /// <summary>
        /// Settings from a confirmed dialog that are not yet saved. Null when nothing is pending.
        /// </summary>
        protected BarcodeReaderSettingsKeyboard _ConfiguredSettings;

        private const char MAIN_KEY_EVENT_SETTING_SEPARATOR = ';';
        private const char MINOR_KEY_EVENT_SETTING_SEPARATOR = ',';


        public BarcodeReaderHandlerKeyboard(){
            _Settings = new BarcodeReaderSettingsKeyboard();
        }

        public override string SettingsTitle
        {
            get { return Strings.SETTINGS_BARCODE_SCANNER_MODE_HID; }
        }

		protected override BarcodeReaderBase CreateReaderReal()
		{
			// Passes the shared instance rather than a copy, so SaveConfiguredSettings and
			// ClearPrefixPostFix affect this reader through its properties.
			return new BarcodeReaderKeyboard( _Settings);
		}

		protected override BarcodeReaderAvailability CheckAvailabilityReal()
		{
			return BarcodeReaderAvailability.Yes;
		}
			
		public override bool IsConfigurable
		{
			get { return true; }
		}
			
		public override BarcodeReaderDeinitializationBeforeConfig BarcodeReaderDeinitializationBeforeConfig
		{
			get { return Barcode.BarcodeReaderDeinitializationBeforeConfig.Deinit; }
		}

        protected BarcodeReaderSettingsKeyboard CurrentSetting
        {
            // Prefers the pending settings, so IsSettingsValid judges what was just configured
            // before it is saved.
            get { return _ConfiguredSettings ?? _Settings; }
        }

        public override void LoadSettings(ISettingDBManager settingDb)
        {
			// A null or empty stored string gives an empty list or dictionary, never null. The
			// time delta is stored as an unsigned value and cast back to long.
			_Settings.BarcodePrefix = GetKeyEventDataListFromString(settingDb.LoadSetting("SettingBarcodePrefix"));
            _Settings.BarcodePostfix = GetKeyEventDataListFromString(settingDb.LoadSetting("SettingBarcodePostfix"));
            _Settings.BarcodeMaxTimeDelta = (long)settingDb.LoadSettingULong("SettingBarcodeMaxTimeDelta");
            _Settings.BarcodeTranslations = GetBarcodeTranslationsFromString(settingDb.LoadSetting("SettingBarcodeTranslations"));
        }

        public override void SaveConfiguredSettings(ISettingDBManager settingDb)
		{
            // Nothing is written when no dialog result is pending, for example after a cancel or a
            // second call.
            if (_ConfiguredSettings == null) { return; }
			// Assigns properties on the existing object instead of replacing it, so a reader
			// created earlier keeps seeing the new values.
			_Settings.BarcodePrefix = _ConfiguredSettings.BarcodePrefix;
			_Settings.BarcodePostfix = _ConfiguredSettings.BarcodePostfix;
            _Settings.BarcodeMaxTimeDelta = _ConfiguredSettings.BarcodeMaxTimeDelta;
            _Settings.BarcodeTranslations = _ConfiguredSettings.BarcodeTranslations;
            SaveSettings(settingDb, _ConfiguredSettings);
            // Once this is cleared, CurrentSetting falls back to the live settings.
            _ConfiguredSettings = null;
        }

        static private void SaveSettings(ISettingDBManager settingDb, BarcodeReaderSettingsKeyboard settings){
            settingDb.SaveSetting("SettingBarcodePrefix", GetSettingStringOfKeyEventDataList(settings.BarcodePrefix));
            settingDb.SaveSetting("SettingBarcodePostfix", GetSettingStringOfKeyEventDataList(settings.BarcodePostfix));
            settingDb.SaveSetting("SettingBarcodeMaxTimeDelta", (ulong)settings.BarcodeMaxTimeDelta);
            settingDb.SaveSetting("SettingBarcodeTranslations", GetSettingStringOfBarcodeTranslations(settings.BarcodeTranslations));
        }

		static private List<MNKeyEventData> GetKeyEventDataListFromString (string setting)
		{
			List<MNKeyEventData> list = new List<MNKeyEventData>();
			if (string.IsNullOrEmpty(setting))
			{
				return list;
			}

            foreach (var entry in setting.Split(MAIN_KEY_EVENT_SETTING_SEPARATOR))
			{
                string[] values = entry.Split(MINOR_KEY_EVENT_SETTING_SEPARATOR);
				// Each entry is "eventType,keyCode", so "1,13;2,13" gives two events for key 13.
				// The stored string carries no time, so every event gets the current time. An
				// entry without a comma throws IndexOutOfRangeException, and a non-numeric field
				// throws FormatException.
				list.Add(new MNKeyEventData((MNKeyEventType)int.Parse(values[0]), int.Parse(values[1]), MNPlatform.Inst.GetNow()));
			}
			return list;
		}

        static private Dictionary<int, int> GetBarcodeTranslationsFromString(string setting)
        {
            Dictionary<int, int> dict = new Dictionary<int, int>();
            if (string.IsNullOrEmpty(setting))
            {
                return dict;
            }

            foreach (var entry in setting.Split(MAIN_KEY_EVENT_SETTING_SEPARATOR))
            {
                string[] values = entry.Split(MINOR_KEY_EVENT_SETTING_SEPARATOR);
                // The indexer overwrites, so a repeated source key keeps its last target instead
                // of throwing.
                dict[int.Parse(values[0])] =  int.Parse(values[1]);
            }
            return dict;
        }

        public static string GetSettingStringOfKeyEventDataList(List<MNKeyEventData> list)
        {
            string setting = "";
            // A null list gives null, while an empty list gives "".
            if (list == null) { return null; }
            for (int i = 0; i < list.Count; i++)
            {
                MNKeyEventData entry = list[i];
                // Puts the separator before every entry except the first. Two events with type
                // values 1 and 2 and key 13 produce "1,13;2,13", which
                // GetKeyEventDataListFromString reads back.
                setting += ((i == 0) ? "" : "" + MAIN_KEY_EVENT_SETTING_SEPARATOR);
                setting += ((int)entry.EventType) + "" + MINOR_KEY_EVENT_SETTING_SEPARATOR;
                setting += entry.KeyCode;
            }
            return setting;
        }

        public static string GetSettingStringOfBarcodeTranslations(Dictionary<int, int> dict)
        {
            string setting = "";
            if (dict == null) { return null; }
            foreach (int key in dict.Keys)
            {
                // An empty result so far marks the first entry. The translations 65→66 and 13→0
                // produce "65,66;13,0", in the dictionary's enumeration order.
                setting += ((setting == "") ? "" : "" + MAIN_KEY_EVENT_SETTING_SEPARATOR);
                setting += key + "" + MINOR_KEY_EVENT_SETTING_SEPARATOR;
                setting += dict[key];
            }
            return setting;
        }

		protected override void ShowConfigurationDialogReal(object owner, System.Action<bool> onSettingsSet)
		{
			var configView = MNPlatform.Inst.ViewFactory.CreateBarcodeConfigurationView();
			var configController = new BarcodeConfigurationController(configView, false);

            System.Func<MNRect, bool> onOkPressed = rect => {
                    // OK is refused, with an error shown, until the configuration steps have
                    // reached Finished.
                    if (configController.BarcodeConfigStep != BarcodeConfigStep.Finished) {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_NOT_FINISHED, null, configController);
                        return false;
                    }
					// The result is only held as pending here. Nothing is persisted until
					// SaveConfiguredSettings.
					_ConfiguredSettings = new BarcodeReaderSettingsKeyboard{
						BarcodePrefix = configController.BarcodePrefix,
						BarcodePostfix = configController.BarcodePostfix,
                        BarcodeMaxTimeDelta = configController.BarcodeMaxTimeDelta,
                        BarcodeTranslations = configController.BarcodeTranslations                         
                    };
                    onSettingsSet(true);
					return true;
				};

            System.Action<MNRect> onCancelPressed = rect => 
				{
					onSettingsSet(false);
				};
			var buttons = new List<ModalDialogButton>
			{
				new ModalDialogButtonRound(ModalDialogButtonType.OK, null, onOkPressed),
				new ModalDialogButtonRound(ModalDialogButtonType.Cancel, onCancelPressed),
			};

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this, null, configController, buttons, ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, null, false);
		}

        List<MNKeyEventData> IBarcodeReaderHandlerWithKeyEventPrefix.Prefix{
			// Always returns the live prefix, even while a configured prefix is pending.
			get{ return _Settings.BarcodePrefix; }
		}

	    #region IBarcodeReaderHandlerWithPrefixPostfix implementation

        public void ClearPrefixPostFix(ISettingDBManager settingDb)
        {
            // Clears the lists in place, so a reader holding the same list objects sees them empty
            // at once. The cleared values are then stored as empty strings and a zero delta.
            if (_Settings.BarcodePrefix != null) { _Settings.BarcodePrefix.Clear(); }
            if (_Settings.BarcodePostfix != null) { _Settings.BarcodePostfix.Clear(); }
            _Settings.BarcodeMaxTimeDelta = 0;
            _Settings.BarcodeTranslations = new Dictionary<int, int>();
            SaveSettings(settingDb, _Settings);
        }

        public override bool IsSettingsValid
        {
            get
            {
                var settings = CurrentSetting;
                // A non-empty postfix and a non-zero time delta are required. An empty prefix is
                // allowed.
                return (base.IsSettingsValid && (settings.BarcodePostfix != null) && (settings.BarcodePostfix.Count > 0) && (settings.BarcodeMaxTimeDelta != 0)); 
            }
        }
        #endregion

    }

    public class BarcodeReaderSettingsKeyboard
    {
        public List<MNKeyEventData> BarcodePrefix { get; set; }
        public List<MNKeyEventData> BarcodePostfix { get; set; }
        public long BarcodeMaxTimeDelta { get; set; }
        public Dictionary<int,int> BarcodeTranslations { get; set; }
    }
}
