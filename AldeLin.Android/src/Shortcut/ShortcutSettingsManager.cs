/*
 * Keeps the user's keyboard shortcut bindings in the ShortcutSettingXml held by Settings. Each
 * binding pairs an action Id (an enum member name, or a field name for card fields) with an
 * integer key. Global, List, SynchronizationList and Card are flat action lists, while CardFields
 * groups actions by page name. The typed Get and Set methods convert between enum members and
 * these Ids, and a null key passed to a Set method removes the binding. Load must run before Save
 * because it records the file path, and the other methods build tables for display, ask the user
 * before clearing conflicting bindings, or prune card-field bindings the configuration no longer
 * has.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AldeLin.Database;
using AldeLin.Utils;
using AldeLin.Resources.Strings;
using AldeLin.Model.Configuration;
using AldeLin.Settings;
using AldeLin.Barcode;


namespace AldeLin.Shortcut
{
    /// <summary>
    /// Loads and saves shortcut specific settings.
    /// </summary>
    public class ShortcutSettingsManager
    {
        #region CONSTANTS

        public const string FILE_NAME_PREFIX = "ShortcutsConfiguredBy";
        public const string FILE_NAME = "_MN_Shortcuts.xml";

        /// <summary>
        /// Caps how many conflicting bindings are listed in the confirmation text of the
        /// CheckAndDelete methods; anything past the cap is counted and shown only as a trailing
        /// "...".
        /// </summary>
        private const int MAX_DISPLAYED_SHORTCUT = 3;

        #endregion

        #region PROPERTY

        /// <summary>
        /// The in-memory binding tree that every getter and setter reads and edits. Load replaces
        /// it when a non-empty file exists, and Save serializes it.
        /// </summary>
        public ShortcutSettingXml Settings { get; set; }

        /// <summary>
        /// Indicates, whether use of the shortcut keys is enabled or not.
        /// </summary>
        public bool ShortcutEnabled { get; set; }
        /// <summary>
        /// Indicates, whether enable window closing with enter or escape.
        /// </summary>
        public bool CloseWindowOnEnterEscEnabled { get; set; }

        #endregion

        #region INSTANCE VARIABLES

        /// <summary>
        /// Set only by Load and read by Save, so Save depends on an earlier Load to know where to
        /// write.
        /// </summary>
        private string _FilePath;
        
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public ShortcutSettingsManager()
        {
            // Gives the getters and setters a settings object to work on before Load runs, and
            // keeps one in place if Load finds an empty file.
            Settings = new ShortcutSettingXml();
        }

        #region SET AND GET SHORTCUT METHODS

        /// <summary>
        /// Gets the global shortcut action for key.
        /// </summary>
        /// <param name="key">The key</param>
        /// <returns>the value GlobalShortcut. If the shortcut not exists returns null</returns>
        public GlobalShortcut? GetGlobal(int key)
        {
            // Returns the first Global entry bound to this key, or null when there is none.
            ShortcutActionXml shortcutAction = GetShortcutActionByKey(Settings.Global, key);
            if (shortcutAction == null) return null;
            // Enum.Parse is case-sensitive here (ignoreCase is false) and throws ArgumentException
            // when the stored Id is not a GlobalShortcut member name.
            return (GlobalShortcut)Enum.Parse(typeof(GlobalShortcut), shortcutAction.Id, false);
        }

        /// <summary>
        /// Set the global shortcut, and replace the existing shortcut value.
        /// </summary>
        /// <param name="action">The shortcut action</param>
        /// <param name="key">The shortcut key</param>
        public void SetGlobal(GlobalShortcut action, int? key)
        {
            // The member name becomes the stored Id. A null key removes the entry, and any other
            // key updates the existing entry or adds a new one.
            SetShortcutKeyByAction(Settings.Global, action.ToString(), key);
        }

        /// <summary>
        /// Gets the list shortcut action for key.
        /// </summary>
        /// <param name="key">The key</param>
        /// <returns>the value ListShortcut. If the shortcut not exists returns null</returns>
        public ListShortcut? GetList(int key)
        {
            ShortcutActionXml shortcutAction = GetShortcutActionByKey(Settings.List, key);
            if (shortcutAction == null) return null;
            return (ListShortcut)Enum.Parse(typeof(ListShortcut), shortcutAction.Id, false);
        }

        /// <summary>
        /// Gets the synchronization list shortcut action for key.
        /// </summary>
        /// <param name="key">The key</param>
        /// <returns>the value SynchronizationListShortcut. If the shortcut not exists returns null</returns>
        public SynchronizationListShortcut? GetSynchronization(int key)
        {
            ShortcutActionXml shortcutAction = GetShortcutActionByKey(Settings.SynchronizationList, key);
            if (shortcutAction == null) return null;
            return (SynchronizationListShortcut)Enum.Parse(typeof(SynchronizationListShortcut), shortcutAction.Id, false);
        }

        /// <summary>
        /// Sets the list shortcut, and replace the existing shortcut value.
        /// </summary>
        /// <param name="type">The shortcut action.</param>
        /// <param name="key">The shortcut key.</param>
        public void SetList(ListShortcut type, int? key)
        {
            SetShortcutKeyByAction(Settings.List, type.ToString(), key);
        }

        /// <summary>
        /// Sets the synchronization list shortcut, and replace the existing shortcut value.
        /// </summary>
        /// <param name="type">The shortcut action.</param>
        /// <param name="key">The shortcut key.</param>
        public void SetSynchronization(SynchronizationListShortcut type, int? key)
        {
            SetShortcutKeyByAction(Settings.SynchronizationList, type.ToString(), key);
        }

        /// <summary>
        /// Gets the card shortcut action for key.
        /// </summary>
        /// <param name="key">The key</param>
        /// <returns>the value CardShortcut. If the shortcut not exists returns null</returns>
        public CardShortcut? GetCard(int key)
        {
            ShortcutActionXml shortcutAction = GetShortcutActionByKey(Settings.Card, key);
            if (shortcutAction == null) return null;
            // Gives the same result as the other typed getters; the cast to a nullable type
            // changes nothing when the Id parses.
            return (CardShortcut?)Enum.Parse(typeof(CardShortcut), shortcutAction.Id, false);
        }

        /// <summary>
        /// Set the card shortcut, and replace the existing shortcut value.
        /// </summary>
        /// <param name="type">The shortcut action.</param>
        /// <param name="key">The shortcut key.</param>
        public void SetCard(CardShortcut type, int? key)
        {
            SetShortcutKeyByAction(Settings.Card, type.ToString(), key);
        }


        /// <summary>
        /// Gets the card field name for key.
        /// </summary>
        /// <param name="key">The key</param>
        /// <returns>the value field name. If the shortcut not exists returns null</returns>
        public string GetCardFields(int key)
        {
            // Searches every page group in CardFields in list order and returns the field name
            // from the first group that binds this key, without saying which page it came from.
            ShortcutActionXml shortcutAction = GetShortcutActionByKey(Settings.CardFields, key);
            if (shortcutAction == null) return null;
            return shortcutAction.Id;
        }

        /// <summary>
        /// Gets the card field name for key and page.
        /// </summary>
        /// <param name="pageName">The page name</param>
        /// <param name="key">The key</param>
        /// <returns>the value field name. If the shortcut not exists returns null</returns>
        public string GetCardField(string pageName, int key)
        {
            // Looks only inside the group whose Id equals pageName, so the same key can map to
            // different fields on different pages.
            ShortcutActionXml shortcutAction = GetShortcutActionByKeyAndId(Settings.CardFields, pageName, key);
            if (shortcutAction == null) return null;
            return shortcutAction.Id;
        }

        /// <summary>
        /// Set the card field shortcut for key, and replace the existing shortcut value.
        /// </summary>
        /// <param name="pageName">The page name.</param>
        /// <param name="fieldName">The field Name.</param>
        /// <param name="key">The shortcut key.</param>
        public void SetCardField(string pageName, string fieldName, int? key)
        {
            // Creates the page group on demand when a key is set; clearing a key on a page with no
            // group leaves CardFields unchanged.
            SetShortcutKeyByIdAndAction(Settings.CardFields, pageName, fieldName, key);
        } 

        #endregion

        public void Load(ILoginSettingDatabaseManager settingsByLogin, IFileHelper fileHelper)
        {
            //Loading settings from the shortcut settings file.
            _FilePath = fileHelper.GetShortcutSettingsFilePathInLoginConfigDir();
            // Each flag falls back to its default when the login store has no value: shortcuts are
            // on and Enter/Escape window closing is off.
            ShortcutEnabled = settingsByLogin.LoadSettingBool("ShortcutEnabled", true);
            CloseWindowOnEnterEscEnabled = settingsByLogin.LoadSettingBool("CloseWindowOnEnterEsc", false);

            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(_FilePath))
            {
                using (System.IO.Stream file = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.Read))
                {
                    // An empty file is skipped and Settings keeps its current object. For a fresh
                    // manager that is the empty one from the constructor, and the Enter/Escape
                    // defaults below are not applied.
                    if (file.Length == 0)
                    {
                        return;
                    }
                    Settings = ShortcutSettingXml.ReadFrom(file);
                }
            }
            else if (CloseWindowOnEnterEscEnabled)
            {
                SetGlobal(GlobalShortcut.Ok, (int)ConsoleKey.Enter);
                SetGlobal(GlobalShortcut.Cancel, (int)ConsoleKey.Escape);
            }
        }

        /// <summary>
        /// Save the shortcut settings file from the Settings property.
        /// </summary>
        public void Save()
        {
            // Writes the whole Settings tree through the platform file helper, opening the stored
            // path in WriteNew mode.
            using (System.IO.Stream file = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.WriteNew))
            {
                Settings.WriteTo(file);
            }
        }

        #region LOCAL SHORTCUT HELPER METHODS

        /// <summary>
        /// Looks up a binding by key in a flat action list. First throws InvalidOperationException
        /// when nothing matches, and the catch turns that into null.
        /// </summary>
        private ShortcutActionXml GetShortcutActionByKey(List<ShortcutActionXml> actions, int key)
        {
            try
            {
                return actions.First(sc => sc.Key == key);
            }
            catch (InvalidOperationException)
            {
                //If a shortcut with a given key does not exists it returns null.
                return null;
            }
        }

        /// <summary>
        /// Finds the page group first and then the key inside it. Returns null when either step
        /// finds nothing.
        /// </summary>
        private ShortcutActionXml GetShortcutActionByKeyAndId(List<ShortcutActionsXml> actionsList, string actionsId, int key)
        {
            ShortcutActionsXml actions = GetShortcutActionsById(actionsList, actionsId);
            if (actions == null)
            {
                return null;
            }
            ShortcutActionXml action = GetShortcutActionByKey(actions.Actions , key);
            if (action == null)
            {
                return null;
            }
            return action;
        }

        /// <summary>
        /// Overload for grouped lists: it passes the key on to GetShortcutActionsByKey and returns
        /// that result, null included.
        /// </summary>
        private ShortcutActionXml GetShortcutActionByKey(List<ShortcutActionsXml> actionList, int key)
        {
            ShortcutActionXml action = GetShortcutActionsByKey(actionList, key);
            if (action == null)
            {
                return null;
            }
            return action;
        }


        /// <summary>
        /// Keeps at most one entry per action Id in practice. It finds the first entry with that
        /// Id, then sets or adds the key when one is given, or removes that entry when the key is
        /// null.
        /// </summary>
        private void SetShortcutKeyByAction(List<ShortcutActionXml> actions, string action, int? key)
        {
            ShortcutActionXml shortcut = GetShortcutActionByAction(actions, action);
            if (key != null)
            {
                if (shortcut == null)
                {
                    shortcut = new ShortcutActionXml { Id = action };
                    actions.Add(shortcut);
                }
                shortcut.Key = (int)key;
            }
            else
            {
                // Clearing an action that has no entry does nothing.
                if (shortcut != null) actions.Remove(shortcut);
            }
        }

        /// <summary>
        /// Page-scoped version of SetShortcutKeyByAction. The page group is created only when a
        /// real key is being set, so clearing never adds empty groups.
        /// </summary>
        private void SetShortcutKeyByIdAndAction(List<ShortcutActionsXml> actionsList, string actionsId, string action, int? key)
        {

            ShortcutActionsXml actions = GetShortcutActionsById(actionsList, actionsId);
            if (actions == null)
            {
                if (key == null)
                {
                    // Nothing to clear on a page that has no group.
                    return;
                }
                actions = new ShortcutActionsXml { Id = actionsId };
                actionsList.Add(actions);
            }
            ShortcutActionXml shortcut = GetShortcutActionByAction(actions.Actions, action);
            if (key == null)
            {
                if (shortcut == null)
                {
                    return;
                }
                // Removing the last action leaves its page group in CardFields with an empty
                // Actions list.
                actions.Actions.Remove(shortcut);
                return;
            }
            if (shortcut == null)
            {
                shortcut = new ShortcutActionXml { Id = action };
                actions.Actions.Add(shortcut);
            }
            shortcut.Key = (int)key;
        }


        /// <summary>
        /// FirstOrDefault gives null when no entry has this Id, which the Set methods treat as a
        /// request to add a new entry.
        /// </summary>
        private ShortcutActionXml GetShortcutActionByAction(List<ShortcutActionXml> actions, string action)
        {
            return actions.FirstOrDefault(sc => sc.Id == action);
        }

        private ShortcutActionsXml GetShortcutActionsById(List<ShortcutActionsXml> items, string id)
        {
            return items.FirstOrDefault(sc => sc.Id == id);
        }

        /// <summary>
        /// Scans page groups in list order and returns the first action bound to the key. When no
        /// group matches, the variable still holds null from the last group, or from its
        /// initializer if the list is empty, so null is returned.
        /// </summary>
        private ShortcutActionXml GetShortcutActionsByKey(List<ShortcutActionsXml> items, int key)
        {
            ShortcutActionXml shortcutAction = null;
            foreach (ShortcutActionsXml item in items)
            {
                shortcutAction = item.Actions.FirstOrDefault(sc => sc.Key == key);
                if (shortcutAction != null)
                {
                    return shortcutAction;
                }
            }
            return shortcutAction;
        }
        #endregion

        #region LOCALIZED CONFIGURATION HELPER METHODS

        /// <summary>
        /// Builds the settings-screen table of global actions: each action name supplied by
        /// StringHelper.GetEnumValues maps to its stored key or null, and then device-dependent
        /// entries are adjusted.
        /// </summary>
        public Dictionary<GlobalShortcut, int?> GetGlobals()
        {
            Dictionary<GlobalShortcut, int?> list = new Dictionary<GlobalShortcut, int?>();
            Dictionary<string, int?> globalsList = GetShortcuts(Settings.Global, StringHelper.GetEnumValues(GlobalShortcut.Cancel));
            // StartScan is listed only on a device in device-specific barcode mode whose scan
            // button can be configured; otherwise its row is dropped. Dictionary.Remove on a
            // missing name simply returns false.
            bool isDeviceWithScanButton = BarcodeManager.IsDeviceSpecificMode &&
                BarcodeManager.DeviceReaderInstance.IsScanButtonConfigurable();
            if (!isDeviceWithScanButton)
            {
                globalsList.Remove(GlobalShortcut.StartScan.ToString());
            }
            // In character mode with a prefix character, BarcodePrefixFirstCharacter shows that
            // prefix character as its key, overriding whatever Settings.Global stores for it. In
            // every other case the row is removed.
            if (BarcodeManager.IsCharacterMode &&
                BarcodeSettingsManager.Instance.GetPrefixFirstCharacter() != null)
            {
                globalsList[GlobalShortcut.BarcodePrefixFirstCharacter.ToString()] =
                    (int?)BarcodeSettingsManager.Instance.GetPrefixFirstCharacter();
            }
            else globalsList.Remove(GlobalShortcut.BarcodePrefixFirstCharacter.ToString());
            
            // Converts each remaining name back to the enum. A name that is not a GlobalShortcut
            // member would make Enum.Parse throw.
            foreach (string key in globalsList.Keys)
            {
                list[(GlobalShortcut)Enum.Parse(typeof(GlobalShortcut), key, false)] = globalsList[key];
            }
            return list;
        }

        /// <summary>
        /// Same name-to-key table as GetGlobals for list actions, with no rows removed or
        /// overridden.
        /// </summary>
        public Dictionary<ListShortcut, int?> GetLists()
        {
            Dictionary<ListShortcut, int?> list = new Dictionary<ListShortcut, int?>();
            Dictionary<string, int?> listsList = GetShortcuts(Settings.List, StringHelper.GetEnumValues(ListShortcut.Add));
            foreach (string key in listsList.Keys)
            {
                list[(ListShortcut)Enum.Parse(typeof(ListShortcut), key, false)] = listsList[key];
            }
            return list;
        }

        /// <summary>
        /// Same name-to-key table for synchronization-list actions.
        /// </summary>
        public Dictionary<SynchronizationListShortcut, int?> GetSynchronizationList()
        {
            Dictionary<SynchronizationListShortcut, int?> list = new Dictionary<SynchronizationListShortcut, int?>();

            Dictionary<string, int?> syncsList = GetShortcuts(Settings.SynchronizationList, 
                StringHelper.GetEnumValues(SynchronizationListShortcut.DismissAll));

            foreach (string key in syncsList.Keys)
            {
                list[(SynchronizationListShortcut)Enum.Parse(typeof(SynchronizationListShortcut), key, false)] = 
                    syncsList[key];
            }
            return list;
        }  
        
        /// <summary>
        /// Produces exactly one row per supplied name, holding the key of the first stored entry
        /// with that Id or null. Dictionary.Add throws ArgumentException if a name appears twice.
        /// </summary>
        private Dictionary<string, int?> GetShortcuts(List<ShortcutActionXml> shortcutList, IEnumerable<string> enumValues)
        {
            Dictionary<string, int?> result = new Dictionary<string, int?>();
            foreach (string value in enumValues)
            {
                //Finding the settings file shortcut list item.
                ShortcutActionXml shortcutItem = shortcutList.FirstOrDefault(g => g.Id == value);

                //Adding the key value pair item to a list.
                result.Add(value.ToString(), shortcutItem == null ? (int?)null : shortcutItem.Key);
            }
            return result;
        }

        /// <summary>
        /// Lists every given field for the page, with null for fields that have no binding or when
        /// the page has no group at all. Two fields with the same Name would make Add throw.
        /// </summary>
        public Dictionary<string, int?> GetCardFields(string pageName, List<Field> fieldNames)
        {
            Dictionary<string, int?> result = new Dictionary<string, int?>();
            ShortcutActionsXml shortcutItem = GetShortcutActionsById(Settings.CardFields, pageName);
            foreach (Field field in fieldNames)
            {
                int? key = null;
                if (shortcutItem != null)
                {
                    ShortcutActionXml shortcutAction = shortcutItem.Actions.FirstOrDefault(sc => sc.Id == field.Name);
                    if (shortcutAction != null) key = shortcutAction.Key;
                }
                result.Add(field.Name, key);
            }
            return result;
        }

        /// <summary>
        /// Same name-to-key table for card actions.
        /// </summary>
        public Dictionary<CardShortcut, int?> GetCards()
        {
            Dictionary<CardShortcut, int?> list = new Dictionary<CardShortcut, int?>();
            Dictionary<string, int?> cardsList = GetShortcuts(Settings.Card, StringHelper.GetEnumValues(CardShortcut.Delete));
            foreach (string key in cardsList.Keys)
            {
                list[(CardShortcut)Enum.Parse(typeof(CardShortcut), key, false)] = cardsList[key];
            }
            return list;
        }

        /// <summary>
        /// The Id of a card-field action is a field name; this parses it as a CardShortcut and
        /// returns null if it is not a member name.
        /// </summary>
        public CardShortcut? GetCard(string pageName, int key)
        {
            ShortcutActionXml action = GetShortcutActionByKeyAndId(Settings.CardFields, pageName, key);
            if (action == null)
            {
                return null;
            }
            CardShortcut parsed;
            // TryParse is case-sensitive and returns false instead of throwing, so unlike
            // GetCard(int) a field name that is not a CardShortcut member gives null.
            return Enum.TryParse(action.Id, out parsed) ? parsed : (CardShortcut?)null;
        }

        /// <summary>
        /// Maps each page name to the field bound to this key on that page. Each page contributes
        /// at most its first match, so a key used on two pages gives two entries.
        /// </summary>
        public Dictionary<string, string> GetCardField(int key)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach (ShortcutActionsXml item in Settings.CardFields)
            {
                ShortcutActionXml shortcut = item.Actions.Where(c => c.Key == key).FirstOrDefault();
                if (shortcut != null)
                {
                    dict[item.Id] = shortcut.Id;
                }
            }
            return dict;
        }

        /// <summary>
        /// Maps a list action to its localized label. Members without a case return null, so
        /// callers must handle a missing label.
        /// </summary>
        public string GetListShortcutString(ListShortcut shortcut)
        {
            switch (shortcut)
            {
                case ListShortcut.Add:
                    return Strings.LIST_TOOLBAR_TITLE_ADD;
                case ListShortcut.Own:
                    return Strings.LIST_TOOLBAR_TITLE_SALES_PERSON_CODE;
                case ListShortcut.Refresh:
                    return Strings.MENU_REFRESH;
                case ListShortcut.Filter:
                    return Strings.LIST_TOOLBAR_TITLE_FILTER;
                case ListShortcut.Sort:
                    return Strings.LIST_TOOLBAR_TITLE_SORTING;
                default:
                    return null; //Nothing to do.
            }
        }

        /// <summary>
        /// Localized label for a card action, or null for members not handled below.
        /// </summary>
        public string GetCardShortcutString(CardShortcut shortcut)
        {
            switch (shortcut)
            {
                case CardShortcut.Refresh:
                    return Strings.MENU_REFRESH;
                case CardShortcut.Delete:
                    return Strings.MENU_DELETE_CARD;
                case CardShortcut.ShowHideFields:
                    return Strings.MENU_SHOWHIDE;
                case CardShortcut.ShowHideNavBar:
                    return Strings.MENU_NAVIGATION_PANEL;
                case CardShortcut.NavBarFirst:
                    return Strings.SHORTCUT_CARD_NAVBAR_FIRST;
                case CardShortcut.NavBarPrev:
                    return Strings.SHORTCUT_CARD_NAVBAR_PREVIOUS;
                case CardShortcut.NavBarNext:
                    return Strings.SHORTCUT_CARD_NAVBAR_NEXT;
                case CardShortcut.NavBarLast:
                    return Strings.SHORTCUT_CARD_NAVBAR_LAST;
                case CardShortcut.NavBarAdd:
                    return Strings.SHORTCUT_CARD_NAVBAR_ADD;
                default:
                    return null; //Nothing to do.
            }
        }        
        
        /// <summary>
        /// Localized label for a global action, or null for members not handled below.
        /// </summary>
        public string GetGlobalShortcutString(GlobalShortcut shortcut)
        {
            switch (shortcut)
            {
                case GlobalShortcut.Ok:
                    return Strings.SHORTCUT_GLOBAL_OK;
                case GlobalShortcut.Cancel:
                    return Strings.SHORTCUT_GLOBAL_CANCEL;
                case GlobalShortcut.Up:
                    return Strings.SHORTCUT_GLOBAL_UP;
                case GlobalShortcut.Down:
                    return Strings.SHORTCUT_GLOBAL_DOWN;
                case GlobalShortcut.Reset:
                    return Strings.RESET_BUTTON_TEXT;
                case GlobalShortcut.Current:
                    return Strings.CURRENT_BUTTON_TEXT;
                case GlobalShortcut.Clear:
                    return Strings.MENU_CLEAR;
                case GlobalShortcut.FirstExtraAction:
                    return Strings.SHORTCUT_GLOBAL_FIRST_EXTRA;
                case GlobalShortcut.SecondExtraAction:
                    return Strings.SHORTCUT_GLOBAL_SECOND_EXTRA;
                case GlobalShortcut.NextBarcodeField:
                    return Strings.SETTINGS_NEXT_BARCODE_FIELD;
                case GlobalShortcut.StartScan:
                    return Strings.SETTINGS_BARCODE_START_BARCODE_M3;
                case GlobalShortcut.BarcodePrefixFirstCharacter:
                    return Strings.SHORTCUT_GLOBAL_BARCODE_PREFIX;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Localized label for a synchronization-list action, or null for members not handled
        /// below.
        /// </summary>
        public string GetSynchronizationListString(SynchronizationListShortcut shortcut)
        {
            switch (shortcut)
            {
                case SynchronizationListShortcut.Synchronize:
                    return Strings.SYNCH_LIST_TOOLBAR_SYNCHRONIZE;
                case SynchronizationListShortcut.DismissAll:
                    return Strings.SYNCH_LIST_TOOLBAR_DISMISS_ALL;
                case SynchronizationListShortcut.PendingOnly:
                    return Strings.SYNCH_LIST_TOOLBAR_ONLY_WAIT;
                case SynchronizationListShortcut.StatusRefresh:
                    return Strings.MENU_OFFLINE_ADMIN_STATE_SYNC;
                case SynchronizationListShortcut.UploadForAdmin:
                    return Strings.MENU_OFFLINE_UPLOAD_FOR_ADMIN;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Checks the list, card, card-field and synchronization bindings of the session's manager
        /// for this key, leaving global bindings unchecked. It returns false when none exist.
        /// Otherwise it asks the user whether to clear them and returns true at once, so true means
        /// a question was shown, not that anything was removed.
        /// </summary>
        public bool CheckAndDeleteLocalShortcutsIfNeeded(int key, Action afterDelete)
        {
            ShortcutSettingsManager ssManager = SessionManager.Instance.ShortcutSettingsManager;
            ListShortcut? listSC = ssManager.GetList(key);
            CardShortcut? cardSC = ssManager.GetCard(key);
            Dictionary<string, string> cardFieldSC = ssManager.GetCardField(key);
            SynchronizationListShortcut? syncSC = ssManager.GetSynchronization(key);

            if (listSC == null && cardSC == null && cardFieldSC.Count <= 0 && syncSC == null)
            {
                return false;
            }
            else
            {
                string detail = "";
                int c = 0;

                if (listSC != null)
                {
                    // Formatting the enum value prints its member name, not a localized label.
                    detail +=string.Format("\n - {0}: {1}", Strings.HELP_TITLE_LIST, listSC.Value);
                    c++;
                }

                if (syncSC != null)
                {
                    detail += string.Format("\n - {0}: {1}", Strings.MENU_SYNC, syncSC.Value);
                    c++;
                }               

                if (cardSC != null)
                {
                    detail += string.Format("\n - {0}: {1}", Strings.HELP_TITLE_CARD, cardSC.Value);
                    c++;
                }

                if (cardFieldSC.Count > 0)
                {
                    foreach (KeyValuePair<string, string> item in cardFieldSC)
                    {
                        // Card-field rows are added only while fewer than three rows have been
                        // listed, but c counts every binding. Example: one list binding plus three
                        // card fields gives c = 4, shows the list row and two field rows, and adds
                        // "...".
                        if (c < MAX_DISPLAYED_SHORTCUT)
                        {
                            Page page = SessionManager.Instance.Configuration.GetPageByName(item.Key);
                            // First throws if the page has no field with the stored name, so stored
                            // card fields must match the configuration. A page missing from the
                            // configuration is not listed. CheckShortcuts removes fields the
                            // configuration no longer has.
                            if (page != null)
                            detail += string.Format("\n - {0}: {1}", page.LocalizedName,
                                page.Fields.Where(w => w.Name == item.Value).Select(s => s.LocalizedName).First());
                        }
                        // Counted even when the page is missing from the configuration or the row
                        // was not shown, so the ellipsis reflects all bindings found.
                        c++;
                    }
                }
                // Exactly three bindings produce no ellipsis, because the test is strictly greater
                // than the cap.
                if (c > MAX_DISPLAYED_SHORTCUT)
                {
                    detail += "\n...";
                }
                detail += "\n";

                // The bindings found before the question are captured by the callback. On yes,
                // each one is cleared with a null key and afterDelete runs; on no, nothing changes
                // and afterDelete is not called.
                MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(string.Format(
                    Strings.ERROR_SHORTCUT_LIST_CARD_ALREADY_EXISTS, detail),
                    delegate(bool yes)
                    {
                        if (yes)
                        {
                            if (listSC != null)
                            {
                                ssManager.SetList((ListShortcut)listSC, null);
                            }
                            if (syncSC != null)
                            {
                                ssManager.SetSynchronization((SynchronizationListShortcut)syncSC, null);
                            }
                            if (cardSC != null)
                            {
                                ssManager.SetCard((CardShortcut)cardSC, null);
                            }
                            if (cardFieldSC.Count > 0)
                            {
                                foreach (KeyValuePair<string, string> item in cardFieldSC)
                                {
                                    ssManager.SetCardField(item.Key, item.Value, null);
                                }
                            }
                            afterDelete();
                        }
                    },
                    this);
                return true;
            }
        }

        /// <summary>
        /// Card-field-only version of CheckAndDeleteLocalShortcutsIfNeeded. It returns false when
        /// no page binds the key, and otherwise returns true after showing the same question.
        /// </summary>
        public bool CheckAndDeleteCardFieldsShortcutsIfNeeded(int key, Action afterDelete)
        {
            ShortcutSettingsManager ssManager = SessionManager.Instance.ShortcutSettingsManager;
            Dictionary<string, string> cardFieldSC = ssManager.GetCardField(key);

            if (cardFieldSC.Count <= 0)
            {
                return false;
            }
            else
            {
                string detail = "";
                int c = 0;

                if (cardFieldSC.Count > 0)
                {
                    foreach (KeyValuePair<string, string> item in cardFieldSC)
                    {
                        // Same cap as above: at most three field rows are listed, and c keeps
                        // counting for the ellipsis test.
                        if (c < MAX_DISPLAYED_SHORTCUT)
                        {
                            Page page = SessionManager.Instance.Configuration.GetPageByName(item.Key);
                            if (page != null)
                            detail += string.Format("\n - {0}: {1}", page.LocalizedName,
                                page.Fields.Where(w => w.Name == item.Value).Select(s=>s.LocalizedName).First());
                        }
                        c++;
                    }
                }
                if (c > MAX_DISPLAYED_SHORTCUT)
                {
                    detail += "\n...";
                }
                detail += "\n";

                MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(string.Format(
                    Strings.ERROR_SHORTCUT_LIST_CARD_ALREADY_EXISTS, detail),
                    delegate(bool yes)
                    {
                        if (yes)
                        {
                            // Clears the key on every page where it was found, then runs
                            // afterDelete; answering no leaves the bindings and skips afterDelete.
                            if (cardFieldSC.Count > 0)
                            {
                                foreach (KeyValuePair<string, string> item in cardFieldSC)
                                {
                                    ssManager.SetCardField(item.Key, item.Value, null);
                                }
                            }
                            afterDelete();
                        }
                    },
                    this);
                return true;
            }            
        }
        #endregion

        //Note: CheckShortcuts works for CardFields 
        public void CheckShortcuts(Configuration configuration)
        {
            // A null configuration skips pruning.
            if (configuration == null)
            {
                return;
            }
            Page actualPage;
            foreach (ShortcutActionsXml actionsItem in Settings.CardFields)
            {
                actualPage = configuration.GetPageByName(actionsItem.Id);
                // Page groups whose page is not in the configuration are kept as they are; only
                // groups with a matching page are pruned.
                if (actualPage != null)
                {
                    CheckActions(actionsItem, actualPage);
                }
            }
        }

        /// <summary>
        /// Drops every action whose Id does not exactly match a field name on the page, and logs
        /// each removal.
        /// </summary>
        private static void CheckActions(ShortcutActionsXml actionsItem, Page page)
        {
            List<ShortcutActionXml> deletedActions = new List<ShortcutActionXml>();
            // The removals are only collected here, then applied in a second loop, so the
            // index-based scan never sees the list shrink and skip entries.
            for (int i = 0; i < actionsItem.Actions.Count; i++)
            {
                bool isIn = false;
                ShortcutActionXml actualSC = actionsItem.Actions[i];
                foreach (Field field in page.Fields)
                {
                    if (field.Name == actualSC.Id)
                    {
                        isIn = true;
                        break;
                    }
                }
                if (!isIn)
                {
                    deletedActions.Add(actualSC);
                    Trace.LogError("Shortcut deleted: Page: " + page.Name + " FieldName: " + actualSC.Id);
                }
            }

            //Removing these fields, that dont exist in the configuration
            foreach (ShortcutActionXml item in deletedActions)
            {
                actionsItem.Actions.Remove(item);
            }
        }
        

        /// <summary>
        /// Clears the key from the first category that binds it, checked in the order Global, List,
        /// Card, and stops there. Example: a key bound to both a global and a list action loses
        /// only the global binding. SynchronizationList and CardFields are not checked.
        /// </summary>
        public void DeleteShortcut(int key)
        {
            // Works on the session's manager instance, obtained through SessionManager.Instance.
            GlobalShortcut? global = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
            if (global != null)
            {
                SessionManager.Instance.ShortcutSettingsManager.SetGlobal((GlobalShortcut)global, null);
                return;
            }
            ListShortcut? listS = SessionManager.Instance.ShortcutSettingsManager.GetList(key);
            if (listS != null)
            {
                SessionManager.Instance.ShortcutSettingsManager.SetList((ListShortcut)listS, null);
                return;
            }
            CardShortcut? cardS = SessionManager.Instance.ShortcutSettingsManager.GetCard(key);
            if (cardS != null)
            {
                SessionManager.Instance.ShortcutSettingsManager.SetCard((CardShortcut)cardS, null);
            }
        }

    }
}
