/*
 * Drives the filtering, lookup selection, sorting, title and barcode behaviour of a list page. The
 * filter dialog, the saved-filter list and the saved-filter menu entries do not change the list
 * while they are open. Each one stores its result in a local variable and hands it to ApplyFilters
 * once the dialog or menu choice completes. ApplyFilters rebuilds _Filter by keeping the current
 * predefined criteria and combining them with the new configured criteria. It then updates the
 * toolbar icons, saves the last-used options, and either refreshes the list or clears _Items. Much
 * of this code shares state: _Filter, _IsMapMode, _Items, _FieldToBarcode and _Title are read and
 * replaced here. The toolbar, the barcode target and the title are rebuilt after each change that
 * affects them.
 */
using AldeLin.Barcode;
using AldeLin.Card;
using AldeLin.Controls;
using AldeLin.Controls.CheckList;
using AldeLin.Favorite;
using AldeLin.List.Filter;
using AldeLin.List.Sort;
using AldeLin.ListAndCard;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Model.Sort;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.Utils.Modal;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using System.Linq;
using Encoding = System.Text.Encoding;

namespace AldeLin.List
{
    public partial class ListController : ListAndCardControllerBase, CardItemModifyHelper.ICardItemEditedListener, IPageActionProcessingEvents, IEditorContoller
    {
        #region Interface

        #region Filter

        public List<FilterCriteria> GetPredefinedFilters()
        {
            // ToList gives the caller a new list, so adding to or removing from it does not alter
            // _Filter; the elements are whatever PredefinedCopies yields.
            return _Filter.PredefinedCopies.Cast<FilterCriteria>().ToList();
        }

        #endregion

        #endregion

        #region filterhelpers

        private IList<FilterCriteria> GetCreationFilters()
        {
            // Only Predefined-type entries whose FilterType is not Filter are kept, so pure filter
            // criteria are excluded from the values used when creating items.
            var creationFilters = new List<FilterCriteria>(_Filter.PredefinedCopies.Where(pf => pf.Type == ListFilterType.Predefined && pf.FilterType != CriteriaFilterType.Filter).Cast<FilterCriteria>());
            // the situation when the _OwnFilterField doesn't exist in the card, but it is in the list
            if (_OwnFilterField != null && !_Filter.Predefined.Any(f => f.Field.Name == _OwnFilterField.Name))
            {
                var ownFilter = _Filter.GetOwnInConfiguredNotGrouped(_OwnFilterField.Name);
                // if the filter is in configured
                if (ownFilter != null)
                {
                    creationFilters.Add(ownFilter);
                }
            }
            
            return creationFilters;
        }

        #endregion

        #region actions

        #region filter

        public SelectedItem GetSelectedItem(Field lookupField)
        {
            ListItem listItem;
            // Convenience overload that discards the cloned row.
            return GetSelectedItem(lookupField, out listItem);
        }

        public SelectedItem GetSelectedItem(Field lookupField, out ListItem listItem)
        {
            listItem = null;
            // Returns null when nothing is selected or the list is empty. Beyond that,
            // SelectedIndex is assumed to lie within _Items.
            if (!_LookupSelectionInfo.SelectedIndex.HasValue || _Items.Count == 0)
            {
                return null;
            }
            var selectedRow = _Items[_LookupSelectionInfo.SelectedIndex.Value];
            // The out parameter receives selectedRow.Clone() rather than the row object held in
            // _Items.
            listItem = selectedRow.Clone();

            var resultValues = new List<FieldAndValue>();

            // An EmptyListItem row produces empty strings for every code value and for the visible
            // value, so the caller can clear the lookup.
            var emptyRow = selectedRow is EmptyListItem;

            // Produces one FieldAndValue per related code field, taking each value from the row
            // column at that field's Index. For example, with code fields at indexes 3 and 5, the
            // first pair holds Values[3] and the second holds Values[5].
            for(var i = 0; i < _LookupSelectionInfo.Relation.RelatedPgCodeFields.Count; i++)
            {
                string value;
                if (emptyRow)
                {
                    value = string.Empty;
                }
                else
                {
                    value = selectedRow.Values[_LookupSelectionInfo.Relation.RelatedPgCodeFields[i].Index].Value;
                }

                Field field;
                // The first value is paired with the caller's lookupField instead of the
                // relation's own first field, so the result targets the field being edited; the
                // remaining values keep the relation's fields.
                if (i == 0)
                {
                    field = lookupField;
                }
                else
                {
                    field = _LookupSelectionInfo.Relation.RelatedPgCodeFields[i];
                }

                resultValues.Add(new FieldAndValue(field, value));
            }

            return new SelectedItem()
                   {
                       Values = resultValues,
                       VisibleValue = emptyRow ? string.Empty : selectedRow.Values[_LookupSelectionInfo.Relation.RelatedPgDescField.Index].Value
                   };
        }

        /// <summary>
        /// Opens the sort dialog. Apply either saves the chosen keys inside a list refresh, when
        /// the view reports that a reload is needed, or saves them as background work and only
        /// reports errors.
        /// </summary>
        private void OnSortClicked()
        {
            ISortView vm = MNPlatform.Inst.ViewFactory.CreateSortView();
            SortController controller = new SortController(vm, Page, _OrderKeys);

            Action<IProgressView, IList<ICheckListItem>, bool> saveAction = (p, checkedItems, ascending) =>
            {
                p.ProgressMessage = Strings.SEARCH_PROGRESS;
                controller.SaveUserKeySelection(checkedItems, ascending);
            };
            
            Action<MNRect> savePressed = (rect) =>
            {
                // Checked items and direction are read when Apply is pressed, so the background
                // work uses that snapshot rather than reading the view later.
                var checkedItems = controller.CheckedItems;
                var ascending = vm.Ascending;
                if (vm.IsListRefreshNeeded)
                {
                    RefreshWithAction(ListRefreshType.Refresh, (p) =>
                    {
                        saveAction(p, checkedItems, ascending);
                    }, false);
                    // The return keeps the save from also running a second time through
                    // BackgroundWorkStarter.
                    return;
                }

                BackgroundWorkStarter.Start(_ProgressView, (p) =>
                {
                    saveAction(p, checkedItems, ascending);
                }, (ex) =>
                {
                    OnSortSavingFinished(ex);
                });
            };

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(GetModalOwner(), Strings.LIST_TOOLBAR_TITLE_SORTING, controller, ModalDialogButtonListHelper.GetApplyCancelButtons(savePressed), ModalDialogSize.FullHeight);
        }

        /// <summary>
        /// On the portal, or when no saved filters exist for this page, favorite and hierarchy, the
        /// filter editor opens directly. Otherwise a menu lists the saved filters followed by Edit
        /// and Saved filters entries.
        /// </summary>
        private void OnFilterClicked(MNRect rect)
        {
            var savedFilters = SessionManager.Instance.SavedFiltersManager.Get(Page.Name, _FilterHierarchyItem, _OnRelatedPage, GetFavoriteName());
            if(MNPlatform.Inst.PlatformType == MNPlatformType.Portal || savedFilters.Count == 0)
            {
                ShowFilter();
                return;
            }

            // Each saved-filter menu id is MENU_ID_FILTER_ITEM_PREFIX followed by the filter name;
            // OnFilterMenuClicked recovers the name by cutting off the prefix length.
            var items = savedFilters.Select(sf => new MNMenuItem((MENU_ID_FILTER_ITEM_PREFIX + sf.Name), sf.Name)).ToList();
            items.Add(new MNMenuItem(MENU_ID_FILTER_EDIT, Strings.MENU_FILTER_EDIT));
            items.Add(new MNMenuItem(MENU_ID_FILTER_SAVED_LIST, Strings.MENU_SAVED_FILTERS));

            ShowToolbarContextMenu(items, rect, GetModalOwner(), null, OnToolBarClicked);
        }

        private void ShowHiddenFilterDialog()
        {
            List<ICheckListItem> items = new List<ICheckListItem>();
            // Builds one checklist row per available filter field, checked when the field is not
            // in the page's hidden list.
            var filterItems = FilterHelper.GetFilterItems(Page, _Filter.PredefinedCopies, _Filter.ConfiguredCopies);
            var hiddenFilters = SessionManager.Instance.ShowHideFieldManager.GetHiddenFilterFields(Page.Name);
            foreach (var item in filterItems)
            {
                items.Add(new CheckListItem()
                {
                    Id = item.Field.Name,
                    Text = item.Field.LocalizedName,
                    Checked = !hiddenFilters.Any(x => x == item.Field.Name)
                });
            }
            ICheckListView vm = MNPlatform.Inst.ViewFactory.CreateCheckListView();
            CheckListController controller = new CheckListController(vm, true, items, false, true);
            Action<MNRect> clickAction = (rect) =>
                {
                    OnHiddenFilterFieldsSet(controller.AllItems);
                };

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(GetModalOwner(), Strings.SHOW_HIDE_FILTER, controller, ModalDialogButtonListHelper.GetOKCancelButtons(clickAction), ModalDialogSize.FullHeight);
        }

        /// <summary>
        /// Every unchecked item becomes a hidden field. Its active configured criterion is removed
        /// from _Filter so a hidden field cannot keep filtering. The hidden list is stored, and
        /// every saved filter of the page is stripped of criteria on hidden fields.
        /// </summary>
        private void OnHiddenFilterFieldsSet(IList<ICheckListItem> allItems)
        {
            var hiddenFilters = new List<string>();
            foreach (var item in allItems.Where(x => !x.Checked))
            {
                hiddenFilters.Add(item.Id);
                var listFilter = _Filter.GetConfigured(item.Id);
                if (listFilter != null)
                {
                    _Filter.RemoveConfigured(listFilter.Field.Name, listFilter.IsOwn);
                }
            }

            var filtHideManager = SessionManager.Instance.ShowHideFieldManager;
            filtHideManager.UpdateHiddenFilters(Page, hiddenFilters);

            var savedFilters = SessionManager.Instance.SavedFiltersManager.GetAllFilter(Page.Name);
            foreach (var filter in savedFilters)
            {
                // RemoveAll returns the number removed, so a saved filter is rewritten only when
                // it actually lost a criterion; all its other properties are passed back
                // unchanged.
                if (filter.ConfiguredFilters.RemoveAll(cfilter => hiddenFilters.Contains(cfilter.Field.Name)) > 0)
                {
                    SessionManager.Instance.SavedFiltersManager.Update(filter.Name, filter.IsDefault,
                        filter.PageName, filter.ParentPageName, filter.ParentFieldName,
                        filter.ConfiguredFilters, filter.OnRelatedPage, filter.FavoriteName, filter.ViewType, filter.IsUnreadFilterOn);
                }

            }
            // The previous barcode field is captured before InitBarcode can replace
            // _FieldToBarcode, so the focus manager can compare the old and new targets.
            var previousBarcodeField = _FieldToBarcode;
            InitBarcode();

            // The toolbar is rebuilt after InitBarcode, so it reflects both the new hidden set and
            // the new barcode field.
            CollectAndDisplayToolbarItems();
            _FocusManager.HandleListShowHideFilters(PageIndex, previousBarcodeField, _FieldToBarcode);
        }

        private void ShowFilter()
        {
            IFilterView vm = MNPlatform.Inst.ViewFactory.CreateFilterView();

            // controller and filterDialog are declared before the lambdas that use them.
            // filterDialog is assigned only when ShowModalDialog returns, so the close callback
            // relies on the dialog having been shown first.
            FilterController controller = null;
            ICloseableDialog filterDialog = null;
            // copy the values from the FilterController done after clicking the Apply button
            List<ListFilterCriteria> appliedFilters = null;
            bool appliedFiltersIsListRefreshNeeded=false;
            
            var configuredFields = _Filter.Configured.Select(c => c.Field.Name).ToList();
            var items = FilterItems;
            // Presets the search type of each item for fields that are currently configured, using
            // the last saved filter.
            FilterHelper.ApplyLastUsedSearchType(GetSavedFilter(), items, configuredFields);

            controller = new FilterController(vm, items, configuredFields, false, applied =>
            {
                // Apply only records the result and the refresh flag; the filters are applied in
                // the dialog-closed callback below. Without a view, an error is shown and nothing
                // is recorded.
                if (_View != null)
                {
                    _ItemsIdsWithDisplayedGeocodingWarning = null;
                    appliedFilters = controller.GetResult(out appliedFiltersIsListRefreshNeeded);
                }
                else
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.UNEXPECTED_EXCEPTION_OCCURED);
                }
            },
            (closeListOnly) =>
            {
                // Closing from inside the controller both closes the dialog and destroys the
                // controller.
                filterDialog.CloseDialog();
                controller.Destroy();
            }, Page, _Filter.ConfiguredCopies.Where(f => f.Type == ListFilterType.ConfiguredSingle).ToList(), _FilterHierarchyItem, _OnRelatedPage, GetFavoriteName(), GetPredefinedFilters(), _IsMapMode, _QuickFilterSettings.IsUnreadFilterOn);
            filterDialog = MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(GetModalOwner(), Strings.LIST_TOOLBAR_TITLE_FILTER, controller, controller.GetButtons(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, applied => {
                // appliedFilters stays null unless Apply ran, so closing without applying leaves
                // _Filter untouched.
                if(appliedFilters != null)
                {
                    // savedFilter is false here, so configured filters on fields the editor did
                    // not return, such as hidden fields, are carried over by ApplyFilters.
                    ApplyFilters(appliedFilters, false, appliedFiltersIsListRefreshNeeded); 
                }
                // When the dialog closes without Apply, the controller is destroyed here; the
                // apply path relies on the controller's close callback instead.
                if (!applied)
                {
                    //try to avoid leaks on mobile
                    controller.Destroy();
                }
            });
        }

        private void OnFilterMenuClicked(string menuItemId)
        {
            if (menuItemId == MENU_ID_FILTER_EDIT)
            {
                ShowFilter();
            }
            else if (menuItemId == MENU_ID_FILTER_SAVED_LIST)
            {
                ShowFilterList();
            }
            else
            {
                // Any id other than the two fixed entries is treated as a saved-filter entry, so
                // it must start with MENU_ID_FILTER_ITEM_PREFIX.
                string name = menuItemId.Substring(MENU_ID_FILTER_ITEM_PREFIX.Length);
                SavedFilter filter;
                // Saved filters are looked up per favorite, so inside a favorite the favorite's
                // name is part of the key.
                if (FavoriteId != null)
                {
                    filter = SessionManager.Instance.SavedFiltersManager.Get(name, Page.Name, _FilterHierarchyItem, _OnRelatedPage, SessionManager.Instance.FavoritesManager.Get(FavoriteId).Name);
                }
                else
                {
                    filter = SessionManager.Instance.SavedFiltersManager.Get(name, Page.Name, _FilterHierarchyItem, _OnRelatedPage, null);
                }

                var isMapMode = _IsMapMode;
                // The filter's view type can only request map mode on platforms that support map
                // views. For example, in list mode with a Map filter and CanChangeMapView false,
                // viewTypeMapMode is reset to false and the mode stays unchanged.
                var viewTypeMapMode = MNPlatform.Inst.PlatformBehavior.IsMapViewSupported && filter.ViewType == ListViewType.Map;
                if (isMapMode != viewTypeMapMode)
                {
                    if (!CanChangeMapView)
                    {
                        viewTypeMapMode = isMapMode;
                    }
                }

                _IsMapMode = viewTypeMapMode;
                // The toolbar is rebuilt only when the mode really changed, because map and list
                // modes show different toolbar items.
                if (isMapMode != _IsMapMode)
                {
                    CollectAndDisplayToolbarItems();
                }

                // A saved filter replaces the configured set entirely: savedFilter is true, so
                // current configured criteria are not carried over, and the list is always
                // refreshed.
                ApplyFilters(filter.PredefinedFilters, filter.ConfiguredFilters, true);
            }
        }

        private void ShowFilterList()
        {
            IFilterListView vm = MNPlatform.Inst.ViewFactory.CreateFilterListView();

            FilterListController controller = null;
            // The same deferred pattern as ShowFilter applies: the chosen filters are stored and
            // applied only after the dialog closes.
            ICloseableDialog filterDialog = null;
            IList<ListFilterCriteria> appliedFilters = null;
            controller = new FilterListController(vm, Page, _FilterHierarchyItem, _OnRelatedPage, GetFavoriteName(), filters =>
            {
                _ItemsIdsWithDisplayedGeocodingWarning = null;
                appliedFilters = filters;
            },
                () =>
                {
                    filterDialog.CloseDialog();
                },
                GetSavedFilter(), GetPredefinedFilters());

            filterDialog = MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(GetModalOwner(), Strings.TITLE_SAVED_FILTER_LIST, controller, ModalDialogButtonListHelper.GetCloseButton(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, (byButton) =>
            {
                if(appliedFilters != null)
                {
                    // savedFilter is true, so the chosen set replaces current configured criteria
                    // instead of being merged.
                    ApplyFilters(appliedFilters, true);
                }
            });
        }

        #endregion

        #region filterhelpers

        private string GetFavoriteName()
        {
            // Returns null outside a favorite, which the saved-filter lookups use as the
            // non-favorite key.
            if(FavoriteId != null)
            {
                return SessionManager.Instance.FavoritesManager.Get(FavoriteId).Name;
            }

            return null;
        }

        private bool ApplyFilters(IList<ListFilterCriteria> configuredFilters, bool savedFilter)
        {
            // Defaults to no extra predefined criteria and a list refresh.
            return ApplyFilters(null, configuredFilters, savedFilter);
        }

        private bool ApplyFilters(IList<ListFilterCriteria> configuredFilters, bool savedFilter, bool isListRefreshNeeded)
        {
            return ApplyFilters(null, configuredFilters, savedFilter, isListRefreshNeeded);
        }

        private bool ApplyFilters(IList<ListFilterCriteria> predefinedFilters, IList<ListFilterCriteria> configuredFilters, bool savedFilter)
        {
            // Defaults to a list refresh.
            return ApplyFilters(predefinedFilters, configuredFilters, savedFilter, true);
        }

        private bool ApplyFilters(IList<ListFilterCriteria> predefinedFilters, IList<ListFilterCriteria> configuredFilters, bool savedFilter, bool isListRefreshNeeded)
        {
            // Copies the incoming list so that adding carried-over filters does not modify the
            // caller's list.
            var newConfigured = new List<ListFilterCriteria>(configuredFilters);
            if (!savedFilter)
            {
                // Add hidden filter fields
                foreach (var singleFilter in _Filter.Configured.Where(f => !f.IsGrouped))
                {
                    if (!newConfigured.Any(f => f.Field.Name == singleFilter.Field.Name))
                    {
                        newConfigured.Add(singleFilter);
                    }
                }
            }
            // The old filter is kept only to decide below whether the criteria actually changed.
            var oldFilter = _Filter;
            // The new filter keeps the current predefined criteria; only the configured part is
            // replaced.
            _Filter = new ListFilter(_Filter.Predefined, newConfigured);
            // A page with a forced own field gets its own criterion added again, because the new
            // configured list may not contain it.
            if (OwnFilterHelper.HasForcedOwnField(Page))
            {
                OwnFilterHelper.AddOwnCriteria(_Filter, Page, ListFilterType.ConfiguredSingle);
            }

            if (predefinedFilters != null)
            {
                _Filter.AddPredefined(predefinedFilters);
            }

            // Icons and last-used options are updated before the refresh, so they match the new
            // filter even while items load.
            ApplyFilterIconState();
            ApplyOwnFilterIconState();
            SaveLastUsedFilterOptions();

            // The second Refresh argument is true only when the new filter differs from the old
            // one.
            if (isListRefreshNeeded)
                Refresh(ListRefreshType.Filter, !oldFilter.Compare(_Filter));
            else
            {
                // Without a refresh, the items are cleared and _InitialRefresh is reset, so stale
                // rows are not shown under the new filter.
                _Items = new List<ListItem>();
                _InitialRefresh = false;
            }

        

            // Reports whether any configured criterion is now active, the same test that chooses
            // the filter icon.
            return _Filter.IsConfiguredSet(true);
        }

        private string GetFilterImage()
        {
            // The filled icon marks that configured criteria are active; otherwise the empty icon
            // is shown.
            if (_Filter.IsConfiguredSet(true))
            {
                return IconFactory.Instance.GetAppImagePath(AppImageType.filter, IconViewType.Toolbar);
            }
            else
            {
                return IconFactory.Instance.GetAppImagePath(AppImageType.filter_empty, IconViewType.Toolbar);
            }
        }

        private void ApplyFilterIconState()
        {
            _View.SetToolbarItemImage("FILTER", GetFilterImage());
        }

        private void ApplyOwnFilterIconState()
        {
            // Skips the update when the own-filter toolbar item is not shown.
            if (!IsOwnFilterToolbarItemVisible())
            {
                return;
            }
            _View.SetToolbarItemImage("OWN", GetOwnFilterImagePath());
        }

        private void SetBarcodeIconState(bool focused)
        {
            // The highlighted barcode image marks a focused barcode target.
            _View.SetToolbarItemImage("BARCODE", IconFactory.Instance.GetAppImagePath(focused ? AppImageType.barcode_highlighted : AppImageType.barcode, IconViewType.Toolbar));
        }

        private Page[] GetFlowFilterPages()
        {
            // The related page is added only when it exists and has a different name, so a page is
            // never listed twice.
            if (Page.RelatedPage != null && Page.Name != Page.RelatedPage.Name)
            {
                return new Page[] { Page, Page.RelatedPage };
            }
            else
            {
                return new Page[] { Page };
            }
        }

        private void OnFlowFilterClicked()
        {
            ShowFlowFiltersDialog(GetModalOwner(), GetFlowFilterPages(), GetPredefinedFilters());
        }

        protected override void OnFlowFiltersApplied(IList<FlowFilterItem> changedFlowFilterItems)
        {
            // Calls the private overload with no completion callback.
            OnFlowFiltersApplied(changedFlowFilterItems, null);
        }

        private void OnFlowFiltersApplied(IList<FlowFilterItem> changedFlowFilterItems, Action offlineFinished)
        {
            // Offline pages only show information. Online pages refresh the list after uploading
            // the changed flow filter items inside the refresh work.
            if (Page.IsOffline)
            {
                ShowInfoAfterFlowFiltersApplied(offlineFinished);
            }
            else
            {
                RefreshWithAction(ListRefreshType.Filter, (p) =>
                {
                    UploadFlowFilterItems(p, changedFlowFilterItems);
                }, true);
            }
        }

        protected override void GetFavoriteInfo(out Page page, out bool isReport, out bool isList, out IList<ListFilterCriteria> filterCriterias, out bool isMapMode)
        {
            // Describes this page to the favorites logic as a list, not a report, along with its
            // criteria and current map mode.
            isList = true;
            page = Page;
            isReport = false;
            filterCriterias = CollectFavoriteFilters();
            isMapMode = _IsMapMode;
        }

        private IList<ListFilterCriteria> CollectFavoriteFilters()
        {
            var result = new List<ListFilterCriteria>();
            // Predefined criteria are kept as they are; every other criterion is wrapped as
            // PredefinedFromConfigured with its IsOwn flag, so the favorite stores all current
            // criteria as fixed ones.
            foreach (var filter in _Filter.All)
            {
                if(filter.Type == ListFilterType.Predefined || filter.Type == ListFilterType.PredefinedFromConfigured)
                {
                    result.Add(filter);
                }
                else
                {
                    result.Add(new ListFilterCriteria(filter, ListFilterType.PredefinedFromConfigured, filter.IsOwn));
                }
            }
            
            return result;
        }

        protected override void OnAddedToFavorites(FavoriteItem favorite)
        {
            // Moves every configured criterion into the predefined set. The loop runs backwards
            // because RemoveConfigured shrinks Configured, and backward indexes stay valid as
            // items are removed.
            for(var i = _Filter.Configured.Count - 1; i >= 0; i--)
            {
                var filter = _Filter.Configured[i];
                _Filter.AddPredefined(filter.Field, filter.FieldValue, filter.SearchType, true, filter.IsOwn);
                _Filter.RemoveConfigured(filter.Field.Name, filter.IsOwn);
            }

            CloseToolbarIfOpened();

            // Barcode and toolbar are rebuilt because the set of configured fields changed.
            InitBarcode();

            CollectAndDisplayToolbarItems();

            _TagName = TagNameHelper.GetCardTagNameByFavoriteId(FavoriteId);

            // The favorite's name becomes _Title, which GetSingleLineTitle returns ahead of any
            // other source.
            _Title = favorite.Name;
            UpdateTitle();
        }

        #endregion

        #region sorting

        private void OnSortSavingFinished(Exception ex)
        {
            // Successful saves need no action; only errors are shown.
            if (ex != null)
            {
                ErrorHelper.ShowError(ex, null, GetModalOwner());
            }
        }

        #endregion

        #region title

        private void UpdateTitle()
        {
            StartTitlebarChangeTracking();
            var singleLineTitle = GetSingleLineTitle(true);
            var title = Page.LocalizedName;
            // The parent field caption replaces the page name only when the page is set to show
            // the source field name.
            if (_ParentFieldCaption != null && Page.ShowSourceFieldName)
            {
                title = _ParentFieldCaption;
            }

            // The subtitle is dropped when it would just repeat the main title.
            if (singleLineTitle == title)
            {
                singleLineTitle = null;
            }

            // Multi-select and RFID titles take precedence, so the unread count is appended only
            // in the normal case, for example a count of 3 gives "Name (3)".
            if (_MultiSelectMode)
            {
                title = GetMultiSelectTitle();
            }
            else if (Page.IsRFIDPage)
            {
                title = GetRFIDTitle();
            }
            else if(_UnreadCount != null && _UnreadCount > 0)
            {
                title += " (" + _UnreadCount + ")";
            }

            _TitlebarDescriptor.SetTitle(title, singleLineTitle);

            // Change tracking starts at the top of this method, so only the changes made here are
            // pushed to the view.
            _View.ShowTitlebarChanges(_TitleBarChanges);
        }

        public override string GetSingleLineTitle()
        {
            // The default form includes the page name.
            return GetSingleLineTitle(false);
        }

        public string GetSingleLineTitle(bool withoutPageName)
        {
            return GetSingleLineTitle(withoutPageName, _ParentCard);
        }

        public string GetSingleLineTitle(bool withoutPageName, Card.Card card)
        {
            // Precedence: explicit _Title, then favorite name, then a card-based title, then a
            // page-only title.
            if(_Title != null)
            {
                return _Title;
            }

            if(FavoriteId != null)
            {
                return SessionManager.Instance.FavoritesManager.Get(FavoriteId).Name;
            }
            if (card != null)
            {
                // The parent field caption is passed only when the page shows the source field
                // name; otherwise null.
                return ListTitleHelper.GetTitle(Page, card, Page.ShowSourceFieldName ? _ParentFieldCaption : null, withoutPageName);
            }
            else
            {
                return ListTitleHelper.GetTitle(Page, Page.ShowSourceFieldName ? _ParentFieldCaption : null);
            }
        }

        public override TitlebarDescriptor GetTitle()
        {
            return _TitlebarDescriptor;
        }

        #endregion

        public override void OnMainMenuItemClicked(string id)
        {
            // Adds no behaviour of its own beyond the base implementation.
            base.OnMainMenuItemClicked(id);
        }

        #endregion

        public override string GetPageImagePath()
        {
            return SessionManager.Instance.FileHelper.GetPageImagePath(Page);
        }

        #region Barcode

        private void OnBarcodeClickedCamera(MNRect rect)
        {
            // Does nothing until the barcode manager is initialized; the rect is stored for use
            // after the scan.
            if (!BarcodeManager.IsInitialized)
            {
                return;
            }

            _BarcodeRect = rect;
            BarcodeManager.CameraReaderInstance.StartCameraScan(GetModalOwner());
        }

        private void OnBarcodeClickedDevice(MNRect rect)
        {
            // The helper is created once and reused. The predefined filters it receives are those
            // present when the first click creates it.
            if (_RelatedBarcodeHelper == null)
            {
                _RelatedBarcodeHelper = new RelatedBarcodeHelper(_ProgressView, GetModalOwner(), GetPredefinedFilters());
            }

            var choices = new List<BarcodeFieldInfo>();
            foreach (var field in _BarcodeableFields)
            {
                // Each entry of _BarcodeableFields offers its first element as the choice.
                choices.Add(field[0]);
            }

            _RelatedBarcodeHelper.HandleFieldSelection(rect, GetModalOwner(), choices, (field) =>
            {
                // The selected field becomes the barcode target, and the button text is updated to
                // show it.
                _FieldToBarcode = field.Info.Field;
                SetBarcodeButtonTextToCurrentField();
            });
        }

        #endregion
    }
}
