/*
 * Shared base for list and card page controllers. It owns the page, its view and the favorite
 * state, builds the page's main menu and routes menu clicks, and opens the dialogs for saving
 * favorites and editing flow filters. Favorites follow a small state machine in _HasFavoriteMenu:
 * a successful add switches Add to Remove and stores the new id, and a remove switches back to
 * Add, drops the id and closes the page. Subclasses supply the favorite details, closing, toolbar
 * handling and the reaction to applied flow filters. On UWP or Xamarin with a full page menu, the
 * constructor subscribes to connection state changes and Destroy unsubscribes under the same
 * condition. After Destroy the view is null, so view calls check _IsDestroyed first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Card;
using AldeLin.Controls;
using AldeLin.Favorite;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using AldeLin.List.Filter;
using AldeLin.Barcode;
using AldeLin.Shortcut;

namespace AldeLin.ListAndCard {
    public abstract class ListAndCardControllerBase : PageControllerBase {
        /// <summary>
        /// Which favorite entry the page menu offers: none, add, or remove.
        /// </summary>
        public enum FavoriteMenu {
            No,
            Add,
            Remove
        }

        private IListAndCardViewBase _View;

        protected FavoriteMenu _HasFavoriteMenu;
        /// <summary>
        /// Set by a successful add; cleared on remove, by SignAsNoFavorite and by Destroy.
        /// </summary>
        private FavoriteId _FavoriteId;
        protected IProgressView _ProgressView;
        protected ChangeLogHierarchyItem _ParentHierarchyItem;
        protected IBarcodeFocusSetter _BarcodeFocusSetter;

        public Page Page { get; protected set; }
        protected string _TagName;
        private IListAndCardActionListener _ActionListener;
        protected int _PageIndex;
        
        protected bool _HasBarcodeFocus = false;

        public virtual string TagName {
            get { return _TagName; }
        }

        public FavoriteId FavoriteId {
            get { return _FavoriteId; }
        }

        public ChangeLogHierarchyItem ParentHierarchyItem {
            get { return _ParentHierarchyItem; }
        }

        public bool OpenedByDefaultDrillDown { get; protected set; }

        public ListAndCardControllerBase(IListAndCardViewBase view, FavoriteMenu hasFavoriteMenu, FavoriteId favoriteId, Page page, string tagName, int pageIndex, IListAndCardActionListener actionListener, ChangeLogHierarchyItem parentHierarchyItem, IBarcodeFocusSetter barcodeFocusSetter, bool openedByDefaultDrillDown)
            : base(view) {
            // Every argument is stored before the connection subscription, because the first
            // DisplayConnectionState call already uses _View.
            _View = view;

            _HasFavoriteMenu = hasFavoriteMenu;
            _FavoriteId = favoriteId;
            Page = page;
            _TagName = tagName;
            _PageIndex = pageIndex;
            _ActionListener = actionListener;
            _ParentHierarchyItem = parentHierarchyItem;
            _BarcodeFocusSetter = barcodeFocusSetter;
            OpenedByDefaultDrillDown = openedByDefaultDrillDown;

            // This platform check must stay the same as the one in Destroy, otherwise the handler
            // stays registered after the controller is gone.
            if (MNPlatform.Inst.PlatformType == MNPlatformType.UWP || Utilities.IsXamarin()) {
                if (MNPlatform.Inst.PlatformBehavior.FullMenuOnPage) {
                    ConnectionStateManager.Inst.RegisterConnDisplayedStateChangeEventHandler(OnConnectionDisplayedStateChanged);
                    // Shows the current state at once instead of waiting for the next change
                    // event.
                    DisplayConnectionState(ConnectionStateManager.Inst.DisplayedState);
                }
            }
        }

        private void DisplayConnectionState(ConnDisplayedState displayedState)
        {
            // The view shows offline only when the connection is offline and automatic
            // online/offline switching is off.
            bool isOffline = ConnectionStateManager.Inst.IsOffline && !ConnectionStateManager.Inst.IsAutoOnlineOfflineMode;
            _View.SetIsOffline(isOffline);
            _View.SetConnectionState(displayedState);
        }

        private void OnConnectionDisplayedStateChanged(ConnDisplayedState state)
        {
            DisplayConnectionState(state);
        }

        private void OnAddOrRemoveFavoriteClicked() {
            // Add asks for a name with the page title as the default; Remove clears filters,
            // deletes and saves the favorite, resets the state to Add and closes the page.
            if (_HasFavoriteMenu == FavoriteMenu.Add) {
                AskNewFavoriteName(GetTitle());
            } else if (_HasFavoriteMenu == FavoriteMenu.Remove) {
                ClearFilters();
                SessionManager.Instance.FavoritesManager.Remove(_FavoriteId);
                SessionManager.Instance.FavoritesManager.Save();
                _HasFavoriteMenu = FavoriteMenu.Add;
                _FavoriteId = null;
                this.Close();
            }
        }

        private void AskNewFavoriteName(string defaultName) {
            IInputView model = MNPlatform.Inst.ViewFactory.CreateInputView();
            model.Init(defaultName, Strings.NEW_FAVORITE_TEXT, false);
            ControllerWithViewBase innerController = new ControllerWithViewBase(model);
            // Runs when OK is pressed; a name that is empty after trimming shows a warning and
            // reopens the dialog with an empty default.
            Action<MNRect> action = (MNRect rect) => {
                if (!String.IsNullOrEmpty(model.Value) && !String.IsNullOrEmpty(model.Value.Trim())) {
                    Page page;
                    bool isReport, isList;
                    IList<ListFilterCriteria> filterCriterias;
                    GetFavoriteInfo(out page, out isReport, out isList, out filterCriterias);
                    try {
                        // The favorite type is Table for lists, otherwise Report for reports,
                        // otherwise Card, so the list flag wins when both flags are set.
                        _FavoriteId = SessionManager.Instance.FavoritesManager.Add(model.Value.Trim(), page, isList ? FavoriteItem.FavoriteType.Table : isReport ? FavoriteItem.FavoriteType.Report : FavoriteItem.FavoriteType.Card, filterCriterias, ConnectionStateManager.Inst.PageOfflineType);
                    } catch (FavoriteExistsException) {
                        // A duplicate name leaves the state unchanged and reopens the dialog with
                        // the trimmed name so the user can edit it.
                        MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.ERROR_FAVORITE_ALREADY_EXISTS, () => { AskNewFavoriteName(model.Value.Trim()); });
                        return;
                    }
                    // The state moves to Remove only after Add succeeded; then the favorites are
                    // saved and the subclass is told about the stored item.
                    _HasFavoriteMenu = FavoriteMenu.Remove;
                    SessionManager.Instance.FavoritesManager.Save();
                    this.OnAddedToFavorites(SessionManager.Instance.FavoritesManager.Get(_FavoriteId));
                } else {
                    MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.ERROR_FAVORITE_EMPTY_NAME, () => { AskNewFavoriteName(""); });
                }                
            };

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.TITLE_NEW_FAVORITE, innerController, ModalDialogButtonListHelper.GetOKCancelButtons(action), ModalDialogSize.Normal, ModalDialogStyle.AldeLinBlue, null, false);
        }

        /// <summary>
        /// Sets the given menu state and forgets the favorite id without touching the stored
        /// favorites.
        /// </summary>
        protected void SignAsNoFavorite(FavoriteMenu favoriteMenu) {
            _HasFavoriteMenu = favoriteMenu;
            _FavoriteId = null;
        }

        protected void OnToolBarClicked(string id, MNRect rect) {
            OnToolBarClicked(id, rect, null);
        }
        
        /// <summary>
        /// Depth-first search: each item is checked before its group's children and the first match
        /// in list order wins; returns null when no item at any depth has the id.
        /// </summary>
        protected MNMenuItem FindToolbarItem(IList<MNMenuItem> toolbarItems, string id) {
            foreach (MNMenuItem item in toolbarItems) {
                if (item.Id == id) {
                    return item;
                }
                if (item is MNMenuItemGroup) {
                    MNMenuItem foundItem = FindToolbarItem(((MNMenuItemGroup)item).Items, id);
                    if(foundItem != null) return foundItem;
                }
            }
            return null;
        }

        internal void CloseToolbarIfOpened() {
            // _View is null after Destroy, so calls arriving later are ignored.
            if (_IsDestroyed) return;

            _View.CloseToolbarIfOpened();
        }

        public override List<MNMenuItem> GetMainMenuItems() {
            List<MNMenuItem> res = new List<MNMenuItem>();
            // With a full menu on the page the common items are used; otherwise the list is Help,
            // About this page, the favorite entry when the state is not No, and Shortcut when
            // enabled.
            if (MNPlatform.Inst.PlatformBehavior.FullMenuOnPage) {
                res.AddRange(GetCommonMenuItems());
            } else {
                res.Add(new MNMenuItem("MENU_HELP", Strings.MENU_HELP));
                res.Add(new MNMenuItem("MENU_ABOUT_THIS_PAGE", Strings.ABOUT_THIS_PAGE));
                MNMenuItem favoriteMenuItem = GetFavoriteMenuItem();
                if (favoriteMenuItem != null) {
                    res.Add(favoriteMenuItem);
                }
                if (IsShortcutEnabled) {
                    res.Add(new MNMenuItem("MENU_SHORTCUT", Strings.MENU_SHORTCUT));
                }
            }
            return res;
        }

        protected override MNMenuItem GetFavoriteMenuItem() {
            if (_HasFavoriteMenu == FavoriteMenu.Add) {
                return new MNMenuItem("MENU_ADD_FAVORITE", Strings.MENU_ADD_FAVORITE);
            } else if (_HasFavoriteMenu == FavoriteMenu.Remove) {
                return new MNMenuItem("MENU_REMOVE_FAVORITE", Strings.MENU_REMOVE_FAVORITE);
            }
            return null;
        }

        public override void OnMainMenuItemClicked(string id) {
            // These ids must match those created in GetMainMenuItems and GetFavoriteMenuItem; any
            // other id, including the common menu ids, is passed to the action listener.
            if (id == "MENU_REMOVE_FAVORITE" || id == "MENU_ADD_FAVORITE") {
                OnAddOrRemoveFavoriteClicked();
            } else if (id == "MENU_HELP") {
                ShowHelp(_HelpType);
            } else if (id == "MENU_SHORTCUT") {
                // Shortcuts use the List page type only when the help type is List; every other
                // help type maps to Card.
                ShortcutPageType shortcutPageType = ShortcutPageType.Card;
                if (_HelpType == HelpMenuType.List) {
                    shortcutPageType = ShortcutPageType.List;
                }
                ShowShortcut(shortcutPageType, Page);
            } else if (id == "MENU_ABOUT_THIS_PAGE") {
                ShowAboutThisPage(Page);
            } else {
                _ActionListener.OnMainMenuItemClicked(id);
            }
        }

        protected void SetHasFavoriteMenuIfNeeded() {
            // Turns No into Add but leaves Remove alone, so a page already saved as a favorite
            // keeps its remove entry.
            if (_HasFavoriteMenu == FavoriteMenu.No) _HasFavoriteMenu = FavoriteMenu.Add;
        }

        /// <summary>
        /// Empty hook called after a favorite has been added and saved.
        /// </summary>
        protected virtual void OnAddedToFavorites(FavoriteItem favorite) {
            
        }

        /// <summary>
        /// Empty hook run before a favorite is removed.
        /// </summary>
        protected virtual void ClearFilters() {
            
        }

        public override void OnSelected() {
            if (_IsDestroyed) return;

            _View.OnSelected();
        }

        public override void OnDeselected() {
            if (_IsDestroyed) return;

            _View.OnDeselected();
        }

        public override void Destroy() {
            // Base cleanup runs first, then the handler is unregistered under the same condition
            // used to register it, and the references are dropped.
            base.Destroy();

            if (MNPlatform.Inst.PlatformType == MNPlatformType.UWP || Utilities.IsXamarin()) {
                if (MNPlatform.Inst.PlatformBehavior.FullMenuOnPage) {
                    ConnectionStateManager.Inst.UnregisterConnDisplayedStateChangeEventHandler(OnConnectionDisplayedStateChanged);
                }
            }

            _View = null;
            Page = null;
            _FavoriteId = null;
            _BarcodeFocusSetter = null;
        }

        /// <summary>
        /// Opens a full-height modal filter dialog for flow filters.
        /// </summary>
        protected void ShowFlowFiltersDialog(object owner, Page[] pages, List<FilterCriteria> listPredefinedFilters) {
            IFilterView model = MNPlatform.Inst.ViewFactory.CreateFilterView();
            FilterController filterController = null;
            ICloseableDialog filterDialog = null;
            List<FilterItem> filterItems;

            try {
                // Items come from the first page only; an empty pages array makes First throw,
                // which lands in the same catch, so the error is logged and shown and no dialog
                // opens.
                filterItems = GetFlowFilterItems(pages.First());
            } catch (Exception e) {
                Trace.LogError(e);
                ErrorHelper.ShowError(e, null);
                return;
            }

            // Fields whose filter already has a value start preselected; on apply, the results are
            // saved as flow filters for all given pages and the changed items go to
            // OnFlowFiltersApplied.
            filterController = new FilterController(model, filterItems, filterItems.Where(fi => fi.Filter.FieldValue.HasValue).Select(fi => fi.Field.Name).ToList(), false, (applied) => {
                OnFlowFiltersApplied(FilterHelper.SaveFlowFilters(pages, filterController.GetResultAll()));
            }, (closeList) => {
                // filterDialog is assigned only after ShowModalDialog returns, so this callback
                // relies on not being called before the dialog exists.
                filterDialog.CloseDialog();
                filterController.Destroy();
            }, Page, null, null, false, null, null, false, false, listPredefinedFilters);

            filterDialog = MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(owner, Strings.FLOW_FILTER, filterController, filterController.GetButtons(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, (byButton) => {
                // When the dialog closes without a button, the controller is destroyed here.
                if (!byButton) {
                    filterController.Destroy();
                }
            }, false);
        }

        protected virtual List<FilterItem> GetFlowFilterItems(Page page) {
            return FilterHelper.GetFlowFilterItems(page);
        }

        /// <summary>
        /// Supplies the page, kind and filter criteria stored with a new favorite.
        /// </summary>
        protected abstract void GetFavoriteInfo(out Page page, out bool isReport, out bool isList, out IList<ListFilterCriteria> filterCriterias);
        protected abstract void Close();
        public abstract void OnToolBarClicked(string id, MNRect rect, bool? yesAnswered = null);
        protected abstract void OnFlowFiltersApplied(IList<FlowFilterItem> changedFlowFilterItems);
        public abstract PageInfo GetPageInfo(int index);

        protected void ShowInfoAfterFlowFiltersApplied() {
            // Passes null as the finished action.
            ShowInfoAfterFlowFiltersApplied(null);
        }

        protected void ShowInfoAfterFlowFiltersApplied(Action finished) {
            // If the user earlier chose not to see this warning again, finished runs at once;
            // otherwise a ticked checkbox is remembered and finished runs after the warning either
            // way.
            if (DontAskOrRememberHelper.LoadSetting(DontAskOrRememberHelper.Id.DisplayFlowFiterRefreshWarning) == AnswerStored.YES) {
                ActionHelper.Call(finished);
                return;
            }
            MNPlatform.Inst.MessageBoxHelper.ShowWarningWithCheckBox(Strings.QUESTION_REFRESH_AFTER_FLOW_FILTER_UPLOAD, Strings.ATTENTION_DO_NOT_SHOW_AGAIN, (isChecked) => {
                if (isChecked) {
                    DontAskOrRememberHelper.SaveSetting(DontAskOrRememberHelper.Id.DisplayFlowFiterRefreshWarning, isChecked);
                }
                ActionHelper.Call(finished);
            });
        }

        protected void UploadFlowFilterItems(IProgressView progressView, IList<FlowFilterItem> flowFilterItems) {
            progressView.ProgressMessage = Strings.PLEASE_WAIT;
            // Items are uploaded one at a time, each followed by clearing its ModifiedTime and
            // writing it to the database, so if an upload throws, earlier items are already stored
            // with a cleared time and the rest keep theirs.
            foreach (var item in flowFilterItems) {
                SessionManager.Instance.ServerCaller.UploadFlowFilterItem(item.PageName, item.FieldName, item.RealValue, item.VisibleValue);
                item.ModifiedTime = null;
                SessionManager.Instance.DatabaseManager.UpdateFlowFilters(new FlowFilterItem[] { item });
            }
        }

        protected void PlaySound(bool success) {
            // Sound plays only when the per-login setting PlaySoundOnModification is true; it
            // defaults to false.
            if (SessionManager.Instance.SettingsByLogin.LoadSettingBool("PlaySoundOnModification", false)) {
                MNPlatform.Inst.PlaySound(success);
            }
        }
    }
}
