/*
 * Runs the list page's quick actions, multi-row edits, deletes and map view on top of two parallel
 * collections: _Items holds the list data and _Rows holds the displayed rows, both indexed by
 * ListItem.Index. Each edit path wraps its changes in StartRowChangeTracking, replaces the edited
 * ListItem with a modified clone, and then pushes the collected _RowChanges to _View via
 * ShowRowChanges. Edits from the quick boolean, the quick edit and the lookup all arrive in
 * OnCardItemEdited, which calls StartUpdate to send modified items to the page action starter.
 * OnQAFunctionExecutionFailed then receives the per-row results of updates, functions and deletes,
 * clears the rows' in-progress flags and scrolls to the lowest failed row. The map half toggles
 * _IsMapMode on a background worker, builds map points for the first NUMBER_OF_MAP_POINTS items
 * and warns once per item and address text about points without coordinates.
 */
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.GPSTracking;
using AldeLin.ListAndCard;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Map;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.Shortcut;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.List
{
    public partial class ListController : ListAndCardControllerBase, CardItemModifyHelper.ICardItemEditedListener, IPageActionProcessingEvents, IEditorContoller
    {
        private bool OnQuickEditBoolChanged(int index, bool value)
        {
            // Focus handling, the last quick action id and the read state are all updated before
            // the disabled check below, so they take effect even when the toggle is rejected.
            ListItem listItem = _Items[index];
            _FocusManager.HandleListQuickEditBoolChanged(PageIndex, listItem.Identifier);
            _LastQuickActionItemId = listItem.Identifier;
            ListItemRow row = _Rows[index];
            if (_IsUnreadStateTrackingEnabled) 
            {
                MakeRead(true, row);
            }
            // Takes the field of the first boolean quick action menu item;
            // CalculateQuickActionControlType yields OneBoolOnly only when a single boolean field
            // is eligible for quick actions.
            Field field = row.QuickActionMenuItems.First((mi) => { return mi.Field.IsBoolean; }).Field;
            if (row.ShowQuickAction == ShowIconType.ShowDisabledIconOrPlace)
            {
                // If some following page is opened ignore quick boolean check value change                
                MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.QUICK_ACTION_CLOSE_WARNING, null);
                // Returning false lets the caller know the toggle was not accepted.
                return false;
            }
            bool wasItemModified = false;
            StartRowChangeTracking();
            // A second tap on an item that is already modified undoes the pending change instead
            // of queuing a new one, and the method returns before any update is started.
            if (listItem.IsModified)
            {
                ResetListItemModification(listItem, row, field);
                wasItemModified = true;
            }
            else
            {
                // Applies the value locally right away so the row shows the new state before the
                // update runs.
                ModifyListItem(field, new BooleanFieldValue(value), listItem, row);
            }
            row.QuickEditBoolValue = value;
            _View.ShowRowChanges(ListItemRowAction.Update, _RowChanges);
            if (wasItemModified)
            {
                return true;
            }
            // A card item is built from the page and item, with its modified value set to the new
            // boolean, and passed to OnCardItemEdited with valueChanged true. That routes this
            // edit through the same path as a card edit, which modifies the item and calls
            // StartUpdate.
            Card.CardItem cardItem = CardCreator.CreateCard(Page, listItem).GetCardItemByField(field);
            cardItem.SetRestoredValues(cardItem.ValueOriginal, new BooleanFieldValue(row.QuickEditBoolValue));
            ((CardItemModifyHelper.ICardItemEditedListener)this).OnCardItemEdited(new CardItem[] { cardItem }, new bool[] { true }, null, false, new List<ListItem>() { listItem });
            return true;
        }

        /// <summary>
        /// Returns true, after showing a warning, when any selected row is still waiting for an
        /// update result, so callers can stop before acting on that selection again.
        /// </summary>
        private bool CheckSelectedListItemsInUpdate()
        {
            if (_Rows.Any(x => x.Selected && x.IsUpdateInProgress))
            {
                MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.WARNING_UPDATE_IN_PROGRESS, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks only visible rows and maps each selected row back to its ListItem through
        /// row.Index. When the flag is set it resets each selected row's QuickActionResult to
        /// NotExecuted, which clears the previous result before a new run.
        /// </summary>
        private IList<ListItem> CollectSelectedListItems(bool clearQuickActionExecutedSuccessfully)
        {
            List<ListItem> result = new List<ListItem>();
            var rows = GetVisibleRows();
            for (int a = 0; a < rows.Count(); a++)
            {
                ListItemRow row = rows[a];
                if (row.Selected)
                {
                    result.Add(_Items[row.Index]);
                    if (clearQuickActionExecutedSuccessfully)
                    {
                        row.QuickActionResult = QuickActionResult.NotExecuted;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Toolbar actions apply to the selection, so rowIndex is null; the selected rows are
        /// marked read first when unread tracking is on.
        /// </summary>
        private void ExecuteQuickActionByToolbar(string id, MNMenuItem toolbarItem)
        {
            if (_IsUnreadStateTrackingEnabled)
            {
                MakeRead(true, _Rows.Where((r) => { return r.Selected; }));
            }
            ExecuteQuickAction(null, id, toolbarItem.Title);
        }

        private void ExecuteQuickAction(int? rowIndex, string menuId, string caption)
        {
            QuickActionType actionType;
            // The menu id carries both the field name and the action type; the parser returns the
            // name and sets actionType through the out parameter.
            string fieldName = ListToolbarItemCollector.ParseQuickActionId(menuId, out actionType);
            ExecuteQuickAction(rowIndex, Page.GetFieldByName(fieldName), caption, actionType);
        }

        private void ExecuteQuickAction(int? rowIndex, Field field, string caption, QuickActionType actionType)
        {
            Trace.LogInfo("[::] Execute quick action: index = " + (rowIndex.HasValue ? rowIndex.Value.ToString() : " selected ") + " - " + field.Name);

            // get relevant rows
            List<ListItem> listItemsToExecute = new List<ListItem>();
            // A row index means the action came from one row's own quick action control, while
            // null means it applies to the current multi-selection.
            if (rowIndex != null)
            {
                // quick action for single row
                listItemsToExecute.Add(_Items[rowIndex.Value]);
            }
            else
            {
                // Only the selection path checks for rows with an update in progress.
                if (CheckSelectedListItemsInUpdate())
                { 
                    return; 
                }
                //quick action for several selected rows
                listItemsToExecute.AddRange(CollectSelectedListItems(true));
            }
            _LastQuickActionItemId = listItemsToExecute.First().Identifier;

            // do not force to refresh list item after quick action - they are refreshed automatically            
            switch (actionType)
            {
                case QuickActionType.Function:
                case QuickActionType.Button:
                    ExecuteQAFunctionsOrButtonPressed(listItemsToExecute, field, caption, actionType);
                    break;
                // Flow-field and print actions act on a single item, so only the first collected
                // item is used even when several rows are selected.
                case QuickActionType.FlowFieldCard:
                case QuickActionType.FlowFieldList:
                case QuickActionType.FlowFieldReport:
                    ExecuteQAFlowFieldOpen(listItemsToExecute[0], field, actionType);
                    break;
                case QuickActionType.OfflinePrintingHtml:
                case QuickActionType.OfflinePrintingZpl:
                    ExecuteQAPrint(listItemsToExecute[0], field, actionType);
                    break;
                case QuickActionType.Edit:
                    ExecuteQuickEdit(listItemsToExecute, field, caption);
                    break;                                   
            }
        }

        /// <summary>
        /// Functions and button presses both go through a confirmation keyed by a remember id and
        /// differ only in which page action starter method runs inside the callback.
        /// </summary>
        private void ExecuteQAFunctionsOrButtonPressed(IList<ListItem> listItemsToExecute, Field field, string caption, QuickActionType actionType)
        {
            bool isFunction = actionType == QuickActionType.Function;
            
            string rememberId;
            // Single-item and multi-item runs use different setting ids, so a stored "don't ask
            // again" answer for one does not apply to the other.
            if (listItemsToExecute.Count() == 1)
            {
                rememberId = DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.FunctionButton, Page, field);
            }
            else
            {
                rememberId = DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.FunctionButtonListMulti, Page, field);
            }
            // The work is wrapped in a callback that receives a GPS position and is handed to
            // ExecuteFunctionWithQuestion together with field.RecordGPS. Marking items read and
            // starting the action happen only when that callback runs.
            Action<GPSTracking.GPSTrackingPosition> callback = (gps) =>
            {
                if (_IsUnreadStateTrackingEnabled)
                {
                    MakeRead(true, listItemsToExecute);
                }
                // The open parameters come from the first item and are shared by all items in the
                // run.
                CardOpenByListItemParam param = CreateListItemOpenParam(listItemsToExecute.First());
                if (isFunction)
                {
                    _ActionListener.CreatePageActionStarter().ExecuteFunctionOnListItems(listItemsToExecute, field,
                        param, OnQAFunctionExecutionFailed, gps);
                }
                else
                {
                    _ActionListener.CreatePageActionStarter().ExecuteOnPressedScriptOrOperationOnListItems(listItemsToExecute, field,
                        param, OnQAFunctionExecutionFailed, gps);
                }
            };
            ExecuteFunctionWithQuestion(rememberId, caption, callback, field.RecordGPS, null);
        }


        /// <summary>
        /// Receives per-row results keyed by row index from updates, functions and deletes, whether
        /// or not any of them failed.
        /// </summary>
        private void OnQAFunctionExecutionFailed(IDictionary<int, QuickActionResult> results)
        {
            StartRowChangeTracking();
            int maxVisibleIndexOfFailed = 0;
            foreach (KeyValuePair<int, QuickActionResult> result in results)
            {
                ListItemRow row = _Rows[result.Key];
                // Only final results (Failed or Executed) clear the in-progress flag; any other
                // result leaves the row marked as updating, which keeps
                // CheckSelectedListItemsInUpdate and IsUpdateInProgress blocking it.
                if (result.Value == QuickActionResult.Failed || result.Value == QuickActionResult.Executed)
                {
                    row.IsUpdateInProgress = false;
                }
                row.QuickActionResult = result.Value ;
                // Tracks the largest visible index among failed rows, so failures at visible
                // indexes 3 and 7 scroll the list to 7; with no failures it scrolls to 0.
                if (result.Value == QuickActionResult.Failed)
                {
                    if (row.VisibleIndex.Value > maxVisibleIndexOfFailed)
                    {
                        maxVisibleIndexOfFailed = row.VisibleIndex.Value;
                    }
                }
            }
            _View.ShowRowChanges(ListItemRowAction.Update, _RowChanges);
            _View.ScrollToItem(maxVisibleIndexOfFailed, false);
        }

        private void ExecuteQAFlowFieldOpen(ListItem listItem, Field field, QuickActionType actionType)
        {
            if (_IsUnreadStateTrackingEnabled)
            {
                MakeRead(true, new ListItem[] { listItem });
            }
            // The open parameters are derived from the same item the flow field is opened for.
            CardOpenByListItemParam param = CreateListItemOpenParam(listItem);
            switch (actionType)
            {
                case QuickActionType.FlowFieldCard:
                    _ActionListener.CreatePageActionStarter().OpenFlowFieldCardOnListItem(listItem, field, param, FlowFieldListOpenType.WithScroll);
                    break;
                case QuickActionType.FlowFieldList:
                    _ActionListener.CreatePageActionStarter().OpenFlowFieldListByListItem(listItem, field, param, FlowFieldListOpenType.WithScroll, true);
                    break;
                case QuickActionType.FlowFieldReport:
                    _ActionListener.CreatePageActionStarter().OpenFlowFieldReportByListItem(listItem, field, param, FlowFieldListOpenType.WithScroll);
                    break;
            }
        }

        /// <summary>
        /// Prints the single item as HTML or ZPL, depending on the quick action type.
        /// </summary>
        private void ExecuteQAPrint(ListItem listItem, Field field, QuickActionType actionType)
        {
            if (_IsUnreadStateTrackingEnabled)
            {
                MakeRead(true, new ListItem[] { listItem });
            }
            CardOpenByListItemParam param = CreateListItemOpenParam(listItem);
            switch (actionType)
            {
                case QuickActionType.OfflinePrintingHtml:
                    _ActionListener.CreatePageActionStarter().PrintHtmlOnListItem(listItem, field, param);
                    break;
                case QuickActionType.OfflinePrintingZpl:
                    _ActionListener.CreatePageActionStarter().PrintZplOnListItem(listItem, field, param);
                    break;
            }
        }

        /// <summary>
        /// True while any row awaits an update result; OnCardItemEdited uses it to avoid starting a
        /// second update.
        /// </summary>
        private Boolean IsUpdateInProgress
        {
            get
            {
                return _Rows.Any(r => r.IsUpdateInProgress);
            }
        }

        /// <summary>
        /// Edits one field for one or more items through a card built from the first item, so the
        /// editor opens with that item's value.
        /// </summary>
        private void ExecuteQuickEdit(IList<ListItem> listItems, Field field, string caption)
        {
            if (_IsUnreadStateTrackingEnabled)
            {
                MakeRead(true, listItems);
            }
            Card.Card card = CardCreator.CreateCard(Page, listItems[0]);

            Card.CardItem cardItem = card.GetCardItemByField(field);
            bool valueIsChanged = false;
            // With several items the editor keeps the first item's value only when every item
            // holds the same raw value. For example, values A, A, B reset minValue to null at the
            // third item, and the card item falls back to the field's minimum value.
            if (listItems.Count > 1)
            {
                string minValue = null;
                foreach (ListItem listItem in listItems)
                {
                    int index = listItem.Index;
                    ListItemRow row = _Rows[index];
                    ListItemField listItemField = listItem.GetFieldByName(field.Name);
                    if (listItem.IsModified)
                    {
                        // Any already modified item among those scanned makes the helper treat the
                        // value as changed.
                        valueIsChanged = true;
                    }
                    if (minValue == null)
                    {
                        minValue = listItemField.Value;
                        continue;
                    }
                    // Compares raw string values of the field, not formatted texts.
                    if (minValue != listItemField.Value)
                    {
                        minValue = null;
                        break;
                    }
                }
                if (minValue == null)
                {
                    // All values are different - set default
                    cardItem.ValueOriginal.SetToMinValue();
                    cardItem.ValueModified.SetToMinValue();
                }
            }
            CardOpenByListItemParam param = CreateListItemOpenParam(listItems[0]);
            // Lookup fields open a lookup list over all items instead of the modify helper.
            if (cardItem.IsForLookupEditing)
            {
                // If field has lookup and selective code
                _ActionListener.CreatePageActionStarter().OpenLookupListOnListItems(listItems, cardItem, param, null, caption, valueIsChanged);
                return;
            }
            // Both paths pass listItems along, and OnCardItemEdited casts its param back to
            // IList<ListItem>, so the object passed here must be that list.
            CardItemModifyHelper helper = new CardItemModifyHelper(this, _ProgressView, Page, null, ShortcutHelper.IsShortcutEnabled);
            helper.Modify(card, cardItem, false, caption, valueIsChanged, listItems);
        }

        void CardItemModifyHelper.ICardItemEditedListener.OnCardItemEdited(IList<CardItem> cardItems, IList<bool> valueChangeds, ModalDialogButtonType? buttonType, bool isLookup, object param)
        {
            // param is the item list that ExecuteQuickEdit or OnQuickEditBoolChanged passed in.
            IList<ListItem> listItems = (IList<ListItem>)param;
            // In a multi-item edit the new value can match the first item but not the others, so
            // the edit is dropped only when it is unchanged and already equals every item's value.
            if (!valueChangeds[0] && !IsAnyMultiSelectedItemModified(listItems, cardItems[0]))
            {
                return;
            }
            StartRowChangeTracking();
            // Only the first card item is applied, to every item in the list.
            foreach (ListItem listItem in listItems)
            {
                ListItemRow row = _Rows[listItem.Index] ;
                ModifyListItem(cardItems[0], listItem, row);
            }
            // A new update is started only when no row is already updating; items modified here
            // while another update runs are not sent by this call.
            if (!IsUpdateInProgress)
            {
                StartUpdate(null);
            }
            _View.ShowRowChanges(ListItemRowAction.Update, _RowChanges);
        }

        private void ModifyListItem(CardItem cardItem, ListItem listItem, ListItemRow row)
        {
            ModifyListItem(cardItem.Field, cardItem.ValueModified, listItem, row);
        }

        private void ModifyListItem(Field field, IFieldValue value, ListItem listItem, ListItemRow row)
        {
            // The item is never changed in place: a clone gets the new value and refreshed texts,
            // and it replaces the entry in _Items. The entry at the original item's Index is
            // removed and the clone is inserted at the clone's Index.
            ListItem newListItem = listItem.Clone();
            ListItemField listItemField = newListItem.GetFieldByName(field.Name);
            listItemField.ModifyValue(value.GetReal());
            newListItem.RefreshTexts(Page.TextFormats);
            _Items.RemoveAt(listItem.Index);
            _Items.Insert(newListItem.Index, newListItem);
            // The row's modified flag follows the field's own modified state, so setting a value
            // back to its original clears it.
            row.IsModified = listItemField.IsModified;
            // Row texts are taken from newListItem, whose texts were just refreshed.
            row.FirstLine = newListItem.FirstLine;
            row.SecondLine = newListItem.SecondLine;
            row.SetTexts(newListItem.GridTexts, Page.TextFormats.ListItemGridTexts);
        }

        /// <summary>
        /// Converts each item's raw value through FieldValueFactory so it can be compared with the
        /// edited value by Equals. Returns true at the first item whose value differs and false for
        /// an empty list.
        /// </summary>
        private bool IsAnyMultiSelectedItemModified(IList<ListItem> listItems, CardItem cardItem)
        {
            foreach (ListItem listItem in listItems)
            {
                ListItemField listItemField = listItem.GetFieldByName(cardItem.Field.Name);
                IFieldValue value = FieldValueFactory.CreateWithRealValue(listItemField.Field, listItemField.Value);
                if (!cardItem.ValueModified.Equals(value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing and returns false on pages without a quick action field or when the list is
        /// opened for selection.
        /// </summary>
        private bool StartUpdate(ListPageInfo updatedListPageInfo)
        {
            if (!Page.HasQuickActionField || _Selectable) return false;
            List<ListItem> listItems = new List<ListItem>();
            ListItemsManager updatedItemManager = null;
            // When refreshed page data is given, the refreshed items are looked up by identifier.
            if (updatedListPageInfo != null)
            {
                updatedItemManager = new ListItemsManager(Page, updatedListPageInfo.OriginalListItems, false);
            }
            // Relies on _Rows[i] and _Items[i] referring to the same entry.
            for (int i = 0; i < _Rows.Count; i++)
            {
                ListItem listItem = _Items[i];
                if (listItem.IsModified)
                {
                    if (updatedListPageInfo != null)
                    {
                        var updatedItem = updatedItemManager.FindListItemByIdentifier(listItem.Identifier);

                        // Skips a locally modified item whose refreshed version is also still
                        // modified, and sends only the others.
                        if (updatedItem != null && updatedItem.IsModified) { continue; }
                    }
                    // Rows are flagged before the update is sent; OnQAFunctionExecutionFailed
                    // clears the flags once results arrive.
                    _Rows[i].IsUpdateInProgress = true;
                    listItems.Add(listItem);
                }                    
            }

            if (listItems.Count == 0)
            {
                // Returns false when no item is modified, so the caller can tell that nothing was
                // sent.
                return false;
            }
            CardOpenByListItemParam param = CreateListItemOpenParam(listItems[0]);
            _ActionListener.CreatePageActionStarter().UpdateOnListItems(listItems, param, new Action<IDictionary<int, QuickActionResult>>(OnQAFunctionExecutionFailed));
            return true;
        }

        void CardItemModifyHelper.ICardItemEditedListener.OnCardItemsEdited(IList<CardItem> cardItems)
        {
        }

        void CardItemModifyHelper.ICardItemEditedListener.OnCardItemEditedByBarcodeScan(CardItem cardItem)
        {
        }

        void CardItemModifyHelper.ICardItemEditedListener.OnCardItemReset(CardItem cardItem, object param)
        {
            // param is the item list passed to the modify helper; only items that are actually
            // modified are reset, for the card item's field.
            IList<ListItem> listItems = (IList<ListItem>)param;
            StartRowChangeTracking();
            foreach (ListItem listItem in listItems)
            {
                ListItemRow row = _Rows[listItem.Index];
                if (listItem.IsModified)
                {
                    ResetListItemModification(listItem, row, cardItem.Field);
                }
            }
            _View.ShowRowChanges(ListItemRowAction.Update, _RowChanges);
        }

        void CardItemModifyHelper.ICardItemEditedListener.OnCardItemEditingCanceled(CardItem cardItem)
        {
        }

        void CardItemModifyHelper.ICardItemEditedListener.OnCardItemVisibleValueChanged(IList<CardItem> cardItems)
        {
        }

        public void ShowLookupListEditor(LookupListResultItem lookupListResultItem)
        {
            // The helper is created without a card item; the lookup result supplies what the
            // editor shows for this page.
            CardItemModifyHelper helper = new CardItemModifyHelper(this, _ProgressView, (CardItem)null, ShortcutHelper.IsShortcutEnabled);
            helper.ShowLookupListEditor(Page, lookupListResultItem);
        }

        private void DeleteSelected()
        {
            // A stored answer for this page's delete question skips the dialog entirely.
            string rememberId = DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.DeleteCard, Page);
            bool deleteConfirmed = SessionManager.Instance.SettingsByLogin.LoadSettingBool(rememberId);

            Action deleteAction = () =>
            {
                // The in-progress check and the selection are evaluated when the delete runs,
                // which may be after the dialog closes.
                if (CheckSelectedListItemsInUpdate()) { return; }
                IList<ListItem> listItems = CollectSelectedListItems(false);
                // RFID pages delete by page index without open parameters or a result callback;
                // other pages report per-row results to OnQAFunctionExecutionFailed.
                if (Page.IsRFIDPage)
                {
                    _ActionListener.CreatePageActionStarter().DeleteRFIDItems(PageIndex, listItems);
                }
                else
                {
                    // Use one of all selected list items for creating open parameters as opened page - no matter which concrete list item
                    _ActionListener.CreatePageActionStarter().DeleteCardsByListItems(listItems, CreateListItemOpenParam(listItems.First()), OnQAFunctionExecutionFailed);
                }
            };
            if (deleteConfirmed)
            {
                deleteAction();
            }
            else
            {
                // Cancel does nothing. Confirming with the checkbox set stores the answer so later
                // deletes on this page skip the question.
                MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithCheckbox(Strings.WARNING_TITLE, Strings.DELETE_QUESTION, Strings.QUESTION_DIALOG_DONT_ASK, false, (ok, isChecked) =>
                {
                    if (!ok) { return; }
                    if (isChecked) 
                    {
                        SessionManager.Instance.SettingsByLogin.SaveSetting(rememberId, true);
                    }
                    deleteAction();
                });                
            }
        }

        private String GetMultiSelectTitle()
        {
            return GetMultiSelectTitle(_Rows.Where((r) => { return r.Selected;}).Count());
        }

        private String GetMultiSelectTitle(int selectedCount)
        {
            // Formats the selected count against the total row count, for example 3 and 10 for
            // three selected rows out of ten.
            return string.Format(Strings.MULTI_SELECTED_TITLE, selectedCount, _Rows.Count);
        }

        private string GetRFIDTitle()
        {
            // On RFID pages a non-empty selection shows the multi-select count; otherwise the
            // single-line title is shown.
            int selectedCount = _Rows.Where((r) => { return r.Selected; }).Count();
            if (selectedCount > 0)
            {
                return GetMultiSelectTitle(selectedCount);
            }
            
            return GetSingleLineTitle(true);
        }

        /// <summary>
        /// Checks run in order: selection mode, multi-select mode and a page without quick action
        /// fields all hide the control. A page that is not the last opened page shows it disabled,
        /// which OnQuickEditBoolChanged treats as a rejected toggle.
        /// </summary>
        private ShowIconType CalculateShowQuickActionType()
        {
            if (_Selectable) { return ShowIconType.Hide; }
            if (_MultiSelectMode) { return ShowIconType.Hide; }
            if (_QuickActionControlType == QuickActionControlType.None) { return ShowIconType.Hide; }
            if (!_ActionListener.IsLastOpenedPage(_PageIndex))
            {
                return ShowIconType.ShowDisabledIconOrPlace;
            }
            return ShowIconType.ShowIconOrPlace;
        }

        /// <summary>
        /// Scans the page fields that are eligible for quick actions. The first eligible boolean
        /// gives OneBoolOnly, and any eligible non-boolean field or a second eligible boolean
        /// returns MoreOrNotBool at once. For example, one boolean gives OneBoolOnly, two booleans
        /// or one text field give MoreOrNotBool, and no eligible field gives None.
        /// </summary>
        private QuickActionControlType CalculateQuickActionControlType(List<string> hiddenFieldNames)
        {
            // only one boolean field is allowed per page - no support of quick action when multiple boolean fields are on page

            QuickActionControlType result = QuickActionControlType.None;
            foreach (Field field in Page.Fields) {
                if (ListToolbarItemCollector.IsFieldForQuickActionByConfigAndHiddenFields(Page, field, hiddenFieldNames))
                {
                    if (field.IsBoolean && result == QuickActionControlType.None)
                    {
                        result = QuickActionControlType.OneBoolOnly;
                    }
                    else
                    {
                        return QuickActionControlType.MoreOrNotBool; 
                    }
                }
            }
            return result;
        }

        private bool CanChangeMapView
        {
            get
            {
                // If map is visible it is allowed to switch back - nothing can go wrong                
                if (_IsMapMode) { return true; }
                // Switching to the map needs an address field on the page, no pages opened after
                // this one, and an available map API key.
                if (!Page.HasAddressMobileType) { return false; }
                if (!_ActionListener.IsLastOpenedPage(_PageIndex))
                {
                    // Reading this property shows a warning when later pages are open, so it is
                    // meant to be read only when the user asks to switch.
                    MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.MAP_VIEW_CLOSE_NEXT_PAGES, null);
                    return false;
                }

                if (!GPSPositionHandler.CheckMapAPIKeyIsAvailable) { return false; }
                return true;
            }
        }

    private void ChangeMapView()
    {
        if (!CanChangeMapView)
        { 
            return; 
        }
        // These locals are filled by the background step and read by the completion step.
        List<MapPoint> mapPoints = null;
        List<MapPoint> mapPointsForWarning = null;
        Dictionary<ListItemIdentifier, string> newItemsIdsWithDisplayedGeocodingWarning = null;
        BackgroundWorkStarter.Start(_ProgressView, (p) =>
            {
                p.ProgressMessage = Strings.PLEASE_WAIT;
                // The mode is toggled inside the background step. Points are collected only when
                // entering map mode, so leaving it leaves mapPoints null, and that null is what
                // _MapPoints is set to below.
                _IsMapMode = !_IsMapMode;
                if (_IsMapMode)
                {
                    CollectMapPoints(_Items, _ItemsIdsWithDisplayedGeocodingWarning, 
                        out mapPoints, out mapPointsForWarning, out newItemsIdsWithDisplayedGeocodingWarning);
                }              
            },
            (ex) =>
            {
                // On an exception only the error is shown; the view, toolbar and _MapPoints are
                // not updated.
                if (ex != null)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, null);
                    return;
                }
                _MapPoints = mapPoints;                
                UpdateRowsOrMapPointsOnView(_Rows, _MapPoints);

                // The toolbar is rebuilt because its items depend on the current mode.
                CollectAndDisplayToolbarItems();

                if (mapPointsForWarning != null && mapPointsForWarning.Count > 0)
                {
                    string message = CreateNotDecodedAddressWarningMessage(mapPointsForWarning);
                    // The map limit warning is chained to the close of the address warning, so the
                    // two dialogs appear one after the other instead of together.
                    MNPlatform.Inst.MessageBoxHelper.ShowWarning(message, () => 
                    {
                        ShowMapLimitWarningIfNeeded(true);
                    },
                        new ModalDialogButton[] { new ModalDialogButtonText(ModalDialogButtonType.Close) }, null,
                        true, true); 
                    // The new warned-id dictionary is stored only here or in map mode, because
                    // leaving map mode yields null and the previous dictionary must be kept.
                    _ItemsIdsWithDisplayedGeocodingWarning = newItemsIdsWithDisplayedGeocodingWarning;
                }
                else
                {
                    if (_IsMapMode)
                    { 
                        _ItemsIdsWithDisplayedGeocodingWarning = newItemsIdsWithDisplayedGeocodingWarning; 
                    }
                    ShowMapLimitWarningIfNeeded(true);
                }                
            });             
    }

    /// <summary>
    /// Returns null for no points. Otherwise it returns the header text followed by one line per
    /// point, so two points give the header plus "\n - " and each point's FirstLine.
    /// </summary>
    public static string CreateNotDecodedAddressWarningMessage(IList<MapPoint> notFoundMapPoints)
    {
        if (notFoundMapPoints == null || notFoundMapPoints.Count == 0) { return null; }
        string res = Strings.MAP_VIEW_NOT_FOUND_ADDRESSES;
        foreach (MapPoint mp in notFoundMapPoints)
        {
            res += "\n - " + mp.FirstLine;             
        }        
        return res;
    }

    /// <summary>
    /// Passing null always stops at the isReloaded check, so this overload never shows the warning.
    /// </summary>
    private void ShowMapLimitWarningIfNeeded()
    {
        ShowMapLimitWarningIfNeeded(null);
    }

    private void ShowMapLimitWarningIfNeeded(bool? isReloaded)
    {
        // The warning is shown only in map mode, only when there are more rows than
        // NUMBER_OF_MAP_POINTS, only for a reload and only when no YES answer is stored.
        if (!_IsMapMode) { return; }
        if (_Rows.Count <= NUMBER_OF_MAP_POINTS) { return; }
        if (!isReloaded.HasValue || !isReloaded.Value) { return; }

        if (DontAskOrRememberHelper.LoadSetting(DontAskOrRememberHelper.Id.MapViewDisplayLimit) == AnswerStored.YES)
        { 
            return; 
        }
        MNPlatform.Inst.MessageBoxHelper.ShowWarningWithCheckBox(string.Format(Strings.MAP_VIEW_MAX_SIZE_REACHED, NUMBER_OF_MAP_POINTS), 
            Strings.ATTENTION_DO_NOT_SHOW_AGAIN, (isChecked) =>
        {
            // Only a checked box is saved; closing without it lets the warning appear again on the
            // next reload.
            if (!isChecked) { return; }
            DontAskOrRememberHelper.SaveSetting(DontAskOrRememberHelper.Id.MapViewDisplayLimit, isChecked);
        });
    }

    /// <summary>
    /// Builds map points for at most NUMBER_OF_MAP_POINTS items, plus the current device position
    /// when one is available, and returns the points that still need an address warning. It also
    /// returns the updated map from item identifier to the address text already warned about.
    /// </summary>
    public static void CollectMapPoints(IList<ListItem> listItems, Dictionary<ListItemIdentifier, string> currentItemsIdsWithDisplayedGeocodingWarning, 
        out List<MapPoint> mapPoints, out List<MapPoint> mapPointsforWarning, out Dictionary<ListItemIdentifier, string> newItemsIdsWithDisplayedGeocodingWarning)
    {
        MapPoint currentLocationMapPointPoint = CreateCurrentLocationMapPoint();
        // With no items, the result is just the current position point, or null when no position
        // is available.
        if (listItems == null)
        {
            mapPoints = currentLocationMapPointPoint != null ? new List<MapPoint>() { currentLocationMapPointPoint } : null;
            mapPointsforWarning = null;
            newItemsIdsWithDisplayedGeocodingWarning = null;
            return;
        }
        IEnumerable<ListItem> rows = listItems.Take(NUMBER_OF_MAP_POINTS);
        mapPoints = MapHelper.GenerateMapPoints(rows);
        mapPointsforWarning = null;

        if (currentItemsIdsWithDisplayedGeocodingWarning == null)
        {
            newItemsIdsWithDisplayedGeocodingWarning = new Dictionary<ListItemIdentifier, string>();
        }
        else
        {
            // The new dictionary starts as a copy, so identifiers warned about earlier stay
            // recorded even when their items are not in this batch.
            newItemsIdsWithDisplayedGeocodingWarning = new Dictionary<ListItemIdentifier, string>(currentItemsIdsWithDisplayedGeocodingWarning);
        }
        foreach (ListItem listItemForMapView in rows)
        {
            // Points are matched to items by Index; the current location point uses Index -1 and
            // is appended only after this loop, so it never matches an item.
            MapPoint mapPoint = mapPoints.FirstOrDefault((mp) => { return mp.Index == listItemForMapView.Index; });
            if (mapPoint != null && !mapPoint.IsLocationFilled)
            {
                string addressText;
                // An item warned about earlier is skipped while its address text is unchanged. If
                // the text changed, for example from text A to text B, the old entry is dropped
                // and the item is warned about again with B recorded.
                if (currentItemsIdsWithDisplayedGeocodingWarning != null
                                    && currentItemsIdsWithDisplayedGeocodingWarning.TryGetValue(listItemForMapView.Identifier, out addressText))
                {
                    // The item is already in map click list items without coordinates
                    if (addressText == mapPoint.AddressText)
                    {
                        // If the address has not changed => ignore generating new warning
                        continue;
                    }
                    else
                    {
                        // This also removes the entry from the caller's own dictionary, not only
                        // from the copy.
                        currentItemsIdsWithDisplayedGeocodingWarning.Remove(listItemForMapView.Identifier);
                        if (newItemsIdsWithDisplayedGeocodingWarning != null) { newItemsIdsWithDisplayedGeocodingWarning.Remove(listItemForMapView.Identifier); }
                    }
                }
                if (mapPointsforWarning == null)
                {
                    mapPointsforWarning = new List<MapPoint>();
                }
                mapPointsforWarning.Add(mapPoint);
                newItemsIdsWithDisplayedGeocodingWarning[listItemForMapView.Identifier] = mapPoint.AddressText;
            }
        }
        if (currentLocationMapPointPoint != null)
        {
            mapPoints.Add(currentLocationMapPointPoint);
        }
    }

    private static MapPoint CreateCurrentLocationMapPoint()
    {
        GPSTracking.GPSTrackingPosition gpsPosition;
        try
        {
            // Any exception while reading the position is logged and leads to no current location
            // point.
            gpsPosition = MNPlatform.Inst.GetCurrentGPSPosition(false);
        } catch (Exception ex)
        {
            Trace.LogError(ex);
            return null;
        }
        if (gpsPosition == null) { return null; }
        // Index -1 keeps this point apart from list item points, and HideOpenButton removes the
        // open action because the point has no item behind it.
        MapPoint ml = new MapPoint()
        {
            HideOpenButton = true,
            FirstLine = Strings.GPS_YOU_ARE_HERE,
            AddressText = gpsPosition.ToString(false),
            Index = -1,
            Longitude = gpsPosition.Longitude,
            Latitude = gpsPosition.Latitude,
            IsCurrentPosition = true
        };
        return ml;
    }
    }
}
