/*
 * Keeps a list page of RFID-tagged records in step with what a reader reports. It opens or resets
 * that list, runs a scanning loop that matches read items to list items, and then saves the
 * outcome as created, updated or deleted cards. Process is the producer: it appends read items to
 * _ScannedItems under _Lock. StartScanning runs as a long loop that drains that queue in three
 * passes: items without text, items whose text is already known, and one item at a time parsed
 * into filter criteria. FinishRFIDScanning only flags the end. The loop then settles partial
 * matches, stores the results, refreshes the list and moves to ResultHandling. The expected call
 * order is PrepareForScanning, then StartScanning in the background with repeated Process calls,
 * then FinishRFIDScanning, then RFIDScanningResultProcessed; AttachScanning lets a page rejoin a
 * loop that is still running.
 */
namespace AldeLin.ListAndCard.ActionProcessing
{
    using global::AldeLin.Barcode;
    using global::AldeLin.Barcode.Exceptions;
    using global::AldeLin.Card;
    using global::AldeLin.Card.FieldValues;
    using global::AldeLin.Database;
    using global::AldeLin.GPSTracking;
    using global::AldeLin.List;
    using global::AldeLin.List.Filter;
    using global::AldeLin.Model;
    using global::AldeLin.Model.Configuration;
    using global::AldeLin.Offline;
    using global::AldeLin.RFID;
    using global::AldeLin.Resources.Strings;
    using global::AldeLin.Utils;
    using global::AldeLin.ViewModelController;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Extends PageActionOpen with RFID list handling. One instance carries the scanning state that
    /// the reader callback (Process), the scanning loop (StartScanning) and the UI calls
    /// (AttachScanning, FinishRFIDScanning, RFIDScanningResultProcessed) share, so these calls must
    /// all go to the same instance.
    /// </summary>
    public class PageActionRFID : PageActionOpen
    {
        /// <summary>
        /// Lifecycle of one scan. PrepareForScanning or StartScanning sets InProgress, and
        /// FinishRFIDScanning moves InProgress to InProgressFinishing. The loop's exit, or any
        /// exception in it, sets ResultHandling, and RFIDScanningResultProcessed returns to
        /// NotStarted. AttachScanning can move InProgressFinishing back to InProgress.
        /// </summary>
        private enum RFIDScanningState
        {
            NotStarted,
            InProgress,
            InProgressFinishing,
            ResultHandling,
        }

        /// <summary>
        /// Tail of the queue at the moment the finish was requested, or null if the queue was empty
        /// then. The loop does not finish until this item has left _ScannedItems, so every read
        /// that arrived before the finish is still processed.
        /// </summary>
        private RFIDReadItem _LastScannedItemAtFinish;
        /// <summary>
        /// Counts from the last full calculation. The field is null until StartScanning computes
        /// them the first time, and until then Process skips its progress update.
        /// </summary>
        private ScanningProgressInfo _ProgressInfo;
        /// <summary>
        /// Read and written only inside lock (_Lock), because the reader thread, the scanning loop
        /// and UI calls all change it.
        /// </summary>
        private RFIDScanningState _RFIDScanningState;
        /// <summary>
        /// Set by StartScanning and never cleared here. After the first scan, a start or attach for
        /// a different page index makes CheckPageIndexOfProcessing throw.
        /// </summary>
        private int? _PageIndexOfProcessing;

        /// <summary>
        /// Queue of read items not yet handled. Process appends to it at the end. The Handle*
        /// passes remove items by index or from the head, each removal under _Lock.
        /// </summary>
        private List<RFIDReadItem> _ScannedItems = new List<RFIDReadItem>();

        /// <summary>
        /// Guards _RFIDScanningState, _ScannedItems and _LastScannedItemAtFinish across the threads
        /// that touch them.
        /// </summary>
        private object _Lock = new object();

        public PageActionRFID(PageActionParams actionParams)
            : base(actionParams)
        {
        }

        public PageActionRFID(IList<PageControllerBase> controllers, IProgressView progressView)
            : base(controllers, progressView)
        {
        }

        /// <summary>
        /// Opens the RFID list for a page at top level, with no parent card.
        /// </summary>
        public void OpenList(Page page)
        {
            OpenList(page, 1);
        }

        public void OpenList(Page page, int pageIndex)
        {
            // The tag name is derived from the page alone; no card or card item is involved.
            OpenList(page, pageIndex, null, null, TagNameHelper.GetListTagNameByPage(page));
        }

        /// <summary>
        /// Opens the RFID list that belongs to a card item of the card shown at cardPageIndex. The
        /// list is placed on the page index right after that card.
        /// </summary>
        public void OpenList(int cardPageIndex, CardItem cardItem)
        {
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);
            var page = cardItem.Relation.RelatedPage;
            // The tag name combines the related page, the card and the card item, so the same list
            // opened from different cards gets distinct tags.
            var tagName = TagNameHelper.GetListTagNameByPageAndCardItem(page, cardPageInfo.Card, cardItem);

            // GetOpened looks the tag up among open pages. A non-null index means this exact list
            // is already open, and the call does nothing rather than opening it a second time.
            var index = PageInfosManager.GetOpened(tagName);

            if (index != null)
            {
                // already opened
                return;
            }

            OpenList(page, cardPageInfo.Index + 1, cardPageInfo, cardItem, tagName);
        }

        /// <summary>
        /// Shared path of the OpenList overloads. cardPageInfo and cardItem are either both null
        /// (top-level list) or both set (list under a card), and the public overloads keep that
        /// pairing.
        /// </summary>
        private void OpenList(Page listPage, int pageIndex, CardPageInfo cardPageInfo, CardItem cardItem, string tagName)
        {
            // Shown while the reset below deletes records, runs the card function and downloads
            // the list.
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            if (cardPageInfo != null)
            {
                // Only lists under a card take this check here. Its settings id is built from the
                // action kind, the card page, the card item's field and the list page.
                CheckOnlineCall(
                    listPage,
                    DontAskOrRememberHelper.MakeSettingsId(
                        DontAskOrRememberHelper.Id.OnlineCallOpenRFIDList, cardPageInfo.Card.Page, cardItem.Field, listPage));
            }

            ListFilter filter;
            ChangeLogHierarchyItem cardHierarchyItem;
            SavedFilter lastUsedSearchTypeFilter;

            // Reset deletes or resets the stored RFID records as needed and returns the fresh list
            // items, plus the filter and hierarchy item the new ListPageInfo needs.
            var items = Reset(cardPageInfo, cardItem, listPage, out filter, out cardHierarchyItem, out lastUsedSearchTypeFilter);

            // Closes what is at pageIndex before the new list info is added there.
            new PageActionClose(InitParams).Close(pageIndex, false);

            var quickFilterSettings = CreateListQuickFilterSettingsWithLastUsedFilter(listPage, cardHierarchyItem, lastUsedSearchTypeFilter);            

            // Multi-select and map mode are turned off. ParentFieldCaption is looked up only when
            // a card item exists; for top-level lists cardPageInfo is null too, so the null check
            // avoids dereferencing it.
            var listPageInfo = new ListPageInfo(
                new ListPageInfoConstructorParam(pageIndex, listPage, tagName, items, filter, null, null, quickFilterSettings)
                {
                    HierarchyItem = cardHierarchyItem,
                    IsAdded = true,
                    IsDefaultDrillDown = false,
                    OpenType = FlowFieldListOpenType.WithScrollOrReplace,
                    ParentFieldCaption = cardItem == null ? null : cardPageInfo.GetFieldCaptionByFC(cardItem),
                    SelectionInfo = new ListSelectionInfo { MultiSelectMode = false },
                    IsMapMode = false
                });

            // Registering the info is the step that makes the list appear as opened at pageIndex.
            PageInfosManager.Add(listPageInfo);
        }

        /// <summary>
        /// Resets a list that is already open and replaces its items in place, without closing or
        /// reopening the page.
        /// </summary>
        public void Reset(int pageIndex)
        {
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            var listPageInfo = PageInfosManager.GetOpenedList(pageIndex);

            CardPageInfo cardPageInfo = null;
            CardItem cardItem = null;
            // A list at an index above 1 is taken to sit under the card at pageIndex - 1. The card
            // item is found again through the field name stored in the list's hierarchy item.
            if (pageIndex > 1)
            {
                cardPageInfo = PageInfosManager.GetOpenedCard(pageIndex - 1);
                cardItem = cardPageInfo.Card.GetCardItemByField(listPageInfo.HierarchyItem.FieldName);

                CheckOnlineCall(
                    listPageInfo.Page,
                    DontAskOrRememberHelper.MakeSettingsId(
                        DontAskOrRememberHelper.Id.OnlineCallResetRFIDList, cardPageInfo.Card.Page, cardItem.Field, listPageInfo.Page));
            }
            else
            {
                // Top-level variant: the settings id is built from the list page only.
                CheckOnlineCall(listPageInfo.Page, DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallResetRFIDList, listPageInfo.Page));
            }

            ListFilter filter;
            ChangeLogHierarchyItem cardHierarchyItem;
            SavedFilter lastUsedSearchTypeFilter;
            var items = Reset(cardPageInfo, cardItem, listPageInfo.Page, out filter, out cardHierarchyItem, out lastUsedSearchTypeFilter);

            // The new items replace the displayed ones, and the list is flagged as modified so it
            // is redrawn.
            listPageInfo.SetListItems(items);
            listPageInfo.SetModificationTypeToModified(true);
        }

        /// <summary>
        /// Core of both resets. It builds the hierarchy item for a list under a card, and deletes
        /// every stored record unless the card item is a function field. When a parent card exists
        /// it runs that card's before-opening step and its on-pressed script or operation. It
        /// finally reloads the list items. Every change it makes carries one new Reset group id.
        /// </summary>
        private IList<ListItem> Reset(
            CardPageInfo cardPageInfo,
            CardItem cardItem,
            Page listPage,
            out ListFilter filter,
            out ChangeLogHierarchyItem cardHierarchyItem,
            out SavedFilter lastUsedSearchTypeFilter)
        {
            if (cardPageInfo == null)
            {
                cardHierarchyItem = null;
            }
            else
            {
                // Links the list to the parent card, its relation, the card item's field and the
                // card's own hierarchy item, so changes made here are recorded under that parent.
                cardHierarchyItem = HierarchyItemHelper.CreateCardHierarchyItem(
                    cardPageInfo.Card, cardItem.Relation, cardItem.Field, cardPageInfo.HierarchyItem);
            }

            // One new Guid per reset, passed both to the deletions and to the script run below, so
            // all changes of this reset share one group.
            var rfidGroupInfo = new RFIDGroupInfo(RFIDGroupType.Reset, Guid.NewGuid());

            // The deletion is skipped only under a parent card whose card item field is a
            // function. In every other case, top level included, all records loaded for the list
            // are deleted before the reload.
            if (cardPageInfo == null || cardItem == null || !cardItem.Field.IsFunction)
            {
                DeleteAll(cardPageInfo, listPage, cardHierarchyItem, rfidGroupInfo);
            }

            ModificationResult modificationResult = null;
            if (cardPageInfo != null)
            {
                try
                {
                    // ExecuteBeforeCardOpening runs before ExecuteOnPressedScriptOrOperation. The
                    // result of the second call is kept so the parent card can be refreshed after
                    // the list is loaded.
                    new PageActionFunctionExecution(InitParams).ExecuteBeforeCardOpening(cardPageInfo, cardItem);

                    modificationResult = new PageActionFunctionExecution(InitParams).ExecuteOnPressedScriptOrOperation(
                        cardPageInfo, cardItem.Field, false, false, null, rfidGroupInfo);
                }
                catch (WebService.Exceptions.CardNotFoundException ex)
                {
                    // The error is logged before the decision. If the missing card is this parent
                    // card, its page is closed and a generic exception with a localized message
                    // replaces the original. Any other CardNotFoundException is rethrown
                    // unchanged.
                    Trace.LogError(ex);
                    if (ex.DoesBelongToCard(cardPageInfo.Card))
                    {
                        new PageActionClose(InitParams).Close(cardPageInfo.Index, true);
                        throw new Exception(Strings.ERROR_NO_CARD_IN_GETCARD);
                    }

                    throw;
                }
            }

            // The reload happens after the deletions and the script, so the returned items show
            // their effect.
            var rfidListItems = LoadOrDownloadListItems(
                cardPageInfo, cardItem, listPage, cardHierarchyItem, out filter, out lastUsedSearchTypeFilter);

            // modificationResult stays null for top-level lists; the helper is called either way.
            HandleRefreshedCurrentCard(cardPageInfo, modificationResult);
            new PageActionFieldControl(InitParams).Execute();

            // Converts to the base ListItem type that ListPageInfo and SetListItems take.
            return rfidListItems.Cast<ListItem>().ToList();
        }

        /// <summary>
        /// Builds the filter for the list and then downloads or loads its items. At top level the
        /// filter is built from forced own criteria, the page's predefined filters and the default
        /// last-used search filter. Under a card the filters come from the flow-field logic that
        /// also serves ordinary drill-down lists.
        /// </summary>
        private IList<RFIDListItem> LoadOrDownloadListItems(
            CardPageInfo cardPageInfo,
            CardItem cardItem,
            Page listPage,
            ChangeLogHierarchyItem cardHierarchyItem,
            out ListFilter filter,
            out SavedFilter lastUsedSearchTypeFilter)
        {
            if (cardPageInfo == null)
            {
                filter = new ListFilter();
                // Own criteria are added only when the page forces an own field; they are added as
                // configured criteria.
                if (OwnFilterHelper.HasForcedOwnField(listPage))
                {
                    OwnFilterHelper.AddOwnCriteria(filter, listPage, ListFilterType.ConfiguredSingle);
                }

                FilterHelper.AddPagePredefinedFilters(listPage, filter);

                // The default last-used filter is looked up by page name, with null as the second
                // argument.
                lastUsedSearchTypeFilter = SessionManager.Instance.LastUsedFilterOptionManager.GetDefault(listPage.Name, null);
            }
            else
            {
                filter = PageActionFlowFieldOpen.CollectFlowFieldListFilters(cardPageInfo, cardItem, listPage, out lastUsedSearchTypeFilter);
            }

            var listDownloader = new ListDownloader();

            // Predefined and configured criteria go in as separate lists. The Cast to RFIDListItem
            // requires each returned item to be an RFIDListItem, otherwise it throws
            // InvalidCastException.
            return
                listDownloader.LoadOrDownload(new ListDownloadParam(listPage)
                {
                    ProgressView = ProgressView,
                    PredefinedFilters = filter.Predefined.Cast<FilterCriteria>().ToList(),
                    ConfiguredFilters = filter.Configured.Cast<FilterCriteria>().ToList(),
                    ParentCardHierarchyItem = cardHierarchyItem,
                    IsConnectedOffline = IsStartedInConnectedOfflineMode
                })
                    .Cast<RFIDListItem>().ToList();
        }

        /// <summary>
        /// Lets a page that reopens during a scan learn whether it can follow the running loop.
        /// Only the state is read here; nothing is started.
        /// </summary>
        public AttachScanningResult AttachScanning(int pageIndex)
        {
            lock (_Lock)
            {
                switch (_RFIDScanningState)
                {
                    case RFIDScanningState.NotStarted:
                        // No loop is running, so the caller has to go through PrepareForScanning
                        // and StartScanning.
                        return AttachScanningResult.StartNeeded;
                    case RFIDScanningState.InProgress:
                        // Throws if a loop already ran for another page index, so a loop is never
                        // shared between two lists.
                        CheckPageIndexOfProcessing(pageIndex);
                        return AttachScanningResult.Attached;
                    case RFIDScanningState.InProgressFinishing:
                        CheckPageIndexOfProcessing(pageIndex);
                        // Attaching while the finish is pending puts the loop back into
                        // InProgress. The loop then notices in its re-check and continues with a
                        // fresh snapshot instead of exiting.
                        _RFIDScanningState = RFIDScanningState.InProgress;
                        return AttachScanningResult.Attached;
                    case RFIDScanningState.ResultHandling:
                        // Results are being handled, so a new page cannot join this loop.
                        return AttachScanningResult.Canceled;
                }
            }

            // Reached only for a state value outside the four cases above.
            return AttachScanningResult.Canceled;
        }

        /// <summary>
        /// Sets InProgress at once, before StartScanning is queued in the background. Without it, a
        /// FinishRFIDScanning that arrives first would find NotStarted and be ignored, because it
        /// acts only from InProgress.
        /// </summary>
        public void PrepareForScanning()
        {
            lock (_Lock)
            {
                _RFIDScanningState = RFIDScanningState.InProgress;
            }
        }

        /// <summary>
        /// Runs the scanning loop on the calling thread and returns only after the finish has been
        /// handled, or throws. rssiFilterValue is the threshold a read must reach for an expected
        /// item to count as found. proccesingStarted is called once the state and page index are in
        /// place.
        /// </summary>
        public void StartScanning(int pageIndex, int rssiFilterValue, Action proccesingStarted)
        {
            Trace.LogInfo("PageActionRFID::StartScanning: called");

            lock (_Lock)
            {
                // PrepareForScanning has set InProgress already; a finish that arrived before this background start (a
                // reader that reports its whole read at once) is kept, so the loop below ends.
                if (_RFIDScanningState != RFIDScanningState.InProgressFinishing)
                {
                    _RFIDScanningState = RFIDScanningState.InProgress;
                }
                // The check runs before the assignment, so the first start always passes and later
                // starts must use the same page index.
                CheckPageIndexOfProcessing(pageIndex);
                _PageIndexOfProcessing = pageIndex;
            }

            // The callback is invoked outside the lock, so it cannot hold up Process or
            // FinishRFIDScanning.
            ActionHelper.Call(proccesingStarted);

            try
            {
                var listPageInfo = PageInfosManager.GetOpenedList(pageIndex);

                // Snapshot of the current list items with the threshold applied. The related-list
                // cache uses RelatedListDownloaderParamComparer, so equal download parameters
                // reuse one downloaded result for every read in this loop. The offline state is
                // captured once for the whole loop.
                var p = new ProcessingParams
                {
                    RSSIFilterValue = rssiFilterValue,
                    ListPageInfo = listPageInfo,
                    ListItemInfos = ApplyRSSIFilterValueOnCurrentListItems(listPageInfo, rssiFilterValue),
                    RelatedResultCache = new Dictionary<ListDownloadParam, IList<ListItem>>(new RelatedListDownloaderParamComparer()),
                    IsConnectedOffline = ConnectionStateManager.Inst.IsConnectedOffline
                };

                // Maps RFID text to list items so that reads with a known text skip parsing. The
                // partial-match map starts empty and is filled by HandleReadItemByFilter.
                p.IdentifiedListItemInfosByText = CalculateListItemInfosByText(p.ListItemInfos);
                p.IdentifiedPartiallyMatchedListsByText = new Dictionary<string, KeyValuePair<IList<FilterCriteria>, IList<FoundListItems>>>();

                // Shows the counts before the first read is handled, so the user sees expected and
                // found totals at once.
                CalculateAndShowScanningStateByListItems(p);

                // Passed by ref between the passes. HandleReadItemsByText resets it to 0 on every
                // call. HandleReadItemByFilter decrements it when it takes the head item, so it
                // keeps pointing at the same queued item.
                int i = 0;
                while (true)
                {
                    // First pass: removes every queued item without text. These become failed
                    // items on pages that have a failed status and are dropped otherwise.
                    if (HandleReadItemsWithoutText(listPageInfo, p))
                    {
                        CalculateAndShowScanningStateByListItems(p);
                    }

                    int countOfItemsWithoutTextPassed;
                    // Second pass: settles queued items whose text is already in one of the two
                    // text maps and counts the ones it could not settle.
                    if (HandleReadItemsByText(p, ref i, out countOfItemsWithoutTextPassed))
                    {
                        CalculateAndShowScanningStateByListItems(p);
                    }

                    // Third pass, run only when the second pass left unsettled items. It parses
                    // just one item, so texts learned from that parse are handled by the
                    // dictionary pass on the next turn before anything else is parsed.
                    if (countOfItemsWithoutTextPassed > 0 && HandleReadItemByFilter(listPageInfo, p, ref i))
                    {
                        CalculateAndShowScanningStateByListItems(p);
                    }

                    bool isFinishing;
                    lock (_Lock)
                    {
                        // Finishing needs both the flag and an empty spot for the marker. Example:
                        // finish is called with items A, B, C queued, so the marker is C. The loop
                        // keeps running until a pass removes C, even if items D and E arrived
                        // later.
                        isFinishing = _RFIDScanningState == RFIDScanningState.InProgressFinishing
                            &&
                            (_LastScannedItemAtFinish == null || !_ScannedItems.Contains(_LastScannedItemAtFinish));
                    }

                    if (isFinishing)
                    {
                        // Partial matches are resolved only here, after every read has been seen.
                        // An early assignment could give a list item to a weaker read that arrived
                        // first.
                        ProcessPartiallyMatchedItems(p);

                        // Persists created and changed items.
                        // RefreshListAfterMultipleExecutionFinished then redraws the list, and the
                        // per-loop collections are cleared.
                        StoreScannedItems(p);

                        RefreshListAfterMultipleExecutionFinished(listPageInfo, false);
                        CleanupProcessingData(p);

                        lock (_Lock)
                        {
                            // Checked again under the lock, because AttachScanning may have reset
                            // the state to InProgress while the results were being stored.
                            if (_RFIDScanningState == RFIDScanningState.InProgressFinishing)
                            {
                                // The queue is cleared after the finish, because Process stopped
                                // adding to it as soon as finishing began.
                                _ScannedItems.Clear();
                                _RFIDScanningState = RFIDScanningState.ResultHandling;
                                break;
                            }
                            else
                            {
                                // An attach arrived during storing, so the loop goes on. The
                                // cleared snapshot is rebuilt from the refreshed list, because
                                // CleanupProcessingData emptied the old one.
                                p.ListItemInfos = ApplyRSSIFilterValueOnCurrentListItems(listPageInfo, p.RSSIFilterValue);
                                p.IdentifiedListItemInfosByText = CalculateListItemInfosByText(p.ListItemInfos);
                            }
                        }
                    }

                    bool hasNoScannedItems;
                    lock (_Lock)
                    {
                        hasNoScannedItems = _ScannedItems.Count == 0;
                    }

                    if (hasNoScannedItems)
                    {
                        // Waits 500 ms only when the queue is empty; while items remain, the next
                        // pass starts at once.
                        MNPlatform.Inst.ThreadFunctions.Sleep(500);
                    }
                }
            }
            catch (Exception)
            {
                // On any failure the queue is dropped and the state becomes ResultHandling, so
                // AttachScanning answers Canceled and Process ignores late reads. The exception is
                // then rethrown to the caller.
                lock (_Lock)
                {
                    _ScannedItems.Clear();
                    _RFIDScanningState = RFIDScanningState.ResultHandling;
                }

                throw;
            }

            Trace.LogInfo("PageActionRFID::StartScanning: finished");
        }

        /// <summary>
        /// Empties the per-loop lists and maps in place. Null params or null members are skipped.
        /// </summary>
        private static void CleanupProcessingData(ProcessingParams p)
        {
            if (p == null)
            {
                return;
            }

            if (p.ListItemInfos != null)
            {
                p.ListItemInfos.Clear();
            }

            if (p.IdentifiedListItemInfosByText != null)
            {
                p.IdentifiedListItemInfosByText.Clear();
            }

            if (p.IdentifiedPartiallyMatchedListsByText != null)
            {
                p.IdentifiedPartiallyMatchedListsByText.Clear();
            }
        }

        /// <summary>
        /// Rebuilds the working snapshot. Each list item is wrapped in a ListItemInfo marked as not
        /// just created, and its status is recomputed against the threshold. Example with threshold
        /// -60: a Found item with RSSI -70 becomes Expected, and an Expected item with RSSI -55
        /// becomes Found. Every list item must be an RFIDListItem for the cast.
        /// </summary>
        private static List<ListItemInfo> ApplyRSSIFilterValueOnCurrentListItems(ListPageInfo listPageInfo, int rssiFilterValue)
        {
            var result = new List<ListItemInfo>();

            for (int i = 0; i < listPageInfo.ListItems.Count; i++)
            {
                var rfidListItem = (RFIDListItem)listPageInfo.ListItems[i];
                var rssi = rfidListItem.GetRFIDRSSI();
                bool isChanged;

                var newStatus = CalculateStatusByRSSIFilterValue(rfidListItem.GetRFIDStatus(), rssi, rssiFilterValue, out isChanged);

                var listItemInfo = new ListItemInfo(rfidListItem, false, null);
                result.Add(listItemInfo);

                // A status change goes to a clone, so the untouched item in OriginalListItems
                // still holds the stored state.
                if (isChanged)
                {
                    CloneListItem(listItemInfo, listPageInfo);
                    listItemInfo.ListItem.SetRFIDStatus(newStatus);
                }

                // Writes the clone, or the same item if nothing changed, back to the same slot.
                // ListItemInfos therefore stays index-aligned with ListItems.
                listPageInfo.ListItems[i] = listItemInfo.ListItem;
            }

            return result;
        }

        /// <summary>
        /// Indexes list items by their RFID text. Items with empty text are left out, and when two
        /// items share a text the later one wins.
        /// </summary>
        private static IDictionary<string, ListItemInfo> CalculateListItemInfosByText(List<ListItemInfo> listItemInfos)
        {
            var result = new Dictionary<string, ListItemInfo>();
            if (listItemInfos.Count == 0)
            {
                return result;
            }

            for (int i = 0; i < listItemInfos.Count; i++)
            {
                var listItemInfo = listItemInfos[i];
                string text = listItemInfo.ListItem.GetRFIDText();
                if (!string.IsNullOrEmpty(text))
                {
                    result[text] = listItemInfo;
                }
            }

            return result;
        }

        /// <summary>
        /// Stores the new counts in _ProgressInfo so Process can update the unprocessed figure
        /// between full calculations.
        /// </summary>
        private void CalculateAndShowScanningStateByListItems(ProcessingParams p)
        {
            _ProgressInfo = CalculateScanningStateByListItems(p);
            ShowScanningProgress();
        }

        /// <summary>
        /// Derives the progress figures. Example: items New, Found, Expected with a partial
        /// candidate, and Expected, plus partial groups that hold 2 read items. TotalReadCount is 2
        /// + 2 = 4, ExpectedCount is 3, and FoundCount is 1 + min(1, 2) = 2.
        /// </summary>
        private ScanningProgressInfo CalculateScanningStateByListItems(ProcessingParams p)
        {
            var result = new ScanningProgressInfo();

            lock (_Lock)
            {
                int partiallyFoundCount = 0;
                foreach (var listItem in p.ListItemInfos)
                {
                    var status = listItem.ListItem.GetRFIDStatus();
                    var rssi = listItem.ListItem.GetRFIDRSSI();
                    switch (status)
                    {
                        case RFIDItemStatus.New:
                        // New and Failed items were read but never expected, so they count only
                        // towards the total.
                        case RFIDItemStatus.Failed:
                            result.TotalReadCount++;
                            break;
                        case RFIDItemStatus.Found:
                            result.TotalReadCount++;
                            result.FoundCount++;
                            result.ExpectedCount++;
                            break;
                        case RFIDItemStatus.Expected:
                            result.ExpectedCount++;
                            // An expected item counts as partially found when at least one
                            // partial-match group is linked to it.
                            if (listItem.PartiallyMatchedReadItemsList != null && listItem.PartiallyMatchedReadItemsList.Count > 0)
                            {
                                partiallyFoundCount++;
                            }

                            break;
                    }
                }

                int partialRFIDReadItemFiltersFound = 0;
                foreach (var partiallyMatchedReadItems in p.PartiallyMatchedReadItemsByMatchedFilters.Values)
                {
                    if (partiallyMatchedReadItems.List != null)
                    {
                        partialRFIDReadItemFiltersFound += partiallyMatchedReadItems.List.Count;
                    }
                }

                // Capped by the number of partial read items, because several expected items can
                // be linked to the same reads.
                result.FoundCount += Math.Min(partiallyFoundCount, partialRFIDReadItemFiltersFound);
                result.TotalReadCount += partialRFIDReadItemFiltersFound;
                // Items still queued, read under the same lock as the queue.
                result.UnprocessedCount = _ScannedItems.Count;
            }

            return result;
        }

        /// <summary>
        /// Requests the end of the scan without waiting for it. The queue tail is recorded as the
        /// marker on every call. The state changes only from InProgress, so a second call while
        /// finishing just moves the marker to the current tail.
        /// </summary>
        public void FinishRFIDScanning()
        {
            Trace.LogInfo("PageActionRFID::FinishRFIDScanning: called");

            lock (_Lock)
            {
                _LastScannedItemAtFinish = _ScannedItems.LastOrDefault();

                if (_RFIDScanningState == RFIDScanningState.InProgress)
                {
                    _RFIDScanningState = RFIDScanningState.InProgressFinishing;
                }
            }
        }

        /// <summary>
        /// Closes the cycle once the UI has used the results; the next AttachScanning then answers
        /// StartNeeded.
        /// </summary>
        public void RFIDScanningResultProcessed()
        {
            lock (_Lock)
            {
                _RFIDScanningState = RFIDScanningState.NotStarted;
            }
        }

        /// <summary>
        /// Passes while no loop has run yet and throws when a page index is set and differs. The
        /// message carries both numbers, for example 3 &lt;&gt; 4.
        /// </summary>
        private void CheckPageIndexOfProcessing(int pageIndex)
        {
            if (!_PageIndexOfProcessing.HasValue)
            {
                return;
            }

            if (_PageIndexOfProcessing.Value != pageIndex)
            {
                throw new Exception("RFID processing page index failed " + _PageIndexOfProcessing.Value + " <> " + pageIndex);
            }
        }

        /// <summary>
        /// Reader callback. Each item is logged even if it is then dropped. Once finishing or
        /// result handling has begun, new items are not queued, so the finish marker stays valid. A
        /// null list queues nothing but still updates the unprocessed count.
        /// </summary>
        public void Process(IList<RFIDReadItem> readItems)
        {
            Trace.LogDebug("PageActionRFID::Process: called");

            lock (_Lock)
            {
                if (readItems != null)
                {
                    foreach (var readItem in readItems)
                    {
                        LogReadItem(readItem);
                    }

                    if (_RFIDScanningState == RFIDScanningState.InProgressFinishing || _RFIDScanningState == RFIDScanningState.ResultHandling)
                    {
                        Trace.LogError("PageActionRFID::Process: read items arrived after finish, skipped");
                        return;
                    }

                    _ScannedItems.AddRange(readItems);
                }

                if (_ProgressInfo != null)
                {
                    // Only the unprocessed figure is refreshed here; the other counts change when
                    // the loop recalculates them.
                    _ProgressInfo.UnprocessedCount = _ScannedItems.Count;
                    ShowScanningProgress();
                }
            }
        }

        /// <summary>
        /// Walks the queue by index. Items with text are stepped over and items without text are
        /// removed. On pages with a failed status each removed item is turned into a failed list
        /// item; otherwise it is dropped. Returns true only when a new list item was created.
        /// </summary>
        private bool HandleReadItemsWithoutText(ListPageInfo listPageInfo, ProcessingParams p)
        {
            bool result = false;

            int index = 0;
            ListItemsManager listItemsManager = null;

            while (true)
            {
                RFIDReadItem readItem;

                lock (_Lock)
                {
                    // The lock is taken per element, so Process may append items between steps;
                    // the bound is checked against the current count each time.
                    if (index > _ScannedItems.Count - 1)
                    {
                        break;
                    }

                    readItem = _ScannedItems[index];
                }

                if (!string.IsNullOrEmpty(readItem.Text))
                {
                    index++;
                    continue;
                }

                // The index is not advanced after a removal, because the next item moves into the
                // slot just emptied.
                FailedListItemHandlingResult failedListItemHandlingResult;

                // The shared listItemsManager is created lazily on the first failed item and
                // reused for the rest of this pass.
                if (p.ListPageInfo.Page.HasFailedRFIDStatus)
                {
                    failedListItemHandlingResult = CreateOrModifyFailedListItem(
                        readItem, listPageInfo, p, FailedReasonType.UnknownError, null, null, ref listItemsManager);
                }
                else
                {
                    failedListItemHandlingResult = FailedListItemHandlingResult.Skip;
                }

                lock (_Lock)
                {
                    _ScannedItems.RemoveAt(index);
                }

                if (failedListItemHandlingResult == FailedListItemHandlingResult.Created)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Records a read as a failed list item. A read without Id is skipped. If a list item with
        /// that hexa id already exists, only its data is updated and Modified is returned.
        /// Otherwise a new failed item with no filters is created.
        /// </summary>
        private static FailedListItemHandlingResult CreateOrModifyFailedListItem(
            RFIDReadItem readItem,
            ListPageInfo listPageInfo,
            ProcessingParams p,
            FailedReasonType failedReasonType,
            Field failedCrossRefField,
            string failedMessage,
            ref ListItemsManager listItemsManager)
        {
            if (string.IsNullOrEmpty(readItem.Id))
            {
                return FailedListItemHandlingResult.Skip;
            }

            // Matches the stored hexa value against the read Id, because failed reads may lack
            // usable text.
            var foundFailedListItemInfo = p.ListItemInfos.FirstOrDefault(lii => lii.ListItem.GetRFIDHexa() == readItem.Id);
            if (foundFailedListItemInfo != null)
            {
                var status = foundFailedListItemInfo.ListItem.GetRFIDStatus();
                if (status != RFIDItemStatus.Failed)
                {
                    // The match is still used when the existing item has another status; the
                    // mismatch is only logged.
                    Trace.LogError("Existing listitem found with no failed status to failed list item (" + status + "), hexa = " + readItem.Id);
                }

                ApplyReadItemOnListItem(foundFailedListItemInfo, readItem, p);

                return FailedListItemHandlingResult.Modified;
            }

            // Created lazily so callers that pass a shared manager by ref use a single manager for
            // several items.
            if (listItemsManager == null)
            {
                listItemsManager = new ListItemsManager(listPageInfo, false);
            }

            CreateNewListItemByReadItem(readItem, new FilterCriteria[0], p, listItemsManager, failedReasonType, failedMessage, failedCrossRefField);

            return FailedListItemHandlingResult.Created;
        }

        /// <summary>
        /// Settles queued items whose text is already known and leaves the others queued.
        /// countOfItemsWithoutTextPassed counts the items it skipped, which is what lets
        /// StartScanning run the parsing pass.
        /// </summary>
        private bool HandleReadItemsByText(ProcessingParams p, ref int nextReadItemCheckIndex, out int countOfItemsWithoutTextPassed)
        {
            nextReadItemCheckIndex = 0;

            lock (_Lock)
            {
                // With both maps empty no lookup can succeed, so every queued item is reported as
                // unsettled and the walk is skipped.
                if (p.IdentifiedListItemInfosByText.Count == 0 && p.IdentifiedPartiallyMatchedListsByText.Count == 0)
                {
                    countOfItemsWithoutTextPassed = _ScannedItems.Count;
                    return false;
                }
            }

            countOfItemsWithoutTextPassed = 0;
            var result = false;

            while (true)
            {
                RFIDReadItem readItem;

                lock (_Lock)
                {
                    if (nextReadItemCheckIndex > _ScannedItems.Count - 1)
                    {
                        break;
                    }

                    readItem = _ScannedItems[nextReadItemCheckIndex];
                }

                ListItemInfo foundListItemInfo;
                KeyValuePair<IList<FilterCriteria>, IList<FoundListItems>>  filtersAndPartiallyMatchedListItems = default(KeyValuePair<IList<FilterCriteria>, IList<FoundListItems>>);

                // The full-match map is tried first. The partial map is consulted only when that
                // fails, so a text known in both is treated as a full match.
                if (!p.IdentifiedListItemInfosByText.TryGetValue(readItem.Text, out foundListItemInfo)
                    &&
                    !p.IdentifiedPartiallyMatchedListsByText.TryGetValue(readItem.Text, out filtersAndPartiallyMatchedListItems))
                {
                    // Unknown texts stay in the queue for the parsing pass.
                    countOfItemsWithoutTextPassed++;
                    nextReadItemCheckIndex++;
                    continue;
                }

                if (foundListItemInfo != null)
                {
                    Trace.LogDebug("PageActionRFID::HandleReadItemsByText: list item found");
                    LogReadItem(readItem);

                    // result becomes true only when the read changed the item's status.
                    if (ApplyReadItemOnListItem(foundListItemInfo, readItem, p))
                    {
                        result = true;
                    }
                }
                else
                {
                    Trace.LogDebug("PageActionRFID::HandleReadItemsByText: partially matched list items found");
                    LogReadItem(readItem);

                    // result becomes true when a new partial read was added or a weaker read with
                    // the same text was replaced.
                    if (AddPartiallyMatchedReadItemsToListItemInfos(
                        readItem, filtersAndPartiallyMatchedListItems.Key, filtersAndPartiallyMatchedListItems.Value, p))
                    {
                        result = true;
                    }
                }

                lock (_Lock)
                {
                    // Settled items are removed at the current index, which is not advanced
                    // afterwards.
                    _ScannedItems.RemoveAt(nextReadItemCheckIndex);
                }
            }

            return result;
        }

        /// <summary>
        /// Takes the head of the queue and parses its text into filter criteria, then matches them
        /// against the list. No match creates a New item. A full match updates that item. A partial
        /// match is registered as a candidate and its text remembered. Returns true when progress
        /// should be redrawn.
        /// </summary>
        private bool HandleReadItemByFilter(ListPageInfo listPageInfo, ProcessingParams p, ref int nextReadItemCheckIndex)
        {
            RFIDReadItem readItem;

            lock (_Lock)
            {
                if (_ScannedItems.Count == 0)
                {
                    return false;
                }

                readItem = _ScannedItems[0];

                _ScannedItems.RemoveAt(0);

                // Keeps the shared index pointing at the same item after the head is removed.
                if (nextReadItemCheckIndex > 0)
                {
                    nextReadItemCheckIndex--;
                }
            }

            Trace.LogDebug("PageActionRFID::HandleReadItemByFilter: read item found");
            LogReadItem(readItem);

            {
                // Set to true by the related lookups once the online-call check has been made, so
                // it is made at most once for this read.
                bool isOnlineCallChecked = false;

                var filtersFromRFIDReadItem = GetFiltersFromRFIDReadItem(listPageInfo, readItem, ProgressView, p, ref isOnlineCallChecked);
                // A null result means parsing or a lookup failed; the failed item, if the page
                // supports one, is already made inside GetFiltersFromRFIDReadItem.
                if (filtersFromRFIDReadItem == null)
                {
                    return false;
                }

                Trace.LogDebug("PageActionRFID::HandleReadItemByFilter: filters from read item");
                LogFilters(filtersFromRFIDReadItem);

                var listItemManager = new ListItemsManager(listPageInfo, false);
                var emptyMatchedFiltersAndListItemsList = listItemManager.FindListItemsByValues(filtersFromRFIDReadItem);
                // Drops groups that matched only through empty fields and list items that are
                // Failed.
                CleanupPartiallyMatchedResult(filtersFromRFIDReadItem, emptyMatchedFiltersAndListItemsList);

                // Nothing usable matched, so the read becomes a New list item whose fields take
                // the parsed filter values.
                if (emptyMatchedFiltersAndListItemsList.Count == 0)
                {
                    Trace.LogDebug("PageActionRFID::HandleReadItemByFilter: no matching list item found");
                    CreateNewListItemByReadItem(readItem, filtersFromRFIDReadItem, p, listItemManager, FailedReasonType.NoError, null, null);

                    return true;
                }

                // The group with the fewest empty-matched filters wins. OrderBy is stable, so ties
                // keep the order returned by FindListItemsByValues.
                var bestMatch = (from f in emptyMatchedFiltersAndListItemsList
                                 orderby f.EmptyMatchedFilters.Count
                                 select f).First();

                if (bestMatch.EmptyMatchedFilters.Count == 0)
                {
                    Trace.LogDebug("PageActionRFID::HandleReadItemByFilter: full match");
                    var listItem = bestMatch.ListItems.First();
                    // Indexing ListItemInfos by the list item's Index works because the snapshot
                    // and the new infos stay index-aligned with ListItems.
                    var foundListItemInfo = p.ListItemInfos[listItem.Index];

                    // A full match goes through the same RSSI rules as a lookup by text.
                    return ApplyReadItemOnListItem(foundListItemInfo, readItem, p);
                }

                Trace.LogDebug("PageActionRFID::HandleReadItemByFilter: partially match");
                AddPartiallyMatchedReadItemsToListItemInfos(readItem, filtersFromRFIDReadItem, emptyMatchedFiltersAndListItemsList, p);

                // Remembering the text lets later reads of the same text join these candidates
                // through HandleReadItemsByText, without being parsed again.
                p.IdentifiedPartiallyMatchedListsByText[readItem.Text] =
                    new KeyValuePair<IList<FilterCriteria>, IList<FoundListItems>>(filtersFromRFIDReadItem, emptyMatchedFiltersAndListItemsList);

                return true;
            }
        }

        /// <summary>
        /// Iterates backwards so RemoveAt does not skip entries. Example with three read filters: a
        /// group whose EmptyMatchedFilters holds all three is dropped. A group whose only list
        /// items are Failed is emptied and dropped too. Both lists are changed in place.
        /// </summary>
        private static void CleanupPartiallyMatchedResult(IList<FilterCriteria> filtersFromRFIDReadItem, List<FoundListItems> emptyMatchedFiltersAndListItemsList)
        {
            for (int i = emptyMatchedFiltersAndListItemsList.Count - 1; i >= 0; i--)
            {
                var emptyMatchedFiltersAndListItems = emptyMatchedFiltersAndListItemsList[i];
                if (emptyMatchedFiltersAndListItems.EmptyMatchedFilters.Count == filtersFromRFIDReadItem.Count)
                {
                    emptyMatchedFiltersAndListItemsList.RemoveAt(i);
                    continue;
                }

                for (int j = emptyMatchedFiltersAndListItems.ListItems.Count - 1; j >= 0; j--)
                {
                    var listItem = (RFIDListItem)emptyMatchedFiltersAndListItems.ListItems[j];
                    if (listItem.GetRFIDStatus() == RFIDItemStatus.Failed)
                    {
                        emptyMatchedFiltersAndListItems.ListItems.RemoveAt(j);
                    }
                }

                if (emptyMatchedFiltersAndListItems.ListItems.Count == 0)
                {
                    emptyMatchedFiltersAndListItemsList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Adds a read as a candidate to each matching group of list items. The group key is the
        /// set of filters that matched on real values, compared through FilterListComparer. Each
        /// key holds at most one read per text.
        /// </summary>
        private static bool AddPartiallyMatchedReadItemsToListItemInfos(
            RFIDReadItem readItem,
            IList<FilterCriteria> filtersFromRFIDReadItem,
            IList<FoundListItems> emptyMatchedFiltersAndListItemsList,
            ProcessingParams p)
        {
            bool result = false;

            foreach (var emptyMatchedFiltersAndListItems in emptyMatchedFiltersAndListItemsList)
            {
                // Example: read filters A, B and C, with C matched only through an empty field;
                // the key is then A and B.
                var matchedFilters = (from f in filtersFromRFIDReadItem
                                      where !emptyMatchedFiltersAndListItems.EmptyMatchedFilters.Contains(f)
                                      select f).ToList();

                var partiallyMatchedRFIDReadItem = new PartiallyMatchedReadItem(readItem, filtersFromRFIDReadItem, emptyMatchedFiltersAndListItems.EmptyMatchedFilters.Count);

                PartiallyMatchedReadItems partiallyMatchedReadItems;

                // First read for this key: a new group holding this read is created and linked to
                // every list item of the matched set.
                if (!p.PartiallyMatchedReadItemsByMatchedFilters.TryGetValue(matchedFilters, out partiallyMatchedReadItems))
                {
                    partiallyMatchedReadItems = new PartiallyMatchedReadItems();
                    partiallyMatchedReadItems.List = new List<PartiallyMatchedReadItem>();
                    partiallyMatchedReadItems.List.Add(partiallyMatchedRFIDReadItem);

                    partiallyMatchedReadItems.DictByTextString = new Dictionary<string, PartiallyMatchedReadItem>();
                    partiallyMatchedReadItems.DictByTextString[readItem.Text] = partiallyMatchedRFIDReadItem;

                    p.PartiallyMatchedReadItemsByMatchedFilters[matchedFilters] = partiallyMatchedReadItems;

                    foreach (var listItem in emptyMatchedFiltersAndListItems.ListItems)
                    {
                        var listItemInfo = p.ListItemInfos[listItem.Index];

                        if (listItemInfo.PartiallyMatchedReadItemsList == null)
                        {
                            listItemInfo.PartiallyMatchedReadItemsList = new List<PartiallyMatchedReadItems>();
                        }

                        listItemInfo.PartiallyMatchedReadItemsList.Add(partiallyMatchedReadItems);
                    }

                    result = true;
                }
                else
                {
                    // Known key: a read with a new text is added. A read with a text already
                    // present replaces the stored one only if its RSSI is higher. Example: a
                    // stored -65 is replaced by -55 but kept against -70.
                    PartiallyMatchedReadItem partiallyMatchedItemWithSameText = null;
                    if (partiallyMatchedReadItems.DictByTextString == null)
                    {
                        // A group without a text map is given a fresh map and a fresh list
                        // together, keeping the two in step.
                        partiallyMatchedReadItems.DictByTextString = new Dictionary<string, PartiallyMatchedReadItem>();
                        partiallyMatchedReadItems.List = new List<PartiallyMatchedReadItem>();
                    }
                    else
                    {
                        partiallyMatchedReadItems.DictByTextString.TryGetValue(readItem.Text, out partiallyMatchedItemWithSameText);
                    }

                    bool itemAdded = false;
                    if (partiallyMatchedItemWithSameText == null)
                    {
                        partiallyMatchedReadItems.List.Add(partiallyMatchedRFIDReadItem);
                        partiallyMatchedReadItems.DictByTextString[readItem.Text] = partiallyMatchedRFIDReadItem;

                        itemAdded = true;
                    }
                    else
                    {
                        if (partiallyMatchedItemWithSameText.ReadItem.RSSI < partiallyMatchedRFIDReadItem.ReadItem.RSSI)
                        {
                            partiallyMatchedReadItems.List.Remove(partiallyMatchedItemWithSameText);
                            partiallyMatchedReadItems.List.Add(partiallyMatchedRFIDReadItem);
                            partiallyMatchedReadItems.DictByTextString[readItem.Text] = partiallyMatchedRFIDReadItem;

                            itemAdded = true;
                        }
                    }

                    if (itemAdded)
                    {
                        foreach (var listItem in emptyMatchedFiltersAndListItems.ListItems)
                        {
                            var listItemInfo = p.ListItemInfos[listItem.Index];
                            // Links the group to each list item at most once.
                            if (listItemInfo.PartiallyMatchedReadItemsList == null)
                            {
                                listItemInfo.PartiallyMatchedReadItemsList = new List<PartiallyMatchedReadItems>();
                                listItemInfo.PartiallyMatchedReadItemsList.Add(partiallyMatchedReadItems);
                            }
                            else if (!listItemInfo.PartiallyMatchedReadItemsList.Contains(partiallyMatchedReadItems))
                            {
                                listItemInfo.PartiallyMatchedReadItemsList.Add(partiallyMatchedReadItems);
                            }
                        }

                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Assigns partial candidates to list items greedily. Each round recomputes every item's
        /// best candidate and takes the item whose candidate has the highest RSSI. An item still
        /// without RSSI takes that read, and its empty fields receive the read's filter values. An
        /// item that already has an RSSI only gives up its groups.
        /// </summary>
        private void ProcessPartiallyMatchedItems(ProcessingParams p)
        {
            Trace.LogInfo("PageActionRFID::ProcessPartiallyMatchedItems: called");

            var listItemManager = new ListItemsManager(p.ListPageInfo, false);
            // Counted before any item is created here, so the other-item checks look only at items
            // that existed when resolving began.
            var originalListItemInfosCount = p.ListItemInfos.Count;

            while (true)
            {
                // Every round recomputes the best candidates, because the previous round removed
                // reads and cleared groups.
                foreach (var item in p.ListItemInfos)
                {
                    item.CalculateMaxPartiallyMatchedRSSI();
                }

                // The descending order puts the candidate with the highest RSSI first.
                var listItemInfoWithMaxRSSI = (from lii in p.ListItemInfos
                                               where lii.PartiallyMatchedReadItemWithMaxRSSI != null
                                               orderby lii.PartiallyMatchedReadItemWithMaxRSSI.ReadItem.RSSI descending select lii).FirstOrDefault();

                // The loop ends when no item has a candidate left. Each round clears the chosen
                // item's group list, so that item cannot be chosen again.
                if (listItemInfoWithMaxRSSI == null)
                {
                    break;
                }

                if (!IsRSSIFilled(listItemInfoWithMaxRSSI.ListItem))
                {
                    // The candidate is taken out of every group before the leftovers are handled,
                    // so the same read cannot also become a new item or go to another list item.
                    RemoveBestPartiallyMatchedReadItem(listItemInfoWithMaxRSSI, p);
                    RemoveAllPartiallyMatchedReadItemAndCreateListItemIfNeeded(
                        listItemInfoWithMaxRSSI, originalListItemInfosCount, listItemManager, p);

                    Trace.LogDebug("PageActionRFID::ProcessPartiallyMatchedItems: read item assigned to list item");
                    // PartiallyMatchedReadItemWithMaxRSSI was computed earlier in this round, so
                    // it still refers to the candidate just removed from the groups.
                    LogReadItem(listItemInfoWithMaxRSSI.PartiallyMatchedReadItemWithMaxRSSI.ReadItem);
                    Trace.LogDebug(listItemInfoWithMaxRSSI.ListItem.ToString());

                    ApplyReadItemOnListItem(
                        listItemInfoWithMaxRSSI, listItemInfoWithMaxRSSI.PartiallyMatchedReadItemWithMaxRSSI.ReadItem, p);
                    SetFiltersOnListItemByReadItem(
                        listItemInfoWithMaxRSSI.PartiallyMatchedReadItemWithMaxRSSI.Filters, listItemInfoWithMaxRSSI, p.ListPageInfo);
                }
                else
                {
                    RemoveAllPartiallyMatchedReadItemAndCreateListItemIfNeeded(
                        listItemInfoWithMaxRSSI, originalListItemInfosCount, listItemManager, p);
                }
            }
        }

        /// <summary>
        /// Unlinks all groups from a list item that has been settled. For each group, other groups
        /// sharing any read text are collected. If no other earlier list item still links to the
        /// group or to one of those groups, each read left in it becomes a New list item with that
        /// read's filters.
        /// </summary>
        private static void RemoveAllPartiallyMatchedReadItemAndCreateListItemIfNeeded(ListItemInfo listItemInfo, int originalListItemInfosCount, ListItemsManager listItemsManager, ProcessingParams p)
        {
            // Declared once for all groups, so after any group is found in another list item, no
            // later group of this list item creates new items either.
            bool foundInOtherListItem = false;
            foreach (var partiallyMatchedReadItems in listItemInfo.PartiallyMatchedReadItemsList)
            {
                var otherPartiallyMatchedReadItemsList = new Dictionary<PartiallyMatchedReadItems, PartiallyMatchedReadItems>();
                foreach (var partiallyMatchedReadItem in partiallyMatchedReadItems.List)
                {
                    // Stops at the first other group holding the read's text and records that
                    // group once.
                    foreach (var otherPartiallyMatchedReadItems in p.PartiallyMatchedReadItemsByMatchedFilters.Values)
                    {
                        if (otherPartiallyMatchedReadItems != partiallyMatchedReadItems
                            && otherPartiallyMatchedReadItems.DictByTextString.ContainsKey(partiallyMatchedReadItem.ReadItem.Text))
                        {
                            if (otherPartiallyMatchedReadItemsList.ContainsKey(otherPartiallyMatchedReadItems))
                            {
                                break;
                            }

                            otherPartiallyMatchedReadItemsList[otherPartiallyMatchedReadItems] = otherPartiallyMatchedReadItems;
                            break;
                        }
                    }
                }

                // Only items with an index below originalListItemInfosCount are checked, which
                // leaves out items created while resolving.
                for (int i = 0; i < originalListItemInfosCount; i++)
                {
                    var li = p.ListItemInfos[i];
                    if (li != listItemInfo && li.PartiallyMatchedReadItemsList != null)
                    {
                        if (li.PartiallyMatchedReadItemsList.Contains(partiallyMatchedReadItems))
                        {
                            foundInOtherListItem = true;
                            break;
                        }

                        foreach (var otherPartiallyMatchedReadItems in otherPartiallyMatchedReadItemsList.Values)
                        {
                            if (li.PartiallyMatchedReadItemsList.Contains(otherPartiallyMatchedReadItems))
                            {
                                foundInOtherListItem = true;
                                break;
                            }
                        }

                        if (foundInOtherListItem)
                        {
                            break;
                        }
                    }
                }

                if (!foundInOtherListItem)
                {
                    foreach (var partiallyMatchedReadItem in partiallyMatchedReadItems.List)
                    {
                        CreateNewListItemByReadItem(
                            partiallyMatchedReadItem.ReadItem, partiallyMatchedReadItem.Filters, p,
                            listItemsManager, FailedReasonType.NoError, null, null);
                    }
                }
            }

            // Clearing makes CalculateMaxPartiallyMatchedRSSI return null for this item, which
            // removes it from later rounds.
            listItemInfo.PartiallyMatchedReadItemsList.Clear();
        }

        /// <summary>
        /// Removes the chosen read, by its text, from every group that contains it. The text map
        /// and the list are updated together so they stay in step.
        /// </summary>
        private static void RemoveBestPartiallyMatchedReadItem(ListItemInfo listItemInfoWithMaxRSSI, ProcessingParams p)
        {
            foreach (var partiallyMatchedReadItems in p.PartiallyMatchedReadItemsByMatchedFilters.Values)
            {
                PartiallyMatchedReadItem partiallyMatchedReadItem;
                if (partiallyMatchedReadItems.DictByTextString.TryGetValue(listItemInfoWithMaxRSSI.PartiallyMatchedReadItemWithMaxRSSI.ReadItem.Text, out partiallyMatchedReadItem))
                {
                    if (partiallyMatchedReadItems.DictByTextString.Remove(listItemInfoWithMaxRSSI.PartiallyMatchedReadItemWithMaxRSSI.ReadItem.Text))
                    {
                        partiallyMatchedReadItems.List.Remove(partiallyMatchedReadItem);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the read's filter values into the chosen item, on a clone. Only empty fields are
        /// filled, so values already stored are never overwritten.
        /// </summary>
        private static void SetFiltersOnListItemByReadItem(
            IList<FilterCriteria> filtersFromRFIDReadItem,
            ListItemInfo listItemInfoWithMaxRSSI, ListPageInfo listPageInfo)
        {
            CloneListItem(listItemInfoWithMaxRSSI, listPageInfo);

            foreach (var filter in filtersFromRFIDReadItem)
            {
                var item = listItemInfoWithMaxRSSI.ListItem.GetFieldByName(filter.Field.Name);
                if (string.IsNullOrEmpty(item.Value))
                {
                    item.ModifyValue(filter.FieldValue.GetReal());
                }
            }
        }

        /// <summary>
        /// Creates a list item for a read. A dummy card built from the filters is added through the
        /// manager, and its new list item is given a status and a failure text, then the read's
        /// RSSI, text and hexa id. The item is appended to ListItemInfos and indexed by text.
        /// </summary>
        private static ListItemInfo CreateNewListItemByReadItem(
            RFIDReadItem readItem,
            IList<FilterCriteria> filtersFromRFIDReadItem,
            ProcessingParams p,
            ListItemsManager listItemsManager,
            FailedReasonType failedReasonType,
            string failedMessage,
            Field failedCrossRefField)
        {
            // OfflineCardId(-1) marks the dummy card, and StoreScannedItems creates the real card
            // for it later.
            listItemsManager.AddItem(CardCreator.CreateCardForDummyListItem(p.ListPageInfo.Page, filtersFromRFIDReadItem, new OfflineCardId(-1)));

            // Taken as the last list item, which assumes AddItem appends.
            var newListItem = (RFIDListItem)p.ListPageInfo.ListItems.Last();
            newListItem.SetRFIDStatus(
                failedReasonType == FailedReasonType.NoError ? RFIDItemStatus.New : RFIDItemStatus.Failed);

            bool hasText = true;
            if (failedReasonType != FailedReasonType.NoError)
            {
                // UnknownError is resolved here. Text that is present and differs from the Id
                // gives ParsingFailed; empty text, or text equal to the Id, gives NoText, and that
                // text is then not written to the item.
                if (failedReasonType == FailedReasonType.UnknownError)
                {
                    hasText = !string.IsNullOrEmpty(readItem.Text) && readItem.Text != readItem.Id;
                    failedReasonType = hasText ? FailedReasonType.ParsingFailed : FailedReasonType.NoText;
                }

                string text;
                // A message from the caller, such as the too-long barcode message, replaces the
                // standard reason text.
                if (failedMessage != null)
                {
                    text = failedMessage;
                }
                else
                {
                    switch (failedReasonType)
                    {
                        case FailedReasonType.NoText:
                            text = Strings.RFID_FAILED_REASON_NO_TEXT;
                            break;
                        case FailedReasonType.ParsingFailed:
                            text = Strings.RFID_FAILED_REASON_TEXT_PARSING_FAILED;
                            break;
                        case FailedReasonType.NoCrossRefFound:
                            // The localized name of the field whose lookup failed is appended in
                            // parentheses.
                            text = Strings.ERROR_RELATED_BARCODE_NOT_FOUND + " (" + failedCrossRefField.LocalizedName + ")";
                            break;
                        default:
                            text = string.Empty;
                            break;
                    }
                }

                newListItem.SetRFIDFailedReason(text);
            }

            SetReadItemDataToListItem(newListItem, readItem, p, hasText);

            var result = new ListItemInfo(newListItem, true, readItem);
            // Appended together with the list item, which keeps ListItemInfos index-aligned with
            // ListItems.
            p.ListItemInfos.Add(result);

            StoreListItemInfoByText(readItem, result, p);

            Trace.LogDebug("PageActionRFID::CreateNewListItemByReadItem: created, index = {0}", newListItem.ToString());

            return result;
        }

        /// <summary>
        /// Makes later reads of the same text update this item directly. It also takes the item out
        /// of every remembered partial match, so those texts no longer link to an item that already
        /// has a read.
        /// </summary>
        private static void StoreListItemInfoByText(RFIDReadItem readItem, ListItemInfo listItemInfo, ProcessingParams p)
        {
            if (!string.IsNullOrEmpty(readItem.Text))
            {
                p.IdentifiedListItemInfosByText[readItem.Text] = listItemInfo;
            }

            foreach (var filtersAndPartiallyMatchedListItems in p.IdentifiedPartiallyMatchedListsByText.Values)
            {
                foreach (var emptyMatchedFiltersAndListItems in filtersAndPartiallyMatchedListItems.Value)
                {
                    emptyMatchedFiltersAndListItems.ListItems.Remove(listItemInfo.ListItem);
                }
            }
        }

        /// <summary>
        /// Applies a read only when it is better than the stored reading: no stored RSSI, or a
        /// strictly higher value. Example with threshold -60: an Expected item without RSSI read at
        /// -58 becomes Found and gets text and hexa. A later read at -58 changes nothing. Returns
        /// true only when the status changed.
        /// </summary>
        private static bool ApplyReadItemOnListItem(ListItemInfo listItemInfo, RFIDReadItem readItem, ProcessingParams p)
        {
            Trace.LogDebug("PageActionRFID::ApplyReadItemOnListItem: called");
            var result = false;

            int? oldRSSI = IsRSSIFilled(listItemInfo.ListItem) ? (int?)listItemInfo.ListItem.GetRFIDRSSI() : null;
            var oldStatus = listItemInfo.ListItem.GetRFIDStatus();
            var isBetterOrEqualRSSIValueThanFilter = readItem.RSSI >= p.RSSIFilterValue;

            if (oldRSSI == null || readItem.RSSI > oldRSSI)
            {
                Trace.LogDebug("PageActionRFID::ApplyReadItemOnListItem: better RSSI");

                // Changes go to a clone so OriginalListItems keeps the stored state for
                // comparison.
                CloneListItem(listItemInfo, p.ListPageInfo);

                switch (oldStatus)
                {
                    case RFIDItemStatus.Expected:
                        if (isBetterOrEqualRSSIValueThanFilter)
                        {
                            Trace.LogDebug("PageActionRFID::ApplyReadItemOnListItem: expected -> found");
                            listItemInfo.ListItem.SetRFIDStatus(RFIDItemStatus.Found);
                            result = true;
                        }

                        // An item that already had a reading only gets the new RSSI. A first
                        // reading also writes text and hexa and indexes the text.
                        if (oldRSSI != null)
                        {
                            listItemInfo.ListItem.SetRFIDRSSI(readItem.RSSI);
                        }
                        else
                        {
                            SetReadItemDataToListItem(listItemInfo.ListItem, readItem, p);

                            if (p.IdentifiedListItemInfosByText != null)
                            {
                                StoreListItemInfoByText(readItem, listItemInfo, p);
                            }
                        }

                        break;
                    case RFIDItemStatus.Found:
                        listItemInfo.ListItem.SetRFIDRSSI(readItem.RSSI);
                        // A higher reading can still be below the threshold; the item then drops
                        // back to Expected.
                        if (!isBetterOrEqualRSSIValueThanFilter)
                        {
                            Trace.LogDebug("PageActionRFID::ApplyReadItemOnListItem: found -> expected");
                            listItemInfo.ListItem.SetRFIDStatus(RFIDItemStatus.Expected);
                            result = true;
                        }

                        break;
                    case RFIDItemStatus.New:
                    case RFIDItemStatus.Failed:
                        // New and Failed items keep their status; only the RSSI improves.
                        listItemInfo.ListItem.SetRFIDRSSI(readItem.RSSI);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Clones a list item the first time it is changed. Nothing happens for items whose index
        /// lies beyond OriginalListItems (created during scanning) or whose slot no longer holds
        /// the original object (already cloned). The object casts force a reference comparison.
        /// </summary>
        private static void CloneListItem(ListItemInfo listItemInfo, ListPageInfo listPageInfo)
        {
            if (listPageInfo.OriginalListItems.Count - 1 < listItemInfo.ListItem.Index
                ||
                (object)listPageInfo.ListItems[listItemInfo.ListItem.Index] != (object)listPageInfo.OriginalListItems[listItemInfo.ListItem.Index])
            {
                return;
            }

            var newListItem = (RFIDListItem)listPageInfo.ListItems[listItemInfo.ListItem.Index].Clone();
            listPageInfo.ListItems.RemoveAt(listItemInfo.ListItem.Index);
            // The clone takes the same slot, so the list item's Index and the ListItemInfos
            // alignment still hold.
            listPageInfo.ListItems.Insert(listItemInfo.ListItem.Index, newListItem);

            listItemInfo.ListItem = newListItem;
        }

        /// <summary>
        /// Reads the raw RSSI text. An empty value or "0" both count as no reading, which is why
        /// resets store 0.
        /// </summary>
        public static bool IsRSSIFilled(RFIDListItem listItem)
        {
            var rssi = listItem.Values[listItem.RFIDFieldIndices.RSSI].Value;
            return !string.IsNullOrEmpty(rssi) && rssi != "0";
        }

        private static void SetReadItemDataToListItem(RFIDListItem newListItem, RFIDReadItem readItem, ProcessingParams p)
        {
            SetReadItemDataToListItem(newListItem, readItem, p, true);
        }

        /// <summary>
        /// RSSI and hexa id are always written. Text is written only when setText is true and the
        /// page has a GS1 field.
        /// </summary>
        private static void SetReadItemDataToListItem(RFIDListItem newListItem, RFIDReadItem readItem, ProcessingParams p, bool setText)
        {
            newListItem.SetRFIDRSSI(readItem.RSSI);

            if (setText)
            {
                if (p.ListPageInfo.Page.RFIDGS1Field != null)
                {
                    newListItem.SetRFIDText(readItem.Text);
                }
            }

            newListItem.SetRFIDHexa(readItem.Id);
        }

        /// <summary>
        /// Persists the loop's outcome under one new Read group id. Items created during the loop
        /// become real cards in one CardCreator call. Existing items with at least one modified
        /// field are sent in one CardUpdater call. Returns false when the snapshot is empty.
        /// </summary>
        private bool StoreScannedItems(ProcessingParams p)
        {
            if (p.ListItemInfos.Count == 0)
            {
                return false;
            }

            var parentCards = GetParentCards(p.ListPageInfo.Index, p.ListPageInfo.HierarchyItem);
            var cardHierarchyitem = CreateCardHierarchyItem(p.ListPageInfo.Page, p.ListPageInfo.HierarchyItem);
            var rfidGroupInfo = new RFIDGroupInfo(RFIDGroupType.Read, Guid.NewGuid());

            var rfidCardPage = p.ListPageInfo.Page.RelatedPage;

            var justCreatedListItemInfos = p.ListItemInfos.Where(lii => lii.IsJustCreated).ToList();

            #region Handle just created listitems

            if (justCreatedListItemInfos.Count > 0)
            {
                var additionalAutofilters = p.ListPageInfo.CreationFilters;
                var additionalAutofiltersList = new List<IList<FilterCriteria>>();
                var additionalAutofiltersTexts = new List<string>();

                foreach (var listItemInfo in justCreatedListItemInfos)
                {
                    // Each new card gets the list's creation filters plus one criterion for every
                    // non-empty field of the item.
                    var currentAdditionalAutofilters = new List<FilterCriteria>(additionalAutofilters);

                    foreach (var v in listItemInfo.ListItem.Values)
                    {
                        if (!string.IsNullOrEmpty(v.Value))
                        {
                            currentAdditionalAutofilters.Add(new FilterCriteria(v.Field, FieldValueFactory.CreateWithRealValue(v.Field, v.Value)));
                        }
                    }

                    additionalAutofiltersList.Add(currentAdditionalAutofilters);
                    additionalAutofiltersTexts.Add(listItemInfo.ToString());
                }

                var cardCreator = new CardCreator();

                bool cardLimitExceeded;

                // The returned identifiers are read by position, so identifier i belongs to the
                // i-th just-created item.
                var listItemIndentifiers = cardCreator.Create(
                    rfidCardPage,
                    p.ListPageInfo.Page,
                    parentCards,
                    additionalAutofiltersList,
                    cardHierarchyitem,
                    ProgressView,
                    rfidGroupInfo,
                    true,
                    additionalAutofiltersTexts.ToArray(),
                    out cardLimitExceeded);

                for (int i = 0; i < justCreatedListItemInfos.Count; i++)
                {
                    var listItem = justCreatedListItemInfos[i].ListItem;
                    var createdListItemIdentifier = listItemIndentifiers[i];

                    // An offline id is stored as is. Otherwise the key values are copied in the
                    // order of the page's key fields and the offline id is cleared.
                    if (createdListItemIdentifier.OfflineCardId != null)
                    {
                        listItem.OfflineCardId = createdListItemIdentifier.OfflineCardId;
                    }
                    else
                    {
                        int j = 0;
                        foreach (var keyField in p.ListPageInfo.Page.KeyFields)
                        {
                            var newValue = createdListItemIdentifier.KeyValues[j];
                            listItem.GetFieldByName(keyField.Name).UpdateValue(newValue, newValue, newValue);

                            j++;
                        }

                        listItem.OfflineCardId = null;
                    }
                }
            }

            #endregion

            #region Handle modified list items

            // Only items that existed before the loop are checked for modified fields here.
            var modifiedJustCreateListItemInfos = p.ListItemInfos.Where(lii => !lii.IsJustCreated).ToList();

            List<Card> cardsToBeUpdated = new List<Card>();
            foreach (var modifiedJustCreateListItemInfo in modifiedJustCreateListItemInfos)
            {
                if (modifiedJustCreateListItemInfo.ListItem.Values.Any(lif => lif.IsModified))
                {
                    CreateAndStoreModifiedCard(rfidCardPage, cardsToBeUpdated, modifiedJustCreateListItemInfo.ListItem);
                }
            }

            if (cardsToBeUpdated.Count > 0)
            {
                var cardUpdater = new CardUpdater();
                cardUpdater.Update(cardsToBeUpdated, parentCards, cardHierarchyitem, rfidGroupInfo, ProgressView);
            }

            #endregion

            return true;
        }

        /// <summary>
        /// Turns a read's text into filter criteria. The text is split by the first RFID field with
        /// a regex, and the parts are taken in field-number order. Each part is resolved through
        /// related barcode lists when the field has any, otherwise used as is. On failure a failed
        /// item is recorded when the page supports it, and null is returned.
        /// </summary>
        private static IList<FilterCriteria> GetFiltersFromRFIDReadItem(ListPageInfo listPageInfo, RFIDReadItem readItem, IProgressView progressView, ProcessingParams p, ref bool isOnlineCallChecked)
        {
            var result = new List<FilterCriteria>();
            var searchingResult = new Dictionary<Field, List<KeyValuePair<FilterValueSearchingResult, string>>>();
            FailedReasonType failedReasonType = FailedReasonType.NoError;
            Field failedCrossRefField = null;
            string failedMessage = null;

            try
            {
                var barcodeField = listPageInfo.Page.RFIDFields.FirstOrDefault(f => f.HasRegex);
                if (barcodeField != null)
                {
                    var fieldWithBarcodeParts = BarcodeHelper.Split(listPageInfo.Page, barcodeField, readItem.Text);
                    foreach (var kvp in fieldWithBarcodeParts.OrderBy(bfwp => bfwp.Key.No))
                    {
                        Trace.LogDebug("GetFiltersFromRFIDReadItem: field = {0}, barcode = {1}", kvp.Key.Name, kvp.Value);

                        var filterValue = default(string);

                        var field = kvp.Key;
                        var relatedBarcodeFields = RelatedBarcodeHelper.GetBarcodeFieldsForField(field);
                        searchingResult[field] = new List<KeyValuePair<FilterValueSearchingResult, string>>();
                        // Related barcode fields are tried in order until one returns rows; the
                        // description of that result becomes the filter value.
                        if (relatedBarcodeFields.Count > 0)
                        {
                            foreach (var barcodeFieldInfo in relatedBarcodeFields)
                            {
                                try
                                {
                                    // Passes copies of the list's predefined filters and the
                                    // loop-wide cache, so repeated lookups with equal parameters
                                    // reuse earlier downloads.
                                    var relatedResult = RelatedBarcodeHelper.DownloadRelatedListByBarcode(barcodeFieldInfo, kvp.Value, listPageInfo.Filter.PredefinedCopies.Cast<FilterCriteria>().ToList(), false, true, ref isOnlineCallChecked,
                                        new DownloadRelatedListParam
                                        {
                                            ProgressView = progressView,
                                            IsConnectedOffline = p.IsConnectedOffline,
                                            ResultCache = p.RelatedResultCache
                                        });
                                    LogRelatedResult(kvp, relatedResult);

                                    if (relatedResult.Count > 0)
                                    {
                                        searchingResult[field].Add(new KeyValuePair<FilterValueSearchingResult, string>(FilterValueSearchingResult.Found, null));
                                        filterValue = relatedResult.Description;
                                        break;
                                    }

                                    searchingResult[field].Add(new KeyValuePair<FilterValueSearchingResult, string>(FilterValueSearchingResult.NotFound, null));
                                }
                                catch (RegExBarcodeException ex)
                                {
                                    Trace.LogError(ex.Message);
                                    Trace.LogError("Barcode not matched. Skipped. ");
                                    searchingResult[field].Add(new KeyValuePair<FilterValueSearchingResult, string>(FilterValueSearchingResult.RegexError, null));
                                }
                                catch (BarcodeTooLongException ex)
                                {
                                    Trace.LogError(ex.Message);
                                    Trace.LogError("Barcode too long for field. Skipped");
                                    // The exception message is kept with the result so it becomes
                                    // the failure text of the item.
                                    searchingResult[field].Add(new KeyValuePair<FilterValueSearchingResult, string>(FilterValueSearchingResult.TooLongError, ex.Message));
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            filterValue = kvp.Value;
                            searchingResult[field].Add(new KeyValuePair<FilterValueSearchingResult, string>(FilterValueSearchingResult.Found, null));
                        }

                        // Stops at the first field for which no lookup found anything; later parts
                        // are not turned into criteria.
                        if (!searchingResult[field].Any(f => f.Key == FilterValueSearchingResult.Found))
                        {
                            break;
                        }

                        result.Add(new FilterCriteria(kvp.Key, FieldValueFactory.CreateWithRealValue(kvp.Key, filterValue)));
                    }
                }
                else
                {
                    Trace.LogError("No RFID field with regex defined on page: " + listPageInfo.Page.Name);
                    // Without a regex field the text cannot be split, so the read counts as
                    // unparsable.
                    failedReasonType = FailedReasonType.ParsingFailed;
                }
            }
            catch (RegExBarcodeException ex)
            {
                Trace.LogError(ex);
                // A regex failure while splitting the whole text is treated the same way as having
                // no regex field.
                failedReasonType = FailedReasonType.ParsingFailed;
            }

            if (failedReasonType == FailedReasonType.NoError)
            {
                foreach (var searchingResultIter in searchingResult)
                {
                    // Fields with no recorded attempt are skipped.
                    if (searchingResultIter.Value.Count == 0)
                    {
                        continue;
                    }

                    if (!searchingResultIter.Value.Any(sr => sr.Key == FilterValueSearchingResult.Found))
                    {
                        // For a too-long barcode the message comes from the exception. The other
                        // results carry null, so CreateNewListItemByReadItem falls back to the
                        // standard cross-reference text with the field name.
                        var failedSearchingResult = searchingResultIter.Value.First(sr => sr.Key != FilterValueSearchingResult.Found);

                        failedCrossRefField = searchingResultIter.Key;
                        failedMessage = failedSearchingResult.Value;
                        failedReasonType = FailedReasonType.NoCrossRefFound;
                        break;
                    }
                }
            }

            if (failedReasonType == FailedReasonType.NoError)
            {
                return result;
            }

            if (listPageInfo.Page.HasFailedRFIDStatus)
            {
                // A fresh manager is used, because this path has no shared one.
                var listItemsManager = new ListItemsManager(listPageInfo, false);

                CreateOrModifyFailedListItem(
                    readItem, listPageInfo, p, failedReasonType, failedCrossRefField, failedMessage, ref listItemsManager);
            }

            return null;
        }

        /// <summary>
        /// Writes one debug entry with the field, barcode part, count, values and description of a
        /// related lookup.
        /// </summary>
        private static void LogRelatedResult(KeyValuePair<Field, string> fieldWithBarcodePart, RelatedResult res)
        {
            var sb = new StringBuilder();
            sb.AppendLine("RFID related result:");
            sb.AppendFormat("Field = {0}", fieldWithBarcodePart.Key.Name);
            sb.AppendLine();
            sb.AppendFormat("Barcode = {0}", fieldWithBarcodePart.Value);
            sb.AppendLine();
            sb.AppendFormat("Count = {0}", res.Count);
            sb.AppendLine();

            if (res.Values != null)
            {
                foreach (var val in res.Values)
                {
                    sb.AppendFormat("Value = {0}, Field = {1}", val.Value, val.Field);
                }
            }

            sb.AppendFormat("Desc = {0}", res.Description ?? string.Empty);

            Trace.LogDebug(sb.ToString());
        }

        private static void LogReadItem(RFIDReadItem readItem)
        {
            // Falls back to the hexa Id when the read has no text.
            Trace.LogDebug(" RFID {0}, RSSI = {1}", readItem.Text ?? readItem.Id, readItem.RSSI.ToString());
        }

        private static void LogFilters(IEnumerable<FilterCriteria> filters)
        {
            Trace.LogDebug(" Filters:");

            foreach (var f in filters)
            {
                Trace.LogDebug("  {0}", f.ToString(false));
            }
        }

        /// <summary>
        /// Deletes or resets the given items in the stored data, then refreshes the list. Processed
        /// items are removed from the selection by index. An error is shown after the refresh
        /// instead of being thrown, so the items handled before it still leave the list.
        /// </summary>
        public void Delete(int pageIndex, IList<ListItem> items)
        {
            var listPageInfo = PageInfosManager.GetOpenedList(pageIndex);

            CheckOnlineCall(listPageInfo.Page, DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallDeleteRFIDItem, listPageInfo.Page));

            List<ListItemIdentifier> deletedItems, updatedItems, skippedItems;
            ListFilter filter;

            var exception = ResetOrDeleteListItems(listPageInfo, items, out deletedItems, out updatedItems, out skippedItems, out filter);
            if (deletedItems.Count > 0 || updatedItems.Count > 0 || skippedItems.Count > 0)
            {
                RefreshListAfterMultipleExecutionFinished(listPageInfo, false);

                var itemsToBeUnselected = new List<ListItemIdentifier>();

                itemsToBeUnselected.AddRange(deletedItems);
                itemsToBeUnselected.AddRange(updatedItems);
                itemsToBeUnselected.AddRange(skippedItems);

                foreach (var it in itemsToBeUnselected)
                {
                    listPageInfo.SelectionInfo.SelectedListItemInfos.Remove(it.Index);
                }
            }

            if (exception != null)
            {
                ProgressView.ShowError(exception, null);
            }
        }

        /// <summary>
        /// Resolves the parent card from the list's position: lists at an index above 1 take the
        /// card just before them.
        /// </summary>
        private Exception ResetOrDeleteListItems(
            ListPageInfo listPageInfo,
            IList<ListItem> items,
            out List<ListItemIdentifier> deletedItems,
            out List<ListItemIdentifier> updatedItems,
            out List<ListItemIdentifier> skippedItems,
            out ListFilter filter)
        {
            CardPageInfo parentCardPageInfo = null;
            if (listPageInfo.Index > 1)
            {
                parentCardPageInfo = PageInfosManager.GetOpenedCard(listPageInfo.Index - 1);
            }

            return ResetOrDeleteListItems(parentCardPageInfo, listPageInfo.Page, listPageInfo.HierarchyItem, items, out deletedItems, out updatedItems, out skippedItems, out filter);
        }

        /// <summary>
        /// Reloads the list from its source instead of using the displayed items. A null items
        /// argument means every item; requested items not found by identifier are ignored. Found
        /// items are reset to Expected with RSSI 0 and empty text and hexa. New and Failed items
        /// are deleted. Others are skipped.
        /// </summary>
        private Exception ResetOrDeleteListItems(
            CardPageInfo parentCardPageInfo,
            Page listPage,
            ChangeLogHierarchyItem cardHierarchyItem,
            IList<ListItem> items,
            out List<ListItemIdentifier> deletedItems,
            out List<ListItemIdentifier> updatedItems,
            out List<ListItemIdentifier> skippedItems,
            out ListFilter filter)
        {
            deletedItems = new List<ListItemIdentifier>();
            updatedItems = new List<ListItemIdentifier>();
            skippedItems = new List<ListItemIdentifier>();

            CardItem cardItem = null;
            if (parentCardPageInfo != null)
            {
                cardItem = parentCardPageInfo.Card.GetCardItemByField(cardHierarchyItem.FieldName);
            }

            SavedFilter lastUsedSearchType;
            var allListItems = LoadOrDownloadListItems(
                parentCardPageInfo, cardItem, listPage, cardHierarchyItem, out filter, out lastUsedSearchType);

            IList<RFIDListItem> allListItemsToBeProcessed;
            if (items == null)
            {
                allListItemsToBeProcessed = allListItems;
            }
            else
            {
                allListItemsToBeProcessed = new List<RFIDListItem>();
                var lm = new ListItemsManager(listPage, allListItems.Cast<ListItem>().ToList(), false);
                foreach (var listItem in items)
                {
                    var itemToBeProcessed = lm.FindListItemByIdentifier(listItem.Identifier) as RFIDListItem;
                    if (itemToBeProcessed != null)
                    {
                        allListItemsToBeProcessed.Add(itemToBeProcessed);
                    }
                }
            }

            var cardPage = listPage.RelatedPage;

            var pairsToBeSendToOffline = new List<KeyValuePair<ListItem, Card>>();
            var pairsToBeSend = new List<KeyValuePair<ListItem, Card>>();

            foreach (var rfidItem in allListItemsToBeProcessed)
            {
                var rfidItemStatus = rfidItem.GetRFIDStatus();

                if (rfidItemStatus == RFIDItemStatus.Found)
                {
                    // RSSI 0 makes IsRSSIFilled report no reading, so the next scan treats the
                    // item as unread.
                    var modifiedCard = CreateModifiedCard(cardPage, rfidItem, RFIDItemStatus.Expected, 0, null, null);

                    pairsToBeSend.Add(new KeyValuePair<ListItem, Card>(rfidItem, modifiedCard));
                }
                else if (rfidItemStatus == RFIDItemStatus.New || rfidItemStatus == RFIDItemStatus.Failed)
                {
                    var deletedRFIDCard = CardCreator.CreateCard(listPage.RelatedPage, rfidItem);

                    pairsToBeSendToOffline.Add(new KeyValuePair<ListItem, Card>(rfidItem, deletedRFIDCard));
                }
                else
                {
                    skippedItems.Add(rfidItem.Identifier);
                }
            }

            if (pairsToBeSendToOffline.Count == 0 && pairsToBeSend.Count == 0)
            {
                return null;
            }
            else
            {
                IList<Card> parentCards = null;
                ChangeLogHierarchyItem cardHierarchyItem2 = null;
                if (parentCardPageInfo != null)
                {
                    // The parent cards are taken for the list's index, one above the card's.
                    parentCards = GetParentCards(parentCardPageInfo.Index + 1, cardHierarchyItem);
                    cardHierarchyItem2 = CreateCardHierarchyItem(listPage, cardHierarchyItem);
                }

                var cardDeleter = new CardDeleter();
                // Deletions run one by one, and the first failure ends the whole call. Items
                // deleted before it stay in deletedItems.
                foreach (var pair in pairsToBeSendToOffline)
                {
                    try
                    {
                        var deletedIdentifier = cardDeleter.Delete(pair.Value, parentCards, cardHierarchyItem2, ProgressView);
                        if (deletedIdentifier != null)
                        {
                            deletedItems.Add(pair.Key.Identifier);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.LogError(ex);

                        return ex;
                    }
                }

                if (pairsToBeSend.Count > 0)
                {
                    try
                    {
                        var cardUpdater = new CardUpdater();
                        // All Found items go in one update, which runs only when every deletion
                        // succeeded.
                        cardUpdater.Update(pairsToBeSend.Select(cu => cu.Value).ToList(), parentCards, cardHierarchyItem2, null, null);
                        updatedItems.AddRange(pairsToBeSend.Select(cu => cu.Key.Identifier));
                    }
                    catch (Exception ex)
                    {
                        Trace.LogError(ex);
                        return ex;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Deletes every record the list currently loads and tags each deletion with the reset
        /// group. Exceptions are not caught here and end the reset.
        /// </summary>
        private void DeleteAll(
            CardPageInfo cardPageInfo, Page listPage, ChangeLogHierarchyItem cardHierarchyItem, RFIDGroupInfo rfidGroupInfo)
        {
            CardItem cardItem = null;
            if (cardPageInfo != null)
            {
                cardItem = cardPageInfo.Card.GetCardItemByField(cardHierarchyItem.FieldName);
            }

            ListFilter listFilter;
            SavedFilter lastUsedSearchType;
            var allListItems = LoadOrDownloadListItems(
                cardPageInfo, cardItem, listPage, cardHierarchyItem, out listFilter, out lastUsedSearchType);

            var pairs = new List<KeyValuePair<ListItem, Card>>();

            foreach (var rfidItem in allListItems)
            {
                var card = CardCreator.CreateCard(listPage.RelatedPage, rfidItem);

                pairs.Add(new KeyValuePair<ListItem, Card>(rfidItem, card));
            }

            if (pairs.Count == 0)
            {
                return;
            }

            IList<Card> parentCards;
            ChangeLogHierarchyItem cardHierarchyItem2;

            if (cardPageInfo == null)
            {
                // At top level an empty parent list and no hierarchy item are used.
                parentCards = new List<Card>();
                cardHierarchyItem2 = null;
            }
            else
            {
                parentCards = GetParentCards(cardPageInfo.Index + 1, cardHierarchyItem);
                cardHierarchyItem2 = CreateCardHierarchyItem(listPage, cardHierarchyItem);
            }

            var cardDeleter = new CardDeleter();
            foreach (var pair in pairs)
            {
                cardDeleter.Delete(pair.Value, parentCards, cardHierarchyItem2, rfidGroupInfo, ProgressView);
            }
        }

        /// <summary>
        /// Applies a final threshold to the list, then runs the finishing card item and closes the
        /// list. Each item's stored original status is compared with the new threshold. Example
        /// with threshold -70: a Found item at -75 is updated to Expected, an Expected item at -65
        /// to Found, and a New item at -75 is deleted. The card page is taken to be at pageIndex -
        /// 1.
        /// </summary>
        public void Finish(int pageIndex, CardItem finishCardItem, short rssiFilterValue)
        {
            var listPageInfo = PageInfosManager.GetOpenedList(pageIndex);
            var cardPageInfo = PageInfosManager.GetOpenedCard(pageIndex - 1);

            var rfidCardPage = cardPageInfo.Page;

            var cardsToBeSent = new List<Card>();
            var cardsToBeUpdated = new List<Card>();

            foreach (RFIDListItem item in listPageInfo.ListItems)
            {
                var originalStatus = item.GetRFIDStatusOriginal();
                var rssi = item.GetRFIDRSSI();

                bool changed;
                var newStatus = CalculateStatusByRSSIFilterValue(
                    originalStatus, rssi, rssiFilterValue, out changed);

                if (changed)
                {
                    var modifiedCard = CreateModifiedCard(listPageInfo.Page.RelatedPage, item, newStatus, null, null, null);
                    cardsToBeUpdated.Add(modifiedCard);
                }
                else if (newStatus == RFIDItemStatus.New || newStatus == RFIDItemStatus.Failed)
                {
                    // New and Failed reads below the threshold are deleted, because they count as
                    // not really present.
                    if (rssi < rssiFilterValue)
                    {
                        var cardToBeSend = CardCreator.CreateCard(listPageInfo.Page.RelatedPage, item);
                        cardsToBeSent.Add(cardToBeSend);
                    }
                }
            }

            if (cardsToBeSent.Count > 0 || cardsToBeUpdated.Count > 0)
            {
                var parentCards = GetParentCards(listPageInfo.Index, listPageInfo.HierarchyItem);
                var cardHierarchyItem = CreateCardHierarchyItem(listPageInfo.Page, listPageInfo.HierarchyItem);

                var cardDeleter = new CardDeleter();
                foreach (var card in cardsToBeSent)
                {
                    cardDeleter.Delete(card, parentCards, cardHierarchyItem, ProgressView);
                }

                var cardUpdater = new CardUpdater();
                if (cardsToBeUpdated.Count > 0)
                {
                    cardUpdater.Update(cardsToBeUpdated, parentCards, cardHierarchyItem, null, null);
                }
            }

            // Runs after the stored data has been updated and before the list closes.
            new PageActionFunctionExecution(InitParams).Execute(cardPageInfo.Index, finishCardItem, true, null, false);
            new PageActionClose(InitParams).Close(pageIndex, false);
        }

        private static Card CreateModifiedCard(
            Page cardPage, ListItem listItem, RFIDItemStatus? status, short? rssi, string text, string hexaIdValue)
        {
            return CreateModifiedCard(cardPage, listItem, null, status, rssi, text, hexaIdValue);
        }

        /// <summary>
        /// Builds a card from a list item and sets the given values. Filters and status are applied
        /// when provided, and RSSI only when it has a value. Text and hexa fields are always
        /// written when the page has them, so passing null clears them to an empty string.
        /// </summary>
        private static Card CreateModifiedCard(
            Page cardPage, ListItem listItem, IList<FilterCriteria> filters, RFIDItemStatus? status, short? rssi, string text, string hexaIdValue)
        {
            var newCard = CardCreator.CreateCard(cardPage, listItem);

            if (filters != null)
            {
                foreach (var criteria in filters)
                {
                    var cardItem = newCard.GetCardItemByField(criteria.Field);
                    cardItem.SetTextReal(criteria.FieldValue.GetRealNullable());
                }
            }

            if (status.HasValue)
            {
                var statusCardItem = newCard.GetCardItemByField(newCard.Page.RFIDStatusField);
                // The status is stored as an option index through RFIDItemStatusHelper.
                statusCardItem.SetOptionIndex(RFIDItemStatusHelper.StatusToIndex(status.Value));
            }

            if (rssi.HasValue)
            {
                var rssiCardItem = newCard.GetCardItemByField(newCard.Page.RFIDRSSIField);
                rssiCardItem.SetTextReal(rssi.Value.ToString());
            }

            if (newCard.Page.RFIDGS1Field != null)
            {
                var textCardItem = newCard.GetCardItemByField(newCard.Page.RFIDGS1Field);
                textCardItem.SetTextReal(text ?? string.Empty);
            }

            if (newCard.Page.RFIDHexaField != null)
            {
                var hexaIdCardItem = newCard.GetCardItemByField(newCard.Page.RFIDHexaField);
                hexaIdCardItem.SetTextReal(hexaIdValue ?? string.Empty);
            }

            return newCard;
        }

        private static void CreateAndStoreModifiedCard(Page cardPage, List<Card> cards, ListItem listItem)
        {
            var modifiedCard = CreateModifiedCard(cardPage, listItem);
            cards.Add(modifiedCard);
        }

        /// <summary>
        /// Copies only the fields marked as modified onto the card; the rest keep what CardCreator
        /// took from the list item.
        /// </summary>
        private static Card CreateModifiedCard(Page cardPage, ListItem listItem)
        {
            var newCard = CardCreator.CreateCard(cardPage, listItem);

            foreach (var value in listItem.Values)
            {
                if (value.IsModified)
                {
                    var cardItem = newCard.GetCardItemByField(value.Field);
                    cardItem.SetTextReal(value.Value);
                }
            }

            return newCard;
        }

        public static RFIDFieldIndices GetRFIDValueIndices(Page page, ListItem item)
        {
            return GetRFIDValueIndices(page, item.Values);
        }

        /// <summary>
        /// Finds the positions of the RFID fields in a value list by field name. Only the first
        /// matching branch applies to each value, and a repeated name keeps the last position. The
        /// status and RSSI fields must be configured, since they are read without a null check; the
        /// others are optional.
        /// </summary>
        public static RFIDFieldIndices GetRFIDValueIndices(Page page, IList<ListItemField> values)
        {
            var result = new RFIDFieldIndices();

            for (int i = 0; i < values.Count; i++)
            {
                var value = values[i];

                if (value.Field.Name == page.RFIDStatusField.Name)
                {
                    result.Status = i;
                }
                else if (value.Field.Name == page.RFIDRSSIField.Name)
                {
                    result.RSSI = i;
                }
                else if (page.RFIDGS1Field != null && value.Field.Name == page.RFIDGS1Field.Name)
                {
                    result.Text = i;
                }
                else if (page.RFIDHexaField != null && value.Field.Name == page.RFIDHexaField.Name)
                {
                    result.Hexa = i;
                }
                else if (page.RFIDFailedReasonField != null && value.Field.Name == page.RFIDFailedReasonField.Name)
                {
                    result.FailedReason = i;
                }
            }

            return result;
        }

        /// <summary>
        /// Example with threshold -60: Found at -65 becomes Expected, Expected at -55 becomes
        /// Found. The rssi &lt; 0 condition keeps an Expected item with RSSI 0, which counts as no
        /// reading, from turning Found.
        /// </summary>
        public static RFIDItemStatus CalculateStatusByRSSIFilterValue(RFIDItemStatus status, int rssi, int rssiFilterValue, out bool changed)
        {
            if (status == RFIDItemStatus.Found && rssi < rssiFilterValue)
            {
                changed = true;
                return RFIDItemStatus.Expected;
            }

            if (status == RFIDItemStatus.Expected && rssi < 0 && rssi >= rssiFilterValue)
            {
                changed = true;
                return RFIDItemStatus.Found;
            }

            changed = false;
            return status;
        }

        /// <summary>
        /// Renders up to three lines: total read, found out of expected (only when something is
        /// expected), and unprocessed. Example: 4, then 2/3, then 0. The debug log gets the same
        /// text on one line.
        /// </summary>
        private void ShowScanningProgress()
        {
            var sb = new StringBuilder();

            sb.AppendFormat("{0}: {1}", Strings.RFID_PROGRESS_TOTAL_READ, _ProgressInfo.TotalReadCount);
            sb.AppendLine();

            if (_ProgressInfo.ExpectedCount > 0)
            {
                sb.AppendFormat("{0}: {1}/{2}", Strings.RFID_PROGRESS_FOUND, _ProgressInfo.FoundCount, _ProgressInfo.ExpectedCount);
                sb.AppendLine();
            }

            sb.AppendFormat("{0}: {1}", Strings.RFID_PROGRESS_UNPROCESSED, _ProgressInfo.UnprocessedCount);

            var text = sb.ToString();
            ProgressView.ProgressMessage = text;

            Trace.LogDebug("PageActionRFID::ShowScanningProgress: {0}", StringHelper.RemoveNewLine(text));
        }

        /// <summary>
        /// Counters shown during scanning, filled by CalculateScanningStateByListItems and, for
        /// UnprocessedCount, by Process.
        /// </summary>
        private class ScanningProgressInfo
        {
            public int TotalReadCount { get; set; }

            public int FoundCount { get; set; }

            public int ExpectedCount { get; set; }

            public int UnprocessedCount { get; set; }
        }

        /// <summary>
        /// Result of CreateOrModifyFailedListItem; only Created makes HandleReadItemsWithoutText
        /// report a change.
        /// </summary>
        private enum FailedListItemHandlingResult
        {
            Skip,
            Modified,
            Created,
        }

        /// <summary>
        /// Why a read failed. NoError yields a New item and any other value a Failed one.
        /// UnknownError is narrowed to NoText or ParsingFailed when the item is created.
        /// </summary>
        private enum FailedReasonType
        {
            NoError,
            UnknownError,
            NoText,
            ParsingFailed,
            NoCrossRefFound,
        }

        /// <summary>
        /// Outcome of one attempt to resolve a barcode part; only Found lets a field take part in
        /// the filters.
        /// </summary>
        private enum FilterValueSearchingResult
        {
            RegexError,
            TooLongError,
            Found,
            NotFound,
            NoBarcodeField,
        }

        /// <summary>
        /// Per-item working data of one scanning loop. ListItem is replaced when the item is
        /// cloned. IsJustCreated marks items made during the loop. PartiallyMatchedReadItemsList
        /// links the item to the candidate groups it belongs to.
        /// </summary>
        private class ListItemInfo
        {
            public RFIDListItem ListItem { get; set; }

            public bool IsJustCreated { get; private set; }

            public List<PartiallyMatchedReadItems> PartiallyMatchedReadItemsList { get; set; }

            public PartiallyMatchedReadItem PartiallyMatchedReadItemWithMaxRSSI { get; private set; }

            /// <summary>
            /// Flattens every linked group into one list. It requires PartiallyMatchedReadItemsList
            /// to be non-null, which ToString checks first.
            /// </summary>
            public List<PartiallyMatchedReadItem> PartiallyMatchedReadItems
            {
                get
                {
                    var list = new List<PartiallyMatchedReadItem>();

                    foreach (var i in this.PartiallyMatchedReadItemsList)
                    {
                        list.AddRange(i.List);
                    }

                    return list;
                }
            }

            /// <summary>
            /// Picks this item's best candidate. For each MatchedEmptyCount only the highest RSSI
            /// is kept, and then the lowest count wins. Example: candidates (1, -50), (0, -70) and
            /// (0, -60) give -60, because fewer empty matches beat a stronger signal. The value is
            /// null when no linked group has reads.
            /// </summary>
            public void CalculateMaxPartiallyMatchedRSSI()
            {
                if (PartiallyMatchedReadItemsList == null || PartiallyMatchedReadItemsList.Count == 0
                    || PartiallyMatchedReadItemsList.All(pmris => pmris.List.Count == 0))
                {
                    this.PartiallyMatchedReadItemWithMaxRSSI = null;
                    return;
                }

                var tempDict = new Dictionary<int, PartiallyMatchedReadItem>();

                PartiallyMatchedReadItem existingItem;

                foreach (var pmri in PartiallyMatchedReadItemsList.Where(pmris => pmris.List.Count > 0))
                {
                    foreach (var pmrisItem in pmri.List)
                    {
                        if (tempDict.TryGetValue(pmrisItem.MatchedEmptyCount, out existingItem))
                        {
                            if (pmrisItem.ReadItem.RSSI > existingItem.ReadItem.RSSI)
                            {
                                tempDict[pmrisItem.MatchedEmptyCount] = pmrisItem;
                            }
                        }
                        else
                        {
                            tempDict[pmrisItem.MatchedEmptyCount] = pmrisItem;
                        }
                    }
                }

                this.PartiallyMatchedReadItemWithMaxRSSI =
                    (from m in tempDict
                     orderby m.Key
                     select m).First().Value;
            }

            /// <summary>
            /// Set only for items created from a read; items from the loaded list carry null.
            /// </summary>
            public RFIDReadItem ReadItem { get; private set; }

            public ListItemInfo(RFIDListItem listItem, bool isJustCreated, RFIDReadItem readItem)
            {
                this.ListItem = listItem;
                this.IsJustCreated = isJustCreated;
                this.ReadItem = readItem;
            }

            public override string ToString()
            {
                var sb = new StringBuilder();
                sb.AppendFormat(" ListItem {0}", this.ListItem.ToString());
                sb.AppendLine();
                sb.AppendFormat("  Just created: {0}", this.IsJustCreated.ToString());
                sb.AppendLine();

                if (ReadItem != null)
                {
                    sb.AppendFormat("  Read item: {0}", this.ReadItem.ToString());
                    sb.AppendLine();
                }

                if (PartiallyMatchedReadItemsList != null)
                {
                    sb.AppendLine("  partially macthed read items:");
                    foreach (var i in this.PartiallyMatchedReadItems)
                    {
                        sb.AppendFormat("   {0}", i.ToString());
                        sb.AppendLine();
                    }
                }

                sb.AppendFormat("  {0} ", this.ListItem.GetRFIDStatus().ToString());
                sb.AppendFormat("  RSSI: {0}", this.ListItem.GetRFIDRSSI().ToString());
                return sb.ToString();
            }
        }

        /// <summary>
        /// One read offered to a group of list items, with all of its parsed filters and the number
        /// of them that the group matched only through empty fields.
        /// </summary>
        private class PartiallyMatchedReadItem
        {
            public RFIDReadItem ReadItem { get; private set; }

            public IList<FilterCriteria> Filters { get; private set; }

            public int MatchedEmptyCount { get; private set; }

            public PartiallyMatchedReadItem(RFIDReadItem readItem, IList<FilterCriteria> filters, int matchedEmptyCount)
            {
                ReadItem = readItem;
                Filters = filters;
                MatchedEmptyCount = matchedEmptyCount;
            }

            public override string ToString()
            {
                var sb = new StringBuilder();

                sb.AppendFormat("ReadItem = {0}", this.ReadItem.ToString());
                sb.AppendLine();
                sb.AppendFormat("Matched empty count = {0}", this.MatchedEmptyCount.ToString());
                sb.AppendLine();
                sb.Append(" Filters:");
                sb.AppendLine();

                foreach (var f in this.Filters)
                {
                    sb.AppendFormat("  {0}", f.ToString());
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// State of one scanning loop. It holds the snapshot of list items, the text maps, the
        /// threshold, the related-list cache and the partial-match groups.
        /// </summary>
        private class ProcessingParams
        {
            public ListPageInfo ListPageInfo { get; set; }

            public List<ListItemInfo> ListItemInfos { get; set; }

            public IDictionary<string, ListItemInfo> IdentifiedListItemInfosByText { get; set; }

            public IDictionary<string, KeyValuePair<IList<FilterCriteria>, IList<FoundListItems>>> IdentifiedPartiallyMatchedListsByText { get; set; }

            public int RSSIFilterValue { get; set; }

            public Dictionary<ListDownloadParam, IList<ListItem>> RelatedResultCache { get; set; }

            public bool IsConnectedOffline { get; set; }

            public Dictionary<IList<FilterCriteria>, PartiallyMatchedReadItems> PartiallyMatchedReadItemsByMatchedFilters { get; private set; }

            public ProcessingParams()
            {
                // FilterListComparer lets two separately built filter lists with the same criteria
                // find the same group.
                this.PartiallyMatchedReadItemsByMatchedFilters = new Dictionary<IList<FilterCriteria>, PartiallyMatchedReadItems>(new FilterListComparer());
            }
        }

        /// <summary>
        /// A group of candidate reads for one set of matched filters. List keeps the reads and
        /// DictByTextString allows one per text, and every change here updates both together.
        /// </summary>
        private class PartiallyMatchedReadItems
        {
            public PartiallyMatchedReadItems()
            {
            }

            public List<PartiallyMatchedReadItem> List { get; set; }

            public Dictionary<string, PartiallyMatchedReadItem> DictByTextString { get; set; }
        }
    }
}
