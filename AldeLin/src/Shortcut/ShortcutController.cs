/*
 * Builds the shortcut rows for one help page from the session's shortcut settings, hands them to
 * the view, and then handles clicks on a row's add or remove button. Global rows are built on
 * every call; list, synchronization or card rows are added according to the page type given to
 * Init. Clicking a row that has a key asks whether to clear it. Clicking a row without a key opens
 * a modal that captures a key press, checks it against existing shortcuts and the barcode prefix
 * character, and stores it. Each saved change is followed by a new Init call with the remembered
 * page type and card page, so the view is rebuilt from the stored settings.
 */
using System;
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.Settings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;

namespace AldeLin.Shortcut
{
    public class ShortcutController : ControllerBase
    {
        private IShortcutView _View;
        /// <summary>
        /// The page type and card page are kept so that each add or remove handler can call Init
        /// again with the same arguments after saving.
        /// </summary>
        private ShortcutPageType _Type;
        private Page _CardPage;

        public ShortcutController(IShortcutView view) : base(view)
        {
            _View = view;
        }

        /// <summary>
        /// Builds every row list and passes it to the view. It runs once for setup and again after
        /// each saved change, and it registers the click handler again each time.
        /// </summary>
        public void Init(ShortcutPageType type, Page cardPage)
        {
            _Type = type;
            _CardPage = cardPage;

            // Becomes true only when the card branch below runs, and that branch needs a non-null
            // card page.
            bool isCardPage = false;
            ShortcutSettingsManager ssManager = SessionManager.Instance.ShortcutSettingsManager;

            Dictionary<GlobalShortcut, int?> globals = ssManager.GetGlobals();
            List<ShortcutItem> globalItems = new List<ShortcutItem>();
            foreach (GlobalShortcut key in globals.Keys)
            {
                // Every global row is editable except the barcode-prefix entry.
                globalItems.Add(new ShortcutItem()
                {
                    RealValue = key.ToString(),
                    ShortcutKey = globals[key],
                    VisibleValue = ssManager.GetGlobalShortcutString(key),
                    ShortcutType = ShortcutType.Global,
                    IsEditable = key != GlobalShortcut.BarcodePrefixFirstCharacter
                });
            }

            // Only the branch that matches _Type fills its list and the title. The other lists
            // stay null. On a Card page with no card page, the title and both card lists also stay
            // null.
            string title = null;
            List<ShortcutItem> listItems = null;
            List<ShortcutItem> cardFieldItems = null;
            List<ShortcutItem> cardItems = null;
            List<ShortcutItem> syncItems = null;

            if (_Type == ShortcutPageType.List)
            {
                title = Strings.HELP_TITLE_LIST;
                listItems = new List<ShortcutItem>();
                Dictionary<ListShortcut, int?> lists = ssManager.GetLists();
                foreach (ListShortcut key in lists.Keys)
                {
                    listItems.Add(new ShortcutItem()
                    {
                        RealValue = key.ToString(),
                        ShortcutKey = lists[key],
                        VisibleValue = ssManager.GetListShortcutString(key),
                        ShortcutType = ShortcutType.List
                    });
                }
            }

            if (_Type == ShortcutPageType.SynchronizationList)
            {
                title = Strings.MENU_SYNC;
                syncItems = new List<ShortcutItem>();
                Dictionary<SynchronizationListShortcut, int?> syncs = ssManager.GetSynchronizationList();
                foreach (SynchronizationListShortcut key in syncs.Keys)
                {
                    syncItems.Add(new ShortcutItem()
                    {
                        RealValue = key.ToString(),
                        ShortcutKey = syncs[key],
                        VisibleValue = ssManager.GetSynchronizationListString(key),
                        ShortcutType = ShortcutType.SyncList
                    });
                }
            }

            if (_Type == ShortcutPageType.Card && _CardPage != null)
            {
                title = _CardPage.LocalizedName;
                cardFieldItems = new List<ShortcutItem>();
                cardItems = new List<ShortcutItem>();
                // Card field rows come from the page's toolbar fields, keyed by name under the
                // page name. Card rows come from the page-independent CardShortcut settings
                // through the enum overload of GetCardShortcut, which leaves PageName null.
                List<Field> toolbarFields = CardToolbarItemCollector.GetToolbarFields(_CardPage);
                Dictionary<string, int?> cardFields = ssManager.GetCardFields(_CardPage.Name, toolbarFields);
                Dictionary<CardShortcut, int?> cards = ssManager.GetCards();
                cardFieldItems.AddRange(GetCardShortcut(_CardPage.Name, toolbarFields, cardFields));
                cardItems.AddRange(GetCardShortcut(null, null, cards));
                isCardPage = true;
            }

            // The view has one slot for list-like rows, so a synchronization page passes its sync
            // rows there. On a List page syncItems is null, so the list rows are kept. If neither
            // branch ran, both lists are null and null is passed.
            if (listItems == null || syncItems != null)
            {
                listItems = syncItems;
            }

            _View.Init(title, globalItems, listItems, cardFieldItems, cardItems, isCardPage,
                IconFactory.Instance.GetAppImagePath(AppImageType.add, IconViewType.DialogContent),
                IconFactory.Instance.GetAppImagePath(AppImageType.delete, IconViewType.DialogContent));
            _View.SetAddOrRemoveShortcutClicked(OnAddOrRemoveShortcutClicked);
        }

        /// <summary>
        /// Turns string-keyed card shortcuts into rows. With toolbar fields, the nth key gets the
        /// nth field's localized name. The dictionary must therefore list its keys in the same
        /// order as the fields and hold no more keys than there are fields, or the indexing throws.
        /// Without toolbar fields, each key is parsed case-sensitively as a CardShortcut name and
        /// labelled by the settings manager.
        /// </summary>
        private List<ShortcutItem> GetCardShortcut(string pageName, List<Field> toolbarFields, Dictionary<string, int?> cardShortcuts)
        {
            List<ShortcutItem> items = new List<ShortcutItem>();
            int index = 0;
            string visibleValue = null;
            foreach (string key in cardShortcuts.Keys)
            {
                if (toolbarFields != null)
                {
                    visibleValue = toolbarFields[index++].LocalizedName;
                }
                else
                {
                    visibleValue = SessionManager.Instance.ShortcutSettingsManager.GetCardShortcutString((CardShortcut)Enum.Parse(typeof(CardShortcut), key, false));
                }

                // Rows built from toolbar fields become CardField rows that carry the page name.
                // The add and remove handlers need that name to address the settings of that page.
                items.Add(new ShortcutItem()
                {
                    RealValue = key,
                    ShortcutKey = cardShortcuts[key],
                    VisibleValue = visibleValue,
                    ShortcutType = toolbarFields == null ? ShortcutType.Card : ShortcutType.CardField,
                    PageName = pageName
                });
            }
            return items;
        }

        /// <summary>
        /// Does the same mapping for enum-keyed card shortcuts. It is called with null toolbar
        /// fields, so each label comes from the settings manager and PageName stays null.
        /// </summary>
        private List<ShortcutItem> GetCardShortcut(string pageName, List<Field> toolbarFields, Dictionary<CardShortcut, int?> cardShortcuts)
        {
            List<ShortcutItem> items = new List<ShortcutItem>();
            int index = 0;
            string visibleValue = null;
            foreach (CardShortcut key in cardShortcuts.Keys)
            {
                if (toolbarFields != null)
                {
                    visibleValue = toolbarFields[index++].LocalizedName;
                }
                else
                {
                    visibleValue = SessionManager.Instance.ShortcutSettingsManager.GetCardShortcutString(key);
                }

                items.Add(new ShortcutItem()
                {
                    RealValue = key.ToString(),
                    ShortcutKey = cardShortcuts[key],
                    VisibleValue = visibleValue,
                    ShortcutType = toolbarFields == null ? ShortcutType.Card : ShortcutType.CardField
                });
            }
            return items;
        }

        /// <summary>
        /// A row that already has a key is cleared after a yes answer; a row without one starts key
        /// capture. Both paths end by saving and calling Init, because the handler never updates
        /// the row's own ShortcutKey.
        /// </summary>
        private void OnAddOrRemoveShortcutClicked(ShortcutItem shortcut)
        {
            if (shortcut.ShortcutKey.HasValue)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.DELETE_QUESTION, (bool yes) =>
                {
                    if (!yes)
                    {
                        return;
                    }

                    ShortcutSettingsManager manager = SessionManager.Instance.ShortcutSettingsManager;
                    // Passing null removes the key. The typed property used must match
                    // ShortcutType, because each property parses RealValue as its own enum.
                    switch (shortcut.ShortcutType)
                    {
                        case ShortcutType.Global:
                            manager.SetGlobal(shortcut.GlobalShortcut, null);
                            break;
                        case ShortcutType.List:
                            manager.SetList(shortcut.ListShortcut, null);
                            break;
                        case ShortcutType.Card:
                            manager.SetCard(shortcut.CardShortcut, null);
                            break;
                        case ShortcutType.CardField:
                            manager.SetCardField(shortcut.PageName, shortcut.RealValue, null);
                            break;
                        case ShortcutType.SyncList:
                            manager.SetSynchronization(shortcut.SynchronizationListShortcut, null);
                            break;
                    }
                    manager.Save();
                    Init(_Type, _CardPage);
                }, this);
                return;
            }

            // The callback gets a key code only when a key was pressed before the dialog closed.
            ShowButtonPressDialog(shortcut.VisibleValue, (int keyCode) =>
            {
                ShortcutSettingsManager ssManager = SessionManager.Instance.ShortcutSettingsManager;
                char? prefixFirstCharacter = BarcodeSettingsManager.Instance.GetPrefixFirstCharacter();
                // The key code is cast to a char and compared with the first character of the
                // barcode prefix. For example, with a prefix starting with '#', key code 35
                // becomes '#' and is refused as though it were a global shortcut.
                bool isPrefixKey = prefixFirstCharacter.HasValue && (char)keyCode == prefixFirstCharacter.Value;

                // A key bound to any global shortcut is refused for every row type, including the
                // global row that already owns it.
                if (ssManager.GetGlobal(keyCode).HasValue || isPrefixKey)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_SHORTCUT_GLOBAL_ALREADY_EXISTS, () => { }, _View);
                    return;
                }

                // Card-level keys are checked only for card and card field rows, so list and sync
                // rows may share a key with a card shortcut.
                if (ssManager.GetCard(keyCode).HasValue &&
                    (shortcut.ShortcutType == ShortcutType.CardField || shortcut.ShortcutType == ShortcutType.Card))
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_SHORTCUT_CARD_ALREADY_EXISTS, () => { }, _View);
                    return;
                }

                switch (shortcut.ShortcutType)
                {
                    case ShortcutType.Global:
                        // When the check returns true, the assignment is left to the callback
                        // passed in, which sets, saves and rebuilds by itself, so this path
                        // returns at once. When it returns false, the key is set here and saved
                        // below.
                        if (ssManager.CheckAndDeleteLocalShortcutsIfNeeded(keyCode, () =>
                        {
                            ssManager.SetGlobal(shortcut.GlobalShortcut, keyCode);
                            ssManager.Save();
                            Init(_Type, _CardPage);
                        }))
                        {
                            return;
                        }
                        ssManager.SetGlobal(shortcut.GlobalShortcut, keyCode);
                        break;
                    case ShortcutType.List:
                        if (ssManager.GetList(keyCode).HasValue)
                        {
                            MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_SHORTCUT_LIST_ALREADY_EXISTS, () => { }, _View);
                            return;
                        }
                        ssManager.SetList(shortcut.ListShortcut, keyCode);
                        break;
                    case ShortcutType.Card:
                        // Works the same way as the global case, but the check is against card
                        // field shortcuts that use this key.
                        if (ssManager.CheckAndDeleteCardFieldsShortcutsIfNeeded(keyCode, () =>
                        {
                            ssManager.SetCard(shortcut.CardShortcut, keyCode);
                            ssManager.Save();
                            Init(_Type, _CardPage);
                        }))
                        {
                            return;
                        }
                        ssManager.SetCard(shortcut.CardShortcut, keyCode);
                        break;
                    case ShortcutType.CardField:
                        // Field conflicts are checked only within the row's own page. A non-empty
                        // field name means another field on that page already holds the key.
                        if (!string.IsNullOrEmpty(ssManager.GetCardField(shortcut.PageName, keyCode)))
                        {
                            MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_SHORTCUT_CARD_ALREADY_EXISTS, () => { }, _View);
                            return;
                        }
                        ssManager.SetCardField(shortcut.PageName, shortcut.RealValue, keyCode);
                        break;
                    case ShortcutType.SyncList:
                        if (ssManager.GetSynchronization(keyCode).HasValue)
                        {
                            MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_SHORTCUT_SYNCHRONIZATION_ALREADY_EXISTS, () => { }, _View);
                            return;
                        }
                        ssManager.SetSynchronization(shortcut.SynchronizationListShortcut, keyCode);
                        break;
                }

                // Reached only when no check refused the key and no deferred callback took over.
                ssManager.Save();
                Init(_Type, _CardPage);
            });
        }

        /// <summary>
        /// Shows a full-height modal that waits for one key press. The captured code is kept in a
        /// local that the close callback reads. A key press stores it and closes the dialog. Cancel
        /// only tears down the view and controller and leaves the code null, so keySelected runs
        /// only after a real key press.
        /// </summary>
        private void ShowButtonPressDialog(string shortcutName, Action<int> keySelected)
        {
            int? keyCode = null;
            IButtonPressView vm = MNPlatform.Inst.ViewFactory.CreateButtonPressView();
            ICloseableDialog buttonPressDialog = null;
            ButtonPressController buttonPressController = null;

            // This callback closes buttonPressDialog, which is assigned only after ShowModalDialog
            // returns. It therefore depends on no key being reported before then.
            buttonPressController = new ButtonPressController(vm, shortcutName, (int kc) =>
            {
                keyCode = kc;
                vm.Destroy();
                buttonPressDialog.CloseDialog();
                buttonPressController.Destroy();
            });

            List<ModalDialogButton> buttons = new List<ModalDialogButton>()
            {
                new ModalDialogButtonText(Strings.CANCEL_BUTTON_TEXT, (MNRect rect) =>
                {
                    vm.Destroy();
                    buttonPressController.Destroy();
                })
            };

            buttonPressDialog = MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this, Strings.MENU_SHORTCUT, buttonPressController, buttons,
                ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, (bool byButton) =>
                {
                    // keySelected runs from the close callback after the dialog has closed, and
                    // only if a key code was stored.
                    if (keyCode.HasValue)
                    {
                        keySelected(keyCode.Value);
                    }
                }, false);
        }
    }
}
