using AldeLin.Barcode;
using AldeLin.Card;
using static AldeLin.Card.CardItemModifyHelper;
using AldeLin.Card.FieldValues;
using AldeLin.List.Filter;
using AldeLin.ListAndCard;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Map;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.Shortcut;
using AldeLin.Style;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.List
{
    public partial class ListController : ListAndCardControllerBase, ICardItemEditedListener, IPageActionProcessingEvents, IEditorContoller
    {
        #region PageActionController
        public override PageInfo GetPageInfo(int index)
        {
            // Maps the row index to its quick action result. In lookup mode only the first
            // selected row is kept, so a lookup reports at most one selection. With neither
            // multi-select nor lookup mode the map stays empty.
            Dictionary<int, QuickActionResult> dic = new Dictionary<int, QuickActionResult>();
            for (int i = 0; i < _Rows.Count; i++)
            {
                ListItemRow row = _Rows[i];
                if (_MultiSelectMode || _Selectable)
                {
                    if (row.Selected)
                    {
                        dic[i] = row.QuickActionResult;
                        if (_Selectable)
                        {
                            break;
                        }
                    }
                }
            }
            // The filter is cloned so that the page info does not share its filter object with
            // this controller.
            ListPageInfo toReturn = new ListPageInfo(
               new ListPageInfoConstructorParam(index, Page, TagName, _Items, _Filter.Clone(), _BarcodeableFields, _FieldToBarcode, _QuickFilterSettings)
               {
                   BeforeBarcodingInfo = _BeforeBarcodingInfo,
                   CreationFilters = GetCreationFilters(),
                   HierarchyItem = _ParentHierarchyItem,
                   IsDefaultDrillDown = OpenedByDefaultDrillDown,
                   HasFavoriteMenu = _HasFavoriteMenu,
                   FavoriteId = this.FavoriteId,
                   ParentFieldCaption = _ParentFieldCaption,
                   SelectionInfo = new ListSelectionInfo()
                   {
                       MultiSelectMode = _MultiSelectMode,
                       SelectedListItemInfos = dic
                   },
                   IsLookup = _Selectable,
                   IsMapMode = _IsMapMode,
                   MapPoints = _MapPoints,
                   ItemsIdsWithDisplayedGeocodingWarning = _ItemsIdsWithDisplayedGeocodingWarning,
                   IsExisting = true,
                   UnreadCount = _UnreadCount
               }
           );
            // The visibility flag is copied into the result so that the page can be rebuilt in the
            // same shown or hidden state.
            toReturn.ShowHide(IsVisible);
            return toReturn;
        }

        protected override void OnCloseClicked()
        {
            Close();
        }
        #endregion

        #region IListController

        public void Refresh()
        {
            Refresh(ListRefreshType.Refresh);
        }

        public bool IsRefreshed
        {
            get
            {
                // Items are null until the first successful refresh has delivered them; Update
                // always sets a list, which may be empty.
                return _Items != null;
            }
        }

        #endregion

        #region MN25 New Methods
        /// <summary>
        /// Clear the last saved(filters.xml) but not reseted, modified filters
        /// (This is called when press the F4 + ctrl button)
        /// </summary>
        protected override void ClearFilters()
        {
            SessionManager.Instance.SavedFiltersManager.Clear(Page.Name, _FilterHierarchyItem, _OnRelatedPage, GetFavoriteName());
        }

        public override string TagName
        {
            get
            {
                // A favorite list uses a tag name derived from its favorite id, so the tag name
                // from the page info is used only for non-favorite lists.
                if (FavoriteId != null)
                {
                    return TagNameHelper.GetListTagNameByFavoriteId(FavoriteId);
                }
                else
                {
                    return _TagName;
                }
            }
        }

        /// <summary>
        /// Replaces this controller object's data with the passed object's.
        /// this method is called after the refresh was successful
        /// </summary>
        /// <param name="listPageInfo">the object with the new(refreshed) data values</param>
        /// <param name="parentCard">the card where this controller was opened</param>
        public void Replace(ListPageInfo listPageInfo, Card.Card parentCard, Pages.ListFocusInfo focusInfo, IList<MNMenuItem> parentActionToolbarItems)
        {
            Page = listPageInfo.Page;
            _Items = listPageInfo.ListItems;
            _TagName = listPageInfo.TagName;
            _ParentCard = parentCard;
            _ParentHierarchyItem = listPageInfo.HierarchyItem;
            _FilterHierarchyItem = listPageInfo.HierarchyItem;
            _Filter = listPageInfo.Filter;
            IsVisible = listPageInfo.IsVisible;
            OpenedByDefaultDrillDown = listPageInfo.IsDefaultDrillDown;
            _ReadOnly = listPageInfo.ReadOnly;
            _IsAllSelected = false;
            _ShowRowIconType = ShowIconType.Hide;
            InitPageParameters();
            InitOwnFilter();
            _QuickFilterSettings = listPageInfo.QuickFilterSettings ?? CreateDefaultQuickFilterSettings(Page);
            int quickActionNumberInARow;
            // The number of quick actions per row comes from the quick filter settings, and the
            // view re-initialisation below needs it, so this call must come first.
            _RFIDVisibilityMenuItems = InitRFIDUIValues(_QuickFilterSettings, out quickActionNumberInARow);
            LoadPageStyle(Page.StyleId);
            _View.ReInit(_ReadOnly, _CacheableImageField != null, _Selectable, Page.IsRFIDPage, quickActionNumberInARow,
                            _RFIDVisibilityMenuItems, (ListPageStyle)_PageStyle, Page.TextFormats.ListItemGridTexts);
            _LookupSelectionInfo = new LookupSelectionInfo();
            // Multi-select mode is always turned off here, and the view receives
            // MultiSelectModeOff before the new rows are shown.
            _MultiSelectMode = false; // every time this method is called from list [F3] is clicked
            // The rows and the view are emptied before UpdateList runs with reINit, so that no row
            // from the previous page survives into the new one.
            _Rows.Clear();
            UpdateRowsOrMapPointsOnView(new ListItemRow[0], null); //clear page
            _UnreadCount = listPageInfo.UnreadCount;
            UpdateTitle();
            StartRowChangeTracking();
            _View.ShowRowChanges(ListItemRowAction.MultiSelectModeOff, _RowChanges);
            UpdateList(listPageInfo.ListItems, listPageInfo.MapPoints, reINit: true, listPageInfo.ItemsIdsWithDisplayedGeocodingWarning, listPageInfo.SelectionInfo?.SelectedListItemInfos, focusInfo);
            ShowNoItemLabel(listPageInfo.ListItems);
            _ParentActionToolbarItem = ListToolbarItemCollector.CreateParentActionToolbarItem(parentActionToolbarItems);
            // toolbarItesm already collected and filled self.ToolbarItems:
            CalculateFullScreenButtonVisibility();
            LoadLongerToolbarCaptionSetting();
            CollectAndDisplayToolbarItems();
            ShowHidePageFocus(focusInfo);
            ShowHideFullScreenButton(IsFullScreenButtonVisible);
        }

        /// <summary>
        /// list2: if->this is just a lookup | else->normal page
        /// </summary>
        private object GetModalOwner()
        {
            // Modal dialogs are owned by this controller only in lookup mode; for a normal page
            // the owner is null.
            if (!_Selectable)
            {
                return null;
            }
            return this;
        }

        /// <summary>
        /// List2: Introduce new system option to allow deeper scrolling in a list (SYSTEMOPTIONS-1997)
        /// every list page with more items than this option, should give a warning
        /// </summary>
        /// <param name="owner">the parent list of this lookup list</param>
        /// <param name="continueAction">called with true if the limit was reached (a warning was needed) | else with false</param>
        public void CheckListItemCountLimit(object owner, Action<bool> continueAction)
        {
            //me_051
            // a page without a display limit (DOWNLOADABLE_PAGES_NO_LIMIT) shows all its records
            if (_Items == null || Page.ListDisplayLimit == Constants.DOWNLOADABLE_PAGES_NO_LIMIT || _Items.Count < Page.ListDisplayLimit || Page.IsRFIDPage) { continueAction(false); return; } // no warning is needed

            // If the user chose not to see this again, the warning is skipped, but continueAction
            // still receives true because the limit was reached.
            bool doNotShow = DontAskOrRememberHelper.LoadSetting(DontAskOrRememberHelper.Id.WarningListMaxSizeReached) == AnswerStored.YES;
            if (doNotShow)
            {
                continueAction(true);
            }
            else
            {
                Action<bool> actionWarningReached = (bool isChecked) =>
                {
                    // The checkbox answer is saved before continuing, so later calls take the
                    // branch that skips the warning.
                    if (isChecked)
                    {
                        DontAskOrRememberHelper.SaveSetting(DontAskOrRememberHelper.Id.WarningListMaxSizeReached, true);
                    }
                    continueAction(true);
                };

                MNPlatform.Inst.MessageBoxHelper.ShowWarningWithCheckBox(string.Format(Strings.WARNING_LIST_MAX_SIZE_REACHED, Page.ListDisplayLimit),
                                                   Strings.ATTENTION_DO_NOT_SHOW_AGAIN,
                                                   actionWarningReached,
                                                   owner);
            }
        }

        #endregion

        #region Shortcut Handling
        // The physical key is translated to a ConfigKeyCode value. Then depending on the context (the page type we are on)
        // it is checked with the shortcut mapping if it is mapped to any action, if so the action is executed.
        // If the number input receving textbox has a focus, then the OS just skips to send the key to this controller.

        public override bool OnKeyDown(int key)
        {
            if (!ShortcutHelper.IsShortcutEnabled)
            {
                return false;
            }

            bool isHandled = false;

            GlobalShortcut? global = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
            if (global != null)
            {
                // Left and Right move the row focus only in full-screen mode. Both
                // are consumed even in map mode, so the key does not reach other handlers.
                if (_IsInFullScreenMode && (global == GlobalShortcut.Left
                    || global == GlobalShortcut.Right))
                {
                    if (!_IsMapMode)
                    {
                        _FocusManager.HandleListRowFocusMove(PageIndex, global == GlobalShortcut.Left);
                    }
                    isHandled = true;
                }
                else if (global == GlobalShortcut.Up || global == GlobalShortcut.Down)
                {
                    if (!_IsMapMode)
                    {
                        _FocusManager.HandleListRowFocusMove(PageIndex, global == GlobalShortcut.Up);
                    }
                    isHandled = true;
                }
            }
            return isHandled;
        }

        public override bool OnKeyUp(int key)
        {
            // Cancel has to work whenever any shortcut is enabled. The stricter IsShortcutEnabled
            // check for the other keys is applied only after the Cancel handling.
            if (!ShortcutHelper.IsAnyShortcutEnabled)
            {
                return false;
            }

            GlobalShortcut? global = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
            if (global != null)
            {
                if (global == GlobalShortcut.Cancel)
                {
                    // In multi-select mode Cancel first leaves multi-select through the toolbar
                    // item, and only if that item is present; otherwise it closes the lookup or
                    // the top dialog.
                    if (_MultiSelectMode)
                    {
                        var menuItemId = "MULTI_SELECT_CANCEL";
                        var menuItem = FindToolbarItem(_ToolBarItems, menuItemId);
                        if (menuItem != null)
                        {
                            OnToolBarClicked(menuItemId, _View.GetToolbarItemRect(menuItemId));
                            return true;
                        }
                    }
                    if (_ActionListener != null)
                    {
                        //this is a lookup, then cancel means Cancel action
                        Close();
                        return true;
                    }
                    else
                    {
                        return MNPlatform.Inst.ModalDialogHandler.CloseTopMostDialog(this, false);
                    }
                }

                if (!ShortcutHelper.IsShortcutEnabled)
                {
                    return false;
                }

                switch (global)
                {
                    case GlobalShortcut.Ok:
                        // Accept is consumed without doing anything when the list is empty, when
                        // no row has focus, or in map mode.
                        if (_Items.Count == 0 || !_FocusManager.GetListRowFocusedIndexA(PageIndex).HasValue)
                        {
                            return true;
                        }
                        if (_IsMapMode)
                        {
                            return true;
                        }
                        int? oldIndex = null;
                        // The previously selected lookup row is remembered so that a second Accept
                        // on the same row confirms the selection instead of only selecting it
                        // again.
                        if (_Selectable)
                        {
                            for (int i = 0; i < _Rows.Count; i++)
                            {
                                if (_Rows[i].Selected)
                                {
                                    oldIndex = i;
                                    break;
                                }
                            }
                        }
                        OnItemClicked(_FocusManager.GetListRowFocusedIndexA(PageIndex).Value, true);
                        if (_Selectable)
                        {
                            // This relies on OnItemClicked having set SelectedIndex in lookup
                            // mode; if it has not, .Value throws.
                            ShowSelection(_LookupSelectionInfo.SelectedIndex.Value);
                            // if onitemclicked will indirectly close this list page (parent card)
                            // and indirectly the lookup page too!
                            if (_LookupSelectionInfo.SelectedIndex.Value == oldIndex)
                            {
                                _ItemSelectedByFocus();
                            }
                            else
                            {
                                ShowSelection(_LookupSelectionInfo.SelectedIndex.Value);
                            }
                        }
                        return true;
                    //not a list shortcut, but it is list and this is barcodeable field's row
                    case GlobalShortcut.NextBarcodeField:
                        SetNextBarcodeField();
                        return true;
                    default:
                        if (ShortcutHelper.HandleLockShortcut(null, key))
                        {
                            return true;
                        }
                        return false;
                }
            }

            if (!ShortcutHelper.IsShortcutEnabled)
            {
                return false;
            }

            ListShortcut? action = SessionManager.Instance.ShortcutSettingsManager.GetList(key);
            if (action == null)
            {
                return false;
            }

            string menuId = null;
            switch (action)
            {
                case ListShortcut.Add:
                    //blockade add, if we are in map mode
                    if (_IsMapMode) return true;
                    menuId = "ADD";
                    break;
                case ListShortcut.Own:
                    menuId = "OWN";
                    break;
                case ListShortcut.Refresh:
                    menuId = "REFRESH";
                    break;
                case ListShortcut.Filter:
                    menuId = "FILTER";
                    break;
                case ListShortcut.Sort:
                    menuId = "SORTING";
                    break;
                case ListShortcut.QuickAction:
                    // Quick actions by shortcut are blocked in multi-select and map mode, and they
                    // need a focused row with at least one quick action menu item.
                    if (_MultiSelectMode || _IsMapMode)
                    {
                        return true;
                    }
                    int? focusedRowIndex = _FocusManager.GetListRowFocusedIndexA(PageIndex);
                    if (focusedRowIndex != null)
                    {
                        ListItemRow row = _Rows[focusedRowIndex.Value];
                        if (row.QuickActionMenuItems != null && row.QuickActionMenuItems.Count > 0)
                        {
                            OnQuickActionClicked(_View.GetQuickActionButtonRect(focusedRowIndex.Value), focusedRowIndex.Value);
                        }
                    }
                    return true;
                case ListShortcut.MultiSelectOnOff:
                    if (IsMultiSelectModeEnabled()) //SYSTEMOPTIONS-4071
                    {
                        ChangeMultiSelectModeWithRowsCheck();
                    }
                    return true;
                case ListShortcut.MultiSelectSelectAll:
                    menuId = "MULTI_SELECT_SELECT_ALL";
                    break;
                case ListShortcut.ShowHideFilter:
                    menuId = "SHOW_HIDE_FILTERS";
                    break;
                case ListShortcut.FullScreen:
                    // This depends on _ActionListener being set whenever the full-screen button is
                    // visible.
                    if (IsFullScreenButtonVisible)
                    {
                        _ActionListener.ChangePageFullScreenMode(TagName, null);
                    }
                    return true;
                default:
                    return false;
            }

            // need to be handled before ToolbarItems because
            // they do not need to exist on the toolbar to make the shortcut work
            if (HandleViewSettingMenuItemClick(menuId))
            {
                return true;
            }

            // must be in this order, because the top page can have the shortcut too
            var toolbarItem = FindToolbarItem(_ToolBarItems, menuId);
            if (toolbarItem != null)
            {
                OnToolBarClicked(menuId, _View.GetToolbarItemRect(menuId));
                return true;
            }
            return false;
        }
        #endregion

        #region Row Focus handling
        private void DisplayRowFocus(ListItemIdentifier listItemId)
        {
            if (listItemId == null)
            {
                return;
            }
            DisplayRowFocus(listItemId.Index, null);
        }

        private void RemoveRowFocus()
        {
            DisplayRowFocus(newIndex: null, oldIndex: null, handleChangeTracking: true);
        }

        private void DisplayRowFocus(ListItemIdentifier newListItemId, ListItemIdentifier oldListItemId)
        {
            DisplayRowFocus(newListItemId?.Index, oldListItemId?.Index);
        }

        private void DisplayRowFocus(int? newIndex, int? oldIndex)
        {
            DisplayRowFocus(newIndex, oldIndex, handleChangeTracking: true);
        }

        /// <summary>
        /// initially this method was created to focus a list row on the user's request 
        /// also the platform independent code should ensure that only the visible rows can be focused
        /// but for example when there are two identitical rows beside each other (this happens, when two lookups are called one after another for the same page)
        /// and we are also saving the items ids on the old openlistitem.xml file then list of the lookup will be displayed, but the wront row will be focused
        /// (there will be two identic focus rectangle around the two rows on the screen cya. dev.corrections)
        /// 
        /// then this method works so, that first it checks if there is row on the screen which has the row index specified in the parameters
        /// if so, then this row will be focused and the index of the row focused before will be saved, to be able to unfocus this row later
        /// </summary>
        /// <param name="newIndex"></param>
        /// <param name="oldIndex"></param>
        /// <param name="handleChangeTracking"></param>
        private void DisplayRowFocus(int? newIndex, int? oldIndex, bool handleChangeTracking)
        {
            if (_Rows.Count == 0)
            {
                return;
            }
            // Focusing a row that already has the focus is skipped, so no redundant change is sent
            // to the view.
            if (oldIndex != null && newIndex == oldIndex && _Rows[oldIndex.Value].IsFocused)
            {
                return;
            }
            IList<ListItemRow> visibleRows = GetVisibleRows();
            // A previously focused row that has scrolled out of view is unfocused before tracking
            // starts, so this change is not included in the view update.
            if (handleChangeTracking && oldIndex != null && !visibleRows.Contains(_Rows[oldIndex.Value]))
            {
                _Rows[oldIndex.Value].IsFocused = false;
            }
            if (handleChangeTracking && visibleRows.Count > 0)
            {
                StartRowChangeTracking();
            }
            if (oldIndex != null)
            {
                _Rows[oldIndex.Value].IsFocused = false;
            }


            //this means remove row selection
            if (newIndex == null)
            {
                foreach (ListItemRow row in _Rows)
                {
                    row.IsFocused = false;
                }
            }
            else
            {
                _Rows[newIndex.Value].IsFocused = true;
            }

            if (handleChangeTracking && visibleRows.Count > 0)
            {
                // A new index of -1 means all groups are opened, and the view receives
                // OpenAllGroups instead of a row update.
                _View.ShowRowChanges(newIndex == -1 ? ListItemRowAction.OpenAllGroups : ListItemRowAction.Update, _RowChanges);
            }
        }

        private SavedFilter GetSavedFilter()
        {
            // A lookup reads its filter under its own filter hierarchy item, while a normal page
            // uses its parent hierarchy item. Saving must use the same choice so that the load and
            // the save refer to the same entry.
            ChangeLogHierarchyItem filterHierarchyItem = _Selectable ? _FilterHierarchyItem : _ParentHierarchyItem;
            return SessionManager.Instance.LastUsedFilterOptionManager.GetDefault(
                Page.Name, filterHierarchyItem == null ? null : filterHierarchyItem.PageName,
                filterHierarchyItem == null ? null : filterHierarchyItem.FieldName, _OnRelatedPage, null);
        }

        private void SaveLastUsedFilterOptions()
        {
            if (MNPlatform.Inst.PlatformType == MNPlatformType.Portal)
            {
                /*The Load/Save of this filter info should happen on the client, because of this we send all info for last used filter 
                info management calls to the client like HierarchyItem, OnRelatedPage, etc.*/
                return;
            }

            ChangeLogHierarchyItem filterHierarchyItem = _Selectable ? _FilterHierarchyItem : _ParentHierarchyItem;
            SavedFilter savedFilter = GetSavedFilter();
            if (savedFilter == null)
            {
                SessionManager.Instance.LastUsedFilterOptionManager.Add(TagName, true, Page.Name, filterHierarchyItem,
                                                                   _Filter.ConfiguredCopies, _OnRelatedPage, null, ListViewType.List, _QuickFilterSettings.IsUnreadFilterOn);
            }
            else
            {
                // At most one own-filter criterion is kept: the stored one is removed and added
                // again only if the current filter has own filtering configured.
                ListFilterCriteria ownFilterCriteria = savedFilter.ConfiguredFilters.Where(cf => cf.IsOwn).FirstOrDefault();
                if (ownFilterCriteria != null)
                {
                    savedFilter.ConfiguredFilters.Remove(ownFilterCriteria);
                }
                if (_Filter.IsOwnInConfigured)
                {
                    savedFilter.ConfiguredFilters.Add(new ListFilterCriteria(_OwnFilterField, _OwnFilterValue,
                                                                                  FilterSearchType.Equal, ListFilterType.ConfiguredSingle, true));
                }
                foreach (ListFilterCriteria configuredCopy in _Filter.ConfiguredCopies)
                {
                    bool exist = false;
                    foreach (ListFilterCriteria configuredOriginal in savedFilter.ConfiguredFilters)
                    {
                        // Configured criteria are matched by field name and by their own flag;
                        // when both match, only the search type is updated, and unmatched criteria
                        // are added as copies.
                        if (configuredOriginal.Field.Name == configuredCopy.Field.Name && configuredOriginal.IsOwn == configuredCopy.IsOwn)
                        {
                            exist = true;
                            configuredOriginal.SearchType = configuredCopy.SearchType;
                            break;
                        }
                    }
                    if (!exist)
                    {
                        savedFilter.ConfiguredFilters.Add(configuredCopy.Copy());
                    }
                }
                SessionManager.Instance.LastUsedFilterOptionManager.Update(savedFilter.Name,
                                                                            true,
                                                                            Page.Name, filterHierarchyItem, savedFilter.ConfiguredFilters,
                                                                            _OnRelatedPage, null, ListViewType.List, _QuickFilterSettings.IsUnreadFilterOn);
            }
        }

        #region ShowFilter
        private void OnLoaded()
        {
            // The filter dialog is shown at most once, on the first load.
            if (_IsLoaded) return;

            _IsLoaded = true;
            if (_IsFilterDialogDisplayingNeeded)
            {
                ShowFilter();
            }
        }

        #endregion

        #region Update Page Methods

        /// <summary>
        /// Whenever the List obj on the server is modified the server notifies the client to update its list object
        /// then in this method we know which controller has to execute the update
        /// </summary>
        public void Update(ListPageInfo listPageInfo, PageActionTypeInfoParamListRefresh parameter, Pages.ListFocusInfo focusInfo, Pages.FocusChangeInfo focusChangeInfo)
        {
            MergeAfterUpdateModifed(listPageInfo);

            _Items = listPageInfo.ListItems != null ? new List<ListItem>(listPageInfo.ListItems) : new List<ListItem>(); // client's version of listPageInfo
            // A null item list means nothing has been loaded yet, yet _Items is still set to an
            // empty list.
            _InitialRefresh = listPageInfo.ListItems == null;

            // An error comes from the server as a single EmptyListItem flagged IsError, and the
            // list is cleared so that only the no-item label is shown.
            bool isError = listPageInfo.ListItems != null && listPageInfo.ListItems.Count == 1 &&
                listPageInfo.ListItems[0] is EmptyListItem && ((EmptyListItem)listPageInfo.ListItems[0]).IsError;

            //clear if error, useful in aldelin mode in [F3] after clicking in CRM Account
            if (isError)
            {
                listPageInfo.ListItems.Clear();
            }

            _BeforeBarcodingInfo = listPageInfo.BeforeBarcodingInfo;

            //if our refresh comes from an action
            bool refreshCalledByAction = false;
            ListRefreshType refreshType = ListRefreshType.Refresh;
            if (parameter != null)
            {
                refreshCalledByAction = true;
                refreshType = parameter.Type;
            }

            if (_Selectable)
            {
                _LookupSelectionInfo.SelectedValues = null;
                if (isError)
                {
                    _LookupSelectionInfo.SelectedIndex = null;
                    var listItems = new List<ListItem>(listPageInfo.ListItems);
                    _Items = new List<ListItem>(listItems);
                    UpdateList(listItems, null, reINit: true);
                    ShowNoItemLabel(listItems);
                    return;
                }
                else
                {
                    UpdateList(listPageInfo.ListItems, listPageInfo.MapPoints, reINit: listPageInfo.IsReloaded, listPageInfo.ItemsIdsWithDisplayedGeocodingWarning, listPageInfo.SelectionInfo.SelectedListItemInfos, focusInfo);
                    if (listPageInfo.SelectionInfo.SelectedListItemInfos != null && listPageInfo.SelectionInfo.SelectedListItemInfos.Count > 0)
                    {
                        _LookupSelectionInfo.SelectedIndex = listPageInfo.SelectionInfo.SelectedListItemInfos.First().Key;
                    }
                }
            }
            else
            {
                // the title and the multi-select toolbar count the new rows and their selection (after a delete on selected rows)
                UpdateList(listPageInfo.ListItems, listPageInfo.MapPoints, reINit: listPageInfo.IsReloaded, listPageInfo.ItemsIdsWithDisplayedGeocodingWarning, listPageInfo.SelectionInfo.SelectedListItemInfos, focusInfo);
                UpdateUnreadCount(listPageInfo.UnreadCount);
                if (_MultiSelectMode) CollectAndDisplayToolbarItems();
                ShowHidePageFocus(focusInfo);
                ShowHideBarcodeFocus(focusChangeInfo, focusInfo);

                // A refresh caused by a filter action drops the stored barcode state; this happens
                // on normal pages only.
                if (refreshCalledByAction && refreshType == ListRefreshType.Filter)
                {
                    _BeforeBarcodingInfo = null;
                }
            }

            ShowNoItemLabel(listPageInfo.ListItems);

            if (listPageInfo.IsFilterChanged)
            {
                _Filter = listPageInfo.Filter;
                _BeforeBarcodingInfo = null;
                ApplyFilterIconState();
                ApplyOwnFilterIconState();
            }

            if (refreshCalledByAction)
            {
                //this should be called at the end always, because InitVisibleItems should be called after list.xml was recalculated ordered
                CheckListItemCountLimit(GetModalOwner(), reached =>
                {
                    if (reached)
                    {
                        return;
                    }
                    // SYSTEMOPTIONS-7387: search by barcode should only open list page where the
                    // searched row focused when there are exactly 2 rows (Empty and Item)
                    if (refreshType == ListRefreshType.FilterByBarcode && _Selectable
                        && listPageInfo.ListItems != null && listPageInfo.ListItems.Count == 2)
                    {
                        OnItemClicked(1, true);
                    }
                });
            }
            else
            {
                StartRowChangeTracking();
                if (StartUpdate(listPageInfo))
                {
                    _View.ShowRowChanges(ListItemRowAction.Update, _RowChanges);
                }
            }

            if (focusChangeInfo != null)
            {
                // A focus change from the server takes priority, first a row focus and then an
                // opened item. Otherwise only a normal page refreshed by an action scrolls to the
                // opened item.
                if (focusChangeInfo.RowFocusChangeInfos.Count > 0 && focusChangeInfo.LastRowFocusChangeInfo.Set)
                {
                    _View.ScrollToItem(focusChangeInfo.RowFocusChangeInfoSet.ListItemId.VisibleIndex.Value, false);
                }
                else if (focusChangeInfo.OpenedListItemChangeInfos.Count > 0 && focusChangeInfo.LastOpenedListItemChangeInfo.Set)
                {
                    _View.ScrollToItem(focusChangeInfo.OpenedListItemIdSet.VisibleIndex.Value, false);
                }
            }
            else if (refreshCalledByAction && !_Selectable)
            {
                ScrollToOpenedItem(focusInfo);
            }
        }

        private void ScrollToOpenedItem(Pages.ListFocusInfo focusInfo)
        {
            if (focusInfo.OpenListItemFocusInfo == null || focusInfo.OpenListItemFocusInfo.ListItemId == null)
            {
                return;
            }
            int? visibleIndex = focusInfo.OpenListItemFocusInfo.ListItemId.VisibleIndex;
            if (visibleIndex == null)
            {
                return;
            }
            _View.ScrollToItem(visibleIndex.Value, false);
        }

        /// <summary>
        /// Keeps quick-action edits that were made on the client but are not yet in the server's
        /// data. A field value is copied only when it is modified locally, is not modified in the
        /// incoming item, and the incoming original item is not marked as modified either. Values
        /// are matched by position, so both items must hold their field values in the same order.
        /// </summary>
        private void MergeAfterUpdateModifed(ListPageInfo listPageInfo)
        {
            // Lookups and pages without a quick action field never hold quick-action edits, so
            // there is nothing to merge.
            if (!Page.HasQuickActionField || _Selectable)
            {
                return;
            }
            if (listPageInfo.ListItems == null || _Items == null)
            {
                return;
            }

            var listPageInfoListItemsManager = new ListItemsManager(listPageInfo, listCloningNeeded: false);
            var listPageInfoOrigListItemsManager = new ListItemsManager(Page, listPageInfo.OriginalListItems, listCloningNeeded: false);

            foreach (var listItem in _Items.Where(i => i.IsModified))
            {
                ListItem listPageInfoListItem = listPageInfoListItemsManager.FindListItemByIdentifier(listItem.Identifier);
                if (listPageInfoListItem != null)
                {
                    ListItem listPageInfoOrigListItem = listPageInfoOrigListItemsManager.FindListItemByIdentifier(listItem.Identifier);
                    //Only merge listItem if the listPageInfoOrigListItem dooes not have modified flag
                    if (!listPageInfoOrigListItem.IsModified)
                    {
                        bool afterMerge = false;
                        for (int j = 0; j < listItem.Values.Count; j++)
                        {
                            var currentItemValue = listItem.Values[j];
                            var listFieldValue = listPageInfoListItem.Values[j];
                            if (currentItemValue.IsModified && !listFieldValue.IsModified)
                            {
                                listFieldValue.ModifyValue(currentItemValue.Value);
                                afterMerge = true;
                            }
                        }
                        // Row texts are rebuilt only when at least one value was copied; otherwise
                        // the server's texts stay as they are.
                        if (afterMerge)
                        {
                            listPageInfoListItem.RefreshTexts(Page.TextFormats);
                        }
                    }
                }
            }
        }

        #endregion

        #endregion

        #region Page build

        private void ChangeMultiSelectModeWithRowsCheck()
        {
            // Entering multi-select on an empty list shows an error, but leaving multi-select is
            // always allowed.
            if (_Rows.Count == 0 && !_MultiSelectMode)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_LIST_EMPTY);
                return;
            }
            ChangeMultiSelectMode();
        }

        /// <summary>
        /// Before change multiselect mode, a message box is shown with an on navisionAx connection
        /// checking whether another page is opened. this obligates to start a background work because portal connection is always background work
        /// </summary>
        private void ChangeMultiSelectMode(int? rowIndex = null)
        {
            // Multi-select can be entered only from the last opened page; later pages must be
            // closed first.
            if (!_MultiSelectMode && !_ActionListener.IsLastOpenedPage(_PageIndex))
            {
                MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.MULTI_CLOSE_NEXT_PAGES);
                return;
            }
            BackgroundWorkStarter.Start(_ProgressView, p =>
            {
                p.ProgressMessage = Strings.PLEASE_WAIT;
                StartRowChangeTracking();
                _MultiSelectMode = !_MultiSelectMode; // toggle the current mode
                _IsAllSelected = false;
                bool selectionRequired = false;
                if (_MultiSelectMode && rowIndex != null)
                {
                    _Rows[rowIndex.Value].Selected = _MultiSelectMode;
                    selectionRequired = true;
                }

                ShowIconType showQuickActionType = CalculateShowQuickActionType();
                for (int i = 0; i < _Rows.Count(); i++)
                {
                    var row = _Rows.ElementAt(i);
                    row.QuickActionResult = QuickActionResult.NotExecuted;
                    row.ShowQuickAction = showQuickActionType;
                    // When the mode is entered from a given row, that row stays selected and the
                    // other rows keep their selection. Otherwise every selection is cleared. This
                    // relies on _Rows and _Items having the same order and length.
                    if (!selectionRequired)
                    {
                        row.Selected = false;
                    }
                    var listItem = _Items.ElementAt(i);
                    if (listItem.IsModified)
                    {
                        ResetListItemModification(listItem, row);
                    }
                }
            }, exception =>
            {
                if (exception != null)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(exception.Message);
                }
                else
                {
                    _View.ShowRowChanges(_MultiSelectMode ? ListItemRowAction.MultiSelectModeOn : ListItemRowAction.MultiSelectModeOff, _RowChanges);
                    if (_MultiSelectMode)
                    {
                        // The focus manager is told only when the mode is turned on, and with the
                        // identifier of the row that started it, if there is one.
                        _FocusManager.HandleListChangedToMultiSelectMode(PageIndex, rowIndex == null ? null : _Items[rowIndex.Value].Identifier);
                    }
                    CollectAndDisplayToolbarItems();
                    UpdateTitle();
                }
            });
        }

        private void SelectOrDeselectAll()
        {
            IList<ListItemRow> visibleRows = GetVisibleRows();
            if (visibleRows.Count > 0)
            {
                StartRowChangeTracking();
                for (int i = 0; i < visibleRows.Count(); i++)
                {
                    visibleRows[i].Selected = !_IsAllSelected;
                }
                _View.ShowRowChanges(ListItemRowAction.SelectAll, _RowChanges);
            }
            // The flag is toggled even when no rows are visible, so the next call does the
            // opposite.
            _IsAllSelected = !_IsAllSelected; // change the state
            UpdateTitle();
            CollectAndDisplayToolbarItems();
        }

        private void OnQuickActionClicked(MNRect rect, int index)
        {
            _FocusManager.HandleListQuickActionClicked(PageIndex, _Items[index].Identifier);

            ListItemRow row = _Rows[index];
            //its disabled so show a warning
            if (row.ShowQuickAction == ShowIconType.ShowDisabledIconOrPlace)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.QUICK_ACTION_CLOSE_WARNING);
            }
            else
            {
                //one menuitem only so execute it directly
                if (row.QuickActionMenuItems.Count == 1)
                {
                    ExecuteQuickAction(index, row.QuickActionMenuItems[0].Id, row.QuickActionMenuItems[0].Title);
                }
                else //open modal menu first
                {
                    MNPlatform.Inst.ModalMenuHandler.Show(row.QuickActionMenuItems.Cast<MNMenuItem>().ToList(), menuId =>
                    {
                        ExecuteQuickAction(index, menuId, row.QuickActionMenuItems.First(mi => mi.Id == menuId).Title);
                    }, owner: GetModalOwner(), rect: rect);
                }
            }
        }
        #endregion
    }
}
