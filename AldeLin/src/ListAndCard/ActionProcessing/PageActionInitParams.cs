/*
 * Defines small carrier types for page actions (lookup selections and results, a barcode chosen
 * from a list, card-opened-from-list parameters) and a finalizer that runs after a page action has
 * changed the set of opened pages. Finalize runs fixed steps over the opened page infos: it remaps
 * selections and quick-action edits on changed list pages by item identifier, rebuilds map points
 * and one combined geocoding warning, recalculates list focus, and prepares changed card pages for
 * display. It then may switch the page to normal view mode. Every loop over opened pages starts at
 * index 1, so index 0 is never examined. CheckPredefinedFilterChange is called separately and may
 * close the page after a card whose edits contradict a relation filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.List;
using AldeLin.Map;
using AldeLin.Model.Configuration;
using AldeLin.Pages;
using AldeLin.Resources.Strings;
using AldeLin.Utils;

namespace AldeLin.ListAndCard.ActionProcessing
{
    /// <summary>
    /// Selected values, an optional selected index and the relation the lookup was opened through;
    /// all three are plain settable properties with no validation.
    /// </summary>
    public class LookupSelectionInfo
    {
        public IList<string> SelectedValues { get; set; }
        public int? SelectedIndex { get; set; }

        public Relation Relation { get; set; }
    }

    /// <summary>
    /// Bundles what a lookup list returns: the list page, the card item and card being edited,
    /// whether the lookup ran on a related page, a forced-download flag and the selection.
    /// </summary>
    public class LookupListResult
    {
        public ListPageInfo ListPageInfo { get; set; }
        public CardItem CardItem { get; set; }
        public Card.Card Card { get; set; }
        public bool OnRelatedPage { get; set; }
        public bool ForceDownload { get; set; }
        public LookupSelectionInfo SelectionInfo { get; set; }
    }

    /// <summary>
    /// Immutable pairing of the barcode originally scanned, the field it belongs to and the barcode
    /// picked from a list; values are set only through the constructor.
    /// </summary>
    public class BarcodeFromList
    {
        public string Barcode { get; private set; }
        public Field Field { get; private set; }
        public string SelectedBarcode { get; private set; }

        public BarcodeFromList(string originalBarcode, Field field, string selectedBarcode)
        {
            Barcode = originalBarcode;
            Field = field;
            SelectedBarcode = selectedBarcode;
        }
    }

    /// <summary>
    /// Immutable bundle for opening a card from a list item: the list page index, both pages, their
    /// change-log hierarchy items and an optional barcode choice.
    /// </summary>
    public class CardOpenByListItemParam
    {
        public int ListPageIndex { get; private set; }
        public Page CardPage { get; private set; }
        public Page ListPage { get; private set; }

        public ChangeLogHierarchyItem ListHierarchyItem { get; private set; }
        public ChangeLogHierarchyItem CardHierarchyItem { get; private set; }

        public BarcodeFromList BarcodeFromList { get; private set; }

        public CardOpenByListItemParam(
            int listPageIndex,
            Page cardPage,
            Page listPage,
            ChangeLogHierarchyItem listHierarchyItem,
            ChangeLogHierarchyItem cardHierarchyItem, BarcodeFromList barcodeFromList)
        {
            ListPageIndex = listPageIndex;
            CardPage = cardPage;
            ListPage = listPage;
            ListHierarchyItem = listHierarchyItem;
            CardHierarchyItem = cardHierarchyItem;
            BarcodeFromList = barcodeFromList;
        }
    }

    /// <summary>
    /// Action parameter carrying the identifier of the list item a card is opened from;
    /// RecalculateFocuses looks for this type to focus that item again.
    /// </summary>
    public class PageActionTypeInfoParamOpenCardByListItem : PageActionTypeInfoParamBase
    {
        public ListItemIdentifier ListItemId { get; private set; }

        public PageActionTypeInfoParamOpenCardByListItem(ListItemIdentifier listItemId)
        {
            ListItemId = listItemId;
        }
    }

    /// <summary>
    /// Holds the focus manager, progress view and view-mode callback given at construction; Destroy
    /// clears only the callback, after which ChangePageToNormalViewMode does nothing.
    /// </summary>
    class PageActionProcessingFinalizing
    {
        private IProgressView _ProgressView;
        private AldeLin.Pages.FocusManager _FocusManager;
        private Action _ChangePageToNormalViewMode;

        public PageActionProcessingFinalizing(AldeLin.Pages.FocusManager focusManager, IProgressView progressView, Action changePageToNormalViewMode)
        {
            _FocusManager = focusManager;
            _ProgressView = progressView;
            _ChangePageToNormalViewMode = changePageToNormalViewMode;
        }

        /// <summary>
        /// Steps run in this order so that selections and values are remapped and map points
        /// rebuilt before focus is recalculated, and card pages are prepared before any view-mode
        /// switch. isException only affects card preparation. The returned dictionary comes from
        /// RecalculateFocuses and is null for lookup-list actions.
        /// </summary>
        public IDictionary<int, ListFocusInfo> Finalize(PageActionBase pageAction, bool isException)
        {
            RecalculateIndicesOnLists(pageAction);
            UpdateLocationsOnLists(pageAction);
            var recalculation = RecalculateFocuses(pageAction);
            PrepareCardPageInfosForUpdate(pageAction, isException);
            ChangePageToNormalViewMode(pageAction);

            return recalculation;
        }

        private IDictionary<int, ListFocusInfo> RecalculateFocuses(PageActionBase pageAction)
        {
            // Lookup-list actions leave focus untouched and make Finalize return null.
            if (pageAction.TypeInfo.Type == PageActionType.OpenLookupList || pageAction.TypeInfo.Type == PageActionType.OpenLookupListOnListItems)
            {
                return null;
            }
            int? listPageIndex = null;
            ListItemIdentifier itemId = null;
            // Only OpenCard or RefreshList with an open-by-list-item parameter pass a page index
            // and item id; for every other action both stay null and the focus manager gets no
            // target item.
            if (pageAction.TypeInfo.Type == PageActionType.OpenCard || pageAction.TypeInfo.Type == PageActionType.RefreshList)
            {
                if (pageAction.TypeInfo.Parameter != null && pageAction.TypeInfo.Parameter is PageActionTypeInfoParamOpenCardByListItem)
                {
                    listPageIndex = pageAction.TypeInfo.PageInfo.Index;
                    itemId = ((PageActionTypeInfoParamOpenCardByListItem)pageAction.TypeInfo.Parameter).ListItemId;
                }
            }

            return _FocusManager.RecalculateFocusesOnLists(pageAction.PageInfosManager.AllPageInfos, listPageIndex, itemId);
        }

        /// <summary>
        /// Restore actions are skipped entirely; otherwise only list pages that are Modified or
        /// Added and are not lookups get their indices remapped.
        /// </summary>
        private void RecalculateIndicesOnLists(PageActionBase pageAction)
        {
            if (pageAction is PageActionRestore)
            {
                return;
            }

            // GetOpenedCount is re-read on each pass, so the bound follows the current number of
            // opened pages.
            for (int i = 1; i < pageAction.PageInfosManager.GetOpenedCount(); i++)
            {
                if (pageAction.PageInfosManager.GetOpened(i) is ListPageInfo listPageInfo)
                {
                    if ((listPageInfo.ModificationType == PageModificationType.Modified ||
                         listPageInfo.ModificationType == PageModificationType.Added) && !listPageInfo.IsLookup)
                    {
                        RecalculateIndices(listPageInfo, pageAction.TypeInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Selections are stored by item index, which goes stale when the list is reloaded. For
        /// each selected original index the identifier is read from OriginalListItems, the same
        /// identifier is searched in the new ListItems, and the selection is rebuilt keyed by the
        /// new index. Example: an item selected at index 3 that now sits at index 1 ends up under
        /// key 1 with the same quick-action result.
        /// </summary>
        private void RecalculateIndices(ListPageInfo listPageInfo, PageActionTypeInfo typeInfo)
        {
            if (listPageInfo.OriginalSelectionInfo != null)
            {
                if (listPageInfo.OriginalSelectionInfo.SelectedListItemInfos != null)
                {
                    var identifiersWithinfos = new List<KeyValuePair<ListItemIdentifier, QuickActionResult>>();
                    foreach (var rec in listPageInfo.OriginalSelectionInfo.SelectedListItemInfos)
                    {
                        // The selection key must be a valid index into OriginalListItems.
                        var identifier = listPageInfo.OriginalListItems[rec.Key].Identifier;
                        identifiersWithinfos.Add(new KeyValuePair<ListItemIdentifier, QuickActionResult>(identifier, rec.Value));
                    }

                    var recalculatedListItemsByIdentifier = new ListItemsManager(null, listPageInfo.ListItems, false).FindListItemsByIdentifier(identifiersWithinfos).ToList();

                    // The result replaces the current SelectionInfo dictionary;
                    // OriginalSelectionInfo stays unchanged.
                    listPageInfo.SelectionInfo.SelectedListItemInfos = recalculatedListItemsByIdentifier.ToDictionary(li => li.Key.Index, li => li.Value);
                }

                // For pages with a quick-action field, values the user modified on the original
                // items are copied onto the matching reloaded items, by identifier and by value
                // position.
                if (listPageInfo.Page.HasQuickActionField && listPageInfo.OriginalListItems != null)
                {
                    // Update modified values
                    var listItemsManager = new ListItemsManager(null, listPageInfo.ListItems, false);
                    foreach (var originalListItem in listPageInfo.OriginalListItems)
                    {
                        ListItem relatedListItem = null;
                        bool contentRefreshNeeded = false;
                        for (int i=0; i<originalListItem.Values.Count; i++)
                        {
                            var oriValue = originalListItem.Values[i];
                            if (oriValue.IsModified)
                            {
                                // The matching item is searched lazily, only once the first
                                // modified value is met, so untouched items cost no search.
                                if (relatedListItem == null)
                                {
                                    relatedListItem = listItemsManager.FindListItemByIdentifier(originalListItem.Identifier);
                                    // If the item no longer exists or was modified directly, the
                                    // loop stops before anything is copied, so
                                    // contentRefreshNeeded stays false and that item is left as
                                    // reloaded.
                                    if (relatedListItem == null || listPageInfo.IsItemModifiedDirectly(relatedListItem.Identifier))
                                        break;
                                }

                                // Relies on the reloaded item having its values in the same order
                                // and count as the original, since position i is used on both.
                                relatedListItem.Values[i].ModifyValue(oriValue.Value);
                                contentRefreshNeeded = true;
                            }
                        }
                        
                        // Texts are refreshed once per item after all its values were copied, not
                        // once per value.
                        if (contentRefreshNeeded)
                            relatedListItem.RefreshTexts(listPageInfo.Page.TextFormats);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds map points for changed list pages in map mode and gathers undecodable points
        /// from all such lists so that a single warning is shown for the whole action.
        /// </summary>
        private void UpdateLocationsOnLists(PageActionBase pageAction)
        {
            var notDecodedPoints = new List<MapPoint>();
            var notDecodedIdsWithAddresses = new Dictionary<ListPageInfo, Dictionary<ListItemIdentifier, string>>();
            for (int i = 1; i < pageAction.PageInfosManager.GetOpenedCount(); i++)
            {
                if (pageAction.PageInfosManager.GetOpened(i) is ListPageInfo listPageInfo)
                {
                    // Closed and Unmodified pages keep their map points; any other modification
                    // type is processed.
                    if(listPageInfo.ModificationType == PageModificationType.Closed ||
                       listPageInfo.ModificationType == PageModificationType.Unmodified)
                        continue;

                    if (listPageInfo.IsMapMode)
                    {
                        // A list without items gets its map points cleared rather than rebuilt.
                        if (listPageInfo.ListItems == null)
                        {
                            listPageInfo.MapPoints = null;
                        }
                        else
                        {
                            List<MapPoint> initMapPoints, notDecodedPointsOfList;
                            Dictionary<ListItemIdentifier, string> notDecodedIdsWithAddressesOfList;
                            ListController.CollectMapPoints(listPageInfo.ListItems,
                                listPageInfo.ItemsIdsWithDisplayedGeocodingWarning,
                                out initMapPoints, out notDecodedPointsOfList, out notDecodedIdsWithAddressesOfList);
                            listPageInfo.MapPoints = initMapPoints;
                            // Only lists that produced undecoded points get an entry; other lists
                            // keep their earlier ItemsIdsWithDisplayedGeocodingWarning.
                            if (notDecodedPointsOfList != null && notDecodedPointsOfList.Count > 0)
                            {
                                notDecodedPoints.AddRange(notDecodedPointsOfList);
                                notDecodedIdsWithAddresses[listPageInfo] = notDecodedIdsWithAddressesOfList;
                            }
                        }
                    }
                }
            }

            // Create warning about not decoded list items and their addresses
            var warning = ListController.CreateNotDecodedAddressWarningMessage(notDecodedPoints);
            // An empty or null message shows nothing.
            if (!string.IsNullOrEmpty(warning))
            {
                _ProgressView.ShowWarning(warning);
            }

            // Let items to know about the warning (to not display multiple warnings according to item replacing)
            foreach (var rec in notDecodedIdsWithAddresses)
            {
                // Stored per list after the warning, and passed back into CollectMapPoints on the
                // next rebuild of that list.
                rec.Key.ItemsIdsWithDisplayedGeocodingWarning = rec.Value;
            }
        }

        /// <summary>
        /// For each card page, the page at the next index is checked. If its hierarchy item names
        /// this card's page and a field, the relation it used is taken. Each card item changed
        /// since the original card is matched to a relation filter by source field, then compared
        /// with the other page: the destination field on a card, or the predefined and creation
        /// filter values on a list. On the first mismatch that page is closed and the scan stops,
        /// so at most one page is closed per call.
        /// </summary>
        public void CheckPredefinedFilterChange(PageActionBase pageAction)
        {
            if (pageAction is PageActionRestore)
            {
                return;
            }

            for (int i = 1; i < pageAction.PageInfosManager.GetOpenedCount(); i++)
            {
                if (pageAction.PageInfosManager.GetOpened(i) is CardPageInfo cardPageInfo)
                {
                    // A card that is the last opened page ends the whole scan, not just this
                    // iteration; the same holds for the two hierarchy checks below.
                    if (cardPageInfo.Index + 1 > pageAction.PageInfosManager.GetOpenedCount() - 1)
                    {
                        return;
                    }

                    // The page at the next index is assumed to be a list or card page info; the
                    // cast throws otherwise.
                    var previousPage = (ListAndCardPageInfo)pageAction.PageInfosManager.GetOpened(cardPageInfo.Index + 1);
                    if (previousPage.HierarchyItem != null)
                    {
                        if (previousPage.HierarchyItem.PageName != cardPageInfo.Page.Name)
                        {
                            return;
                        }
                        if (previousPage.HierarchyItem.FieldName == null)
                        {
                            return;
                        }

                        var field = cardPageInfo.Page.GetFieldByName(previousPage.HierarchyItem.FieldName);
                        // RelationNo indexes the field's relation list directly.
                        var relation = field.Relations[previousPage.HierarchyItem.RelationNo];

                        var filterFieldInvalid = false;
                        // Original and current card items are paired by position, so both cards
                        // must list their items in the same order and count.
                        for (int j = 0; j < cardPageInfo.Card.Items.Count; j++)
                        {
                            var originalCardItem = cardPageInfo.OriginalCard.Items[j];
                            var currentCardItem = cardPageInfo.Card.Items[j];

                            // The original item's ValueOriginal is compared with the current
                            // item's ValueModified.
                            if (!originalCardItem.ValueOriginal.Equals(currentCardItem.ValueModified))
                            {
                                var filter = relation.Filters.FirstOrDefault(f => f.SourceField != null && f.SourceField.Name == originalCardItem.Field.Name);

                                if (filter != null)
                                {
                                    // When the next page is a card, the relation holds if its
                                    // destination field still has the same value; if it does, the
                                    // next item is checked.
                                    if (!(previousPage is ListPageInfo listPage))
                                    {
                                        var filterCard = (CardPageInfo)previousPage;

                                        if (filterCard.Card.GetCardItemByField(filter.DestField).ValueModified.Equals(currentCardItem.ValueModified))
                                            continue;
                                        filterFieldInvalid = true;
                                        break;
                                    }
                                    // When the next page is a list, the predefined criterion on
                                    // the destination field must equal the new value, and any
                                    // creation filter on that field must equal the predefined
                                    // value.
                                    var predefinedCriteria = listPage.Filter.Predefined.FirstOrDefault(f => f.Field.Name == filter.DestField.Name);

                                    if (predefinedCriteria != null)
                                    {
                                        if (!predefinedCriteria.FieldValue.Equals(currentCardItem.ValueModified))
                                        {
                                            filterFieldInvalid = true;
                                            break;
                                        }
                                        else
                                        {
                                            var creationCriteria = listPage.CreationFilters.FirstOrDefault(x => x.Field.Name == predefinedCriteria.Field.Name);

                                            if (creationCriteria != null && !creationCriteria.FieldValue.Equals(predefinedCriteria.FieldValue))
                                            {
                                                filterFieldInvalid = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (filterFieldInvalid)
                        {
                            // On the Portal platform the warning is not shown, but the page is
                            // still closed.
                            if (MNPlatform.Inst.PlatformType != MNPlatformType.Portal)
                                _ProgressView.Show(
                                Strings.WARNING_TITLE, string.Format(
                                    Strings.WARNING_PREDEFINED_FILTER_CHANGED,
                                    CardTitleHelper.GetTitle(cardPageInfo.Card, false)));

                            // Closes the page at the next index, not the card itself, and ends the
                            // scan.
                            new PageActionClose(pageAction.InitParams).Close(previousPage.Index, false);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Modified and Added card pages are prepared with only the stage-manipulation result items
        /// that belong to that card page.
        /// </summary>
        private void PrepareCardPageInfosForUpdate(PageActionBase pageAction, bool isErrorOccured)
        {
            for (int i = 1; i < pageAction.PageInfosManager.GetOpenedCount(); i++)
            {
                if (pageAction.PageInfosManager.GetOpened(i) is CardPageInfo cardPageInfo)
                {
                    if (cardPageInfo.ModificationType == PageModificationType.Modified ||
                        cardPageInfo.ModificationType == PageModificationType.Added)
                    {
                        PrepareCardPageInfoForUpdate(cardPageInfo, pageAction.Result.GetTypedItemsToCardPageInfo<StageManipulationResultItem>(cardPageInfo), isErrorOccured, pageAction.TypeInfo);
                    }
                }
            }
        }

        /// <summary>
        /// For Added cards a FieldsControl and workflow wizard are created when missing; Normal
        /// cards start the wizard and apply stage manipulation, other types finish it at once. For
        /// other cards, unless an error occurred or the action is ReloadCard, changed fields are
        /// collected and the wizard updates the card. In every case the presented card items and
        /// item groups are recalculated.
        /// </summary>
        private static void PrepareCardPageInfoForUpdate(
            CardPageInfo cardPageInfo,
            IEnumerable<StageManipulationResultItem> fieldsToValidateFromPageAction,
            bool isErrorOccured, PageActionTypeInfo typeInfo)
        {
            Field fieldToEditByWorkflow = null;
            if (cardPageInfo.ModificationType == PageModificationType.Added)
            {
                if (cardPageInfo.FieldControl == null)
                {
                    cardPageInfo.FieldControl = new FieldsControl();
                }

                if (cardPageInfo.WorkflowWizardHelper == null)
                {
                    var cardItemVisibilityHelper = new CardItemVisibilityHelper(cardPageInfo);
                    var wfHelper = new WorkflowWizardHelper(cardPageInfo.Card, cardItemVisibilityHelper, cardPageInfo.AddType == AddType.AddedNew);
                    cardPageInfo.WorkflowWizardHelper = wfHelper;

                    // The visibility helper is given to the wizard's constructor and then receives
                    // the wizard back, so each holds the other.
                    cardItemVisibilityHelper.WorkflowWizardHelper = cardPageInfo.WorkflowWizardHelper;
                }

                // Normal cards start their workflow and apply stage changes; other card types
                // finish the workflow straight away.
                if (cardPageInfo.Type == CardControllerType.Normal)
                {
                    cardPageInfo.WorkflowWizardHelper.Start();
                    CardController.HandleStageManipulation(cardPageInfo.Card, cardPageInfo.FieldControl, cardPageInfo.WorkflowWizardHelper, fieldsToValidateFromPageAction);
                }
                else
                {
                    cardPageInfo.WorkflowWizardHelper.Finish();
                }
            }
            else
            {
                // After an error or on ReloadCard the workflow update is skipped and
                // FieldToEditByWorkflow keeps its previous value; presented items below are still
                // recalculated.
                if (!isErrorOccured && typeInfo.Type != PageActionType.ReloadCard)
                {
                    var modifiedFields = new List<KeyValuePair<Field, bool>>();
                    foreach (var oldItem in cardPageInfo.OriginalCard.Items)
                    {
                        var newItem = cardPageInfo.Card.GetCardItemByField(oldItem.Field);
                        if (!oldItem.ValueOriginal.Equals(newItem.ValueModified))
                        {
                            // The flag is the original item's IsModified, paired with its field.
                            modifiedFields.Add(new KeyValuePair<Field, bool>(oldItem.Field, oldItem.IsModified));
                        }
                    }

                    cardPageInfo.WorkflowWizardHelper.UpdateCardItemVisibility(new CardItemVisibilityHelper(cardPageInfo));

                    var itemsInStage = CardController.HandleStageManipulation(cardPageInfo.Card, cardPageInfo.FieldControl, cardPageInfo.WorkflowWizardHelper, fieldsToValidateFromPageAction);

                    // The last argument is true only when no card item editor dialog is currently
                    // shown.
                    cardPageInfo.WorkflowWizardHelper.UpdateCard(cardPageInfo.Card, modifiedFields, out fieldToEditByWorkflow, itemsInStage,
                            !GetIsCardItemEditorDialogDisplayed());

                    cardPageInfo.FieldToEditByWorkflow = fieldToEditByWorkflow;
                }
            }

            CardController.CollectPresentedCardItems(cardPageInfo.Card, cardPageInfo.FieldControl,
                cardPageInfo.WorkflowWizardHelper, cardPageInfo.Type,
                out var availablePrefixItems, out var arrayPrefixItems);
            // The last argument is true only for Restore actions.
            cardPageInfo.SetPresentedCardItems(availablePrefixItems, arrayPrefixItems,
                typeInfo.Type == PageActionType.Restore);

            // The group definition is created and loaded once per card page and reused; display
            // needs, expansion and flat grouping are recomputed on every call.
            if (cardPageInfo.ItemGroupsDefinition == null)
            {
                var itemGroupsDefinition = new CardItemGroupsDefinition(cardPageInfo.Page);
                itemGroupsDefinition.LoadDefinition();
                cardPageInfo.ItemGroupsDefinition = itemGroupsDefinition;
            }
            cardPageInfo.ItemGroupsDefinition.CalculateIfGroupsDisplayingNeeded(availablePrefixItems, new CardItemVisibilityHelper(cardPageInfo));
            cardPageInfo.ItemGroupsDefinition.ExpandGroupsIfContainsFailedItem(availablePrefixItems);
            cardPageInfo.ItemGroupsDefinition.CalculateFlatGroupingInfo(availablePrefixItems);
        }

        /// <summary>
        /// Returns false when no modal dialog is showing, the shown list is empty, or the checked
        /// controller is not an editor controller. Desktop checks the last shown controller, other
        /// platforms the first.
        /// </summary>
        private static bool GetIsCardItemEditorDialogDisplayed()
        {
            if (!MNPlatform.Inst.ModalDialogHandler.IsModalDialogShowing)
                return false;

            var shownVC = MNPlatform.Inst.ModalDialogHandler.GetShownControllers();

            if (MNPlatform.Inst.PlatformType == MNPlatformType.Desktop)
            {
                //Desktop
                if (shownVC.Count == 0 || !(shownVC.Last() is AldeLin.ViewModelController.IEditorContoller))
                    return false;

                return ((AldeLin.ViewModelController.IEditorContoller)shownVC.Last()).IsEditor;
            }
            else
            {
                //Mobile Client
                if (shownVC.Count == 0 || !(shownVC[0] is AldeLin.ViewModelController.IEditorContoller))
                    return false;

                return ((AldeLin.ViewModelController.IEditorContoller)shownVC[0]).IsEditor;
            }
        }

        /// <summary>
        /// Only the listed action types switch to normal view. Close qualifies only when some page
        /// info is Closed, and RefreshList only when the last page info of the last group was
        /// Added. A failing callback is logged and not rethrown, so Finalize still returns its
        /// focus result.
        /// </summary>
        public void ChangePageToNormalViewMode(PageActionBase pageAction)
        {
            if (_ChangePageToNormalViewMode == null)
                return;

            switch (pageAction.InitParams.TypeInfo.Type)
            {
                case PageActionType.OpenListItem:
                case PageActionType.OpenCardOfCalendar:
                case PageActionType.ExecutePushNotificationCommand:
                case PageActionType.Create:
                case PageActionType.Close when pageAction.PageInfosManager.AllPageInfos.Any(listPageInfosOfIndex => listPageInfosOfIndex.Any(pi => pi.ModificationType == PageModificationType.Closed)):
                case PageActionType.OpenSync:
                case PageActionType.RefreshList when pageAction.PageInfosManager.AllPageInfos.Last().Last().ModificationType == PageModificationType.Added:
                case PageActionType.FinishRFID:
                    try
                    {
                        _ChangePageToNormalViewMode();
                    }
                    catch (Exception e)
                    {
                        Trace.LogError(e);
                    }
                    break;
            }
        }

        /// <summary>
        /// After this, ChangePageToNormalViewMode returns at once; other members keep working.
        /// </summary>
        public void Destroy()
        {
            _ChangePageToNormalViewMode = null;
        }
    }
}
