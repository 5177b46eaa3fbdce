#if SILVERLIGHT
using AldeLin.Utils;
#else
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System;
using AldeLin.Card;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Utils;
using AldeLin.Model.Configuration;
using AldeLin.Barcode;
using AldeLin.Resources.Strings;
using System.Linq;
using AldeLin.Card.FieldValues;
using static AldeLin.Card.CardItemModifyHelper;
using AldeLin.State;
using AldeLin.ListAndCard;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.ViewModelController;
using AldeLin.RFID;

using AldeLin.Shortcut;
using AldeLin.Pages;
using AldeLin.Settings;
#endif

namespace AldeLin.List
{
    public partial class ListController : ListAndCardControllerBase, CardItemModifyHelper.ICardItemEditedListener, IPageActionProcessingEvents, IEditorContoller
    {
        private void OnBarcodeClicked(MNRect rect)
        {
            var result = _FocusManager.HandleListBarcodeClicked(_PageIndex);
            switch (result)
            {
                case BarcodeClickResult.Camera:
                    OnBarcodeClickedCamera(rect);
                    break;
                case BarcodeClickResult.Device:
                    OnBarcodeClickedDevice(rect);
                    break;
            }
        }

        public override void OnBarcodeScannedByCamera(string barcode)
        {
            Trace.LogInfo("ListController::OnBarcodeScannedByCamera: called");
            OnBarcodeScanned(barcode, _BarcodeRect, MergeAllBarcodeFieldInfos());
        }

        private List<BarcodeFieldInfo> MergeAllBarcodeFieldInfos() 
        {
            var mergedList = new List<BarcodeFieldInfo>();
            foreach (var fields in _BarcodeableFields)
            {
                mergedList.AddRange(fields);
            }

            return mergedList;
        }

        public override void OnBarcodeScannedByDevice(string barcode, string originalCharacters)
        {
            Trace.LogInfo("ListController::OnBarcodeScannedByDevice: called");
            if (_IsBarcodeResultLookup || _MultiSelectMode)
                return;

            bool isSingle;
            int? pageIndex = _FocusManager.GetBarcodeFocusedPageIndexA(out isSingle);

            if (pageIndex == null)
                return;

			//when the user selected the SmartScanning mode, then just check it and find the fields
            IList<BarcodeFieldInfo> barcodeFieldInfos = null;

            if (BarcodeSettingsManager.Instance.Settings.FocusBehavior == BarcodeFocusBehavior.SmartScanning || 
				BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode == BarcodeScannerMode.Camera)
            {
                barcodeFieldInfos = MergeAllBarcodeFieldInfos();
            }
            else
            {
                if (_FieldToBarcode == null)
                {
                    Trace.LogInfo("ListController::OnBarcodeScannedByDevice: no barcode field");
                    return;
                }
                barcodeFieldInfos = FindCurrentBarcodeFieldInfos();
            }

            MNRect barcodeBtn = _View.GetToolbarItemRect("BARCODE");

            OnBarcodeScanned(barcode, barcodeBtn, barcodeFieldInfos);
        }

        private void OnBarcodeScanned(string barcode, MNRect rect, IList<BarcodeFieldInfo> fieldInfos)
        {
            if (_RelatedBarcodeHelper == null)
            {
                _RelatedBarcodeHelper = new RelatedBarcodeHelper(_ProgressView, GetModalOwner(), this.GetPredefinedFilters());
            }

            if (BarcodeSettingsManager.Instance.Settings.FocusBehavior == BarcodeFocusBehavior.SmartScanning)
            {
                _RelatedBarcodeHelper.SmartScan(rect, GetModalOwner(), RelatedBarcodeHelper.CalculateSmartScanSearchFieldInfo(barcode, fieldInfos.Select(fi => new KeyValuePair<BarcodeFieldInfo, Dictionary<Relation, IList<FilterCriteria>>>(fi, new Dictionary<Relation, IList<FilterCriteria>>())).ToList()), barcode,
                    fieldSelRes => OnBarcodeScannedToField(fieldSelRes.Description, fieldSelRes.Info.Field, barcode, FilterHelper.GetAdditionalCodeFieldFilters(fieldSelRes, true, Page)), (bool isError) =>
                    {
                        if (isError)
                        {
                            PlaySound(false);
                        }
                    });
            }
            else
            {
                _RelatedBarcodeHelper.HandleFieldSelection(rect, GetModalOwner(), fieldInfos, barcode,
                   fieldSelRes => OnBarcodeScannedToField(fieldSelRes.Description, fieldSelRes.Info.Field, barcode, FilterHelper.GetAdditionalCodeFieldFilters(fieldSelRes, true, Page)),
                   null);
            }
        }

        public void OnBarcodeScannedToField(string barcode, Field field, string originalBarcode, Dictionary<Field, IFieldValue> additionalCodeFilters)
        {
            if (String.IsNullOrEmpty(barcode))
                return;

            _FieldToBarcode = field;

            string barcodeEncoded = null;
            BeforeBarcodingInfo beforeBarcodingInfo = null;

            if (_Selectable)
            {
                _LookupSelectionInfo.SelectedValues = null;
                barcodeEncoded = barcode;
            }
            else
            {
                beforeBarcodingInfo = _BeforeBarcodingInfo ?? new BeforeBarcodingInfo(_Filter.Clone(), !_InitialRefresh);
            }

            try
            {
                //if filtered field has regex, specified filters must be applied instead of other filters
                IDictionary<Field, string> parts = null;

                if (field.HasRegex)
                {
                    string barcodeToRelatedFieldCalculation =
                        RelatedBarcodeHelper.HasBarcodeRelationWithRegex(field) ? barcode : null;

                    parts = BarcodeHelper.Split(Page, field, originalBarcode, barcodeToRelatedFieldCalculation);
                }

                var fieldInfos = new Dictionary<Field, string>();

                if (parts != null)
                {
                    List<FilterItem> filterItems = FilterHelper.GetFilterItems(Page, _Filter.PredefinedCopies, _Filter.ConfiguredCopies, false);
                    foreach (var barcodePart in parts)
                    {
                        if (filterItems.Any(fi => fi.Field.Name == barcodePart.Key.Name))
                        {
                            Field barcodedField = Page.GetFieldByName(barcodePart.Key.Name);
                            string barcodePartValue = FilterHelper.AppendApostrophesToBarcode(barcodePart.Value, barcodePart.Key);
                            IFieldValue barcodedFieldValue = FieldValueFactory.CreateWithRealValue(barcodedField, barcodePartValue);
                            fieldInfos[barcodedField] = barcodePartValue;
                            ListFilterCriteria fc = _Filter.GetConfigured(barcodedField.Name);

                            AddBarcodePartToFilter(barcodedField, barcodedFieldValue, fc);
                        }
                    }

                    foreach (var regexField in Page.Fields.Where(f => BarcodeHelper.IsFieldBelongToRegexCategory(field, f)))
                    {
                        if (!parts.ContainsKey(regexField))
                        {
                            _Filter.RemoveConfigured(regexField.Name, false);
                        }
                    }
                }
                else
                {
                    ListFilterCriteria fc = _Filter.GetConfigured(_FieldToBarcode.Name);

                    string barcodePartValue = FilterHelper.AppendApostrophesToBarcode(barcode, _FieldToBarcode);
                    IFieldValue barcodedFieldValue = FieldValueFactory.CreateWithRealValue(_FieldToBarcode, barcodePartValue);
                    fieldInfos[_FieldToBarcode] = barcodePartValue;
                    if (fc == null)
                    {
                        if (!_FieldToBarcode.IsFlowFilter)
                            _Filter.AddConfigured(_FieldToBarcode, barcodedFieldValue, FilterSearchType.Equal, true, false);
                    }
                    else
                    {
                        if (!_FieldToBarcode.IsFlowFilter)
                            SetBarcodeValueToFilter(barcodedFieldValue, fc);
                        else
                            _Filter.RemoveConfigured(_FieldToBarcode.Name, false);

                    }
                }

                foreach (var pair in additionalCodeFilters)
                {
                    ListFilterCriteria fc = _Filter.GetConfigured(pair.Key.Name);
                    AddBarcodePartToFilter(pair.Key, pair.Value, fc);

                }

                
                var isHasFlowFilter = fieldInfos.Any(f => f.Key.IsFlowFilter);
                var isHasNonFlowFilter = fieldInfos.Any(f => !f.Key.IsFlowFilter);

                IList<FlowFilterItem> flowFilterItems = null;

                if (isHasFlowFilter)
                {
                    List<FilterItem> flowFilters = FilterHelper.GetFlowFilterItems(Page);
                    var flowFiltersCopy = new List<ListFilterCriteria>();

                    foreach (FilterItem filterItem in flowFilters)
                    {
                        string fieldValue;
                        fieldInfos.TryGetValue(Page.GetFieldByName(filterItem.Field.Name), out fieldValue);

                        if (fieldValue != null)
                        {
                            filterItem.Filter.FieldValue.SetEditable(fieldValue, false);
                        }

                        flowFiltersCopy.Add(new ListFilterCriteria(filterItem.Filter, ListFilterType.ConfiguredGrouped,
                            false));
                    }

                    flowFilterItems = FilterHelper.SaveFlowFilters(GetFlowFilterPages(), flowFiltersCopy);

                    if (!isHasNonFlowFilter)
                    {
                        OnFlowFiltersApplied(flowFilterItems);
                        SetNextBarcodeFieldIfNeeded();
                        return;
                    }
                }

                SetNextBarcodeFieldIfNeeded();

                ApplyFilterIconState();

                var barcodeFromList = new BarcodeFromList(originalBarcode, field, barcode);

                string[] selectedValues = new []{barcodeEncoded};

                if (isHasFlowFilter)
                {
                    OnFlowFiltersApplied(flowFilterItems, () =>
                    {
                        Refresh(null, ListRefreshType.FilterByBarcode, beforeBarcodingInfo, selectedValues, true, barcodeFromList);
                    });
                }
                else
                {
                    Refresh(null, ListRefreshType.FilterByBarcode, beforeBarcodingInfo, selectedValues, true, barcodeFromList);
                }

                
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);

                if (ex is Barcode.Exceptions.RegExBarcodeException)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_BARCODE_REGEX_NO_MATCH, null, GetModalOwner());
                }
                else
                {
                    ErrorHelper.ShowError(ex, null, GetModalOwner());
                }
            }
        }

        private void AddBarcodePartToFilter(Field barcodeField, IFieldValue barcodedFieldValue, ListFilterCriteria barcodeCriteria)
        {
            if (barcodeCriteria == null)
            {
                if (!barcodeField.IsFlowFilter)
                    _Filter.AddConfigured(barcodeField, barcodedFieldValue, FilterSearchType.Equal, true, false);
            }
            else
            {
                if (!barcodeField.IsFlowFilter)
                    SetBarcodeValueToFilter(barcodedFieldValue, barcodeCriteria);
                else
                    _Filter.RemoveConfigured(barcodeField.Name, false);
            }
        }

        private static void SetBarcodeValueToFilter(IFieldValue barcodedFieldValue, ListFilterCriteria barcodeCriteria)
        {
            barcodeCriteria.FieldValue = barcodedFieldValue;
            barcodeCriteria.SearchType = FilterSearchType.Equal;
        }

        private void SetNextBarcodeFieldIfNeeded()
        {
            if (BarcodeManager.IsSingleFocusVisible &&
                BarcodeSettingsManager.Instance.Settings.FocusBehavior == BarcodeFocusBehavior.NextFieldAfterScan)
            {
                SetNextBarcodeField();
            }
        }

        private void SetNextBarcodeField()
        {
            if (_BarcodeableFields.Count <= 1)
                return;

            for (int index = 0; index < _BarcodeableFields.Count; index++)
            {
                
                if (_BarcodeableFields[index][0].Field.Name == _FieldToBarcode.Name)
                {
                    int nextIndex;
                    if (index == _BarcodeableFields.Count - 1)
                        nextIndex = 0;
                    else
                        nextIndex = index + 1;
                    _FieldToBarcode = _BarcodeableFields[nextIndex][0].Field;
                    SetBarcodeButtonTextToCurrentField();
                    break;
                }
            }
        }

        private void SetBarcodeButtonTextToCurrentField()
        {
            _View.SetToolbarItemText("BARCODE", _FieldToBarcode.LocalizedName);
        }

        public static void CollectBarcodeFields(Page page, ListFilter filter, Field currentFieldToBarcode, out IList<IList<BarcodeFieldInfo>> barcodeFieldInfos, out Field fieldToBarcode)
        {
            if (!BarcodeManager.IsInitialized || !BarcodeManager.IsEnabled)
            {
                barcodeFieldInfos = new List<IList<BarcodeFieldInfo>>();
                fieldToBarcode = null;
                return;
            }
            
            barcodeFieldInfos = RelatedBarcodeHelper.GetBarcodeFieldsForPage(page, filter, false);

            if (barcodeFieldInfos.Count == 0)
            {
                fieldToBarcode = null;
                return;
            }

            if (currentFieldToBarcode == null)
            {
                fieldToBarcode = barcodeFieldInfos[0][0].Field;
                return;
            }

            Field matchingFieldInList = null;

            foreach (IList<BarcodeFieldInfo> infos in barcodeFieldInfos)
            {
                Field f = infos[0].Field;
                if (f.Name == currentFieldToBarcode.Name)
                {
                    matchingFieldInList = f;
                    break;
                }
            }

            if (matchingFieldInList != null)
            {
                fieldToBarcode = matchingFieldInList;
                return;
            }
            fieldToBarcode = barcodeFieldInfos[0][0].Field;
        }

        private IList<BarcodeFieldInfo> FindCurrentBarcodeFieldInfos()
        {
            return _BarcodeableFields.First(infos => infos[0].Field.Name == _FieldToBarcode.Name);
        }

        public override void HandleFocusChange(FocusChangeInfo info)
        {
            base.HandleFocusChange(info);

            ShowHideBarcodeFocus(info, null);

            if (ShortcutHelper.IsShortcutEnabled)
            {
                if (info.RowFocusChangeInfoSet != null)
                {
                    if (info.RowFocusChangeInfoRemove == null)
                    {
                        DisplayRowFocus(info.RowFocusChangeInfoSet.ListItemId);
                    }
                    else
                    {
                        if (info.RowFocusChangeInfoSet.ListItemId != info.RowFocusChangeInfoRemove.ListItemId)
                        {
                            DisplayRowFocus(info.RowFocusChangeInfoSet.ListItemId, info.RowFocusChangeInfoRemove.ListItemId);
                            // Focus is changed on paged list.
                            _View.ScrollToItem( info.RowFocusChangeInfoSet.ListItemId.VisibleIndex.Value, false );
                        }
                    }
                }
                else if (info.RowFocusChangeInfoRemove != null)
                {
                    RemoveRowFocus();
                }
            }

            if (info.OpenedListItemIdRemove != null || info.OpenedListItemIdSet != null)
            {
                if (MNPlatform.Inst.PlatformType != MNPlatformType.Portal || _Rows.Count > 0)
                {
                    StartRowChangeTracking();

                    if (info.OpenedListItemIdRemove != null)
                    {
                        _Rows[info.OpenedListItemIdRemove.Index].IsOpen = false;
                    }

                    if (info.OpenedListItemIdSet != null)
                    {
                        _Rows[info.OpenedListItemIdSet.Index].IsOpen = true;
                        _View.ShowRowChanges(ListItemRowAction.SetOpenedFocus, _RowChanges);
                    }
                    else
                    {
                        _View.ShowRowChanges(ListItemRowAction.RemoveOpenedFocus, _RowChanges);
                    }
                }
            }
        }

        private void ShowHideBarcodeFocus(FocusChangeInfo focusChangeInfo, ListFocusInfo focusInfo)
        {
            if (focusChangeInfo != null)
            {
                if (focusChangeInfo.BarcodeFocusChangeInfoSet != null || focusChangeInfo.BarcodeFocusChangeInfoRemove != null)
                {
                    bool set = focusChangeInfo.BarcodeFocusChangeInfoSet != null;
                    if (focusInfo != null)
                        set = focusInfo.HasBarcodeFocus;

                    SetBarcodeIconState(set);
                }
            }
        }

        public void ShowHideQuickActions(Card.Card card)
        {
            if (_Selectable || MNPlatform.Inst.PlatformBehavior.PagingType == PagingType.Single)
                return;

            StartRowChangeTracking();
            ShowIconType showIconType = CalculateShowQuickActionType();

            foreach (var row in _Rows)
            {
                row.ShowQuickAction = showIconType;
            }

            _View.ShowRowChanges(ListItemRowAction.HideQuickAction, _RowChanges);
        }

        public override void ScrollToSelectedItem()
        {
            ActionHelper.CallInThread(() => MNPlatform.Inst.BeginInvoke.Invoke(() => ScrollToLastUsedListItem()));
        }

        public void ScrollToLastUsedListItem()
        {
            if (_Items == null || _Items.Count == 0)
                return;

            ListItemIdentifier itemKey = _FocusManager.GetListOpenedRowListItemId(PageIndex);

            if (_View != null)
            {
                if (_LastQuickActionItemId != null)
                {
                    if (_Items.Count == 0 || _LastQuickActionItemId.Index > _Items.Count - 1)
                    {
                        _LastQuickActionItemId = null;
                        return;
                    }
                    _View.ScrollToItem(_LastQuickActionItemId.VisibleIndex.Value, false);
                }
                else if (itemKey != null)
                {
                    _View.ScrollToItem(itemKey.VisibleIndex.Value, false);
                }
            }
        }


        public void RecalculateQuickActions()
        {
            if (!Page.HasQuickActionField)
                return;

            StartRowChangeTracking();

            var navActions = ListToolbarItemCollector.LoadHiddenFieldNamesForQuickActions(Page);
            QuickActionControlType prevControlType = _QuickActionControlType;
            _QuickActionControlType = CalculateQuickActionControlType(navActions);

            if (_QuickActionControlType != prevControlType)
            {
                UpdateList();
                return;
            }

            Dictionary<Field, Dictionary<QuickActionType, Dictionary<string, QuickActionMenuItem>>> fieldValueToNavigateFactory = null;
            ShowIconType showIconType = CalculateShowQuickActionType();
            for (int i = 0; i < _Items.Count; i++)
            {
                List<QuickActionMenuItem> resultMenu;
                string iconName;
                string secondIconName;

                fieldValueToNavigateFactory = CollectQuickActionMenuItems(navActions, fieldValueToNavigateFactory, _Items[i], out resultMenu, out iconName, out secondIconName);

                _Rows[i].QuickActionMenuItems = resultMenu;
                _Rows[i].SetQuickActionIcons(iconName, secondIconName);

                _Rows[i].ShowQuickAction = showIconType;

            }

            _View.ShowRowChanges( ListItemRowAction.ShowQuickAction, _RowChanges );
        }


        public ListState GetState()
        {
            var state = new ListState();
            state.PageName = Page.Name;
            state.TagName = TagName;
            state.ReadOnly = _ReadOnly;
            state.InitialRefresh = _InitialRefresh;
            state.ParentFieldCaption = _ParentFieldCaption;


            state.OpenedByDefaultDrillDown = OpenedByDefaultDrillDown;

            state.FavoriteId = null;
            if (FavoriteId != null)
                state.FavoriteId = FavoriteId.Value;

            if (_ParentHierarchyItem != null)
                state.ParentHierarchyItem = new ParentHierarchyItemState(_ParentHierarchyItem);

            state.SelectedItems = new List<SelectedListItemState>();

            if (_MultiSelectMode)
            {
                for (int i = 0; i < _Rows.Count; i++)
                {
                    ListItemRow row = _Rows[i];

                    if (row.Selected)
                    {
                        ListItem item = _Items[i];

                        var itemState = new SelectedListItemState()
                        {
                            Index = item.Index
                        };

                        if (item.OfflineCardId != null)
                        {
                            itemState.OfflineCardId = item.OfflineCardId.Value;
                        }
                        else
                        {
                            itemState.KeyValues = item.GetKeys();
                        }

                        itemState.QuickActionResult = (int)row.QuickActionResult;

                        state.SelectedItems.Add(itemState);
                    }
                }
            }

            state.ModifiedValues = new List<ListItemModifiedValuesState>();

            for (int i = 0; i < _Rows.Count; i++)
            {
                if (_Rows[i].IsModified)
                {
                    ListItem item = _Items[i];

                    var modValueState = new ListItemModifiedValuesState()
                    {
                        Index = item.Index
                    };

                    if (item.OfflineCardId != null)
                    {
                        modValueState.OfflineCardId = item.OfflineCardId.Value;
                    }
                    else
                    {
                        modValueState.KeyValues = item.GetKeys();
                    }

                    modValueState.FieldNames = new List<string>();
                    modValueState.Values = new List<string>();
                    foreach (ListItemField field in item.Values)
                    {
                        if (field.IsModified)
                        {
                            modValueState.FieldNames.Add(field.Field.Name);
                            modValueState.Values.Add(field.Value);
                        }
                    }
                    state.ModifiedValues.Add(modValueState);
                }
            }

            if (_Filter.IsPredefinedSet)
            {
                state.PredefinedFilters = new List<StateFilter>();
                foreach (ListFilterCriteria fc in _Filter.Predefined)
                {
                    state.PredefinedFilters.Add(new StateFilter(fc));
                }
            }

            if (_Filter.IsConfiguredSet(false))
            {
                state.ConfiguredFilters = new List<StateFilter>();
                foreach (ListFilterCriteria fc in _Filter.Configured)
                {
                    state.ConfiguredFilters.Add(new StateFilter(fc));
                }
            }

            state.IsVisible = IsVisible;

            state.IsMultiSelectMode = _MultiSelectMode;

            state.ManuallyAddedItems = new List<ListItemIdState>();

            if (_Items != null)
            {
                foreach (var item in _Items.Where(i=>i.IsManuallyAdded))
                {
                    state.ManuallyAddedItems.Add(new ListItemIdState(item.Identifier));
                }
            }

            if (Page.IsRFIDPage && _Items != null)
            {
                if (_Items.Count > 0)
                {
                    if (Page.RFIDGS1Field == null || Page.RFIDHexaField == null ||
                        Page.RFIDFailedReasonField == null)
                    {
                        state.RFIDItemsWithNotPersistedInfo = new List<RFIDListItemState>();

                        // check the items for not persited info
                        foreach (RFIDListItem item in _Items)
                        {
                            var itemState = new RFIDListItemState();
                            bool addedItem = false;

                            if (Page.RFIDHexaField == null)
                            {
                                itemState.Hexa = item.GetRFIDHexa();

                                if (!String.IsNullOrEmpty(itemState.Hexa))
                                    addedItem = true;
                            }

                            if (Page.RFIDGS1Field == null)
                            {
                                itemState.Text = item.GetRFIDText();

                                if (!addedItem && !String.IsNullOrEmpty(itemState.Text))
                                    addedItem = true;
                            }

                            if (Page.RFIDFailedReasonField == null)
                            {
                                if (item.GetRFIDStatus() == RFIDItemStatus.Failed)
                                {
                                    itemState.FailedReason = item.GetRFIDFailedReason();

                                    if (!addedItem && !String.IsNullOrEmpty(itemState.FailedReason))
                                        addedItem = true;
                                }
                            }

                            if (addedItem)
                            {
                                itemState.Id = new ListItemIdState(item.Identifier);

                                state.RFIDItemsWithNotPersistedInfo.Add(itemState);
                            }
                        }
                    }
                }
            }

            return state;
        }
    }
}
