using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Barcode;
using AldeLin.Favorite;
using AldeLin.Model.Configuration;
using AldeLin.Pages;
using AldeLin.Resources.Strings;
using AldeLin.Shortcut;
using AldeLin.State;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.Home
{
    /// <summary>
    /// Start screen controller: builds the category, "all pages" and favourites groups, opens the
    /// clicked page or favourite, and tracks keyboard focus as a group index plus a row index,
    /// where row -1 means the group header.
    /// </summary>
    public class HomeController : PageControllerBase
    {
        #region Private members

        IHomeView _View;
        IHomeActionListener _ActionListener;
        IPagesView _ParentView;
        bool _IsRestored = false;
        bool _Loaded = false;

        /// <summary>
        /// Null only before the first RefreshGroups; the constructor always sets it, so later code
        /// indexes it without a null check.
        /// </summary>
        private System.Collections.Generic.List<HomeGroupItem> _Groups = null; // Is null if not yet set

        private int _FocusedGroupIndex = 0;

        #endregion

        #region Public API

        public HomeController(IHomeView view, IHomeActionListener actionListener,
            IPagesView parentView, bool isRestored)
            : base(view)
        {
            Init(view, actionListener, parentView, isRestored);
        }

        private void Init(IHomeView view, IHomeActionListener actionListener, IPagesView parentView, bool isRestored)
        {
            _View = view;
            _ActionListener = actionListener;
            _ParentView = parentView;
            _IsRestored = isRestored;
            _View.SetItemClicked(OnItemClicked);
            _View.SetGroupViewOpenedClosed(OnGroupViewOpenedClosed);
            _View.SetOnLoadedDelegate(OnLoaded);

            // Builds the groups straight away, so _Groups is set before the view can raise any
            // click or focus event.
            RefreshGroups(false);
        }

        /// <summary>
        /// Creates the main screen view.
        /// </summary>
        /// <remarks>Must be called from within the GUI thread</remarks>
        private void RefreshGroups(bool isForShortcuts)
        {
            // Group order in the result: favourites (only when there are any) first, then
            // categories in the order their first page appears, then the "all" group last.
            var groups = new System.Collections.Generic.List<HomeGroupItem>();
            var groupsByName = new Dictionary<string, HomeGroupItem>();

            var allPagesGroup = new HomeGroupItem {Title = Strings.MAIN_CATEGORY_ALL};

            foreach (var page in SessionManager.Instance.Configuration.GetMainPages(ConnectionStateManager.Inst.CurrentConnectionMode))
            {
                var item = new HomeItem(page.Name,
                    (!page.HideMainTitleNewPrefix && (page.Type == PageType.Card || page.Type == PageType.OfflineCard))
                        ? string.Format("{0} {1}", Strings.HOME_MENU_ITEM_PREFIX_FOR_CARD, page.LocalizedName)
                        : page.LocalizedName,
                    SessionManager.Instance.FileHelper.GetPageImagePath(page));

                /* ..and add it to categories */
                if (!string.IsNullOrEmpty(page.CategoryLocalizedName))
                {
                    HomeGroupItem g;
                    // A page with an empty category name goes only into the "all" group.
                    if (groupsByName.ContainsKey(page.CategoryLocalizedName))
                    {
                        g = groupsByName[page.CategoryLocalizedName];
                    }
                    else
                    {
                        g = new HomeGroupItem
                        {Title = page.CategoryLocalizedName};
                        groupsByName[page.CategoryLocalizedName] = g;
                        groups.Add(g);
                    }
                    // Skips a page name the group already holds, so a repeated page shows once per
                    // group.
                    if (g.FirstOrDefault(x => x.PageName == item.PageName) == null)
                        g.Add(item);
                }


                /* All Groups are added with pages */
                if (allPagesGroup.FirstOrDefault(x => x.PageName == item.PageName) == null)
                    allPagesGroup.Add(item.Clone());
            }
            groups.Add(allPagesGroup);

            {
                var favoritesGroup = CreateFavoriteGroup();

                foreach (var f in SessionManager.Instance.FavoritesManager.GetAll(ConnectionStateManager.Inst.PageOfflineType))
                {
                    var page = SessionManager.Instance.Configuration.GetPageByName(f.PageName);
                    var item = new HomeItem(f.PageName, f.Name, SessionManager.Instance.FileHelper.GetPageImagePath(page), f.Id);
                    favoritesGroup.Add(item);
                }

                // An empty favourites group is left out, so index 0 is then the first category.
                if (favoritesGroup.Count > 0)
                    groups.Insert(0, favoritesGroup);
            }
            {
                /* Copy expanded groups into the new groups */
                if (_Groups != null)
                {
                    // Groups are matched by title, so an expanded group stays expanded across a
                    // rebuild, such as going offline or online, as long as its title stays the
                    // same.
                    foreach (var oldExpandedItem in _Groups.Where(x => x.IsExpanded))
                    {
                        var newExpandedGroup = groups.FirstOrDefault(x => x.Title == oldExpandedItem.Title);
                        if (newExpandedGroup != null)
                            newExpandedGroup.IsExpanded = true;
                    }
                }

                _Groups = groups;

                _View.IsShortcutEnabled = IsShortcutEnabled;

                _View.SetItems(groups);

                // After a favourite is added or removed, the view has already been updated item by
                // item, so the focus handling below is skipped.
                if (isForShortcuts)
                    return;

                if (IsShortcutEnabled)
                {
                    if (GroupItemSelectable)
                    {
                        // With no group expanded, focus at 0,0 moves to the first header, because
                        // a row in a collapsed group cannot hold focus.
                        if (_FocusedGroupIndex == 0 && _FocusedRowIndex == 0 && !_Groups[0].IsExpanded)
                            _FocusedRowIndex = -1;
                    }
                    _View.SetRowFocus(_FocusedGroupIndex, _FocusedRowIndex);
                }
                else
                    RemovePageFocus();
            }
            // Removes the handlers before adding them again, so repeated refreshes register each
            // handler once.
            InitFavoritesManagerEvents();
        }

        public void InitFavoritesManagerEvents()
        {
            SessionManager.Instance.FavoritesManager.RemoveFavoriteAddedListener(OnFavoriteAdded);
            SessionManager.Instance.FavoritesManager.RemoveFavoriteRemovedListener(OnFavoriteRemoved);

            SessionManager.Instance.FavoritesManager.AddFavoriteAddedListener(OnFavoriteAdded);
            SessionManager.Instance.FavoritesManager.AddFavoriteRemovedListener(OnFavoriteRemoved);
        }

        public override string GetTitle()
        {
            if (MNPlatform.Inst.PlatformBehavior.FullMenuOnPage)
                return SessionManager.Instance.LoginConfiguration.Company;
            
            return Strings.HOME_TITLE;
        }

        private void OnItemClicked(HomeItem item)
        {
            OnItemClicked(item, true);
        }

        /// <summary>
        /// isListRefreshNeeded is passed only to OpenList; every other target ignores it.
        /// </summary>
        private void OnItemClicked(HomeItem item, bool isListRefreshNeeded)
        {
            // Records the clicked position first, so focus goes back to this row when the screen
            // returns.
            SetIndexOnClickedItem(item);

            _View.SelectedItem = item;

            if (IsShortcutEnabled)
                _ActionListener.OnPageFocusSelected(0);
            
            // A favourite opens through its id and does not look up a page. If a listener returns
            // true from an "...Selecting" call, it has handled the item and the default open does
            // not run.
            if (item.FavoriteId != null)
            {
                if (_ActionListener.OnFavoriteSelecting(item.FavoriteId))
                    return;

                _ActionListener.CreatePageActionStarter().OpenFavorite(item.FavoriteId);
                return;
            }

            // A card opens the existing record when MainMenuAction is Open; for any other value it
            // starts a new record.
            var page = SessionManager.Instance.Configuration.GetPageByName(item.PageName);

            if (page.Type == PageType.Card || page.Type == PageType.OfflineCard)
            {
                if (page.MainMenuAction == MainMenuAction.Open)
                    _ActionListener.CreatePageActionStarter().OpenCard(page);
                else
                    _ActionListener.CreatePageActionStarter().Create(null, page);

            }
            else if (page.IsReportPage)
            {
                if (_ActionListener.OnReportsSelecting(page))
                    return;

                _ActionListener.CreatePageActionStarter().OpenReportList(page);
            }
            else if (page.Type == PageType.Report)
            {
                if (_ActionListener.OnReportSelecting(page))
                    return;

                _ActionListener.CreatePageActionStarter().OpenReportCard(page);
            }
            else
            {
                if (_ActionListener.OnMainPageSelecting(page))
                    return;

                _ActionListener.CreatePageActionStarter().OpenList(page, isListRefreshNeeded);
            }
        }

        private void OnFavoriteAdded(FavoriteItem favorite)
        {
            var favoritesGroup = CreateFavoriteGroup();
            var page = SessionManager.Instance.Configuration.GetPageByName(favorite.PageName);
            var item = new HomeItem(favorite.PageName, favorite.Name, SessionManager.Instance.FileHelper.GetPageImagePath(page), favorite.Id);
            favoritesGroup.Add(item);

            var idx = 0;
            foreach (var f in SessionManager.Instance.FavoritesManager.GetAll(ConnectionStateManager.Inst.PageOfflineType))
            {
                if (f == favorite)
                {
                    // idx is the position of the new favourite in the name-sorted list of the
                    // current mode, so the view puts it in sorted order. Matching uses reference
                    // equality with the instance the manager raised.
                    _View.AddItem(favoritesGroup, 0, idx);
                }
                idx++;
            }

            RefreshGroups(true);
        }

        private void OnFavoriteRemoved(FavoriteItem favorite)
        {
            RemoveFavorite(favorite);
        }

        private void RemoveFavorite(FavoriteItem favorite)
        {
            var favoritesGroup = CreateFavoriteGroup();
            // Only the name is given to the item to remove; the view has to find the row by that
            // name.
            var item = new HomeItem(favorite.Name);
            favoritesGroup.Add(item);

            _View.RemoveItem(favoritesGroup);

            RefreshGroups(true);
        }

        private static HomeGroupItem CreateFavoriteGroup()
        {
            return new HomeGroupItem {Title = Strings.MAIN_CATEGORY_FAVORITES};
        }

        public void OnGoOfflineOrOnline(bool checkForSyncNeeded)
        {
            // A mode switch counts as a fresh start, so the sync prompt is no longer blocked by a
            // restored state.
            _IsRestored = false;
            RefreshGroups(false);

            if (checkForSyncNeeded)
                CheckSynchronizationNeeded(goOnline: true, loaded: _Loaded);
        }

        private void OnLoaded()
        {
            if (_Loaded)
                return;

            // The scanner is initialised even for a restored screen; the demo notice and sync
            // check are not.
            BarcodeHelper.InitializeScanner();

            if (_IsRestored)
            {
                _Loaded = true;
                return;
            }

            var demoAttentionAccepted = SessionManager.Instance.SettingsByLogin.LoadSettingBool("DemoAttentionAccepted");

            // Copies _Loaded before it is set to true further down, so the delayed check sees the
            // earlier value, which is always false here because of the guard above.
            var loaded = _Loaded;
            // The sync check is queued with BeginInvoke instead of running inline, so it runs
            // after this load handler has finished.
            System.Action afterDemoAttention = () => MNPlatform.Inst.BeginInvoke(() => CheckSynchronizationNeeded(goOnline: false, loaded: loaded));
            if (IsConnectedToDemoServer() && !demoAttentionAccepted
                && !_IsRestored && MNPlatform.Inst.PlatformBehavior.ShowInformationAutomatically)
                ShowInformation(afterDemoAttention);
            else
                afterDemoAttention();
            _Loaded = true;
        }

        private void CheckSynchronizationNeeded(bool loaded, bool goOnline)
        {
            // The check is skipped when offline or restored. It is also skipped when loaded is
            // true without a switch to online, so the prompt shows at most once on load.
            if (ConnectionStateManager.Inst.IsOffline || _IsRestored || (!goOnline && loaded))
                return;
            if (!SessionManager.Instance.DatabaseManager.ArePendingOfflineChanges())
                return;
            var showSyncIfThereAreOfflineChanges = DontAskOrRememberHelper.LoadSetting(DontAskOrRememberHelper.Id.ShowSyncIfThereAreOfflineChanges);
            if (showSyncIfThereAreOfflineChanges == AnswerStored.NO)
                return;
            // With no stored answer, the user is asked; the answer is saved only when "remember"
            // is ticked. A stored yes opens sync without asking.
            if (showSyncIfThereAreOfflineChanges == AnswerStored.NONE)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithCheckbox(Strings.WARNING_TITLE, 
                    Strings.SHOW_SYNC_FORM_IF_THERE_IS_OFFLINE_CHANGES, Strings.QUESTION_DIALOG_REMEMBER, 
                    false, (ok, isChecked) =>
                    {
                        if (isChecked)
                            DontAskOrRememberHelper.SaveSetting(DontAskOrRememberHelper.Id.ShowSyncIfThereAreOfflineChanges, ok);
                        if (ok)
                            _ActionListener.OnShowSynchronization();
                    });
            }
            else
                _ActionListener.OnShowSynchronization();
        }

        #endregion Public API

        #region Menu

        public override System.Collections.Generic.List<MNMenuItem> GetMainMenuItems()
        {
            return GetCommonMenuItems();
        }


        public override void OnMainMenuItemClicked(string id)
        {
            if (id == "MENU_SHORTCUT")
                ShowShortcut(ShortcutPageType.Global);
            else
                _ActionListener.OnMainMenuItemClicked(id);
        }

        #endregion

        #region Private Methods

        private void OnGroupViewOpenedClosed(bool opened, HomeGroupItem groupItem)
        {
            // Touch platforms (Android, iOS) put focus on the header and record whether the group
            // is open; other platforms pass the open or closed state to the dialog handler.
            _View.SelectGroupHeader(groupItem);
            if (GroupItemSelectable)
            {
                _FocusedGroupIndex = _Groups.IndexOf(groupItem);
                _Groups[_FocusedGroupIndex].IsExpanded = opened;
                _FocusedRowIndex = -1;
                if (IsShortcutEnabled)
                    _View.SetRowFocus(_FocusedGroupIndex, _FocusedRowIndex);
            }
            if (!GroupItemSelectable)
                MNPlatform.Inst.ModalDialogHandler.ShowHideGroupView(opened);
        }

        #endregion

        #region Overriders

        public override string GetPageImagePath()
        {
            return null;
        }
        #endregion

        public override bool OnKeyDown(int key)
        {
            if (!IsShortcutEnabled)
                return false;

            GlobalShortcut? gs = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
            if (gs != null)
            {
                if (gs == GlobalShortcut.Up || gs == GlobalShortcut.Down)
                {
                    // On these platforms the controller tracks row focus itself; elsewhere the
                    // view moves focus.
                    if (MNPlatform.Inst.PlatformType == MNPlatformType.Win8 || MNPlatform.Inst.PlatformType == MNPlatformType.UWP || MNPlatform.Inst.PlatformType == MNPlatformType.Android)
                        MoveRowFocus(gs == GlobalShortcut.Up);
                    else
                        _View.MoveFocus(gs == GlobalShortcut.Up);
                    return true;
                }
            }
            return false;
        }

        public override bool OnKeyUp(int key)
        {
            if (!IsShortcutEnabled && !IsCloseWindowOnEnterEscEnabled)
                return false;
            GlobalShortcut? gs = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
            if (gs != null)
            {
                if (gs == GlobalShortcut.Cancel)
                {
                    _ActionListener.OnCloseClicked();
                    return true;
                }
                else if (IsShortcutEnabled)
                {
                    if (gs == GlobalShortcut.Enter)
                    {
                        HomeItem item = _View.SelectedItem;
                        // On the platform type with the default enum value, the view chooses the
                        // item itself rather than using SelectedItem.
                        if (MNPlatform.Inst.PlatformType == default(MNPlatformType))
                            item = _View.SelectItem();
                        // With row -1 (a header), Enter toggles that group open or closed instead
                        // of opening an item.
                        if (GroupItemSelectable && _FocusedRowIndex == -1)
                            OnGroupViewOpenedClosed(!_Groups[_FocusedGroupIndex].IsExpanded, _Groups[_FocusedGroupIndex]);
                        else if (item != null)
                            OnItemClicked(item);
                        return true;
                    }
                }
            }
            return false;
        }

        protected override void OnCloseClicked()
        {
            _ActionListener.OnCloseClicked();
        }

        private void SetIndexOnClickedItem(HomeItem homeItemClicked)
        {
            for (int i = 0; i < _Groups.Count; i++)
            {
                HomeGroupItem groupItem = _Groups[i];
                for (int j = 0; j < groupItem.Count; j++)
                {
                    HomeItem item = groupItem[j];
                    if (item == homeItemClicked)
                    {
                        _FocusedGroupIndex = i;
                        _FocusedRowIndex = j;
                        return;
                    }
                }
            }
        }

        private bool GroupItemSelectable
        {
            get { return MNPlatform.Inst.PlatformType == MNPlatformType.Android || MNPlatform.Inst.PlatformType == MNPlatformType.iOS;  }
        }

        public void MoveRowFocus(bool up)
        {
            // An empty group counts as its last row. lastGroup is also true when there is just one
            // group.
            var lastRow = (_FocusedRowIndex == _Groups[_FocusedGroupIndex].Count - 1) || _Groups[_FocusedGroupIndex].Count == 0;
            var lastGroup = (_FocusedGroupIndex == _Groups.Count - 1) || _Groups.Count - 1 == 0;
            // The header (-1) counts as the first row, so moving up from it goes to the previous
            // group.
            var firstRow = _FocusedRowIndex == 0 || _FocusedRowIndex == -1;
            var firstGroup = _FocusedGroupIndex == 0;

            // Without header focus, focus never lands on -1; up at 0,0 stays at 0,0, and down past
            // the last row of the last group does nothing.
            if (!GroupItemSelectable)
            {
                if (up)
                {
                    if (firstRow)
                    {
                        if (firstGroup)
                        {
                            _FocusedGroupIndex = 0;
                            _FocusedRowIndex = 0;
                        }
                        else
                        {
                            _FocusedGroupIndex--;
                            _FocusedRowIndex = _Groups[_FocusedGroupIndex].Count - 1;
                        }
                    }
                    else
                        _FocusedRowIndex -= 1;
                }
                else
                {
                    if (lastRow)
                    {
                        if (!lastGroup)
                        {
                            _FocusedRowIndex = 0;
                            _FocusedGroupIndex += 1;
                        }
                    }
                    else
                        _FocusedRowIndex += 1;
                }
            }
            else
            {
                if (up)
                {
                    if (firstRow)
                    {
                        if (firstGroup)
                        {
                            _FocusedGroupIndex = 0;
                            if (_Groups[0].IsExpanded && _FocusedRowIndex > 0)
                                _FocusedRowIndex = 0;
                            else
                                _FocusedRowIndex = -1;
                        }
                        else
                        {
                            // Going up from a header moves to the previous group: its last row if
                            // it is expanded, otherwise its header. Going up from row 0 moves to
                            // this group's own header.
                            if (_FocusedRowIndex == -1)
                                _FocusedGroupIndex -= 1;

                            if (_Groups[_FocusedGroupIndex].IsExpanded && _FocusedRowIndex != 0)
                                _FocusedRowIndex = _Groups[_FocusedGroupIndex].Count - 1;
                            else
                                _FocusedRowIndex = -1;
                        }
                    }
                    else
                        _FocusedRowIndex -= 1;
                }
                else
                {
                    // A collapsed group is passed over as a whole, so down goes to the next
                    // group's header.
                    if (lastRow || !_Groups[_FocusedGroupIndex].IsExpanded)
                    {
                        if (!lastGroup)
                        {
                            _FocusedGroupIndex += 1;
                            _FocusedRowIndex = -1;
                        }
                    }
                    else
                        _FocusedRowIndex += 1;
                }
            }
            _View.SetRowFocus(_FocusedGroupIndex, _FocusedRowIndex);
        }

        public override void SetPageFocus()
        {
            base.SetPageFocus();
            if (IsShortcutEnabled)
            {
                if (GroupItemSelectable)
                {
                    // A collapsed group's rows cannot keep focus, so focus returns to its header.
                    if (!_Groups[_FocusedGroupIndex].IsExpanded)
                        _FocusedRowIndex = -1;
                }
                _View.SetRowFocus(_FocusedGroupIndex, _FocusedRowIndex);
            }
        }

        public override void RemovePageFocus()
        {
            base.RemovePageFocus();
            _View.RemoveRowFocus();
        }

        #region State

        public HomeState GetState()
        {
            return new HomeState
            {
                FocusedRowIndex = _FocusedRowIndex
            };
        }

        #endregion State

        public override void Destroy()
        {
            base.Destroy();

            _View = null;
            _ActionListener = null;
            _ParentView = null;
            
            // Unhooks the handlers from the session's FavoritesManager; otherwise it would keep
            // this controller alive and call into a nulled view.
            SessionManager.Instance.FavoritesManager.RemoveFavoriteAddedListener(OnFavoriteAdded);
            SessionManager.Instance.FavoritesManager.RemoveFavoriteRemovedListener(OnFavoriteRemoved);
            
            if (BarcodeManager.IsInitialized)
                BarcodeManager.Deinitialize();
        }
    }
}
