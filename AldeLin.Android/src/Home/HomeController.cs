using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Barcode;
using AldeLin.Favorite;
using AldeLin.List;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model.Configuration;
using AldeLin.Pages;
using AldeLin.Resources.Strings;
using AldeLin.Shortcut;
using AldeLin.State;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.Home
{
    /// <summary>
    /// Start screen controller: builds the category, "all pages" and favourites groups, opens the
    /// clicked page or favourite, and shows the row focus that the focus manager keeps as a group
    /// index plus an item index, where no item index means the group header.
    /// </summary>
    public class HomeController : PageControllerBase
    {
        #region Private members

        IHomeView _View;
        IHomeActionListener _ActionListener;
        bool _IsRestored = false;
        bool _Loaded = false;

        /// <summary>
        /// Null only before the first ShowGroups; the constructor always sets it, so later code
        /// indexes it without a null check.
        /// </summary>
        private System.Collections.Generic.List<HomeGroupItem> _Groups = null; // Is null if not yet set
        private System.Collections.Generic.List<HomeGroupItemRow> _Rows = new System.Collections.Generic.List<HomeGroupItemRow>();

        /// <summary>
        /// The rows write their changed properties here; emptied before a change, shown after it.
        /// </summary>
        private readonly Dictionary<HomeRowId, List<HomeGroupItemRowProperty>> _GroupRowChanges = new Dictionary<HomeRowId, List<HomeGroupItemRowProperty>>();
        private readonly Dictionary<HomeRowId, List<HomeItemRowProperty>> _RowChanges = new Dictionary<HomeRowId, List<HomeItemRowProperty>>();

        /// <summary>
        /// Unread counts of the main lists by page name; online pages show theirs only while
        /// background synchronization keeps them current.
        /// </summary>
        private readonly Dictionary<string, int> _UnreadCounts = new Dictionary<string, int>();
        private bool _ShowUnreadCountsForOnlinePages;

        #endregion

        #region Public API

        public HomeController(IHomeView view, IHomeActionListener actionListener, HomePageInfo homePageInfo,
            HomeFocusInfo focusInfo, FocusManager focusManager)
            : base(view, true, 0, focusManager, actionListener)
        {
            Init(view, actionListener, homePageInfo.IsRestored);
            _ShowUnreadCountsForOnlinePages = BackgroundSynchronizerHelper.IsBackgroundSyncTurnedOn;

            // Shows the groups straight away, so _Groups is set before the view can raise any
            // click or focus event.
            ShowGroups(homePageInfo.Groups);
            UpdateFocus(focusInfo);
            // the favourites group follows what is added or removed from the start, as after each rebuild
            InitFavoritesManagerEvents();
        }

        private void Init(IHomeView view, IHomeActionListener actionListener, bool isRestored)
        {
            _View = view;
            _ActionListener = actionListener;
            _IsRestored = isRestored;
            _View.Init(OnItemClicked, OnGroupViewOpenedClosed, OnLoaded, ThemeManager.Instance.HomePageStyle);

            StartTitlebarChangeTracking();
            _TitlebarDescriptor.SetTitle(GetSingleLineTitle(), null);
            DisplayTitlebarChanges();
        }

        /// <summary>
        /// Rebuilds the groups of the main screen for the current connection mode.
        /// </summary>
        /// <remarks>Must be called from within the GUI thread</remarks>
        private void RefreshGroups(bool isForShortcuts)
        {
            var groups = CollectGroups(SessionManager.Instance.Configuration, ConnectionStateManager.Inst.CurrentConnectionMode,
                SessionManager.Instance.SettingsByLogin.LoadSettingBool("SettingRFIDEnabled"));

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

            ShowGroups(groups);

            // After a favourite is added or removed, the focus manager moves the focus itself.
            if (isForShortcuts)
                _FocusManager.HandleHomeFavoritesChanged();
            else
                _FocusManager.HandleHomeGoOnlineOfflineFinished();

            // Removes the handlers before adding them again, so repeated refreshes register each
            // handler once.
            InitFavoritesManagerEvents();
        }

        private void ShowGroups(System.Collections.Generic.List<HomeGroupItem> groups)
        {
            _Groups = groups;
            _Rows = groups.Select(g => new HomeGroupItemRow(g, _GroupRowChanges, _RowChanges)).ToList();
            foreach (var row in _Rows.SelectMany(g => g))
                SetUnreadCount(row);
            _View.SetItems(_Rows);
        }

        /// <summary>
        /// The groups of the main screen: favourites (only when there are any) first, then the
        /// categories in the order their first page appears, then the "all" group last. RFID
        /// pages are left out while RFID is switched off. A single group shows its entries without
        /// a header.
        /// </summary>
        public static System.Collections.Generic.List<HomeGroupItem> CollectGroups(Configuration configuration,
            CurrentConnectionMode currentConnectionMode, bool isRFIDEnabled)
        {
            // Group order in the result: favourites (only when there are any) first, then
            // categories in the order their first page appears, then the "all" group last.
            var groups = new System.Collections.Generic.List<HomeGroupItem>();
            var groupsByName = new Dictionary<string, HomeGroupItem>();

            var allPagesGroup = new HomeGroupItem {Title = Strings.MAIN_CATEGORY_ALL};

            foreach (var page in configuration.GetMainPages(currentConnectionMode))
            {
                if (page.IsRFIDPage && !isRFIDEnabled)
                    continue;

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

                foreach (var f in SessionManager.Instance.FavoritesManager.GetAll(ConnectionStateManager.Inst.PageOfflineType, configuration))
                {
                    var page = configuration.GetPageByName(f.PageName);
                    var item = new HomeItem(f.PageName, f.Name, SessionManager.Instance.FileHelper.GetPageImagePath(page), f.Id);
                    favoritesGroup.Add(item);
                }

                // An empty favourites group is left out, so index 0 is then the first category.
                if (favoritesGroup.Count > 0)
                    groups.Insert(0, favoritesGroup);
            }

            for (int i = 0; i < groups.Count; i++)
            {
                groups[i].RowId = new HomeRowId(i, null);
                groups[i].IsVisible = true;
            }
            if (groups.Count == 1)
            {
                groups[0].IsHiddenOnPurpose = true;
                groups[0].IsExpanded = true;
            }
            return groups;
        }

        /// <summary>
        /// Every row of the page, header first then its entries, numbered in the order shown; the
        /// focus manager moves the row focus along these numbers.
        /// </summary>
        public override PageInfo GetPageInfo(int index)
        {
            var rowIds = new Dictionary<int, HomeRowId>();
            foreach (var group in _Groups)
            {
                rowIds[rowIds.Count] = group.RowId;
                for (int i = 0; i < group.Count; i++)
                    rowIds[rowIds.Count] = new HomeRowId(group.RowId.GroupId, i);
            }
            return new HomePageInfo(GroupItemSelectable, _Groups, _IsRestored, false) { RowIds = rowIds };
        }

        public void InitFavoritesManagerEvents()
        {
            SessionManager.Instance.FavoritesManager.RemoveFavoriteAddedListener(OnFavoriteAdded);
            SessionManager.Instance.FavoritesManager.RemoveFavoriteRemovedListener(OnFavoriteRemoved);

            SessionManager.Instance.FavoritesManager.AddFavoriteAddedListener(OnFavoriteAdded);
            SessionManager.Instance.FavoritesManager.AddFavoriteRemovedListener(OnFavoriteRemoved);
        }

        public override string GetSingleLineTitle()
        {
            if (MNPlatform.Inst.PlatformBehavior.FullMenuOnPage)
                return SessionManager.Instance.LoginConfiguration.Company;
            
            return Strings.HOME_TITLE;
        }

        public override TitlebarDescriptor GetTitle()
        {
            return _TitlebarDescriptor;
        }

        /// <summary>
        /// isListRefreshNeeded is passed only to OpenList; every other target ignores it.
        /// </summary>
        private void OnItemClicked(HomeItemRow row, bool isListRefreshNeeded)
        {
            // Records the clicked position first, so focus goes back to this row when the screen
            // returns.
            _FocusManager.HandleHomeItemClicked(row.RowId.GroupId, row.RowId.ItemIndex.Value);

            StartRowChangeTracking();
            foreach (var itemRow in _Rows.SelectMany(g => g))
                itemRow.Selected = itemRow == row;
            ShowRowChanges(null, null);

            var item = row.HomeItem;
            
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
            else if (page.IsRFIDPage)
            {
                if (_ActionListener.OnMainPageSelecting(page))
                    return;

                _ActionListener.CreatePageActionStarter().OpenRFIDList(page);
            }
            else
            {
                if (_ActionListener.OnMainPageSelecting(page))
                    return;

                _ActionListener.CreatePageActionStarter().OpenList(page, isListRefreshNeeded);
            }
        }

        /// <summary>
        /// The favourites group is built again with the new favourite in it.
        /// </summary>
        private void OnFavoriteAdded(FavoriteItem favorite)
        {
            RefreshGroups(true);
        }

        private void OnFavoriteRemoved(FavoriteItem favorite)
        {
            RemoveFavorite(favorite);
        }

        private void RemoveFavorite(FavoriteItem favorite)
        {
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
            BarcodeHelper.InitializeScanner((text, finished) => MNPlatform.Inst.MessageBoxHelper.ShowWarning(text, finished),
                (ex, finished) => ErrorHelper.ShowError(ex, finished), () => { });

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
            if (showSyncIfThereAreOfflineChanges == AnswerStored.NOT_SET)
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
                ShowShortcut(ShortcutPageType.Global, null);
            else
                _ActionListener.OnMainMenuItemClicked(id);
        }

        #endregion

        #region Private Methods

        private void OnGroupViewOpenedClosed(bool opened, HomeGroupItemRow groupRow)
        {
            // Touch platforms (Android, iOS) put focus on the header and record whether the group
            // is open; other platforms pass the open or closed state to the dialog handler.
            if (GroupItemSelectable && groupRow != null)
            {
                StartRowChangeTracking();
                groupRow.IsExpanded = opened;
                ShowRowChanges(HomeGroupItemRowAction.Expand, null);
                _FocusManager.HandleHomeGroupOpenedClosed(groupRow.RowId.GroupId);
            }
            if (!GroupItemSelectable)
                MNPlatform.Inst.ModalDialogHandler.ShowHideGroupView(opened);
        }

        #endregion

        #region Rows

        private void StartRowChangeTracking()
        {
            _GroupRowChanges.Clear();
            _RowChanges.Clear();
        }

        private void ShowRowChanges(HomeGroupItemRowAction? groupAction, HomeItemRowAction? itemAction)
        {
            if (_View == null || (_GroupRowChanges.Count == 0 && _RowChanges.Count == 0))
                return;
            _View.ShowRowChanges(groupAction, _GroupRowChanges, itemAction, _RowChanges);
        }

        /// <summary>
        /// Shows the row focus the focus manager keeps (a group header or one of its entries).
        /// </summary>
        public void UpdateFocus(HomeFocusInfo focusInfo)
        {
            StartRowChangeTracking();
            bool hasFocus = focusInfo != null && focusInfo.HasPageFocus && ShortcutHelper.IsShortcutEnabled;
            foreach (var groupRow in _Rows)
            {
                groupRow.IsFocused = hasFocus && focusInfo.RowFocusGroupIndex == groupRow.RowId.GroupId && focusInfo.RowFocusItemIndex == null;
                foreach (var itemRow in groupRow)
                    itemRow.IsRowFocused = hasFocus && focusInfo.RowFocusGroupIndex == itemRow.RowId.GroupId
                        && focusInfo.RowFocusItemIndex == itemRow.RowId.ItemIndex;
            }
            ShowRowChanges(HomeGroupItemRowAction.SetRowFocus, HomeItemRowAction.SetRowFocus);
            if (focusInfo != null)
                ShowHidePageFocus(focusInfo);
        }

        public override void HandleFocusChange(FocusChangeInfo info)
        {
            base.HandleFocusChange(info);
            if (info.RowFocusChangeInfos.Count > 0)
                UpdateFocus(_FocusManager.GetHomeFocusInfo());
        }

        #endregion

        #region Unread counts

        private void SetUnreadCount(HomeItemRow row)
        {
            if (row.FavoriteId != null || row.PageName == null)
                return;
            int count;
            row.UnreadCount = _UnreadCounts.TryGetValue(row.PageName, out count) ? count : (int?)null;
            var page = SessionManager.Instance.Configuration.GetPageByName(row.PageName);
            row.IsUnreadCountVisible = page != null && (page.IsOffline || _ShowUnreadCountsForOnlinePages);
        }

        public void UpdateUnreadCount(Page listPage, int unreadCount)
        {
            _UnreadCounts[listPage.Name] = unreadCount;
            StartRowChangeTracking();
            foreach (var row in _Rows.SelectMany(g => g).Where(r => r.PageName == listPage.Name))
                SetUnreadCount(row);
            ShowRowChanges(null, HomeItemRowAction.SetUnreadCount);
        }

        public void UpdateUnreadCount(Dictionary<Page, UnreadCountResult> unreadCountResultsByPage)
        {
            if (unreadCountResultsByPage == null)
                return;
            foreach (var pair in unreadCountResultsByPage.Where(p => p.Value.UnreadCount.HasValue))
                UpdateUnreadCount(pair.Key, pair.Value.UnreadCount.Value);
        }

        /// <summary>
        /// The counts of online lists stay current only with background synchronization, so they
        /// are shown only while it runs.
        /// </summary>
        public void ShowHideUnreadCountsForOnlinePages(bool show)
        {
            _ShowUnreadCountsForOnlinePages = show;
            StartRowChangeTracking();
            foreach (var row in _Rows.SelectMany(g => g))
                SetUnreadCount(row);
            ShowRowChanges(null, HomeItemRowAction.SetUnreadCount);
        }

        public void ShowHeaderControls(bool show)
        {
            StartTitlebarChangeTracking();
            _TitlebarDescriptor.AreButtonsShown = show;
            DisplayTitlebarChanges();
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
            if (!ShortcutHelper.IsShortcutEnabled)
                return false;

            GlobalShortcut? gs = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
            if (gs != null)
            {
                if (gs == GlobalShortcut.Up || gs == GlobalShortcut.Down)
                {
                    // The focus manager moves the row focus and reports the change back.
                    _FocusManager.HandleHomeRowFocusMove(gs == GlobalShortcut.Up);
                    return true;
                }
            }
            return false;
        }

        public override bool OnKeyUp(int key)
        {
            if (!ShortcutHelper.IsShortcutEnabled && !ShortcutHelper.IsCloseWindowOnEnterEscEnabled)
                return false;
            GlobalShortcut? gs = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
            if (gs != null)
            {
                if (gs == GlobalShortcut.Cancel)
                {
                    _ActionListener.OnCloseClicked();
                    return true;
                }
                else if (ShortcutHelper.IsShortcutEnabled)
                {
                    if (gs == GlobalShortcut.Ok)
                    {
                        int? groupIndex = _FocusManager.GetHomeGroupRowFocusedIndex();
                        int? itemIndex = _FocusManager.GetHomeItemRowFocusedIndex();
                        if (groupIndex == null)
                            return true;
                        // On a header, Enter toggles that group open or closed instead of opening
                        // an item.
                        var groupRow = _Rows[groupIndex.Value];
                        if (itemIndex == null)
                        {
                            if (GroupItemSelectable)
                                OnGroupViewOpenedClosed(!groupRow.IsExpanded, groupRow);
                        }
                        else
                            OnItemClicked(groupRow[itemIndex.Value], true);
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

        private bool GroupItemSelectable
        {
            get { return MNPlatform.Inst.PlatformBehavior.IsHomeGroupItemSelectable; }
        }

        #region State

        public HomeState GetState()
        {
            // The row focus is kept by the focus manager, which stores it with the pages.
            return new HomeState();
        }

        #endregion State

        public override void Destroy()
        {
            base.Destroy();

            _View = null;
            _ActionListener = null;
            
            // Unhooks the handlers from the session's FavoritesManager; otherwise it would keep
            // this controller alive and call into a nulled view.
            SessionManager.Instance.FavoritesManager.RemoveFavoriteAddedListener(OnFavoriteAdded);
            SessionManager.Instance.FavoritesManager.RemoveFavoriteRemovedListener(OnFavoriteRemoved);
            
            if (BarcodeManager.IsInitialized)
                BarcodeManager.Deinitialize();
        }
    }
}
