/*
 * Keeps the user's keyboard shortcut assignments in memory and persists them as XML in the login's
 * config directory. Shortcuts fall into four flat categories (global, list, synchronization list,
 * card), each a list of records pairing an action name with an integer key, plus card field groups
 * keyed by page name and field name. Load must run first: it sets the path Save writes to, reads
 * two login flags and replaces Settings with the file's content. Getters map keys to enum members
 * by parsing stored names, setters add, rekey or (with a null key) remove records, and the
 * CheckAndDelete methods ask the user before freeing a key already in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Database;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using Page = AldeLin.Model.Configuration.Page;
using AldeLin.Resources.Strings;
using Strings = AldeLin.Resources.Strings.Strings;
using AldeLin.Barcode;

namespace AldeLin.Shortcut
{
    public class ShortcutSettingsManager
    {
        public const string FILE_NAME_PREFIX = "ShortcutsConfiguredBy";
        public const string FILE_NAME = "_MN_Shortcuts.xml";

        /// <summary>
        /// The whole shortcut model, written back by Save. Load replaces this instance when the
        /// file has content, so references taken before Load may point to a discarded object.
        /// </summary>
        public ShortcutSettingXml Settings { get; set; }
        /// <summary>
        /// Read from the login settings in Load, defaulting to false. This class only stores it and
        /// does not consult it when looking up keys.
        /// </summary>
        public bool ShortcutEnabled { get; set; }
        /// <summary>
        /// Also read in Load. When true and no shortcut file exists yet, Load assigns default keys
        /// to Ok and Cancel.
        /// </summary>
        public bool CloseWindowOnEnterEscEnabled { get; set; }

        /// <summary>
        /// Set only by Load. Save opens this path, so Save must not be called before Load.
        /// </summary>
        private string _FilePath;

        /// <summary>
        /// Starts with an empty model so that getters and setters work before Load, for example
        /// returning null or empty results instead of failing on missing lists.
        /// </summary>
        public ShortcutSettingsManager()
        {
            Settings = new ShortcutSettingXml();
        }

        /// <summary>
        /// Returns the global action bound to the key, or null. If several records share a key, the
        /// first in list order wins. Enum.Parse throws when the stored Id is not a GlobalShortcut
        /// member name.
        /// </summary>
        public GlobalShortcut? GetGlobal(int key)
        {
            var result = GetShortcutActionByKey(Settings.Global, key);
            if (result == null)
                return null;

            return (GlobalShortcut)Enum.Parse(typeof(GlobalShortcut), result.Id);
        }

        /// <summary>
        /// A null key removes the action's record. Any other key adds or rekeys it without checking
        /// whether another action already uses that key.
        /// </summary>
        public void SetGlobal(GlobalShortcut action, int? key)
        {
            SetShortcutKeyByAction(Settings.Global, action.ToString(), key);
        }

        /// <summary>
        /// Same lookup as GetGlobal, but over the list shortcuts.
        /// </summary>
        public ListShortcut? GetList(int key)
        {
            var result = GetShortcutActionByKey(Settings.List, key);
            if (result == null)
                return null;

            return (ListShortcut)Enum.Parse(typeof(ListShortcut), result.Id);
        }

        /// <summary>
        /// Same lookup as GetGlobal, over the synchronization list shortcuts.
        /// </summary>
        public SynchronizationListShortcut? GetSynchronization(int key)
        {
            var result = GetShortcutActionByKey(Settings.SynchronizationList, key);
            if (result == null)
                return null;

            return (SynchronizationListShortcut)Enum.Parse(typeof(SynchronizationListShortcut), result.Id);
        }

        public void SetList(ListShortcut type, int? key)
        {
            SetShortcutKeyByAction(Settings.List, type.ToString(), key);
        }

        public void SetSynchronization(SynchronizationListShortcut type, int? key)
        {
            SetShortcutKeyByAction(Settings.SynchronizationList, type.ToString(), key);
        }

        /// <summary>
        /// Looks only in the flat card category. The overload that takes a page name looks in the
        /// card field groups instead.
        /// </summary>
        public CardShortcut? GetCard(int key)
        {
            var result = GetShortcutActionByKey(Settings.Card, key);
            if (result == null)
                return null;

            return (CardShortcut)Enum.Parse(typeof(CardShortcut), result.Id);
        }

        public void SetCard(CardShortcut type, int? key)
        {
            SetShortcutKeyByAction(Settings.Card, type.ToString(), key);
        }

        /// <summary>
        /// Searches every page group in list order and returns the field name of the first record
        /// with this key. The page it came from is not reported.
        /// </summary>
        public string GetCardFields(int key)
        {
            var result = GetShortcutActionByKey(Settings.CardFields, key);
            if (result == null)
                return null;

            return result.Id;
        }

        /// <summary>
        /// Looks only inside the group whose Id equals pageName. Returns null when the page has no
        /// group or no field with that key.
        /// </summary>
        public string GetCardField(string pageName, int key)
        {
            var result = GetShortcutActionByKeyAndId(Settings.CardFields, pageName, key);

            if (result == null)
                return null;

            return result.Id;
        }

        /// <summary>
        /// Creates the page group on first use. Clearing a key leaves the group in place even when
        /// it becomes empty.
        /// </summary>
        public void SetCardField(string pageName, string fieldName, int? key)
        {
            SetShortcutKeyByIdAndAction(Settings.CardFields, pageName, fieldName, key);
        }

        /// <summary>
        /// The order matters: the flags are read before the file check, because the else branch
        /// uses CloseWindowOnEnterEscEnabled to seed defaults. An existing but zero-length file
        /// leaves the current Settings untouched and adds no defaults.
        /// </summary>
        public void Load(ILoginSettingDatabaseManager settingsByLogin, IFileHelper fileHelper)
        {
            _FilePath = fileHelper.GetShortcutSettingsFilePathInLoginConfigDir();
            ShortcutEnabled = settingsByLogin.LoadSettingBool("ShortcutEnabled", false);
            CloseWindowOnEnterEscEnabled = settingsByLogin.LoadSettingBool("CloseWindowOnEnterEsc", false);

            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(_FilePath))
            {
                using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.Read))
                {
                    if (stream.Length != 0)
                        Settings = ShortcutSettingXml.ReadFrom(stream);
                }
            }
            else
            {
                // The defaults are only added in memory. They reach disk only if Save is called
                // later.
                if (CloseWindowOnEnterEscEnabled)
                {
                    SetGlobal(GlobalShortcut.Ok, 13);
                    SetGlobal(GlobalShortcut.Cancel, 27);
                }
            }
        }

        /// <summary>
        /// Opens with WriteNew and serializes the full model, so every category is written again,
        /// not only the ones that changed.
        /// </summary>
        public void Save()
        {
            using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.WriteNew))
                Settings.WriteTo(stream);
        }

        /// <summary>
        /// First match by key. Returns null for an empty list.
        /// </summary>
        private ShortcutActionXml GetShortcutActionByKey(List<ShortcutActionXml> actions, int key)
        {
            return actions.FirstOrDefault(sc => sc.Key == key);
        }

        /// <summary>
        /// Resolves the page group first, then searches only that group's actions by key. Either
        /// step missing yields null.
        /// </summary>
        private ShortcutActionXml GetShortcutActionByKeyAndId(List<ShortcutActionsXml> actionsList, string actionsId, int key)
        {
            var actions = GetShortcutActionsById(actionsList, actionsId);
            if (actions == null)
                return null;

            var result = GetShortcutActionByKey(actions.Actions, key);
            if (result == null)
                return null;

            return result;
        }

        /// <summary>
        /// Overload for grouped data: searches all groups without regard to page, through
        /// GetShortcutActionsByKey.
        /// </summary>
        private ShortcutActionXml GetShortcutActionByKey(List<ShortcutActionsXml> actionList, int key)
        {
            var result = GetShortcutActionsByKey(actionList, key);

            if (result == null)
                return null;

            return result;
        }

        /// <summary>
        /// Matches records by action Id, not by key. With key 5 for an action that has no record, a
        /// record {Id=action, Key=5} is appended. With a null key and no record, nothing changes.
        /// </summary>
        private void SetShortcutKeyByAction(List<ShortcutActionXml> actions, string action, int? key)
        {
            var actionItem = GetShortcutActionByAction(actions, action);

            if (key.HasValue)
            {
                if (actionItem == null)
                {
                    actionItem = new ShortcutActionXml { Id = action };
                    actions.Add(actionItem);
                }

                actionItem.Key = key.Value;
            }
            else
            {
                if (actionItem != null)
                {
                    actions.Remove(actionItem);
                }
            }
        }

        /// <summary>
        /// With a null key, returns early without creating a group. This prevents empty groups from
        /// appearing just because a field was cleared.
        /// </summary>
        private void SetShortcutKeyByIdAndAction(List<ShortcutActionsXml> actionsList, string actionsId, string action, int? key)
        {
            var actions = GetShortcutActionsById(actionsList, actionsId);

            if (actions == null)
            {
                if (!key.HasValue)
                    return;

                actions = new ShortcutActionsXml { Id = actionsId };
                actionsList.Add(actions);
            }

            var actionItem = GetShortcutActionByAction(actions.Actions, action);

            // Clearing removes only the field's record. The group object stays in actionsList.
            if (!key.HasValue)
            {
                if (actionItem == null)
                    return;

                actions.Actions.Remove(actionItem);
                return;
            }

            // Field names are unique within a group only because of this reuse. A second set for
            // the same field rekeys the existing record.
            if (actionItem == null)
            {
                actionItem = new ShortcutActionXml { Id = action };
                actions.Actions.Add(actionItem);
            }

            actionItem.Key = key.Value;
        }

        /// <summary>
        /// Id comparison is ordinal and case sensitive, so stored names must match enum or field
        /// names exactly.
        /// </summary>
        private ShortcutActionXml GetShortcutActionByAction(List<ShortcutActionXml> actions, string action)
        {
            return actions.FirstOrDefault(sc => sc.Id == action);
        }

        /// <summary>
        /// Returns the first group with this page Id. Later groups with the same Id are never
        /// reached through this lookup.
        /// </summary>
        private ShortcutActionsXml GetShortcutActionsById(List<ShortcutActionsXml> items, string id)
        {
            return items.FirstOrDefault(sc => sc.Id == id);
        }

        /// <summary>
        /// Walks the groups in list order and stops at the first action with the key. When nothing
        /// matches, result still holds the last null from FirstOrDefault.
        /// </summary>
        private ShortcutActionXml GetShortcutActionsByKey(List<ShortcutActionsXml> items, int key)
        {
            ShortcutActionXml result = null;
            foreach (var sc in items)
            {
                result = sc.Actions.FirstOrDefault(i => i.Key == key);
                if (result != null)
                {
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds one entry per global enum name from StringHelper.GetEnumValues, with null where
        /// no key is stored. It then hides entries that do not apply on this device. StartScan is
        /// kept only in device-specific barcode mode with a configurable scan button. Left and
        /// Right are dropped on iOS. The barcode prefix entry is not read from the stored list: its
        /// key comes from BarcodeSettingsManager when in character mode.
        /// </summary>
        public Dictionary<GlobalShortcut, int?> GetGlobals()
        {
            var result = new Dictionary<GlobalShortcut, int?>();
            var shortcutsDict = GetShortcuts(Settings.Global, StringHelper.GetEnumValues(GlobalShortcut.Cancel));

            // Short-circuit order matters. DeviceReaderInstance is only queried when
            // IsDeviceSpecificMode is true.
            if (BarcodeManager.IsDeviceSpecificMode == false ||
                !BarcodeManager.DeviceReaderInstance.IsScanButtonConfigurable())
                shortcutsDict.Remove(GlobalShortcut.StartScan.ToString());

            if (MNPlatform.Inst.PlatformType == MNPlatformType.iOS)
            {
                shortcutsDict.Remove(GlobalShortcut.Left.ToString());
                shortcutsDict.Remove(GlobalShortcut.Right.ToString());
            }

            // GetPrefixFirstCharacter is called twice: once for the null test and once for the
            // value cast to int?.
            if (BarcodeManager.IsCharacterMode && AldeLin.Settings.BarcodeSettingsManager.Instance.GetPrefixFirstCharacter() != null)
                shortcutsDict[GlobalShortcut.BarcodePrefixFirstCharacter.ToString()] = (int?)AldeLin.Settings.BarcodeSettingsManager.Instance.GetPrefixFirstCharacter();
            else
                shortcutsDict.Remove(GlobalShortcut.BarcodePrefixFirstCharacter.ToString());

            // Converts names back to enum members. Each name came from the enum's own value list,
            // so it parses.
            foreach (var id in shortcutsDict.Keys)
                result[(GlobalShortcut)Enum.Parse(typeof(GlobalShortcut), id)] = shortcutsDict[id];

            return result;
        }

        /// <summary>
        /// Get the Modal type shortcuts with the key pairs
        /// Modal types are Cancel, Ok, Reset, Up, Down
        /// </summary>
        public Dictionary<GlobalShortcut, int> GetModals()
        {
            // Builds on GetGlobals, so the platform and barcode filtering applies here as well.
            // Unbound actions are dropped, and the result holds plain ints.
            var result = new Dictionary<GlobalShortcut, int>();
            var shortcutsDict = GetGlobals();
            var shortcutsWithValue = shortcutsDict.Where(scAndKey => scAndKey.Value != null);

            foreach (var scAndKey in shortcutsWithValue)
            {
                if (scAndKey.Key == GlobalShortcut.Cancel || scAndKey.Key == GlobalShortcut.Ok || 
                    scAndKey.Key == GlobalShortcut.Reset || scAndKey.Key == GlobalShortcut.Up || scAndKey.Key == GlobalShortcut.Down)
                    result[scAndKey.Key] = scAndKey.Value.Value;
            }

            return result;
        }

        /// <summary>
        /// Every list action appears, with null when it has no key. FullScreen is removed when
        /// Utilities reports that full screen is not supported.
        /// </summary>
        public Dictionary<ListShortcut, int?> GetLists()
        {
            var result = new Dictionary<ListShortcut, int?>();
            var shortcutsDict = GetShortcuts(Settings.List, StringHelper.GetEnumValues(ListShortcut.Add));

            if (!Utilities.IsFullScreenSupported)
                shortcutsDict.Remove(ListShortcut.FullScreen.ToString());

            foreach (var id in shortcutsDict.Keys)
                result[(ListShortcut)Enum.Parse(typeof(ListShortcut), id)] = shortcutsDict[id];

            return result;
        }

        /// <summary>
        /// No filtering here: every synchronization action name is returned, with null for unbound
        /// ones.
        /// </summary>
        public Dictionary<SynchronizationListShortcut, int?> GetSynchronizationList()
        {
            var result = new Dictionary<SynchronizationListShortcut, int?>();
            var shortcutsDict = GetShortcuts(Settings.SynchronizationList, StringHelper.GetEnumValues(SynchronizationListShortcut.DismissAll));

            foreach (var id in shortcutsDict.Keys)
                result[(SynchronizationListShortcut)Enum.Parse(typeof(SynchronizationListShortcut), id)] = shortcutsDict[id];

            return result;
        }

        /// <summary>
        /// Reads Lock straight from the stored global list, bypassing the GetGlobals filters. The
        /// one-name list yields one entry, whose value is the key or null.
        /// </summary>
        public int? GetLock()
        {
            var shortcutsDict = GetShortcuts(Settings.Global, new List<string> {
                    GlobalShortcut.Lock.ToString()
                });
            return shortcutsDict.Count() == 0 ? (int?)null : shortcutsDict.First().Value;
        }

        /// <summary>
        /// Result order follows enumValues. Dictionary.Add throws if enumValues repeats a name. A
        /// name with several stored records takes the key of the first one.
        /// </summary>
        Dictionary<string, int?> GetShortcuts(List<ShortcutActionXml> shortcutList, IEnumerable<string> enumValues)
        {
            var result = new Dictionary<string, int?>();

            foreach (var value in enumValues)
            {
                var sc = shortcutList.FirstOrDefault(g => g.Id == value);
                result.Add(value.ToString() , sc == null ? (int?)null : sc.Key);
            }
            return result;
        }

        /// <summary>
        /// Used to gather every key in use. Globals come through GetGlobals, so hidden globals are
        /// excluded and the barcode prefix key is included. The same key can appear more than once
        /// when several categories bind it.
        /// </summary>
        public List<int> GetAllConfigured()
        {
            var result = new List<int?>();
            result.AddRange(GetGlobals().Values.ToList());
            result.AddRange(GetLists().Values.ToList());
            result.AddRange(GetCards().Values.ToList());
            // Card field keys are already de-duplicated by GetCardFieldsKeys, but only among
            // themselves.
            result.AddRange(GetCardFieldsKeys().Select(k => (int?)k).ToList());
            result.AddRange(GetSynchronizationList().Values.ToList());
            
            return result.Where(sc => sc.HasValue).Select(sc => sc.Value).ToList();
        }

        /// <summary>
        /// Returns an entry for every given field, null when unbound, even if the page has no group
        /// at all. Add throws if two fields in fieldNames share a Name.
        /// </summary>
        public Dictionary<string, int?> GetCardFields(string pageName, List<Field> fieldNames)
        {
            // FieldName -> Key
            var result = new Dictionary<string, int?>();
            var actions = GetShortcutActionsById(Settings.CardFields, pageName);

            foreach (var fieldName in fieldNames)
            {
                int? key = null;
                if (actions != null)
                {
                    var action = actions.Actions.FirstOrDefault(sc => sc.Id == fieldName.Name);
                    if (action != null)
                        key = action.Key;
                }

                result.Add(fieldName.Name, key);
            }
            return result;
        }

        /// <summary>
        /// Indexer assignment means a later group with a duplicate page Id, or a duplicate field Id
        /// inside a group, overwrites the earlier entry instead of throwing.
        /// </summary>
        public Dictionary<string, Dictionary<string, int?>> GetCardFields()
        {
            // PageName -> FieldName -> Key
            var result = new Dictionary<string, Dictionary<string, int?>>();

            foreach (var actionsItem in Settings.CardFields)
            {
                var subResult = new Dictionary<string, int?>();
                result[actionsItem.Id] = subResult;

                foreach (var actionItem in actionsItem.Actions)
                    subResult[actionItem.Id] = actionItem.Key;
            }
            
            return result;
        }

        /// <summary>
        /// Collects keys across all pages. Distinct removes repeats, such as one key bound on two
        /// pages.
        /// </summary>
        public List<int> GetCardFieldsKeys()
        {
            var keys = new List<int>();

            foreach (var actionsItem in Settings.CardFields)
            {
                foreach (var actionItem in actionsItem.Actions)
                    keys.Add(actionItem.Key);
            }
            
            return keys.Distinct().ToList();
        }

        /// <summary>
        /// Every card action name is returned, with null where unbound. Nothing is filtered.
        /// </summary>
        public Dictionary<CardShortcut, int?> GetCards()
        {
            var result = new Dictionary<CardShortcut, int?>();
            var shortcutsDict = GetShortcuts(Settings.Card, StringHelper.GetEnumValues(CardShortcut.Delete));

            foreach (var id in shortcutsDict.Keys)
                result[(CardShortcut)Enum.Parse(typeof(CardShortcut), id)] = shortcutsDict[id];

            return result;
        }

        /// <summary>
        /// Searches the page's field group, not the flat card list, and then tries to read the
        /// field name as a CardShortcut member. A field record whose Id is not a member name yields
        /// null instead of throwing, unlike the Enum.Parse getters.
        /// </summary>
        public CardShortcut? GetCard(string pageName, int key)
        {
            var action = GetShortcutActionByKeyAndId(Settings.CardFields, pageName, key);
            if (action == null)
                return null;

            CardShortcut parsed;
            return Enum.TryParse(action.Id, out parsed) ? parsed : (CardShortcut?)null;
        }

        /// <summary>
        /// Maps page name to field name for each page that binds this key. Only the first matching
        /// field per page is reported, so a page with two fields on the same key contributes one
        /// entry.
        /// </summary>
        public Dictionary<string, string> GetCardField(int key)
        {
            var result = new Dictionary<string, string>();
            foreach (var actionsItem in Settings.CardFields)
            {
                var action = actionsItem.Actions.Where(c => c.Key == key).FirstOrDefault();
                if (action != null)
                    result[actionsItem.Id] = action.Id;
            }
            return result;
        }

        /// <summary>
        /// Display label for each list action. Members without a case return null.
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
                case ListShortcut.QuickAction:
                    return Strings.QUICK_ACTION;
                case ListShortcut.MultiSelectOnOff:
                    return Strings.MULTI_SELECT_ON_OFF;
                case ListShortcut.MultiSelectSelectAll:
                    return Strings.MULTI_SELECT_SELECT_ALL;
                case ListShortcut.ShowHideFilter:
                    return Strings.SHOW_HIDE_FILTER;
                case ListShortcut.FullScreen:
                    return Strings.PAGE_CHANGE_TO_FULL_SCREEN;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Display label for each card action, null for members with no case.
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
                    return null;
            }
        }

        /// <summary>
        /// Display label for each global action, null for members with no case.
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
                case GlobalShortcut.Right:
                    return Strings.SHORTCUT_RIGHT;
                case GlobalShortcut.Left:
                    return Strings.SHORTCUT_LEFT;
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
                case GlobalShortcut.Lock:
                    return Strings.LOCK;
                default:
                    return null;

            }
        }

        /// <summary>
        /// Display label for each synchronization action, null for members with no case.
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
        /// Checks whether the key is already bound as a list, card, card field or synchronization
        /// shortcut; globals are not checked. Returns false when none match. Otherwise it shows a
        /// yes/no question and returns true at once, before the user answers. Removal and
        /// afterDelete run only in the callback on yes, using the lookups captured here.
        /// </summary>
        public bool CheckAndDeleteLocalShortcutsIfNeeded(int key, System.Action afterDelete)
        {
            var listSC = GetList(key);
            var cardSC = GetCard(key);
            var cardFieldSC = GetCardField(key);
            var syncSC = GetSynchronization(key);

            if (!listSC.HasValue && !cardSC.HasValue && cardFieldSC.Count <= 0 && !syncSC.HasValue)
                return false;

            var strBuilder = "";
            int counter = 0;
            // The list, synchronization and card lines are always added. The counter caps only the
            // card field lines. With list, card and two page fields bound: counter reaches 2, the
            // first field is shown (2 < 3) and counts to 3, the second is hidden and counts to 4,
            // so "..." is appended.
            if (listSC.HasValue)
            {
                strBuilder += $"\n - {Strings.HELP_TITLE_LIST}: {listSC.Value}";
                counter++;
            }
            if(syncSC.HasValue)
            {
                strBuilder += $"\n - {Strings.MENU_SYNC}: {syncSC.Value}";
                counter++;
            }
            if (cardSC.HasValue)
            {
                strBuilder += $"\n - {Strings.HELP_TITLE_CARD}: {cardSC.Value}";
                counter++;
            }
            if (cardFieldSC.Count > 0)
            {
                foreach (KeyValuePair<string, string> item in cardFieldSC)
                {
                    if (counter < 3)
                    {
                        // The label comes from the session configuration. When that page, or a
                        // field with that name on it, is missing, the stored names are shown.
                        var pageC = SessionManager.Instance.Configuration.GetPageByName(item.Key);
                        var fieldC = pageC?.Fields.FirstOrDefault(w => w.Name == item.Value);
                        strBuilder += $"\n - {pageC?.LocalizedName ?? item.Key}: {fieldC?.LocalizedName ?? item.Value}";
                    }
                    counter++;
                }
            }
            if (counter > 3)
                strBuilder += $"\n...";
            strBuilder += "\n";

            // The formatted text is inserted into the localized message template. The trailing
            // newline added above ends the list.
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(string.Format(Strings.ERROR_SHORTCUT_LIST_CARD_ALREADY_EXISTS, strBuilder), (bool yes) =>
            {
                if (yes)
                {
                    if (listSC.HasValue)
                        this.SetList(listSC.Value, null);
                    if (syncSC.HasValue)
                        this.SetSynchronization(syncSC.Value, null);
                    if (cardSC.HasValue)
                        this.SetCard(cardSC.Value, null);
                    // Clears the key on every page that bound it, because cardFieldSC holds one
                    // entry per page.
                    if (cardFieldSC.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> item in cardFieldSC)
                        {
                            this.SetCardField(item.Key, item.Value, null);
                        }
                    }

                    afterDelete();
                }
            }, this);

            return true;
        }

        /// <summary>
        /// Card field variant of the check above. It ignores flat categories and lists at most
        /// three page/field lines before adding "...".
        /// </summary>
        public bool CheckAndDeleteCardFieldsShortcutsIfNeeded(int key, System.Action afterDelete)
        {
            var cardFieldSC = GetCardField(key);

            if (cardFieldSC.Count <= 0)
                return false;

            var strBuilder = "";
            int counter = 0;
            if (cardFieldSC.Count > 0)
            {
                foreach (KeyValuePair<string, string> item in cardFieldSC)
                {
                    if (counter < 3)
                    {
                        var pageC = SessionManager.Instance.Configuration.GetPageByName(item.Key);
                        var fieldC = pageC?.Fields.FirstOrDefault(w => w.Name == item.Value);
                        strBuilder += $"\n - {pageC?.LocalizedName ?? item.Key}: {fieldC?.LocalizedName ?? item.Value}";
                    }
                    counter++;
                }
            }
            if (counter > 3)
                strBuilder += $"\n...";
            strBuilder += "\n";

            // Same contract as the broader check: returns true immediately, and removal and
            // afterDelete happen only if the user answers yes.
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(string.Format(Strings.ERROR_SHORTCUT_LIST_CARD_ALREADY_EXISTS, strBuilder), (bool yes) =>
            {
                if (yes)
                {
                    if (cardFieldSC.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> item in cardFieldSC)
                        {
                            this.SetCardField(item.Key, item.Value, null);
                        }
                    }

                    afterDelete();
                }
            }, this);

            return true;
        }

        /// <summary>
        /// Prunes field shortcuts whose field no longer exists on its page. Groups for pages that
        /// the configuration does not contain are left untouched. A null configuration does
        /// nothing.
        /// </summary>
        public void CheckShortcuts(Configuration configuration)
        {
            if (configuration == null)
                return;

            foreach (var actionsItem in Settings.CardFields)
            {
                var page = configuration.GetPageByName(actionsItem.Id);
                if (page != null)
                    CheckActions(actionsItem, page);
            }
        }

        /// <summary>
        /// Collects stale records first and removes them after the loop, so removal never shifts
        /// the indices being iterated. Field names are compared exactly, and each removal is logged
        /// with the page and field name.
        /// </summary>
        static void CheckActions(ShortcutActionsXml actionsItem, Page page)
        {
            var itemsToDelete = new List<ShortcutActionXml>();

            for (int i = 0; i < actionsItem.Actions.Count; i++)
            {
                // Check if the page has the given field
                var hasField = false;
                var actionItem = actionsItem.Actions[i];
                foreach (var field in page.Fields)
                {
                    if (field.Name == actionItem.Id)
                    {
                        hasField = true;
                        break;
                    }
                }

                if (!hasField)
                {
                    itemsToDelete.Add(actionItem);
                    Trace.LogError("Shortcut deleted: " +
                        "Page: " + page.Name +
                        " FieldName: " + actionItem.Id);
                }
            }

            foreach (var item in itemsToDelete)
            {
                actionsItem.Actions.Remove(item);
            }
        }

        /// <summary>
        /// Unbinds the key from the first category that has it, in the order global, list, card,
        /// synchronization, and stops there. Card fields are cleared only when none of those
        /// matched. In that case the key is removed on every page that uses it, though only from
        /// the first matching field per page.
        /// </summary>
        public void DeleteShortcut(int key)
        {
            var keyGlobalType = GetGlobal(key);
            if (keyGlobalType != null)
            {
                SetGlobal(keyGlobalType.Value, null);
                return;
            }

            var keyListType = GetList(key);
            if (keyListType != null)
            {
                SetList(keyListType.Value, null);
                return;
            }

            var keyCardType = GetCard(key);
            if (keyCardType != null)
            {
                SetCard(keyCardType.Value, null);
                return;
            }

            // Despite the variable name, this covers any synchronization list action bound to the
            // key.
            var keyDismissAllType = GetSynchronization(key);
            if (keyDismissAllType != null)
            {
                SetSynchronization(keyDismissAllType.Value, null);
                return;
            }

            var keyCardFields = GetCardField(key);
            if (keyCardFields.Count() > 0)
            {
                foreach (string pageName in keyCardFields.Keys)
                {
                    SetCardField(pageName, keyCardFields[pageName], null);
                }
            }

        }
    }
}
