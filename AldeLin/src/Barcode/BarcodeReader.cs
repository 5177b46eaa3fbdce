/*
 * Lets a user keep a list of test barcodes and feed them to the app as if they were scanned. The
 * handler loads and saves the list as XML under the "SettingBarcodeEmulation" key. It edits the
 * list in a modal string-list dialog, which writes the result into the pending configured
 * settings, and it builds a menu with one item per barcode. GetBarcode maps a chosen menu id back
 * to its list entry and expands ###n### groups into single characters. ReadTestBarcode raises the
 * read event for any text it is given.
 */
using System.Linq;
using AldeLin.Database;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.StringListEditor;
using System;
using System.Collections.Generic;
using AldeLin.Common.ViewModelController;
using AldeLin.Settings;

namespace AldeLin.Barcode
{
    /// <summary>
    /// Reader with no device input; reads are injected by calling ReadTestBarcode.
    /// </summary>
    class BarcodeReaderEmulation : BarcodeReaderDeviceBase
    {
        public BarcodeReaderEmulation()
        {
        }
      
        public void ReadTestBarcode(string barcode)
        {
            // The text is passed both as the barcode and as the original characters, with null as
            // the middle argument.
            OnTagRead(barcode, null, barcode);
        }
    }

    public class BarcodeReaderHandlerEmulation : BarcodeReaderHandlerDeviceBase<SettingXml>
    {
        public override BarcodeReaderType Type => BarcodeReaderType.Emulation;

        public override string SettingsTitle => Strings.BARCODE_EMULATION_SETTING_TITLE;

        protected override BarcodeReaderAvailability CheckAvailabilityReal()
        {
            return BarcodeReaderAvailability.Yes;
        }

        public override BarcodeReaderDeinitializationBeforeConfig BarcodeReaderDeinitializationBeforeConfig => BarcodeReaderDeinitializationBeforeConfig.Deinit;


        protected override BarcodeReaderBase CreateReaderReal(SettingXml setting)
        {
            return new BarcodeReaderEmulation();
        }

        public override bool IsTestable => false;

        public override bool IsConfigurable => true;

        public override void LoadSettings(IAppDBManager settingDb)
        {
            // SetAndSaveConfiguredSettings writes this same key; a missing or empty value leaves
            // Settings null, which GetMenu treats as having no barcodes.
            String settingXml = settingDb.LoadSetting("SettingBarcodeEmulation");
            if (String.IsNullOrEmpty(settingXml))
                Settings = null;
            else
            {
                using (System.IO.StringReader textReader = new System.IO.StringReader(settingXml))
                {
                    System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(SettingXml));
                    // CheckCharacters is off so that stored text with characters outside the XML
                    // character range does not make the reader throw; the writer in
                    // SetAndSaveConfiguredSettings uses the same setting.
                    System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings
                    {
                        CheckCharacters = false
                    };
                    Settings = (SettingXml)xmlSerializer.Deserialize(System.Xml.XmlReader.Create(textReader, settings));
                }
            }
        }
        protected override void SetAndSaveConfiguredSettings(IAppDBManager settingDb)
        {
            // Commits the pending list before serializing it; the base SaveConfiguredSettings
            // calls this only when _ConfiguredSettings is set, and clears it afterwards.
            Settings = _ConfiguredSettings;
            using (System.IO.StringWriter stringWriter = new System.IO.StringWriter())
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(SettingXml));
                System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings
                {
                    CheckCharacters = false
                };
                xmlSerializer.Serialize(System.Xml.XmlWriter.Create(stringWriter, settings), Settings);
                settingDb.SaveSetting("SettingBarcodeEmulation", stringWriter.ToString());
            }
        }

        protected override void ShowConfigurationDialogReal(object owner, Action<bool> onSettingsSet, ActualSettings actualSettings, Action<int?, IProgressView, object> testClickedAction)
        {
            IStringListEditorView stringListEditorView = MNPlatform.Inst.ViewFactory.CreateStringListEditorView();
            
            // Seeds the editor from CurrentSettings, so a pending, unsaved edit is shown instead
            // of the saved list; with no settings the editor starts empty.
            StringListEditorController controller = 
                new StringListEditorController(
                    CurrentSettings ==null? new List<StringListEditorItem>(): new List<string>(CurrentSettings.Barcodes).Select(b => new StringListEditorItem{ Value = b }).ToList(),
                    Strings.BARCODE_EMULATION_ADD_TITLE,
                    Strings.BARCODE_EMULATION_ADD_DESCRIPTION,
                    Strings.BARCODE_EMULATION_ADD_BARCODE_LABEL, 
                    null, null,
                    stringListEditorView);

            bool isOkClicked = false;
            List<Utils.Modal.ModalDialogButton> buttons = new List<Utils.Modal.ModalDialogButton>()
                {
                    new Utils.Modal.ModalDialogButtonRound(Utils.Modal.ModalDialogButtonType.OK, null, (rect) =>
                        {
                            // here are no restriction...
                            isOkClicked = true;
                            return true;
                        }),
                    new Utils.Modal.ModalDialogButtonRound(Utils.Modal.ModalDialogButtonType.Cancel),
                };
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this, Strings.BARCODE_EMULATION_LIST_TITLE, controller,
                buttons, Utils.Modal.ModalDialogSize.FullHeight, Utils.Modal.ModalDialogStyle.AldeLinBlue, (byButton) =>
                {
                    // Only OK replaces the pending settings, and Cancel keeps whatever was
                    // pending. Either way onSettingsSet is called, which in the base class also
                    // ends IsConfigurationInProgress.
                    if (isOkClicked)
                    {
                        _ConfiguredSettings = new SettingXml()
                        {
                            Barcodes = new List<string> (controller.GetItems().Select(i => i.Value))
                        };
                    }
                    onSettingsSet(isOkClicked);
                }, false
            );
        }

        public const string GROUP_SEPARATOR_START_END_SIGN = "###";

        private static String ConvertValueToVisible(String value)
        {
            // Shows each group in parentheses, e.g. "A###65###B" becomes "A(65)B".
            return ReplaceGroupSeparators(value, 
                (s) => string.Format("({0})", s));
        }
        public static string ReplaceGroupSeparators(string value, Func<string, string> getReplaceValue)
        {
            var splitted = StringHelper.Split(value, GROUP_SEPARATOR_START_END_SIGN, false);
            if (splitted.Length == 1)
                return value; // nothing changed (there are no group separator signs)
            string res = "";
            for (int i = 0; i < splitted.Length; i++)
            {
                // Even pieces are plain text and odd pieces are group contents: "A###65###B"
                // yields "A" + getReplaceValue("65") + "B". An unclosed marker, as in "A###65",
                // leaves "65" as the last, odd piece, which is restored as "###65" instead of
                // being replaced.
                if (i % 2 == 1)
                {
                    if (i == splitted.Length - 1)
                        res += GROUP_SEPARATOR_START_END_SIGN + splitted[i]; // restore...
                    else
                        res += getReplaceValue(splitted[i]);
                }
                else
                    res += splitted[i];
            }
            return res;
        }

        public const String MAIN_MENU_ID = "MENU_ID_BARCODE_EMULATION_MAIN";
        public const String MENU_ID_ITEM_PREFIX = "MENU_ID_BARCODE_EMULATION_ITEM_PREFIX_";

        /// <summary>
        /// Returns null when there is nothing to offer. Each item id is MENU_ID_ITEM_PREFIX plus
        /// the list index, e.g. the third barcode ends in "_2", which GetBarcode parses back.
        /// </summary>
        public MNMenuItem GetMenu()
        {
            if (Settings == null || Settings.Barcodes == null || Settings.Barcodes.Count == 0)
                return null;

            List<MNMenuItem> subitems = new List<MNMenuItem>();
            for (int i = 0; i < Settings.Barcodes.Count; i++)
            {
                var value = Settings.Barcodes[i];
                subitems.Add(new MNMenuItem(MENU_ID_ITEM_PREFIX + i.ToString(), value));
            }

            return new MNMenuItemGroup (MAIN_MENU_ID, Strings.BARCODE_EMULATION_MAIN_MENU_TITLE, null, subitems);

        }
        /// <summary>
        /// Expects loaded Settings and an id built by GetMenu: a non-numeric suffix makes int.Parse
        /// throw, and a stale index is out of range. Parentheses are stripped first, then each
        /// ###n### group becomes the character with code n, e.g. "X###65###" gives "XA".
        /// </summary>
        public string GetBarcode(string menuId)
        {
            return ReplaceGroupSeparators(Settings.Barcodes[int.Parse(menuId.Substring(MENU_ID_ITEM_PREFIX.Length, menuId.Length - MENU_ID_ITEM_PREFIX.Length))].Replace("(", "").Replace(")", ""), 
                (s) => ((char)int.Parse(s)).ToString());
        }

    }

    public class SettingXml
    {
        /// <summary>
        /// BS and B form the stored XML layout; renaming them stops previously saved lists from
        /// loading.
        /// </summary>
        [System.Xml.Serialization.XmlArray("BS", IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItem(typeof(String), ElementName = "B")]
        public List<String> Barcodes { get; set; }
    }
}
