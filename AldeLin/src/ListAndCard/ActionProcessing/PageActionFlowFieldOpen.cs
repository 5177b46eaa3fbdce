/*
 * Opens the page behind a flow field of an open card: a related card, a report, or a filtered
 * list, each placed after the source card in the page stack managed by PageInfosManager. Every
 * open path follows the same order: set the progress message, run the online-call check, close the
 * pages after the source card, run the before-opening function, load or download the target, add
 * the new page, refresh the source card with any modification result, and run field control unless
 * it is a default drill-down. The ByListItem entry points first open the card for a list row and
 * then reuse the index-based methods. The static helpers build the list filters and decide which
 * kind of default drill-down a card should open automatically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.WebService.Exceptions;

namespace AldeLin.ListAndCard.ActionProcessing
{
    /// <summary>
    /// Flow-field open actions that reuse the page-adding and closing helpers of PageActionOpen;
    /// instances are created with the shared InitParams, so one action can start another.
    /// </summary>
    public class PageActionFlowFieldOpen : PageActionOpen
    {
        public PageActionFlowFieldOpen(PageActionParams actionParams) : base(actionParams)
        {
            
        }

        public PageActionFlowFieldOpen(IList<PageControllerBase> controllers, IProgressView progressView) : base(controllers, progressView)
        {
            
        }

        /// <summary>
        /// Returns true when the item was a flow-field report, card or list and that page was
        /// opened, and false otherwise. The report test comes first, so a report item opens as a
        /// report whatever IsFlowField says. A list opened from here runs the on-pressed script or
        /// operation, unlike the default drill-down path.
        /// </summary>
        public bool Open(int cardPageIndex, CardItem cardItem)
        {
            if (cardItem.IsFlowFieldReport)
            {
                OpenFlowFieldReport(cardPageIndex, cardItem, FlowFieldListOpenType.WithScroll, false);
                return true;
            }

            if (cardItem.IsFlowField)
            {
                if (cardItem.IsFlowFieldCard)
                {
                    OpenFlowFieldCard(cardPageIndex, cardItem, FlowFieldListOpenType.WithScroll, false);
                    return true;
                }

                OpenFlowFieldList(cardPageIndex, cardItem, FlowFieldListOpenType.WithScroll, true, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as the five-argument overload with fromPage false, so modified card items are not
        /// updated before opening.
        /// </summary>
        public void OpenFlowFieldCard(int cardPageIndex, CardItem cardItem, FlowFieldListOpenType openType, bool isDefaultDrillDown)
        {
            OpenFlowFieldCard(cardPageIndex, cardItem, openType, isDefaultDrillDown, false);
        }

        /// <summary>
        /// Opens the related card of a flow field right after the card at cardPageIndex. The card
        /// is found with the predefined filters that the relation derives from the source card.
        /// When isDefaultDrillDown is true, the field-control script is not executed here.
        /// </summary>
        public void OpenFlowFieldCard(int cardPageIndex, CardItem cardItem, FlowFieldListOpenType openType, bool isDefaultDrillDown, bool fromPage)
        {
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            // The source card's page info gives the card, hierarchy item and offline flag used by
            // the later steps.
            var currentPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            // The settings id is built from the card-open kind, the source page, the field and the
            // related page, so each such combination gets its own id.
            CheckOnlineCall(cardItem.Relation.RelatedPage, DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallOpenFFCard, currentPageInfo.Card.Page, cardItem.Field, cardItem.Relation.RelatedPage));

            // Only callers that pass fromPage true update modified card items here;
            // OpenFlowFieldList always does this step.
            if (fromPage)
            {
                PerformUpdateOnModifiedCardItems(currentPageInfo);
            }

            // Pages from cardPageIndex + 1 onward are closed so the new card is appended directly
            // after its source; when Close returns false, nothing is opened.
            if (!new PageActionClose(InitParams).Close(cardPageIndex + 1, false))
            {
                return;
            }

            // Stays null unless offline logic runs below; it is later passed to
            // HandleRefreshedCurrentCard.
            ModificationResult modificationResult = null;
            
            Card.Card flowFieldCard;
            string fieldControlScript;
            ChangeLogHierarchyItem relationHierarchyItem;
            try
            {
                new PageActionFunctionExecution(InitParams).ExecuteBeforeCardOpening(currentPageInfo, cardItem);

                // The relation turns values of the source card into predefined filters that choose
                // which record of the related card page is loaded.
                var filters = FilterHelper.GetCardPredefinedFilters(currentPageInfo.Card, cardItem.Relation);
                // The field-control script comes back through the out parameter and is later
                // passed both to AddCardPage and, for non-default drill-downs, to field-control
                // execution.
                flowFieldCard = new CardDownloader().LoadOrDownload(new CardDownloadParam(cardItem.Relation.RelatedPage)
                {
                    ProgressView = ProgressView,
                    Filters = filters,
                    DownloadCacheableImages = true,
                    CallOnOpenFunction = true,
                    IsConnectedOffline = IsStartedInConnectedOfflineMode
                }, out fieldControlScript).Current.Card;

                // Offline source pages on platforms with JS support run the button-pressed and
                // on-open offline logic, with the parent cards and hierarchy, before the card is
                // shown.
                if (currentPageInfo.Page.IsOffline)
                {
                    if (MNPlatform.Inst.PlatformBehavior.IsJSSupported)
                    {
                        modificationResult = new OfflineLogicExecutor(ProgressView).HandleButtonPressedAndOnOpen(
                            currentPageInfo.Card, GetParentCards(currentPageInfo.Index, currentPageInfo.HierarchyItem), currentPageInfo.HierarchyItem, cardItem.Field, flowFieldCard.Page, flowFieldCard.OfflineCardId);
                    }

                    // If that logic returned an already initialised card with the same page name
                    // and offline card id, it replaces the loaded one, so its changes are shown
                    // instead of being lost.
                    if (modificationResult != null)
                    {
                        var earlyInitializedCard = modificationResult.Others.FirstOrDefault(me => me.Card.Page.Name == flowFieldCard.Page.Name && me.Card.OfflineCardId.Value == flowFieldCard.OfflineCardId.Value);
                        if (earlyInitializedCard != null)
                        {
                            flowFieldCard = earlyInitializedCard.Card;
                        }
                    }
                }
            }
            catch (CardNotFoundException ex)
            {
                // When the missing card is the source card itself, the source page is closed
                // before the exception is passed on; any other missing card is rethrown with the
                // page stack unchanged.
                if (ex.DoesBelongToCard(currentPageInfo.Card))
                {
                    new PageActionClose(InitParams).Close(cardPageIndex, true);
                }
                throw;
            }

            // The hierarchy item links the new card to the source card, relation and field, with
            // the source card's own hierarchy item as its parent.
            relationHierarchyItem = HierarchyItemHelper.CreateCardHierarchyItem(currentPageInfo.Card, cardItem.Relation, cardItem.Field, currentPageInfo.HierarchyItem);

            // GetOpenedCount() is the append position; after the close above, this is the slot
            // after the source card.
            AddCardPage(this.PageInfosManager.GetOpenedCount(), TagNameHelper.GetCardTagNameByCard(flowFieldCard), CardControllerType.Normal, flowFieldCard, relationHierarchyItem, null, AddType.AddedExisting, isDefaultDrillDown, false, openType, ListAndCardControllerBase.FavoriteMenu.Add, null, false, fieldControlScript);

            HandleRefreshedCurrentCard(currentPageInfo, modificationResult);

            if (!isDefaultDrillDown)
            {
                // GetOpenedCount() - 1 addresses the card page that was just added.
                ExecuteFieldControlWithOnOpenResultHandling(this.PageInfosManager.GetOpenedCount() - 1, fieldControlScript);
            }
        }

        /// <summary>
        /// Opens the card for the list row as a hidden page, then opens the flow-field card for the
        /// given field from it. A null page info means the card was not opened, and nothing further
        /// happens.
        /// </summary>
        public void OpenFlowFieldCardOnListItem(ListItem listItem, Field field, CardOpenByListItemParam openParam, FlowFieldListOpenType openType)
        {
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            var currentPageInfo = OpenAndHideCardByListItem(listItem, openParam);
            if (currentPageInfo == null)
            {
                return;
            }

            var cardItem = currentPageInfo.Card.GetCardItemByField(field);
            OpenFlowFieldCard(currentPageInfo.Index, cardItem, openType, false);
        }

        /// <summary>
        /// Opens a report page for a flow field. The report card is loaded unfiltered, and the
        /// relation's filter values are then written into the report's own fields. Unlike the card
        /// path, modified card items of the source are not updated first.
        /// </summary>
        public void OpenFlowFieldReport(int cardPageIndex, CardItem cardItem, FlowFieldListOpenType openType, bool isDefaultDrillDown)
        {
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            var currentPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            CheckOnlineCall(cardItem.Relation.RelatedPage, DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallOpenFFReport, currentPageInfo.Card.Page, cardItem.Field, cardItem.Relation.RelatedPage));

            // As in OpenFlowFieldCard, later pages are closed first, and a false result cancels
            // the open.
            if (!new PageActionClose(InitParams).Close(cardPageIndex + 1, false))
            {
                return;
            }

            // Nothing in this method assigns it, so HandleRefreshedCurrentCard always receives
            // null here.
            ModificationResult modificationResult = null;

            Card.Card reportCard;
            try
            {
                new PageActionFunctionExecution(InitParams).ExecuteBeforeCardOpening(currentPageInfo, cardItem);

                reportCard = new CardDownloader().LoadOrDownload(new CardDownloadParam(cardItem.Relation.RelatedPage)
                {
                    ProgressView = ProgressView,
                    Filters = new List<FilterCriteria>(),
                    DownloadCacheableImages = true,
                    CallOnOpenFunction = true,
                    IsConnectedOffline = IsStartedInConnectedOfflineMode
                }).Current.Card;

                // Each relation filter is written into the report card item with the same field
                // name. Example: a filter on a code field with value ABC is stored as 'ABC' when
                // that item is a filter field, while a numeric value is stored unquoted.
                var filters = FilterHelper.GetCardPredefinedFilters(currentPageInfo.Card, cardItem.Relation);
                foreach (var filter in filters)
                {
                    var relationCardItem = reportCard.GetCardItemByField(filter.Field.Name);
                    var val = filter.FieldValue.GetReal();
                    if (relationCardItem.Field.IsFilter)
                    {
                        if (relationCardItem.Field.IsCode || relationCardItem.Field.IsText)
                        {
                            val = string.Format("'{0}'", val);
                        }
                    }
                    relationCardItem.SetTextReal(val);
                }
            }
            catch (CardNotFoundException ex)
            {
                // A missing card is logged, and the caller receives a general exception with the
                // no-card message instead of the original one.
                Trace.LogError(ex);
                throw new Exception(Strings.ERROR_NO_CARD_IN_GETCARD);
            }

            // Report pages are added with no hierarchy item and no field-control script, unlike
            // flow-field cards.
            AddCardPage(this.PageInfosManager.GetOpenedCount(), TagNameHelper.GetCardTagNameByCard(reportCard), CardControllerType.Report, reportCard, null, null, AddType.AddedExisting, isDefaultDrillDown, false, openType, ListAndCardControllerBase.FavoriteMenu.Add, null, false, null);

            HandleRefreshedCurrentCard(currentPageInfo, modificationResult);

            if (!isDefaultDrillDown)
            {
                // Field control here runs through PageActionFieldControl without a script, because
                // none is returned for reports.
                new PageActionFieldControl(InitParams).Execute();
            }
        }

        /// <summary>
        /// Row-based entry point for reports: it opens the hidden card for the list row, then
        /// delegates to OpenFlowFieldReport with isDefaultDrillDown false.
        /// </summary>
        public void OpenFlowFieldReportByListItem(ListItem listItem, Field field, CardOpenByListItemParam openParam, FlowFieldListOpenType openType)
        {
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            var currentPageInfo = OpenAndHideCardByListItem(listItem, openParam);
            if (currentPageInfo == null)
            {
                return;
            }

            var cardItem = currentPageInfo.Card.GetCardItemByField(field);
            OpenFlowFieldReport(currentPageInfo.Index, cardItem, openType, false);
        }

        /// <summary>
        /// Opens the related list of a flow field as a list page after the source card. If a list
        /// with the same tag is already open, the call does nothing. The list is downloaded only
        /// when the page refreshes on open or the filter has criteria other than own criteria. If
        /// the download fails and a fallback filter exists, it is retried with that filter.
        /// </summary>
        public void OpenFlowFieldList(int cardPageIndex, CardItem cardItem, FlowFieldListOpenType openType, bool executeOnPressedScriptOrOperation, bool isDefaultDrillDown)
        {
            var currentPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);
            var flowFieldListPage = cardItem.Relation.RelatedPage;

            // The tag combines the list page, the source card and the card item, so the same list
            // opened from another card or field gets a different tag.
            var tagName = TagNameHelper.GetListTagNameByPageAndCardItem(flowFieldListPage, currentPageInfo.Card, cardItem);
            if (PageInfosManager.GetOpened(tagName) != null)
            {
                return;
            }

            CheckOnlineCall(flowFieldListPage, DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallOpenFFList, currentPageInfo.Card.Page, cardItem.Field, flowFieldListPage));

            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            PerformUpdateOnModifiedCardItems(currentPageInfo);

            // The list takes the slot after the source card; every later page is closed first.
            int cardTargetPageIndex = cardPageIndex + 1;
            if (!new PageActionClose(InitParams).Close(cardTargetPageIndex, false))
            {
                return;
            }

            ListFilter defaultFilter, filter;
            bool isMapMode;
            SavedFilter lastUsedSearchTypeFilter;
            // The first out value is the full filter, including the saved default filter; the
            // second is the fallback without it, which is null when no default filter is saved.
            CollectFlowFieldListFilters(currentPageInfo, cardItem, flowFieldListPage, out filter, out defaultFilter, out isMapMode, out lastUsedSearchTypeFilter);

            ModificationResult modificationResult = null;
            try
            {
                new PageActionFunctionExecution(InitParams).ExecuteBeforeCardOpening(currentPageInfo, cardItem);

                // The on-pressed script or operation runs only when requested; its modification
                // result is later used to refresh the source card.
                if (executeOnPressedScriptOrOperation)
                {
                    modificationResult = new PageActionFunctionExecution(InitParams).ExecuteOnPressedScriptOrOperation(currentPageInfo, cardItem.Field, false, false, null);
                }
            }
            catch (CardNotFoundException ex)
            {
                Trace.LogError(ex);
                // If the source card itself is missing, its page is closed and a general no-card
                // exception replaces the original; otherwise the original exception is rethrown.
                if (ex.DoesBelongToCard(currentPageInfo.Card))
                {
//                   this card were downloaded, but the next second it is already deleted...
                    new PageActionClose(InitParams).Close(cardPageIndex, true);
                    throw new Exception(Strings.ERROR_NO_CARD_IN_GETCARD);
                }
                throw;
            }

            IList<ListItem> listItems = null;
            ListFilter usedFilter;
            var downloaded = false;
            var relationHierarchyItem = HierarchyItemHelper.CreateCardHierarchyItem(currentPageInfo.Card, cardItem.Relation, cardItem.Field, currentPageInfo.HierarchyItem);
            // Example: a page without auto-refresh whose filter holds only own criteria is not
            // downloaded, so listItems stays null and usedFilter is the collected filter.
            if (flowFieldListPage.AutoRefreshOnOpen || !filter.IsEmptyWithoutOwn)
            {
                try
                {
                    listItems = new ListDownloader().LoadOrDownload(new ListDownloadParam(flowFieldListPage)
                    {
                        ProgressView = ProgressView,
                        PredefinedFilters = filter.Predefined.Cast<FilterCriteria>().ToList(),
                        ConfiguredFilters = filter.Configured.Cast<FilterCriteria>().ToList(),
                        ParentCardHierarchyItem = relationHierarchyItem,
                        IsConnectedOffline = IsStartedInConnectedOfflineMode
                    });
                    usedFilter = filter;
                    downloaded = true;
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);

                    if (defaultFilter != null)
                    {
                        listItems = new ListDownloader().LoadOrDownload(new ListDownloadParam(flowFieldListPage)
                        {
                            ProgressView = ProgressView,
                            PredefinedFilters = defaultFilter.Predefined.Cast<FilterCriteria>().ToList(),
                            ConfiguredFilters = defaultFilter.Configured.Cast<FilterCriteria>().ToList(),
                            ParentCardHierarchyItem = relationHierarchyItem,
                            IsConnectedOffline = IsStartedInConnectedOfflineMode
                        });
                        usedFilter = defaultFilter;
                        downloaded = true;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            else
            {
                usedFilter = filter;
            }

            // Barcode fields and the mapping field are derived from the filter that was actually
            // used, so they match the fallback filter when the retry was taken.
            IList<IList<Barcode.BarcodeFieldInfo>> barcodeFields;
            Field ffMappingField;
            AldeLin.List.ListController.CollectBarcodeFields(flowFieldListPage, usedFilter, null, out barcodeFields, out ffMappingField);
            ListQuickFilterSettings quickFilterSettings = CreateListQuickFilterSettingsWithLastUsedFilter(flowFieldListPage, relationHierarchyItem, lastUsedSearchTypeFilter);

            // Unread-state tracking runs only when items were really loaded.
            if (downloaded)
            {
                HandleListUnreadStateTrackingForListItems(flowFieldListPage, false, null, cardTargetPageIndex, usedFilter, listItems);
            }
            // IsMapMode needs both platform map support and a saved default filter with the map
            // view type.
            var listPageInfo = new ListPageInfo(new ListPageInfoConstructorParam(cardTargetPageIndex,
                    flowFieldListPage, tagName, listItems, usedFilter,
                    barcodeFields, ffMappingField, quickFilterSettings)
                {
                    CreationFilters = GetCreationFilters(flowFieldListPage, usedFilter),
                    HierarchyItem = relationHierarchyItem,
                    IsAdded = true,
                    IsDefaultDrillDown = isDefaultDrillDown,
                    OpenType = openType,
                    ParentFieldCaption = currentPageInfo.GetFieldCaptionByFC(cardItem),
                    SelectionInfo = new ListSelectionInfo { MultiSelectMode = false },
                    IsMapMode = (MNPlatform.Inst.PlatformBehavior.IsMapViewSupported && isMapMode)
                });
            PageInfosManager.Add(listPageInfo);

            HandleRefreshedCurrentCard(currentPageInfo, modificationResult);

            if (!isDefaultDrillDown)
            {
                new PageActionFieldControl(InitParams).Execute();
            }
        }

        /// <summary>
        /// Row-based entry point for lists: it opens the hidden card for the row, then calls
        /// OpenFlowFieldList, passing through the choice of running the on-pressed script.
        /// </summary>
        public void OpenFlowFieldListByListItem(ListItem listItem, Field field, CardOpenByListItemParam openParam, FlowFieldListOpenType openType, bool executeOnPressedScriptOrOperation)
        {
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            var currentPageInfo = OpenAndHideCardByListItem(listItem, openParam);
            if (currentPageInfo == null)
            {
                return;
            }

            var cardItem = currentPageInfo.Card.GetCardItemByField(field);
            OpenFlowFieldList(currentPageInfo.Index, cardItem, openType, executeOnPressedScriptOrOperation, false);
        }

        /// <summary>
        /// The local named defaultFilter receives the first out value of the next overload, which
        /// is the full filter including any saved default filter; that value is returned, and the
        /// fallback filter and map flag are discarded.
        /// </summary>
        public static ListFilter CollectFlowFieldListFilters(CardPageInfo cardPageInfo, CardItem cardItem, Page flowFieldListPage, out SavedFilter lastUsedSearchTypeFilter)
        {
            ListFilter defaultFilter;
            bool isMapMode;
            ListFilter filter;
            CollectFlowFieldListFilters(cardPageInfo, cardItem, flowFieldListPage, out defaultFilter, out filter, out isMapMode, out lastUsedSearchTypeFilter);
            return defaultFilter;
        }

        public static void CollectFlowFieldListFilters(CardPageInfo cardPageInfo, CardItem cardItem, Page flowFieldListPage, out ListFilter filter, out ListFilter filterWithoutDefault, out bool isMapMode, out SavedFilter lastUsedSearchTypeFilter)
        {
            CollectFlowFieldListFilters(cardPageInfo.Card, cardItem, flowFieldListPage, out filter, out filterWithoutDefault, out isMapMode, out lastUsedSearchTypeFilter);
        }

        /// <summary>
        /// Builds the filters for a flow-field list opened from the given card field. If a saved
        /// default filter exists for this list, card page and field, filter holds the relation
        /// criteria plus the default filter's criteria, and filterWithoutDefault holds the relation
        /// criteria plus the page and own criteria as a fallback. Otherwise filterWithoutDefault
        /// stays null, and isMapMode stays false.
        /// </summary>
        public static void CollectFlowFieldListFilters(Card.Card card, CardItem cardItem, Page flowFieldListPage, out ListFilter filter, out ListFilter filterWithoutDefault, out bool isMapMode, out SavedFilter lastUsedSearchTypeFilter)
        {
            isMapMode = false;
            SavedFilter defaultFilter = FilterHelper.GetDefaultFilter(flowFieldListPage.Name, card.Page.Name, cardItem.Field.Name, false, null, true);
            lastUsedSearchTypeFilter = SessionManager.Instance.LastUsedFilterOptionManager.GetDefault(flowFieldListPage.Name, card.Page.Name, cardItem.Field.Name, false, null);
            filterWithoutDefault = null;
            var flowFilters = FilterHelper.GetCardPredefinedFilters(card, cardItem.Relation).Select(pf => new ListFilterCriteria(pf, ListFilterType.Predefined, false)).ToList();
            if (defaultFilter != null)
            {
                // newFilters is a separate list, so adding the default filter's predefined
                // criteria does not change flowFilters.
                var newFilters = new List<ListFilterCriteria>();
                newFilters.AddRange(flowFilters);
                filterWithoutDefault = new ListFilter(flowFilters, null);
                FilterHelper.AddPagePredefinedFilters(flowFieldListPage, filterWithoutDefault);
                OwnFilterHelper.AddOwnCriteria(filterWithoutDefault, flowFieldListPage, ListFilterType.ConfiguredSingle);
                if (defaultFilter.PredefinedFilters != null)
                {
                    newFilters.AddRange(defaultFilter.PredefinedFilters);
                }

                // Own criteria are added to the default filter's configured criteria only when the
                // page forces an own field.
                if (OwnFilterHelper.HasForcedOwnField(flowFieldListPage))
                {
                    OwnFilterHelper.AddOwnCriteria(defaultFilter.ConfiguredFilters, flowFieldListPage, false, ListFilterType.ConfiguredSingle);
                }
                filter = new ListFilter(newFilters, defaultFilter.ConfiguredFilters);
                isMapMode = defaultFilter.ViewType == ListViewType.Map;
            }
            else
            {
                var configured = new List<ListFilterCriteria>();
                // Own criteria are added when no last-used search filter exists, when it contained
                // own criteria, or when the page forces an own field.
                if (lastUsedSearchTypeFilter == null || lastUsedSearchTypeFilter.ConfiguredFilters.Any(f => f.IsOwn) || OwnFilterHelper.HasForcedOwnField(flowFieldListPage))
                {
                    OwnFilterHelper.AddOwnCriteria(configured, flowFieldListPage, false, ListFilterType.ConfiguredSingle);
                }
                filter = new ListFilter(flowFilters, configured);
            }
            // The page's own predefined filters are added to filter in both branches.
            FilterHelper.AddPagePredefinedFilters(flowFieldListPage, filter);
        }

        private DefaultDrillDownOpenType GetDefaultDrillDownOpenType(CardPageInfo cardPageInfo, string onOpenFunctionResult, out CardItem drillDownCardItem)
        {
            // Uses this action's Result as the page action result.
            return GetDefaultDrillDownOpenType(cardPageInfo, Result, onOpenFunctionResult, out drillDownCardItem);
        }

        /// <summary>
        /// Chooses the automatic drill-down for a card, or None. It returns None for sync-failed
        /// pages, for just-created cards, and when no flow-field item matches the page's
        /// DefaultDrillDown field. When a page action result is given, it also returns None if that
        /// result has field-control edit fields or field control hides the drill-down field. On
        /// single paging it returns None for tablets-only drill-downs. Otherwise the related page
        /// type picks Card, Report or List.
        /// </summary>
        public static DefaultDrillDownOpenType GetDefaultDrillDownOpenType(CardPageInfo cardPageInfo, PageActionResult pageActionResult, string onOpenFunctionResult, out CardItem drillDownCardItem)
        {
            drillDownCardItem = null;
            if (cardPageInfo.Type == CardControllerType.SyncFailed || cardPageInfo.Type == CardControllerType.SyncFailedParent)
            {
                return DefaultDrillDownOpenType.None;
            }
            
            if (cardPageInfo.JustCreated)
            {
                return DefaultDrillDownOpenType.None;
            }

            // drillDownCardItem is set only here, so callers receive null whenever None is
            // returned before this line.
            drillDownCardItem = cardPageInfo.Card.Items.FirstOrDefault(cardItem => cardItem.Field.Name == cardPageInfo.Card.Page.DefaultDrillDown && cardItem.IsFlowField);
            if (drillDownCardItem == null)
            {
                return DefaultDrillDownOpenType.None;
            }

            FieldsControl currentPageFieldsControl;
            // Without stored field control, it is calculated from the on-open function result.
            if (cardPageInfo.FieldControl == null)
            {
                currentPageFieldsControl = PageActionFieldControl.CalculateFieldControl(cardPageInfo, onOpenFunctionResult, new[] { "h", "f" });
            }
            else
            {
                currentPageFieldsControl = cardPageInfo.FieldControl;
            }

            // The edit-field and hidden checks apply only when a page action result is passed;
            // with null they are skipped.
            if (pageActionResult != null)
            {
                if (pageActionResult.FCEditFields.Count() > 0 || (currentPageFieldsControl != null && currentPageFieldsControl.Is(cardPageInfo.Card.Page.DefaultDrillDown, FCItemType.Hidden)))
                {
                    return DefaultDrillDownOpenType.None;
                }
            }

            if (MNPlatform.Inst.PlatformBehavior.PagingType == PagingType.Single && cardPageInfo.Card.Page.Tablets_Only_DrillDown)
            {
                return DefaultDrillDownOpenType.None;
            }

            var relatedPage = drillDownCardItem.Relation.RelatedPage;

            // Both online and offline card pages open as Card; every type other than Card,
            // OfflineCard and Report falls through to List.
            if (relatedPage.Type == PageType.Card || relatedPage.Type == PageType.OfflineCard)
            {
                return DefaultDrillDownOpenType.Card;
            }
            if (relatedPage.Type == PageType.Report)
            {
                return DefaultDrillDownOpenType.Report;
            }
            return DefaultDrillDownOpenType.List;
        }

        /// <summary>
        /// Opens the default drill-down of a card, if any, and returns the page's HideDrillDownCard
        /// flag; it returns false when nothing is opened. Each target is opened with
        /// isDefaultDrillDown true, so the callee skips field-control execution.
        /// </summary>
        public bool OpenDefaultDrillDown(CardPageInfo cardPageInfo, bool replace, string onOpenFunctionResult)
        {
            CardItem cardItem;
            var defaultDrillDownOpenType = GetDefaultDrillDownOpenType(cardPageInfo, onOpenFunctionResult, out cardItem);
            var hideDrillDownCardPage = false;

            if (defaultDrillDownOpenType == DefaultDrillDownOpenType.None)
            {
                return hideDrillDownCardPage;
            }
            
            // Example: with MultiMoreVisible paging the type is Add; with other paging and
            // Tablets_Only_DrillDown true it is WithScroll, which becomes WithScrollOrReplace when
            // replace is requested.
            var openType = MNPlatform.Inst.PlatformBehavior.PagingType == PagingType.MultiMoreVisible || false == cardPageInfo.Card.Page.Tablets_Only_DrillDown ? FlowFieldListOpenType.Add : FlowFieldListOpenType.WithScroll;
            if (replace && openType == FlowFieldListOpenType.WithScroll)
            {
                openType = FlowFieldListOpenType.WithScrollOrReplace;
            }

            hideDrillDownCardPage = cardPageInfo.Page.HideDrillDownCard;
            if (defaultDrillDownOpenType == DefaultDrillDownOpenType.Card)
            {
                new PageActionFlowFieldOpen(InitParams).OpenFlowFieldCard(cardPageInfo.Index, cardItem, openType, true);
                return hideDrillDownCardPage;
            }
            if (defaultDrillDownOpenType == DefaultDrillDownOpenType.Report)
            {
                new PageActionFlowFieldOpen(InitParams).OpenFlowFieldReport(cardPageInfo.Index, cardItem, openType, true);
                return hideDrillDownCardPage;
            }
            // RFID items open through PageActionRFID, but only when the RFID setting is enabled
            // for the login; if it is not, false is returned and nothing opens.
            if (cardItem.IsRFID)
            {
                if (!SessionManager.Instance.SettingsByLogin.LoadSettingBool("SettingRFIDEnabled"))
                {
                    return false;
                }
                new PageActionRFID(InitParams).OpenList(cardPageInfo.Index, cardItem);
            }
            else
            {
                // The list is opened without running the on-pressed script or operation.
                new PageActionFlowFieldOpen(InitParams).OpenFlowFieldList(cardPageInfo.Index, cardItem, openType, false, true);
            }
            return hideDrillDownCardPage;
        }
    }
}
