using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Barcode;
using AldeLin.Database;
using AldeLin.Resources.Strings;
using AldeLin.RFID.TagTranslation;
using AldeLin.Settings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.Utils.StringListEditor;

namespace AldeLin.RFID
{
    /// <summary>
    /// RFID reader without a device: the tags (EPC in hexa) set up in its settings, each in one
    /// of a few groups, are offered in the main menu, where one tag or all tags of a group can be
    /// "read".
    /// </summary>
    public class RFIDReaderHandlerEmulation : BarcodeReaderHandlerRFIDBase<RFIDEmulationSettingXml>
    {
        public const String MAIN_MENU_ID = "MENU_ID_RFID_EMULATION_MAIN";
        public const String MENU_ID_ITEM_PREFIX = "MENU_ID_RFID_EMULATION_ITEM_PREFIX_";
        public const String MENU_ID_GROUP_PREFIX = "MENU_ID_RFID_EMULATION_GROUP_";
        public const String MENU_ID_GROUP_SEND_ALL_PREFIX = "MENU_ID_RFID_EMULATION_GROUP_SEND_ALL_";
        private const int GROUP_COUNT = 5;

        /// <summary>
        /// An emulated tag is always read at the strongest signal.
        /// </summary>
        private const short EMULATED_RSSI = -1;

        public override RFIDReaderType RFIDType => RFIDReaderType.Emulation;

        public override string SettingsTitle => Strings.RFID_CONFIGURATION_TITLE;

        public override bool IsTestable => false;

        public override bool IsConfigurable => true;

        public override BarcodeReaderDeinitializationBeforeConfig BarcodeReaderDeinitializationBeforeConfig => BarcodeReaderDeinitializationBeforeConfig.Deinit;

        protected override BarcodeReaderBase CreateReaderReal(RFIDEmulationSettingXml setting)
        {
            return new RFIDReaderEmulation();
        }

        private static List<string> GetGroupNames()
        {
            return Enumerable.Range(1, GROUP_COUNT).Select(i => string.Format("{0} {1}", Strings.RFID_EMULATION_ADD_GROUP_LABEL, i)).ToList();
        }

        public override void LoadSettings(IAppDBManager settingDb)
        {
            String settingXml = settingDb.LoadSetting(Constants.SETTING_RFID_EMULATION);
            if (String.IsNullOrEmpty(settingXml))
            {
                Settings = null;
                return;
            }
            using (var textReader = new System.IO.StringReader(settingXml))
            {
                var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(RFIDEmulationSettingXml));
                Settings = (RFIDEmulationSettingXml)xmlSerializer.Deserialize(System.Xml.XmlReader.Create(textReader,
                    new System.Xml.XmlReaderSettings { CheckCharacters = false }));
            }
        }

        protected override void SetAndSaveConfiguredSettings(IAppDBManager settingDb)
        {
            Settings = _ConfiguredSettings;
            using (var stringWriter = new System.IO.StringWriter())
            {
                var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(RFIDEmulationSettingXml));
                using (var writer = System.Xml.XmlWriter.Create(stringWriter, new System.Xml.XmlWriterSettings { CheckCharacters = false }))
                    xmlSerializer.Serialize(writer, Settings);
                settingDb.SaveSetting(Constants.SETTING_RFID_EMULATION, stringWriter.ToString());
            }
        }

        protected override void ShowConfigurationDialogReal(object owner, Action<bool> onSettingsSet, ActualSettings actualSettings,
            Action<int?, IProgressView, object> testClickedAction)
        {
            IStringListEditorView view = MNPlatform.Inst.ViewFactory.CreateStringListEditorView();
            var items = CurrentSettings == null || CurrentSettings.Tags == null ? new List<StringListEditorItem>() :
                CurrentSettings.Tags.Select(t => new StringListEditorItem { Value = t.Id, GroupIndex = t.Group }).ToList();
            var controller = new StringListEditorController(items, Strings.RFID_CONFIGURATION_TITLE, Strings.RFID_TEST_READ_TAG_CONTENT,
                Strings.RFID_TEST_READ_TAG_CONTENT, GetGroupNames(), null, view);

            bool isOkClicked = false;
            var buttons = new List<ModalDialogButton>
            {
                new ModalDialogButtonRound(ModalDialogButtonType.OK, null, rect =>
                {
                    isOkClicked = true;
                    return true;
                }),
                new ModalDialogButtonRound(ModalDialogButtonType.Cancel),
            };
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this, Strings.RFID_CONFIGURATION_TITLE, controller, buttons,
                ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, byButton =>
                {
                    if (isOkClicked)
                    {
                        _ConfiguredSettings = new RFIDEmulationSettingXml
                        {
                            Tags = controller.GetItems().Select(i => new RFIDEmulationTagXml { Id = i.Value, Group = i.GroupIndex }).ToList()
                        };
                    }
                    onSettingsSet(isOkClicked);
                }, false);
        }

        /// <summary>
        /// One submenu per group that has tags: "all of the group" first, then the tags. Null when
        /// no tag is set up.
        /// </summary>
        public MNMenuItem GetMenu()
        {
            if (Settings == null || Settings.Tags == null || Settings.Tags.Count == 0)
                return null;

            var groupNames = GetGroupNames();
            var groups = new List<MNMenuItem>();
            foreach (var group in Settings.Tags.Select((tag, index) => new { tag, index }).GroupBy(t => t.tag.Group).OrderBy(g => g.Key))
            {
                var items = new List<MNMenuItem> { new MNMenuItem(MENU_ID_GROUP_SEND_ALL_PREFIX + group.Key, groupNames[Math.Min(group.Key, GROUP_COUNT - 1)]) };
                items.AddRange(group.Select(t => new MNMenuItem(MENU_ID_ITEM_PREFIX + t.index, t.tag.Id)));
                groups.Add(new MNMenuItemGroup(MENU_ID_GROUP_PREFIX + group.Key, groupNames[Math.Min(group.Key, GROUP_COUNT - 1)], null, items));
            }
            return new MNMenuItemGroup(MAIN_MENU_ID, Strings.RFID_CONFIGURATION_TITLE, null, groups);
        }

        /// <summary>
        /// The tags of a menu item: all tags of a group (isGroup), or the one tag.
        /// </summary>
        public IList<RFIDReadItem> GetReadItems(string menuId, bool isGroup)
        {
            IEnumerable<RFIDEmulationTagXml> tags;
            if (isGroup)
            {
                int group = int.Parse(menuId.Substring(MENU_ID_GROUP_SEND_ALL_PREFIX.Length));
                tags = Settings.Tags.Where(t => t.Group == group);
            }
            else
            {
                tags = new[] { Settings.Tags[int.Parse(menuId.Substring(MENU_ID_ITEM_PREFIX.Length))] };
            }

            return tags.Select(t =>
            {
                var item = new RFIDReadItem(t.Id, 1, EMULATED_RSSI);
                var translated = EPCTagTranslate.ParseEPCTag(t.Id);
                item.TagUri = translated.Key;
                item.Text = translated.Value;
                return item;
            }).ToList();
        }
    }

    public class RFIDEmulationSettingXml
    {
        [System.Xml.Serialization.XmlArray("TS", IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItem(typeof(RFIDEmulationTagXml), ElementName = "T")]
        public List<RFIDEmulationTagXml> Tags { get; set; }
    }

    public class RFIDEmulationTagXml
    {
        [System.Xml.Serialization.XmlAttribute("Id")]
        public string Id { get; set; }

        [System.Xml.Serialization.XmlAttribute("G")]
        public int Group { get; set; }
    }
}
