/*
 * Keeps the settings of a keyboard-wedge scanner (prefix and postfix key events, the longest
 * allowed gap between keys, and key code translations) and builds BarcodeReaderKeyboard readers
 * from them. Each part is stored as its own entry in the settings database: the event lists and
 * the translations are text in a shared "a,b;c,d" form, written by the GetSettingString methods
 * and read back by the FromString methods, and the time gap is stored as an unsigned number. The
 * configuration dialog fills _ConfiguredSettings from a BarcodeConfigurationController, and
 * SetAndSaveConfiguredSettings then copies those values into Settings and stores them.
 */
using System;
using System.Collections.Generic;
using AldeLin.Common.ViewModelController;
using AldeLin.Database;
using AldeLin.Resources.Strings;
using AldeLin.Settings;
using AldeLin.Utils;

namespace AldeLin.Barcode
{
    /// <summary>
    /// Keyboard-wedge scanner handler; settings are stored as separate entries in the settings
    /// database.
    /// </summary>
    public class BarcodeReaderHandlerKeyboard : BarcodeReaderHandlerKeyboardBase<BarcodeReaderSettingsKeyboard>, IBarcodeReaderHandlerWithPrefixPostfix, IBarcodeReaderHandlerWithKeyEventPrefix
    {
        public BarcodeReaderHandlerKeyboard()
        {
            // Settings is never null after construction; the loading, saving and clearing methods
            // assign its properties rather than replacing the object.
            Settings = new BarcodeReaderSettingsKeyboard();
        }

        public override string SettingsTitle => Strings.SETTINGS_BARCODE_SCANNER_MODE_HID;

        protected override BarcodeReaderBase CreateReaderReal(BarcodeReaderSettingsKeyboard settings)
        {
            return new BarcodeReaderKeyboard(settings);
        }

        #region Configuration

        protected override BarcodeReaderAvailability CheckAvailabilityReal()
        {
            return BarcodeReaderAvailability.Yes;
        }

        public override bool IsConfigurable => true;
        public override BarcodeReaderDeinitializationBeforeConfig BarcodeReaderDeinitializationBeforeConfig => BarcodeReaderDeinitializationBeforeConfig.Deinit;

        public override void LoadSettings(IAppDBManager settingDb)
        {
            // Events are rebuilt with the current time; only the type and key code are stored.
            Settings.BarcodePrefix = GetKeyEventDataListFromString(settingDb.LoadSetting("SettingBarcodePrefix"));
            Settings.BarcodePostfix = GetKeyEventDataListFromString(settingDb.LoadSetting("SettingBarcodePostfix"));
            // The stored value is unsigned; the cast to long here and the cast back in
            // SaveSettings let a value round-trip unchanged.
            Settings.BarcodeMaxTimeDelta = (long)settingDb.LoadSettingULong("SettingBarcodeMaxTimeDelta");
            // Keys are key codes and values are replacement character codes; BarcodeReaderKeyboard
            // drops a character whose translation is zero.
            Settings.BarcodeTranslations = GetBarcodeTranslationsFromString(settingDb.LoadSetting("SettingBarcodeTranslations"));
        }

        protected override void SetAndSaveConfiguredSettings(IAppDBManager settingDb)
        {
            // Properties are copied into the existing Settings object, but the lists and the
            // dictionary are assigned by reference, so Settings and _ConfiguredSettings share them
            // afterwards.
            Settings.BarcodePrefix = _ConfiguredSettings.BarcodePrefix;
            Settings.BarcodePostfix = _ConfiguredSettings.BarcodePostfix;
            Settings.BarcodeMaxTimeDelta = _ConfiguredSettings.BarcodeMaxTimeDelta;
            Settings.BarcodeTranslations = _ConfiguredSettings.BarcodeTranslations;
            SaveSettings(settingDb, _ConfiguredSettings);
        }

        /// <summary>
        /// Used by both SetAndSaveConfiguredSettings and ClearPrefixPostFix; all four entries are
        /// written every time.
        /// </summary>
        private static void SaveSettings(IAppDBManager settingDb, BarcodeReaderSettingsKeyboard settings)
        {
            settingDb.SaveSetting("SettingBarcodePrefix", GetSettingStringOfKeyEventDataList(settings.BarcodePrefix));
            settingDb.SaveSetting("SettingBarcodePostfix", GetSettingStringOfKeyEventDataList(settings.BarcodePostfix));
            settingDb.SaveSetting("SettingBarcodeMaxTimeDelta", (ulong)settings.BarcodeMaxTimeDelta);
            settingDb.SaveSetting("SettingBarcodeTranslations", GetSettingStringOfBarcodeTranslations(settings.BarcodeTranslations));
        }

        private static List<MNKeyEventData> GetKeyEventDataListFromString(string setting)
        {
            var result = new List<MNKeyEventData>();
            if (String.IsNullOrEmpty(setting))
                return result;

            // Format is "type,key;type,key", for example "1,16;2,16". A malformed entry makes
            // int.Parse throw.
            foreach (string s in setting.Split(MAIN_KEY_EVENT_SETTING_SEPARATOR))
            {
                // An entry without a comma has no ss[1] and throws IndexOutOfRangeException
                // instead of a parse error.
                var ss = s.Split(MINOR_KEY_EVENT_SETTING_SEPARATOR);
                result.Add(new MNKeyEventData((MNKeyEventType)int.Parse(ss[0]), int.Parse(ss[1]), MNPlatform.Inst.GetNow()));
            }
            return result;
        }
        private static Dictionary<int, int> GetBarcodeTranslationsFromString(string setting)
        {
            var result = new Dictionary<int, int>();
            if (String.IsNullOrEmpty(setting))
                return result;

            // For example "65,0;13,10" gives a dictionary with key 65 mapped to 0 and key 13
            // mapped to 10.
            foreach (string s in setting.Split(MAIN_KEY_EVENT_SETTING_SEPARATOR))
            {
                var ss = s.Split(MINOR_KEY_EVENT_SETTING_SEPARATOR);
                // A repeated key keeps the last value.
                result[int.Parse(ss[0])] = int.Parse(ss[1]);
            }
            return result;
        }

        const char MAIN_KEY_EVENT_SETTING_SEPARATOR = ';';
        const char MINOR_KEY_EVENT_SETTING_SEPARATOR = ',';

        public static String GetSettingStringOfKeyEventDataList(List<MNKeyEventData> list)
        {
            String s = "";
            // A null list gives null, an empty list an empty string; both load back as an empty
            // list.
            if (list == null)
                return null;
            for (int i = 0; i < list.Count; i++)
            {
                MNKeyEventData ke = list[i];
                // The separator goes before every entry but the first, so no trailing ';' is
                // written and the loader's Split never sees an empty last entry.
                s += ((i == 0) ? "" : MAIN_KEY_EVENT_SETTING_SEPARATOR.ToString()) +
                      ((int)ke.EventType).ToString() + MINOR_KEY_EVENT_SETTING_SEPARATOR +
                      ke.KeyCode.ToString();
            }
            return s;
        }
        public static String GetSettingStringOfBarcodeTranslations(Dictionary<int, int> dict)
        {
            String s = "";
            if (dict == null)
                return null;
            // Same "key,value;key,value" format as the event lists; the order follows the
            // dictionary.
            foreach (int key in dict.Keys)
            {
                // Every entry contains a comma, so s is empty only before the first entry and the
                // test places separators only between entries.
                s += ((s == "") ? "" : MAIN_KEY_EVENT_SETTING_SEPARATOR.ToString()) +
                      key.ToString() + MINOR_KEY_EVENT_SETTING_SEPARATOR +
                      dict[key].ToString();
            }
            return s;
        }

        protected override void ShowConfigurationDialogReal(object owner, Action<bool> onSettingsSet, ActualSettings actualSettings, Action<int?, IProgressView, object> testClickedAction)
        {
            var view = MNPlatform.Inst.ViewFactory.CreateBarcodeConfigurationView();
            var ctrl = new BarcodeConfigurationController(view, false, actualSettings.IsShortcutEnabled);
            // Runs when OK is clicked; returning false keeps the dialog open and leaves
            // _ConfiguredSettings unchanged.
            Func<ViewModelController.MNRect, bool> agreeBefore = (rect) =>
                {
                    // OK stays disabled in effect until the configuration steps are done;
                    // returning false keeps the dialog open.
                    if (ctrl.BarcodeConfigStep != BarcodeConfigStep.Finished)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_NOT_FINISHED, null, ctrl);
                        return false;
                    }

                    // A new settings object is built from the controller's results on each
                    // accepted OK, so earlier configured values are replaced as a whole.
                    _ConfiguredSettings = new BarcodeReaderSettingsKeyboard
                    {
                        BarcodePrefix = ctrl.BarcodePrefix,
                        BarcodePostfix = ctrl.BarcodePostfix,
                        BarcodeMaxTimeDelta = ctrl.BarcodeMaxTimeDelta,
                        BarcodeTranslations = ctrl.BarcodeTranslations
                    };

                    // The result is reported from the button handler itself, before the dialog
                    // closes.
                    onSettingsSet(true);
                    return true;
                };

            var buttons = new List<Utils.Modal.ModalDialogButton>()
            {
                new Utils.Modal.ModalDialogButtonRound(Utils.Modal.ModalDialogButtonType.OK, null, agreeBefore),
                new Utils.Modal.ModalDialogButtonRound(Utils.Modal.ModalDialogButtonType.Cancel, (rect)=>onSettingsSet(false)),
            };

            // The close callback is null, so closing the dialog without OK or Cancel calls
            // onSettingsSet from neither button handler.
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this, null, ctrl, buttons, Utils.Modal.ModalDialogSize.FullHeight, Utils.Modal.ModalDialogStyle.AldeLinBlue, null, false);
        }

        #endregion

        #region IBarcodeReaderHandlerWithKeyEventPrefix

        /// <summary>
        /// Exposes the live prefix list of Settings, so it reflects later loads, configuration and
        /// clearing.
        /// </summary>
        List<MNKeyEventData> IBarcodeReaderHandlerWithKeyEventPrefix.Prefix => this.Settings.BarcodePrefix;

        public void ClearPrefixPostFix(IAppDBManager settingDb)
        {
            // The lists are cleared in place, so any reader created earlier from these lists sees
            // empty prefix and postfix at once.
            this.Settings.BarcodePrefix?.Clear();
            this.Settings.BarcodePostfix?.Clear();
            // With the postfix empty and the delta at zero, these settings no longer satisfy the
            // IsSettingsValid rule.
            this.Settings.BarcodeMaxTimeDelta = 0L;
            // Unlike the lists, the translations are replaced with a new dictionary, so a reader
            // still holding the old dictionary keeps its translations.
            this.Settings.BarcodeTranslations = new Dictionary<int, int>();
            SaveSettings(settingDb, this.Settings);
        }

        #endregion


        /// <summary>
        /// A reader needs a postfix and a nonzero time window; with a zero delta no key ever passes
        /// the timing check.
        /// </summary>
        public override bool IsSettingsValid => base.IsSettingsValid && 
            (CurrentSettings is var settings &&     
            settings.BarcodePostfix != null && settings.BarcodePostfix.Count > 0 &&
            settings.BarcodeMaxTimeDelta != 0);

    }

    /// <summary>
    /// Plain holder of the scanner settings; BarcodeReaderKeyboard reads these properties on each
    /// key event, so it sees changes to the same object.
    /// </summary>
    public class BarcodeReaderSettingsKeyboard
    {
        public List<MNKeyEventData> BarcodePrefix { get; set; }

        public List<MNKeyEventData> BarcodePostfix { get; set; }

        /// <summary>
        /// Milliseconds, compared with the gap between successive key event times in
        /// BarcodeReaderKeyboard.
        /// </summary>
        public long BarcodeMaxTimeDelta { get; set; }

        public Dictionary<int, int> BarcodeTranslations { get; set; }
    }
}
