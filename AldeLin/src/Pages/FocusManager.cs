/*
 * Keeps four kinds of focus for a row of pages (barcode focus, row-and-page focus, page selection
 * and the opened list item) in step by passing each UI event to four handler objects in a set
 * order. Each handler is built with the shared page-info getter and a pair of remove/set
 * callbacks, and those callbacks write into one per-page dictionary of FocusChangeInfo entries.
 * Every public event method clears that dictionary with StartFocusCalculation, lets the handlers
 * work, and then calls FinishFocusCalculation, which hands the dictionary to the owner's
 * onFocusChanged delegate if anything changed. The Get* methods build focus info objects for home,
 * list, card and sync pages from the handlers' current state, and GetState/SetState save and
 * restore that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.List;
using AldeLin.State;
using AldeLin.Model.Configuration;

namespace AldeLin.Pages
{
    // This class must stay cross-platform.

    public class FocusManager
    {
        /// <summary>
        /// Returns the current pages; given to every handler and used by
        /// PageInfoHandlerBase.CreateAndFillPageInfos to build index lists. Destroy sets it to
        /// null, so no event method should run after Destroy.
        /// </summary>
        Func<IList<PageInfo>> _GetPageInfos;
        /// <summary>
        /// Only stored and exposed here; the two-argument constructor sets it to false.
        /// </summary>
        public bool DestroyNeededOnPageDestroy { get; private set; }
        /// <summary>
        /// Chains to the main constructor with destroyNeededOnPageDestroy set to false.
        /// </summary>
        public FocusManager(Func<IList<PageInfo>> getPageInfos, Action<Dictionary<int, FocusChangeInfo>> onFocusChanged)
            : this(getPageInfos, onFocusChanged, false)
        {
        }

        /// <summary>
        /// Each handler is created once in the constructor and reports its changes only through the
        /// private On* callbacks of this class.
        /// </summary>
        private BarcodeFocusHandler _BarcodeFocusHandler;
        private RowAndPageFocusHandler _RowAndPageFocusHandler;
        /// <summary>
        /// Also holds the visible pages count and the first and last visible A indices that the
        /// barcode and row handlers receive after a selection change.
        /// </summary>
        private SelectionHandler _SelectionHandler;
        private OpenListItemFocusHandler _OpenListItemFocusHandler;

        /// <summary>
        /// Changes collected during one event, keyed by page index. The same dictionary instance
        /// goes to _OnFocusChanged, so a receiver that keeps the reference will see it cleared by
        /// the next StartFocusCalculation.
        /// </summary>
        private Dictionary<int, FocusChangeInfo> _FocusChangeInfos = new Dictionary<int, FocusChangeInfo>();
        /// <summary>
        /// Called from FinishFocusCalculation, and only when at least one page has a recorded
        /// change.
        /// </summary>
        private Action<Dictionary<int, FocusChangeInfo>> _OnFocusChanged;
        /// <summary>
        /// The getter and callback are stored before the handlers are created; each handler gets
        /// the same getter plus the remove/set callback pair for its kind of focus.
        /// </summary>
        public FocusManager(Func<IList<PageInfo>> getPageInfos, Action<Dictionary<int, FocusChangeInfo>> onFocusChanged, bool destroyNeededOnPageDestroy)
        {
            _GetPageInfos = getPageInfos;

            _OnFocusChanged = onFocusChanged;
            DestroyNeededOnPageDestroy = destroyNeededOnPageDestroy;

            // A barcode focus change is recorded as a BarcodeFocusChangeInfo on the page that lost
            // or gained it.
            _BarcodeFocusHandler = new BarcodeFocusHandler(getPageInfos, OnRemoveBarcodeFocus, OnSetBarcodeFocus);
            _RowAndPageFocusHandler = new RowAndPageFocusHandler(getPageInfos, OnRemoveRowFocus, OnSetRowFocus);
            _SelectionHandler = new SelectionHandler(getPageInfos, OnDeselect, OnSelect);
            // Opened-list-item changes are recorded against the list page index passed back by the
            // handler.
            _OpenListItemFocusHandler = new OpenListItemFocusHandler(getPageInfos, OnRemoveListItemOpenedFocus, OnSetListItemOpenedFocus);
        }

        /// <summary>
        /// Applies the result of a page action in separate passes. It handles at most one closed
        /// page, then walks added pages backwards, then modified pages backwards. Each element of
        /// processedPageInfos holds the states recorded for one page position, and its last element
        /// is the current state. updatedFocusesByPageIndexA may be null. Changes are reported once
        /// at the end, and only if no exception escaped.
        /// </summary>
        public void ProcessPageActionProcessingResult(PageActionTypeInfo actionTypeInfo,
                                                        IList<IList<PageInfo>> processedPageInfos,
                                                        IList<BarcodeFocusToSetResultItem> barcodeFocusesToSet,
                                                        IDictionary<int, ListFocusInfo> updatedFocusesByPageIndexA,
                                                        int visiblePagesCount
            )
        {
            // The count is set before any calculation so that selection and the visible range
            // below use the new value.
            _SelectionHandler.SetVisiblePagesCount(visiblePagesCount);

            StartFocusCalculation();
            bool exceptionThrown = false;
            try
            {
                // On restore, both the added and modified passes skip every page, so only the home
                // handling for AddHomeAndPages and the closed-page pass can change focus.
                bool isRestore = actionTypeInfo.Type == PageActionType.Restore;

                // Home is handled first for this action type, with isRestore and isRowFocusSet
                // both false. The list passed in is the state list recorded for page 0, and the
                // returned flag is dropped. The Home branch of the added pass skips this action
                // type so that home is not handled twice.
                if (actionTypeInfo.Type == PageActionType.AddHomeAndPages)
                {
                    ProcessHomeAdding(false,
                                        new PageInfoLists { A = processedPageInfos.First() },
                                        false,
                                        0,
                                        processedPageInfos.First()[0]
                                        );
                }

                // Lazy sequence of each page's last state. It is enumerated again by each query
                // below.
                var currentPageInfos = processedPageInfos.Select(
                    (processedPageInfosOfCurrentPage) =>
                    {
                        return processedPageInfosOfCurrentPage.Last();
                    }
                    );

                // First page whose current state is Closed, or null if no page is closed.
                var closedPageInfo = currentPageInfos.FirstOrDefault(
                    cpi =>
                    {
                        return cpi.ModificationType == PageModificationType.Closed;
                    }
                    );

                // Pages in front of the first closed page. The closed page's Index is used as the
                // count. Example: with 5 pages and page 3 closed, Take(3) keeps pages 0 to 2. With
                // no closed page, all pages are kept.
                PageInfoLists pageInfoListsWithoutClosed =
                                new PageInfoLists
                                {
                                    A = currentPageInfos.Take(closedPageInfo == null ? processedPageInfos.Count : closedPageInfo.Index).ToList()
                                };

                // Set once an added page has taken the row focus and selection, so later added
                // pages, which have lower indices, do not take it.
                bool isRowFocusSet = false;
                // Set when barcode focus has been placed on the page that just took the row focus,
                // so later pages do not compete for it.
                bool isBarcodeFocusedPageIndexSet = false;
                // Looks for the first page whose closing must be handled; the break after
                // HandlPageClosed means only one closing is handled per call.
                for (int i = 0; i < processedPageInfos.Count; i++)
                {
                    IList<PageInfo> currentPageInfoCandidate = processedPageInfos[i];

                    PageInfo currentPageInfo = currentPageInfoCandidate.Last();
                    
                    // A page last marked Closed whose OriginalModificationType is not Added is
                    // handled as it is. Every other page enters this block.
                    if (currentPageInfo.ModificationType != PageModificationType.Closed || currentPageInfo.OriginalModificationType == PageModificationType.Added)
                    {
                        // Only a page with more than one recorded state whose last state is Added
                        // goes on. For it, the last Closed state in its history is used, because a
                        // page was closed at that position and a new one added in its place. Pages
                        // added and closed within the same batch are skipped.
                        if (currentPageInfoCandidate.Count <= 1 || currentPageInfo.ModificationType != PageModificationType.Added)
                        {
                            continue;
                        }

                        currentPageInfo = currentPageInfoCandidate.Last(pi => pi.ModificationType == PageModificationType.Closed);
                    }

                    // Closing page 0 ends the whole method at this point. The finally block still
                    // runs FinishFocusCalculation, but the added and modified passes are skipped.
                    if (currentPageInfo.Index == 0)
                    {
                        return;
                    }

                    // Despite its name, this holds the last state of every page, closed ones
                    // included. It is passed as the with-closed argument of HandlPageClosed so
                    // that the closed page can still be converted to a V index.
                    var currentPageInfoListsWithoutClosed =
                                new PageInfoLists
                                {
                                    A = processedPageInfos.Select(
                                            (pageInfosOfCurrentPageEach) =>
                                            {
                                                return pageInfosOfCurrentPageEach.Last();
                                            }
                                        )
                                        .ToList()
                                };

                    // The last states of the pages in front of position i only, which is the page
                    // list as it will be once this page is gone.
                    var newCurrentPageInfoListsWithoutClosed =
                                new PageInfoLists
                                {
                                    A = processedPageInfos.Take(i).Select(
                                            (processedPageInfosOfCurrentPage) =>
                                            {
                                                return processedPageInfosOfCurrentPage.Last();
                                            }
                                        )
                                        .ToList()
                                };

                    HandlPageClosed(currentPageInfo, currentPageInfoListsWithoutClosed, newCurrentPageInfoListsWithoutClosed);
                    break;
                }

                // Maps a list page's A index to the item opened on it by an added card. The card
                // branch reuses an entry instead of asking the handler again, and the modified
                // pass skips list pages present here.
                var openedListItemIdsByPageIndexA = new Dictionary<int, ListItemIdentifier>();

                // Walks backwards from the last page kept before the closed one. The highest-index
                // added page that can be selected therefore takes the row focus and selection
                // first, and barcode focus follows it.
                for (int i = pageInfoListsWithoutClosed.A.Count - 1; i >= 0; i--)
                {
                    // The same object as pageInfoListsWithoutClosed.A[i], since both come from the
                    // last state of position i.
                    PageInfo pageInfo = processedPageInfos[i].Last();

                    if (pageInfo.ModificationType != PageModificationType.Added || isRestore)
                    {
                        continue;
                    }

                    if (pageInfo is ListPageInfo)
                    {
                        var listPageInfo = (ListPageInfo)pageInfo;

                        // True only for the page that took the selection in this step. It decides
                        // both the row handling and whether barcode focus may be placed here.
                        bool listPageTriedToBeSelected = false;
                        if (!isRowFocusSet && SelectAddedPage(pageInfoListsWithoutClosed, pageInfo, isRestore))
                        {
                            isRowFocusSet = true;
                            listPageTriedToBeSelected = true;
                        }

                        // The row handler is told whether this list is the one just selected.
                        _RowAndPageFocusHandler.HandleListAdded(listPageInfo, isRestore, listPageTriedToBeSelected, pageInfoListsWithoutClosed);

                        // Worked value: a list that has just been selected gives true. An
                        // unselected list gives true only if some page took row focus earlier in
                        // the pass and no barcode focus was placed yet. Otherwise it gives false.
                        bool tryToSetBarcodeFocusToPageValue = CalculateTryToSetBarcodeFocusToPageValue(isRowFocusSet, isBarcodeFocusedPageIndexSet, listPageTriedToBeSelected);

                        var barcodeSetResult = 
                            _BarcodeFocusHandler.HandleListAdded(listPageInfo, tryToSetBarcodeFocusToPageValue, pageInfoListsWithoutClosed);
                        // When barcode focus lands on this list and the page in front of it is an
                        // added card, the item that card opens is recorded. It is recorded under
                        // the card's Index minus one: for a list at 4 and a card at 3, the key is
                        // 2. The card branch later reads that same key when it reaches the card.
                        if (barcodeSetResult == BarcodeFocusSetResult.Set)
                        {
                            // Becomes true only if focus was meant for this page, not merely set
                            // somewhere.
                            isBarcodeFocusedPageIndexSet = tryToSetBarcodeFocusToPageValue;

                            var currentCardPageInfo = processedPageInfos[i - 1].Last();
                            if (currentCardPageInfo.ModificationType == PageModificationType.Added && currentCardPageInfo is CardPageInfo)
                            {
                                ListItemIdentifier openedListItemId = 
                                    _OpenListItemFocusHandler.HandleCardAdded((CardPageInfo)currentCardPageInfo, null, pageInfoListsWithoutClosed);
                                openedListItemIdsByPageIndexA[currentCardPageInfo.Index - 1] = openedListItemId;
                            }
                        }
                    }
                    else if (pageInfo is CardPageInfo)
                    {
                        var cardPageInfo = (CardPageInfo)pageInfo;

                        bool cardPageTriedToBeSelected = false;
                        if (!isRowFocusSet && SelectAddedPage(pageInfoListsWithoutClosed, pageInfo, isRestore))
                        {
                            isRowFocusSet = true;
                            cardPageTriedToBeSelected = true;
                        }

                        // The first row handling passes no field name; the call below repeats it
                        // with the barcode-focused field once one is known.
                        _RowAndPageFocusHandler.HandleCardAdded(cardPageInfo, isRestore, null, cardPageTriedToBeSelected, pageInfoListsWithoutClosed);

                        ListItemIdentifier itemIdToBeOpened;
                        // Example: a card at A index 3 gives list index 2.
                        int listPageIndexA = cardPageInfo.Index - 1;
                        // The list branch may have stored the id already for this key when it
                        // processed the list behind the card, since higher indices come first.
                        if (openedListItemIdsByPageIndexA.TryGetValue(listPageIndexA, out itemIdToBeOpened) == false)
                        {
                            itemIdToBeOpened = _OpenListItemFocusHandler.HandleCardAdded((CardPageInfo)pageInfo, null, pageInfoListsWithoutClosed);
                        }

                        // A known opened item is passed to the row handler for the list, and is
                        // stored so the modified pass leaves that list's row focus alone.
                        if (itemIdToBeOpened != null)
                        {
                            _RowAndPageFocusHandler.HandleListOpenedListItemIdSet(listPageIndexA, itemIdToBeOpened);
                            openedListItemIdsByPageIndexA[listPageIndexA] = itemIdToBeOpened;
                        }

                        bool tryToSetBarcodeFocusToPageValue = CalculateTryToSetBarcodeFocusToPageValue(isRowFocusSet, isBarcodeFocusedPageIndexSet, cardPageTriedToBeSelected);
                        string fieldNameToBeRowFocused = null;
                        // Row focus is moved to the card field that received barcode focus, but
                        // only when barcode focus was set and a non-empty field name came back.
                        if (_BarcodeFocusHandler.HandleCardAdded(cardPageInfo, pageInfo, barcodeFocusesToSet, pageInfoListsWithoutClosed, tryToSetBarcodeFocusToPageValue, out fieldNameToBeRowFocused)
                            == BarcodeFocusSetResult.Set
                            && !string.IsNullOrEmpty(fieldNameToBeRowFocused))
                        {
                            isBarcodeFocusedPageIndexSet = tryToSetBarcodeFocusToPageValue;
                            _RowAndPageFocusHandler.HandleCardAdded(cardPageInfo, isRestore, fieldNameToBeRowFocused, cardPageTriedToBeSelected, pageInfoListsWithoutClosed);
                        }
                    }
                    else if (pageInfo is HomePageInfo)
                    {
                        // For AddHomeAndPages, home was already handled before the passes began.
                        if (actionTypeInfo.Type != PageActionType.AddHomeAndPages)
                        {
                            isRowFocusSet = ProcessHomeAdding(isRestore, pageInfoListsWithoutClosed, isRowFocusSet, i, pageInfo);
                        }
                    }
                    else if (pageInfo is SyncPageInfo)
                    {
                        // Sync pages take the selection even when isRowFocusSet is already true.
                        var syncPageInfo = (SyncPageInfo)pageInfoListsWithoutClosed.A[i];
                        _RowAndPageFocusHandler.HandleSyncAdded(syncPageInfo, pageInfoListsWithoutClosed);
                        // must be at the end because selection is moved to the selected page instead of the 2nd to... page
                        if (SelectAddedPage(pageInfoListsWithoutClosed, pageInfo, isRestore))
                        {
                            isRowFocusSet = true;
                        }
                    }
                }

                // Collects list indices whose open-item state was already updated when the card
                // behind them finished delayed creation. The backward walk reaches such a card at
                // i before its list at i-1, so the entry exists before the list is examined.
                var selectedTypeModifiedByPageIndexTempA = new Dictionary<int, bool>();
                // Home page select and type modification not applicable.
                for (int i = pageInfoListsWithoutClosed.A.Count - 1; i >= 1; i--)
                {
                    PageInfo pageInfo = processedPageInfos[i].Last();

                    if (pageInfo.ModificationType != PageModificationType.Modified || isRestore)
                    {
                        continue;
                    }

                    if (pageInfo is ListPageInfo)
                    {
                        var listPageInfo = (ListPageInfo)pageInfo;
                        // Keys come from the added pass, so an opened item set there wins over the
                        // list's own update.
                        if (openedListItemIdsByPageIndexA.ContainsKey(listPageInfo.Index))
                        {
                            // List row focus is modified when list item is opened (HandleCardAdded), so no need here.
                            continue;
                        }

                        // Stays null when no updated focuses were given or none exists for this
                        // page; the handlers receive the null.
                        ListFocusInfo updatedFocusInfo = null;
                        if (updatedFocusesByPageIndexA != null)
                        {
                            updatedFocusesByPageIndexA.TryGetValue(listPageInfo.Index, out updatedFocusInfo);
                        }

                        _RowAndPageFocusHandler.HandleListUpdated(listPageInfo, updatedFocusInfo, actionTypeInfo, pageInfoListsWithoutClosed);
                        // The open-item handler is skipped when the card in front already updated
                        // this list's opened item.
                        if (!selectedTypeModifiedByPageIndexTempA.ContainsKey(listPageInfo.Index))
                        {
                            _OpenListItemFocusHandler.HandleListUpdated(listPageInfo, updatedFocusInfo);
                        }
                    }
                    else if (pageInfo is CardPageInfo)
                    {
                        var cardPageInfo = (CardPageInfo)pageInfo;

                        Field fieldNameToBeBarcodeFocused;
                        // Barcode handling for a modified card tries, in order: the field control,
                        // modification by barcoding, delayed creation finishing, and a plain
                        // update. Each later step runs only if the earlier ones did not set focus.
                        BarcodeFocusSetResult barcodeFocusResult =
                                _BarcodeFocusHandler.HandleCardFocusSetByFieldControl(pageInfo,
                                                                                        cardPageInfo,
                                                                                        barcodeFocusesToSet,
                                                                                        pageInfoListsWithoutClosed,
                                                                                        false,
                                                                                        out fieldNameToBeBarcodeFocused
                                                                                        );

                        _RowAndPageFocusHandler.HandleCardDelayedCreationFinished(cardPageInfo, pageInfoListsWithoutClosed);
                        ListFocusInfo updatedFocusInfo = null;
                        if (updatedFocusesByPageIndexA != null)
                        {
                            // The updated focus belongs to the list in front of the card, hence
                            // Index - 1.
                            updatedFocusesByPageIndexA.TryGetValue(cardPageInfo.Index - 1, out updatedFocusInfo);
                        }
                        // A true result records the list index so the list at i-1, met next in
                        // this loop, does not update its opened item again.
                        if (_OpenListItemFocusHandler.HandleCardDelayedCreationFinished(cardPageInfo, updatedFocusInfo, pageInfoListsWithoutClosed))
                        {
                            selectedTypeModifiedByPageIndexTempA[cardPageInfo.Index - 1] = true;
                        }

                        // Row focus follows barcode focus only when a field was actually chosen.
                        if (barcodeFocusResult == BarcodeFocusSetResult.Set && fieldNameToBeBarcodeFocused != null)
                        {
                            _RowAndPageFocusHandler.HandleCardBarcodeFocusSet(cardPageInfo, fieldNameToBeBarcodeFocused, pageInfoListsWithoutClosed);
                        }
                        else if (barcodeFocusResult != BarcodeFocusSetResult.Set
                                    && _BarcodeFocusHandler.HandleCardModifiedByBarcoding(cardPageInfo, pageInfoListsWithoutClosed, out fieldNameToBeBarcodeFocused)
                                        == BarcodeFocusSetResult.Set
                                    )
                        {
                            _RowAndPageFocusHandler.HandleCardBarcodeFocusSet(cardPageInfo, fieldNameToBeBarcodeFocused, pageInfoListsWithoutClosed);
                        }
                        else if (_BarcodeFocusHandler.HandleCardDelayedCreationFinished(cardPageInfo, pageInfoListsWithoutClosed) != BarcodeFocusSetResult.Set)
                        {
                            fieldNameToBeBarcodeFocused = _BarcodeFocusHandler.HandleCardUpdated(cardPageInfo,
                                                                                                _SelectionHandler.FirstVisiblePageIndexA,
                                                                                                _SelectionHandler.LastVisiblePageIndexA,
                                                                                                !isBarcodeFocusedPageIndexSet,
                                                                                                pageInfoListsWithoutClosed
                                                                                                );
                            // An added page that already took row focus keeps it; the updated card
                            // only moves row focus when none was set.
                            if (!isRowFocusSet)
                            {
                                if (fieldNameToBeBarcodeFocused != null)
                                {
                                    _RowAndPageFocusHandler.HandleCardBarcodeFocusSet(cardPageInfo, fieldNameToBeBarcodeFocused, pageInfoListsWithoutClosed);
                                }
                                else
                                {
                                    _RowAndPageFocusHandler.HandleCardUpdated(cardPageInfo, pageInfoListsWithoutClosed);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Marks the failure so that the finally block sends no notification, then rethrows
                // with the original stack. Partial changes stay in the dictionary until the next
                // StartFocusCalculation clears them.
                exceptionThrown = true;
                throw;
            }
            finally
            {
                if (!exceptionThrown)
                {
                    FinishFocusCalculation();
                }
            }
        }

        /// <summary>
        /// Decides whether a page met in the added pass may claim barcode focus. See the worked
        /// value at its first call above.
        /// </summary>
        private static bool CalculateTryToSetBarcodeFocusToPageValue(bool isRowFocusSet, bool isBarcodeFocusedPageIndexSet, bool isRowFocusJustSet)
        {
            // If barcode focus is not set to any pages, then try to set it to currently selected list.
            return isRowFocusJustSet || (isRowFocusSet && !isBarcodeFocusedPageIndexSet);
        }

        /// <summary>
        /// Returns the incoming isRowFocusSet unless the home page is selected, in which case it
        /// returns true. It never turns a true flag into false.
        /// </summary>
        private bool ProcessHomeAdding(bool isRestore, PageInfoLists pageInfoListsWithoutClosed, bool isRowFocusSet, int i, PageInfo currentPageInfo)
        {
            // The page at position i is expected to be a HomePageInfo; the cast throws
            // InvalidCastException otherwise.
            var homePageInfo = (HomePageInfo)pageInfoListsWithoutClosed.A[i];

            _RowAndPageFocusHandler.HandleHomeAdded(homePageInfo, pageInfoListsWithoutClosed);

            // must be at the end because selection is moved to the selected page instead of the 2nd to home page
            if (SelectAddedPage(pageInfoListsWithoutClosed, currentPageInfo, isRestore))
            {
                isRowFocusSet = true;
            }

            return isRowFocusSet;
        }

        /// <summary>
        /// Returns true when the page counts as having taken the selection. On restore it returns
        /// true without selecting anything. An invisible page returns false. Pages that are not
        /// ListAndCardPageInfo, or that were opened with a type other than
        /// FlowFieldListOpenType.Add, are selected by A index. Pages opened with Add return false
        /// and are not selected.
        /// </summary>
        private bool SelectAddedPage(PageInfoLists pageInfoListsWithoutClosed, PageInfo currentPageInfo, bool isRestore)
        {
            if (isRestore)
            {
                return true;
            }
            
            if (currentPageInfo.IsVisible == false)
            {
                return false;
            }

            var listAndCardPageInfo = currentPageInfo as ListAndCardPageInfo;
            if (listAndCardPageInfo == null || listAndCardPageInfo.OpenType != AldeLin.Card.FlowFieldListOpenType.Add)
            {
                _SelectionHandler.SelectPageA(currentPageInfo.Index, pageInfoListsWithoutClosed);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reacts to the user scrolling or changing the visible pages. The count is read before it
        /// is updated, because the comparison tells the selection handler whether the view switched
        /// from several pages to one.
        /// </summary>
        public void HandlePageSelectionChangeV(int lastVisiblePlaceIndexV, bool pageChangedByCode, int visiblePagesCount)
        {
            if (pageChangedByCode)
            {
                // Focus must not be changed, it happens before page adding for example.
                return;
            }

            bool changedFromMultiToOnePageView = _SelectionHandler.VisiblePagesCount != visiblePagesCount;

            _SelectionHandler.SetVisiblePagesCount(visiblePagesCount);
            // A negative place index still updates the count, but nothing else is done and no
            // notification is sent.
            if (lastVisiblePlaceIndexV < 0)
            {
                return;
            }

            // The true argument builds the list with V entries, which the range check and the
            // selection handler use.
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(true, _GetPageInfos);

            // A place beyond the last V entry is ignored, before focus calculation starts.
            if (lastVisiblePlaceIndexV > pageInfoLists.V.Count -1)
            {
                return;
            }
            
            StartFocusCalculation();
            // Barcode and row focus are moved into the new first-to-last visible A range only when
            // the selection handler reports a change.
            if (_SelectionHandler.HandleSelectionChange(lastVisiblePlaceIndexV, pageInfoLists, changedFromMultiToOnePageView) && !pageChangedByCode)
            {
                _BarcodeFocusHandler.HandleSelectionChange(_SelectionHandler.FirstVisiblePageIndexA, _SelectionHandler.LastVisiblePageIndexA, pageInfoLists);
                _RowAndPageFocusHandler.HandleSelectionChange(_SelectionHandler.FirstVisiblePageIndexA, _SelectionHandler.LastVisiblePageIndexA, pageInfoLists);
            }

            FinishFocusCalculation();
        }

        /// <summary>
        /// Moves focus to a neighbouring page, left or right. When the row handler is disabled,
        /// nothing happens and no calculation is started.
        /// </summary>
        public void HandlePageAndRowFocusMove(bool left)
        {
            if (!_RowAndPageFocusHandler.IsEnabled)
            {
                return;
            }

            StartFocusCalculation();
            
            var pageInfoLists = new PageInfoLists();
            // pageInfoLists starts empty and is handed to the handlers and to PageInfoHandlerBase
            // for the index conversion; null means the focus did not leave the current page.
            int? newPlaceIndexV = _RowAndPageFocusHandler.HandlePageAndRowFocusMove(left, pageInfoLists);
            if (newPlaceIndexV != null)
            {
                // The V place index is converted to an A page index for the barcode handler, which
                // takes focus with set type PageSelect before the selection itself moves.
                int pageIndexA = PageInfoHandlerBase.GetPageIndexAV(newPlaceIndexV.Value, pageInfoLists, _GetPageInfos);
                _BarcodeFocusHandler.SetFocusToPageA(pageIndexA, true, pageInfoLists, BarcodeFocusSetType.PageSelect);
                _SelectionHandler.SelectPageV(newPlaceIndexV.Value, pageInfoLists);
            }

            FinishFocusCalculation();
        }

        /// <summary>
        /// Moves the selection for a PageNavigationType. The selection handler works out the new
        /// last visible place; barcode and row focus then follow the new visible range.
        /// </summary>
        public void HandlePageNavigation(PageNavigationType type)
        {
            StartFocusCalculation();
            var pageInfoLists = new PageInfoLists();
            int? newLastPlaceIndexV;
            // When the handler returns null, the method returns without selecting or calling
            // FinishFocusCalculation.
            if (_SelectionHandler.CalculateNewLastVisiblePlaceIndexV(type, pageInfoLists, out newLastPlaceIndexV) == null)
            {
                return;
            }

            _SelectionHandler.SelectPageV(newLastPlaceIndexV.Value, pageInfoLists);
            _BarcodeFocusHandler.HandleSelectionChange(_SelectionHandler.FirstVisiblePageIndexA, _SelectionHandler.LastVisiblePageIndexA, pageInfoLists);
            _RowAndPageFocusHandler.HandleSelectionChange(_SelectionHandler.FirstVisiblePageIndexA, _SelectionHandler.LastVisiblePageIndexA, pageInfoLists);
            FinishFocusCalculation();
        }

        /// <summary>
        /// Closes the page at pageIndexA, together with every page after it. Example: with 5 pages,
        /// closing 2 marks 2, 3 and 4 as Closed, and only 0 and 1 remain in
        /// pageInfoListsWithoutClosed.
        /// </summary>
        public void HandlePageClosedA(int pageIndexA)
        {
            StartFocusCalculation();
            // The false argument is used because only A entries are read here; the V index is
            // taken later through GetPageIndexVA.
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var pageToBeClosedPageInfo = pageInfoLists.A[pageIndexA];

            // Change modification type with cascading logic.
            // If there are previous barcode field control added pages, they are closed too.
            for (int i = pageIndexA; i < pageInfoLists.A.Count; i++)
            {
                pageInfoLists.A[i].SetModificationTypeToClosed();
            }
            pageToBeClosedPageInfo.SetModificationTypeToClosed();

            var pageInfoListsWithoutClosed = 
                new PageInfoLists
                {
                    A = pageInfoLists.A.Where(pi => pi.ModificationType != PageModificationType.Closed).ToList()
                };
            // The full list, still containing the closed pages, is passed so that the closed
            // page's V place can be found.
            HandlPageClosed(pageToBeClosedPageInfo, pageInfoLists, pageInfoListsWithoutClosed);
            FinishFocusCalculation();
        }

        /// <summary>
        /// Shared closing logic. The selection goes first because the row and barcode handlers
        /// receive the visible range it produces. Recorded changes for the closed page and those
        /// after it are then discarded.
        /// </summary>
        private void HandlPageClosed(PageInfo pageInfo, PageInfoLists pageInfosWithClosed, PageInfoLists pageInfosWithoutClosed)
        {
            // The V place is found in the list that still contains the closed page; Value assumes
            // a place exists and throws if it does not.
            int placeIndexV = PageInfoHandlerBase.GetPageIndexVA(pageInfo.Index, pageInfosWithClosed, _GetPageInfos).Value;
            // Selects the V place in front of the closed one in the list without closed pages; for
            // a closed page at place 3 that is place 2.
            _SelectionHandler.SelectPageV(placeIndexV - 1, pageInfosWithoutClosed, true);

            _RowAndPageFocusHandler.HandlePageClosed(pageInfosWithoutClosed, pageInfo.Index, _SelectionHandler.FirstVisiblePageIndexA, _SelectionHandler.LastVisiblePageIndexA);
            _BarcodeFocusHandler.HandlePageClosed(pageInfosWithoutClosed, pageInfo.Index, _SelectionHandler.FirstVisiblePageIndexA, _SelectionHandler.LastVisiblePageIndexA);
            // Unlike the other two handlers, the open-item handler gets the list that still
            // contains the closed pages.
            _OpenListItemFocusHandler.HandlePageClosed(pageInfo.Index, pageInfosWithClosed);

            // The keys are copied with ToList before removing, because removing entries while
            // enumerating the live key collection would throw.
            foreach (int key in _FocusChangeInfos.Keys.Where(k => k >= pageInfo.Index).ToList())
            {
                _FocusChangeInfos.Remove(key);
            }

            // Any remaining entry whose PageIndex is at or past the closed page has all of its
            // barcode, row and opened-item changes flagged IsClosed.
            foreach (FocusChangeInfo focusChangeInfo in _FocusChangeInfos.Values)
            {
                if (focusChangeInfo.PageIndex < pageInfo.Index)
                {
                    continue;
                }
                foreach (var changeInfo in focusChangeInfo.BarcodeFocusChangeInfos)
                {
                    changeInfo.IsClosed = true;
                }
                foreach (var changeInfo in focusChangeInfo.RowFocusChangeInfos)
                {
                    changeInfo.IsClosed = true;
                }
                foreach (var changeInfo in focusChangeInfo.OpenedListItemChangeInfos)
                {
                    changeInfo.IsClosed = true;
                }
            }
        }

        /// <summary>
        /// Selects the page at V place indexV, then moves row focus and barcode focus to it, in
        /// that order. An out-of-range index throws from the V list.
        /// </summary>
        public void HandlePageSelectedV(int indexV)
        {
            StartFocusCalculation();

            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(true, _GetPageInfos);
            PageInfo pageInfo = pageInfoLists.V[indexV];
            _SelectionHandler.SelectPageV(indexV, pageInfoLists);
            _RowAndPageFocusHandler.HandlePageSelected(pageInfoLists.V[indexV], pageInfoLists);
            _BarcodeFocusHandler.HandlePageSelected(pageInfo, pageInfoLists);

            FinishFocusCalculation();
        }

        public int? GetBarcodeFocusedPageIndexA()
        {
            return _BarcodeFocusHandler.GetFocusedPageIndexA();
        }

        /// <summary>
        /// Also reports whether the barcode-focused page lies in the inclusive visible range.
        /// Example: with pages 2 to 3 visible, focus on 3 is visible and focus on 4 is not. With no
        /// focus, isVisible is false.
        /// </summary>
        public int? GetBarcodeFocusedPageIndexA(out bool isVisible)
        {
            int? indexA = GetBarcodeFocusedPageIndexA();
            if (indexA.HasValue)
            {
                int firstVisiblePageIndexA;
                int lastVisiblePageIndexA;
                GetVisibleIndices(out firstVisiblePageIndexA, out lastVisiblePageIndexA);

                isVisible = indexA.Value >= firstVisiblePageIndexA && indexA.Value <= lastVisiblePageIndexA;
            }
            else
            {
                isVisible = false;
            }

            return indexA;
        }

        /// <summary>
        /// Returns the same value as GetPageAndRowFocusedPageIndexA, the row-and-page handler's
        /// focused page.
        /// </summary>
        public int? GetCameraBarcodePageIndexA() { return _RowAndPageFocusHandler.GetFocusedPageIndexA(); }

        public bool IsPageBarcodeFocusedA(int indexA)
        {
            int? barcodeFocusedPageIndex = GetBarcodeFocusedPageIndexA();
            return barcodeFocusedPageIndex.HasValue && barcodeFocusedPageIndex.Value == indexA;
        }

        public int? GetPageAndRowFocusedPageIndexA() { return _RowAndPageFocusHandler.GetFocusedPageIndexA(); }

        public int? GetSelectedIndexA() { return _SelectionHandler.GetFocusedPageIndexA(); }
        
        public void GetVisibleIndices(out int firstVisiblePageIndexA, out int lastVisiblePageIndexA)
        {
            _SelectionHandler.GetVisibleIndices(out firstVisiblePageIndexA, out lastVisiblePageIndexA);
        }

        /// <summary>
        /// The home page is always A index 0. Only row focus and selection are filled in; no
        /// barcode information is added.
        /// </summary>
        public HomeFocusInfo GetHomeFocusInfo()
        {
            var homeMenuFocusInfo = new HomeFocusInfo(0);

            bool hasPageFocus;
            int? rowFocusGroupIndex;
            int? rowFocusItemIndex;
            _RowAndPageFocusHandler.GetHomeFocusInfo(out hasPageFocus, out rowFocusGroupIndex, out rowFocusItemIndex);
            homeMenuFocusInfo.HasPageFocus = hasPageFocus;
            homeMenuFocusInfo.RowFocusGroupIndex = rowFocusGroupIndex;
            homeMenuFocusInfo.RowFocusItemIndex = rowFocusItemIndex;

            homeMenuFocusInfo.IsSelected = _SelectionHandler.IsPageSelectedA(0);

            return homeMenuFocusInfo;
        }

        /// <summary>
        /// Gathers one list page's state from all four handlers: barcode focus, page and row focus,
        /// selection, and the opened item.
        /// </summary>
        public ListFocusInfo GetListFocusInfoA(int indexA)
        {
            var listFocusInfo = new ListFocusInfo(indexA);

            bool hasBarcodeFocus;
            string barcodeFocusFieldName;
            BarcodeFocusSetType barcodeFocusSetType;
            _BarcodeFocusHandler.GetPageInfoA(indexA, out hasBarcodeFocus, out barcodeFocusFieldName, out barcodeFocusSetType);
            listFocusInfo.HasBarcodeFocus = hasBarcodeFocus;
            listFocusInfo.BarcodeFocusFieldName = barcodeFocusFieldName;

            bool hasPageFocus;
            ListItemIdentifier rowFocusListItemId;
            _RowAndPageFocusHandler.GetListFocusInfoA(indexA, out hasPageFocus, out rowFocusListItemId);
            listFocusInfo.HasPageFocus = hasPageFocus;
            listFocusInfo.RowFocusListItemId = rowFocusListItemId;

            listFocusInfo.IsSelected = _SelectionHandler.IsPageSelectedA(indexA);

            ListItemIdentifier openedListItemId;
            bool isOpeningTriggeredByFocusMove;
            _OpenListItemFocusHandler.GetOpenedListItemId(indexA, out openedListItemId, out isOpeningTriggeredByFocusMove);
            listFocusInfo.OpenListItemFocusInfo = new ListOpenListItemFocusInfo(openedListItemId, isOpeningTriggeredByFocusMove);
            return listFocusInfo;
        }

        /// <summary>
        /// Gathers barcode, row and selection state for a card page. It also reads the change
        /// recorded by the latest calculation, which stays in the dictionary until the next
        /// StartFocusCalculation.
        /// </summary>
        public CardFocusInfo GetCardFocusInfoA(int indexA)
        {
            FocusChangeInfo focusChangeInfo;
            _FocusChangeInfos.TryGetValue(indexA, out focusChangeInfo);

            var cardFocusInfo = new CardFocusInfo(indexA);
            bool hasBarcodeFocus;
            string barcodeFocusFieldName;
            BarcodeFocusSetType barcodeFocusSetType;
            _BarcodeFocusHandler.GetPageInfoA(indexA, out hasBarcodeFocus, out barcodeFocusFieldName, out barcodeFocusSetType);

            cardFocusInfo.HasBarcodeFocus = hasBarcodeFocus;
            cardFocusInfo.BarcodeFocusFieldName = barcodeFocusFieldName;
            cardFocusInfo.BarcodeFocusSetType = barcodeFocusSetType;

            // Scrolling is requested only when the recorded set-change is for the field that now
            // holds barcode focus and its ScrollNeeded is true; a null or false value leaves the
            // flag unset.
            if (
                focusChangeInfo != null 
                && focusChangeInfo.BarcodeFocusChangeInfoSet != null
                && focusChangeInfo.BarcodeFocusChangeInfoSet.FieldName == cardFocusInfo.BarcodeFocusFieldName
                && focusChangeInfo.BarcodeFocusChangeInfoSet.ScrollNeeded.HasValue 
                && focusChangeInfo.BarcodeFocusChangeInfoSet.ScrollNeeded.Value
                )
            {
                cardFocusInfo.IsScrollNeededToBarcodeFocusedField = true;
            }

            bool hasPageFocus;
            string rowFocusFieldName;
            string rowFocusGroupId;
            _RowAndPageFocusHandler.GetCardFocusInfoA(indexA, out hasPageFocus, out rowFocusFieldName, out rowFocusGroupId);
            cardFocusInfo.HasPageFocus = hasPageFocus;
            cardFocusInfo.RowFocusFieldName = rowFocusFieldName;
            cardFocusInfo.RowFocusGroupId = rowFocusGroupId;

            cardFocusInfo.IsSelected = _SelectionHandler.IsPageSelectedA(indexA);

            return cardFocusInfo;
        }

        /// <summary>
        /// A sync page is described with a CardFocusInfo that only has page focus and selection
        /// filled.
        /// </summary>
        public PageFocusInfo GetSyncFocusInfoA(int indexA)
        {
            var cardFocusInfo = new CardFocusInfo(indexA);
            cardFocusInfo.HasPageFocus = _RowAndPageFocusHandler.GetSyncFocusInfoA(indexA);

            cardFocusInfo.IsSelected = _SelectionHandler.IsPageSelectedA(indexA);

            return cardFocusInfo;
        }

        /// <summary>
        /// Snapshot of all four handlers' state. Together with SetState it lets focus survive a
        /// rebuild of this object.
        /// </summary>
        public FocusState GetState()
        {
            var state =
                new FocusState
                {
                    BarcodeFocusState = _BarcodeFocusHandler.GetState(),
                    RowFocusState = _RowAndPageFocusHandler.GetState(),
                    SelectionState = _SelectionHandler.GetState(),
                    ListItemOpenFocusState = _OpenListItemFocusHandler.GetState()
                };
            return state;
        }

        /// <summary>
        /// A null state is ignored and the current focus is kept. Otherwise each handler is
        /// restored from its own part, and no change notification is sent.
        /// </summary>
        public void SetState(FocusState state)
        {
            if (state == null)
            {
                return;
            }
            _BarcodeFocusHandler.SetState(state.BarcodeFocusState);
            _RowAndPageFocusHandler.SetState(state.RowFocusState);
            _SelectionHandler.SetState(state.SelectionState);
            _OpenListItemFocusHandler.SetState(state.ListItemOpenFocusState);
        }

        /// <summary>
        /// Row focus is updated before barcode focus. The barcode handler's result is returned
        /// after the notification has been sent.
        /// </summary>
        public BarcodeClickResult HandleListBarcodeClicked(int pageIndexA)
        {
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var listPageInfo = (ListPageInfo)pageInfoLists.A[pageIndexA];
            _RowAndPageFocusHandler.HandleListBarcodeClicked(listPageInfo, pageInfoLists);
            BarcodeClickResult result = _BarcodeFocusHandler.HandleListBarcodeClicked(listPageInfo, pageInfoLists);
            FinishFocusCalculation();
            return result;
        }

        /// <summary>
        /// Converts the A index to a V place and delegates to HandlePageSelectedV, which runs its
        /// own focus calculation.
        /// </summary>
        public void HandleListChangeToFullScreenViewModeClicked(int pageIndexA)
        {
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            PageInfo pageInfoListPage = pageInfoLists.A[pageIndexA];
            HandlePageSelectedV(PageInfoHandlerBase.GetPageIndexVA(pageInfoListPage.Index, pageInfoLists, _GetPageInfos).Value);
        }

        public void HandleListItemClicked(int pageIndexA, ListItemIdentifier listItemId)
        {
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);

            var listPageInfo = (ListPageInfo)pageInfoLists.A[pageIndexA];
            _RowAndPageFocusHandler.HandleListItemClicked(listPageInfo, listItemId, pageInfoLists);
            _BarcodeFocusHandler.HandleListItemClicked(listPageInfo, pageInfoLists);
            FinishFocusCalculation();
        }

        /// <summary>
        /// If the click opened a page with a tag name, that page is selected and takes focus.
        /// Otherwise it behaves like HandleListItemClicked.
        /// </summary>
        public void HandleListItemClicking(int pageIndexA, ListItemIdentifier listItemId, string openedPageTagName)
        {
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);

            var listPageInfo = (ListPageInfo)pageInfoLists.A[pageIndexA];
            if (!string.IsNullOrEmpty(openedPageTagName))
            {
                SelectPageByTagName(openedPageTagName, pageInfoLists);
            }
            else
            {
                _RowAndPageFocusHandler.HandleListItemClicked(listPageInfo, listItemId, pageInfoLists);
                _BarcodeFocusHandler.HandleListItemClicked(listPageInfo, pageInfoLists);
            }
            FinishFocusCalculation();
        }

        /// <summary>
        /// Only row focus moves, and only when an item id is given; with a null id the notification
        /// is empty.
        /// </summary>
        public void HandleListChangedToMultiSelectMode(int pageIndexA, ListItemIdentifier listItemId)
        {
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var listPageInfo = (ListPageInfo)pageInfoLists.A[pageIndexA];
            if (listItemId != null)
            {
                _RowAndPageFocusHandler.HandleListItemClicked(listPageInfo, listItemId, pageInfoLists);
            }
            FinishFocusCalculation();
        }


        /// <summary>
        /// Treated the same as a click on the item.
        /// </summary>
        public void HandleListQuickEditBoolChanged(int pageIndex, ListItemIdentifier listItemId)
        {
            HandleListItemClicked(pageIndex, listItemId);
        }

        /// <summary>
        /// Treated the same as a click on the item.
        /// </summary>
        public void HandleListQuickActionClicked(int pageIndex, ListItemIdentifier listItemId)
        {
            HandleListItemClicked(pageIndex, listItemId);
        }

        /// <summary>
        /// Moves the list row focus up or down. Nothing happens while the row handler is disabled.
        /// </summary>
        public void HandleListRowFocusMove(int pageIndex, bool up)
        {
            if (!_RowAndPageFocusHandler.IsEnabled)
            {
                return;
            }

            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var listPageInfo = (ListPageInfo)pageInfoLists.A[pageIndex];
            _RowAndPageFocusHandler.HandleListRowFocusMove(listPageInfo, up, pageInfoLists);
            FinishFocusCalculation();
        }
        /// <summary>
        /// The opened-item handler is always updated after a filter change; row focus only while
        /// the row handler is enabled.
        /// </summary>
        public void HandleListRowFilterChange(int pageIndex)
        {
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var listPageInfo = (ListPageInfo)pageInfoLists.A[pageIndex];

            _OpenListItemFocusHandler.HandleListRowFilterChange(listPageInfo, pageInfoLists);

            if (_RowAndPageFocusHandler.IsEnabled)
            {
                _RowAndPageFocusHandler.HandleListRowFilterChange(listPageInfo, pageInfoLists);
            }

            FinishFocusCalculation();
        }

        /// <summary>
        /// The list page comes from the caller instead of being looked up by index; only the page
        /// list is rebuilt here.
        /// </summary>
        public void HandleListLookupOpen(ListPageInfo listPageInfo, LookupSelectionInfo lookupSelectionInfo)
        {
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);

            _RowAndPageFocusHandler.HandleListLookupOpen(listPageInfo, lookupSelectionInfo, pageInfoLists);
            _BarcodeFocusHandler.HandleListLookupOpen(listPageInfo, pageInfoLists);

            FinishFocusCalculation();
        }

        /// <summary>
        /// The list page is taken from the first state recorded for the first processed page.
        /// </summary>
        public void HandleListLookupRefresh(IList<IList<PageInfo>> processedPageInfos, ListFocusInfo updatedFocusInfo)
        {
            StartFocusCalculation();

            var listPageInfo = (ListPageInfo)processedPageInfos[0][0];
            _RowAndPageFocusHandler.HandleListLookupRefresh(listPageInfo, updatedFocusInfo);

            FinishFocusCalculation();
        }

        /// <summary>
        /// The barcode handler runs first; its changed flag tells the row handler whether barcode
        /// focus actually moved to the new field.
        /// </summary>
        public void HandleListShowHideFilters(int pageIndex, Field oldBarcodeField, Field newBarcodeField)
        {
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var listPageInfo = (ListPageInfo)pageInfoLists.A[pageIndex];
            bool changed = _BarcodeFocusHandler.HandleListShowHideFilters(listPageInfo, oldBarcodeField, newBarcodeField, _SelectionHandler.FirstVisiblePageIndexA, _SelectionHandler.LastVisiblePageIndexA, pageInfoLists);
            _RowAndPageFocusHandler.HandleListShowHideFilters(listPageInfo, oldBarcodeField, newBarcodeField, changed, pageInfoLists);
            FinishFocusCalculation();
        }

        public int? GetListRowFocusedIndexA(int pageIndex)
        {
            return _RowAndPageFocusHandler.GetListRowFocusedIndexA(pageIndex);
        }

        public void GetCardRowFocusedInfoA(int pageIndexA, out string groupId, out string fieldName)
        {
            _RowAndPageFocusHandler.GetCardRowFocusedInfoA(pageIndexA, out groupId, out fieldName);
        }

        public ListItemIdentifier GetListOpenedRowListItemId(int pageIndex)
        {
            return _OpenListItemFocusHandler.GetOpenedRowListItemIdA(pageIndex);
        }

        /// <summary>
        /// Computes new row focus and opened item for each Modified list page without starting a
        /// calculation or notifying. Keys are positions in processedPageInfos.
        /// ProcessPageActionProcessingResult looks up a dictionary of this type by list Index, and
        /// by card Index minus one.
        /// </summary>
        public IDictionary<int, ListFocusInfo> RecalculateFocusesOnLists(IList<IList<PageInfo>> processedPageInfos, int? listItemOpenPageIndex, ListItemIdentifier listItemId)
        {
            var updatedFocusesByPageIndexA = new Dictionary<int, ListFocusInfo>();

            for (int i = 0; i < processedPageInfos.Count; i++)
            {
                PageInfo pageInfo = processedPageInfos[i].Last();

                if (pageInfo.ModificationType != PageModificationType.Modified)
                {
                    continue;
                }

                var listPageInfo = pageInfo as ListPageInfo;

                if (listPageInfo == null)
                {
                    continue;
                }

                var focusInfo = new ListFocusInfo(i);
                focusInfo.RowFocusListItemId = _RowAndPageFocusHandler.RecalculateFocusOnList(listPageInfo);

                CardPageInfo nextPageInfo = null;
                // The last page has no next page, so its nextPageInfo stays null.
                if (i + 1 < processedPageInfos.Count)
                {
                    var tempCardPageInfo = processedPageInfos[i + 1].Last() as CardPageInfo;
                    // A card page directly behind the list is passed along unless it is being
                    // closed.
                    if (tempCardPageInfo != null 
                        && tempCardPageInfo.ModificationType != PageModificationType.Closed
                        )
                    {
                        // next is card page
                        nextPageInfo = tempCardPageInfo;
                    }
                }
                
                ListItemIdentifier openedListItemId;
                bool isOpeningTriggeredByFocusMove;
                _OpenListItemFocusHandler.RecalculateFocus(listPageInfo, listItemOpenPageIndex, listItemId, nextPageInfo, out openedListItemId, out isOpeningTriggeredByFocusMove);
                focusInfo.OpenListItemFocusInfo = new ListOpenListItemFocusInfo(openedListItemId, isOpeningTriggeredByFocusMove);

                updatedFocusesByPageIndexA[i] = focusInfo;
            }

            return updatedFocusesByPageIndexA;
        }
        
        /// <summary>
        /// The barcode handler runs before the row handler.
        /// </summary>
        public void HandleCardItemClicked(int pageIndex, Field field)
        {
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var cardPageInfo = (CardPageInfo)pageInfoLists.A[pageIndex];
            _BarcodeFocusHandler.HandleCardItemClicked(cardPageInfo, field);
            _RowAndPageFocusHandler.HandleCardItemClicked(cardPageInfo, field, pageInfoLists);
            FinishFocusCalculation();
        }

        /// <summary>
        /// The barcode handler's result is returned after the row handler has followed and the
        /// notification has been sent.
        /// </summary>
        public BarcodeClickResult HandleCardBarcodeClicked(int pageIndex, Field field)
        {
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var cardPageInfo = (CardPageInfo)pageInfoLists.A[pageIndex];
            BarcodeClickResult result = _BarcodeFocusHandler.HandleCardBarcodeClicked(cardPageInfo, field);
            _RowAndPageFocusHandler.HandleCardBarcodeClicked(cardPageInfo, field, pageInfoLists);
            FinishFocusCalculation();
            return result;
        }

        public void HandleCardExtraActionClicked(int pageIndexA, Field field)
        {
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var cardPageInfo = (CardPageInfo)pageInfoLists.A[pageIndexA];
            _BarcodeFocusHandler.HandleCardExtraActionClicked(cardPageInfo, field);
            _RowAndPageFocusHandler.HandleCardExtraActionClicked(cardPageInfo, field, pageInfoLists);
            FinishFocusCalculation();
        }

        /// <summary>
        /// When a page opened, that page is selected; otherwise the click is handled like an extra
        /// action on the field.
        /// </summary>
        public void HandleCardLookupCardClicked(int pageIndexA, Field field, string openedPageTagName)
        {
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var cardPageInfo = (CardPageInfo)pageInfoLists.A[pageIndexA];
            if (!string.IsNullOrEmpty(openedPageTagName))
            {
                SelectPageByTagName(openedPageTagName, pageInfoLists);
            }
            else
            {
                _BarcodeFocusHandler.HandleCardExtraActionClicked(cardPageInfo, field);
                _RowAndPageFocusHandler.HandleCardExtraActionClicked(cardPageInfo, field, pageInfoLists);
            }
            FinishFocusCalculation();
        }

        /// <summary>
        /// When a page opened, that page is selected; otherwise barcode and row focus move to the
        /// flow field list on this card.
        /// </summary>
        public void HandleCardFlowFieldListClicked(int pageIndex, string openedPageTagName)
        {
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var cardPageInfo = (CardPageInfo)pageInfoLists.A[pageIndex];
            if (!string.IsNullOrEmpty(openedPageTagName))
            {
                SelectPageByTagName(openedPageTagName, pageInfoLists);
            }
            else
            {
                _BarcodeFocusHandler.HandleCardFlowFieldListClicked(cardPageInfo);
                _RowAndPageFocusHandler.HandleCardFlowFieldListClicked(cardPageInfo, pageInfoLists);
            }
            FinishFocusCalculation();
        }

        /// <summary>
        /// Finds the ListAndCardPageInfo with the given TagName. First throws
        /// InvalidOperationException when no page matches. Barcode focus, then row focus, then
        /// selection move to it.
        /// </summary>
        private void SelectPageByTagName(string tagName, PageInfoLists pageInfos)
        {
            PageInfo pageInfo = pageInfos.A.First(pi => pi is ListAndCardPageInfo && ((ListAndCardPageInfo)pi).TagName == tagName);
            _BarcodeFocusHandler.HandlePageSelected(pageInfo, pageInfos);
            _RowAndPageFocusHandler.HandlePageSelectedDirectly(pageInfo, pageInfos);
            _SelectionHandler.SelectPageA(pageInfo.Index, pageInfos);
        }

        /// <summary>
        /// The barcode handler does the work with an empty PageInfoLists; its result is returned
        /// after the notification.
        /// </summary>
        public BarcodeScannedByDeviceResultOnCard HandleCardBarcodeScannedByDevice(int pageIndex)
        {
            StartFocusCalculation();
            var pageInfoLists = new PageInfoLists();
            BarcodeScannedByDeviceResultOnCard result = _BarcodeFocusHandler.HandleCardBarcodeScanningByDevice(pageIndex, pageInfoLists);
            FinishFocusCalculation();
            return result;
        }

        

        public void HandleReportCardChanged(CardPageInfo cardPageInfo)
        {
            StartFocusCalculation();
            var pageInfoLists = new PageInfoLists();
            _BarcodeFocusHandler.HandleReportCardChanged(cardPageInfo, pageInfoLists);
            FinishFocusCalculation();
        }

        /// <summary>
        /// The barcode handler picks the field that takes focus after the same barcode is scanned
        /// again.
        /// </summary>
        public void HandleCardSameBarcodeScanned(CardPageInfo cardPageInfo)
        {
            HandleCardBarcodeFocus(cardPageInfo, _BarcodeFocusHandler.HandleCardSameBarcodeScanned);
        }

        /// <summary>
        /// getNextBarcodeFieldAction returns the field that now holds barcode focus, or null. Row
        /// focus follows only when a field came back, and the page list is built only in that case.
        /// </summary>
        private void HandleCardBarcodeFocus(CardPageInfo cardPageInfo, Func<CardPageInfo, Field> getNextBarcodeFieldAction)
        {
            StartFocusCalculation();
            Field fieldNameToBarcodeFocus = getNextBarcodeFieldAction.Invoke(cardPageInfo);
            if (fieldNameToBarcodeFocus != null)
            {
                var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
                _RowAndPageFocusHandler.HandleCardBarcodeFocusSet(cardPageInfo, fieldNameToBarcodeFocus, pageInfoLists);
            }
            FinishFocusCalculation();
        }

        /// <summary>
        /// The barcode handler picks the next barcode field when the user pushes to move on.
        /// </summary>
        public void HandleCardNextBarcodeFieldPushed(CardPageInfo cardPageInfo)
        {
            HandleCardBarcodeFocus(cardPageInfo, _BarcodeFocusHandler.HandleCardNextBarcodeFieldPushed);
        }

        /// <summary>
        /// Returns false, with no calculation, when the row handler is disabled, and true
        /// otherwise. When row focus lands on a single field, barcode focus follows it. When it
        /// lands on a group, barcode focus goes to the first field of the group that is in
        /// BarcodableFields; if there is none, barcode focus stays where it is.
        /// </summary>
        public bool HandleCardRowFocusMove(int pageIndex, bool up)
        {
            if (!_RowAndPageFocusHandler.IsEnabled)
            {
                return false;
            }
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var cardPageInfo = (CardPageInfo)pageInfoLists.A[pageIndex];

            CardItemGroupOrItemId groupOrCardItemId;
            _RowAndPageFocusHandler.HandleCardRowFocusMove(cardPageInfo, up, pageInfoLists, out groupOrCardItemId);
            if (groupOrCardItemId != null)
            {
                Field field = null;
                if (groupOrCardItemId.Field != null)
                {
                    field = groupOrCardItemId.Field;
                }
                else
                {
                    field = groupOrCardItemId.FieldsOfGroup.FirstOrDefault(f => cardPageInfo.BarcodableFields.Contains(f));
                }
                
                if (field != null)
                {
                    _BarcodeFocusHandler.HandleCardRowFocusMoved(cardPageInfo, field);
                }
            }
            
            FinishFocusCalculation();
            return true;
        }

        public void HandleCardGroupOpenedClosed(int pageIndex, string groupId)
        {
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var cardPageInfo = (CardPageInfo)pageInfoLists.A[pageIndex];
            _RowAndPageFocusHandler.HandleCardGroupOpenedClosed(cardPageInfo, groupId, pageInfoLists);
            FinishFocusCalculation();
        }

        /// <summary>
        /// Home is always the page at A index 0; the cast throws if that page is not a
        /// HomePageInfo.
        /// </summary>
        public void HandleHomeItemClicked(int groupIndex, int itemIndex)
        {
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var homePageInfo = (HomePageInfo)pageInfoLists.A[0];
            _RowAndPageFocusHandler.HandleHomeItemClicked(homePageInfo, groupIndex, itemIndex, pageInfoLists);
            FinishFocusCalculation();
        }

        public void HandleHomeFavoritesChanged()
        {
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var homePageInfo = (HomePageInfo)pageInfoLists.A[0];
            _RowAndPageFocusHandler.HandleHomeFavoritesChanged(homePageInfo, pageInfoLists);
            FinishFocusCalculation();
        }

        public void HandleHomeGroupOpenedClosed(int groupIndex)
        {
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var homePageInfo = (HomePageInfo)pageInfoLists.A[0];
            _RowAndPageFocusHandler.HandleHomeGroupOpenedClosed(homePageInfo, groupIndex, pageInfoLists);
            FinishFocusCalculation();
        }

        /// <summary>
        /// Moves row focus within the home page up or down; nothing happens while the row handler
        /// is disabled.
        /// </summary>
        public void HandleHomeRowFocusMove(bool up)
        {
            if (!_RowAndPageFocusHandler.IsEnabled)
            {
                return;
            }
            StartFocusCalculation();
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var homePageInfo = (HomePageInfo)pageInfoLists.A[0];
            _RowAndPageFocusHandler.HandleHomeRowFocusMove(homePageInfo, up, pageInfoLists);

            FinishFocusCalculation();
        }

        public int? GetHomeGroupRowFocusedIndex()
        {
            return _RowAndPageFocusHandler.GetHomeGroupFocusedIndex();
        }

        public int? GetHomeItemRowFocusedIndex()
        {
            return _RowAndPageFocusHandler.GetHomeItemFocusedIndex();
        }


        /// <summary>
        /// The page list is built before the dictionary is cleared. StartFocusCalculation does not
        /// touch the list, so the order has no effect on the result.
        /// </summary>
        public void HandleHomeGoOnlineOfflineFinished()
        {
            var pageInfoLists = PageInfoHandlerBase.CreateAndFillPageInfos(false, _GetPageInfos);
            var homePageInfo = (HomePageInfo)pageInfoLists.A[0];

            StartFocusCalculation();
            _RowAndPageFocusHandler.HandleHomeGoOnlineOfflineFinished(homePageInfo, pageInfoLists);
            FinishFocusCalculation();
        }

        /// <summary>
        /// Every event method calls this first, so a notification carries only the changes from
        /// that one event.
        /// </summary>
        private void StartFocusCalculation()
        {
            _FocusChangeInfos.Clear();
        }

        /// <summary>
        /// No callback is made when nothing changed.
        /// </summary>
        private void FinishFocusCalculation()
        {
            if (_FocusChangeInfos.Count > 0)
            {
                _OnFocusChanged(_FocusChangeInfos);
            }
        }

        /// <summary>
        /// Creates the entry for a page on first use, so several callbacks for one page in one
        /// event add to a single FocusChangeInfo.
        /// </summary>
        private FocusChangeInfo GetFocusChangeInfo(int index)
        {
            FocusChangeInfo f;
            if (!_FocusChangeInfos.TryGetValue(index, out f))
            {
                f = new FocusChangeInfo(index);
                _FocusChangeInfos[index] = f;
            }
            return f;
        }

        /// <summary>
        /// Appends a removal; several removals and sets for one page are kept in the order the
        /// handler reported them.
        /// </summary>
        private void OnRemoveBarcodeFocus(int index, string barcodeFieldName, BarcodeFocusSetType setType)
        {
            GetFocusChangeInfo(index).BarcodeFocusChangeInfos.Add(new BarcodeFocusChangeInfo(false)
            {
                FieldName = barcodeFieldName,
                SetType = setType
            });
        }

        /// <summary>
        /// Appends a set entry carrying the scroll request that GetCardFocusInfoA later checks.
        /// </summary>
        private void OnSetBarcodeFocus(int index, string barcodeFieldName, bool scroll, BarcodeFocusSetType setType)
        {
            GetFocusChangeInfo(index).BarcodeFocusChangeInfos.Add(new BarcodeFocusChangeInfo(true)
            {
                FieldName = barcodeFieldName,
                ScrollNeeded = scroll,
                SetType = setType
            });
        }

        /// <summary>
        /// PageFocusSet is overwritten, so the last row callback for a page decides it, while each
        /// row change itself is appended. The list item, card field, card group and home indices
        /// are copied from focusInfo.
        /// </summary>
        private void OnRemoveRowFocus(int index, bool? setPageFocus, RowFocusInfo focusInfo)
        {
            FocusChangeInfo changeInfo = GetFocusChangeInfo(index);
            changeInfo.PageFocusSet = setPageFocus;
            changeInfo.RowFocusChangeInfos.Add(new RowFocusChangeInfo(false)
            {
                ListItemId = focusInfo.ListItemId,
                CardItemFieldName = focusInfo.CardItemFieldName,
                CardGroupId = focusInfo.CardGroupId,
                HomeGroupIndex = focusInfo.HomeGroupIndex,
                HomeItemIndex = focusInfo.HomeItemIndex
            });
        }

        /// <summary>
        /// Same as OnRemoveRowFocus, but records that row focus was gained.
        /// </summary>
        private void OnSetRowFocus(int index, bool? setPageFocus, RowFocusInfo focusInfo)
        {
            FocusChangeInfo changeInfo = GetFocusChangeInfo(index);
            changeInfo.PageFocusSet = setPageFocus;
            changeInfo.RowFocusChangeInfos.Add(new RowFocusChangeInfo(true)
            {
                ListItemId = focusInfo.ListItemId,
                CardItemFieldName = focusInfo.CardItemFieldName,
                CardGroupId = focusInfo.CardGroupId,
                HomeGroupIndex = focusInfo.HomeGroupIndex,
                HomeItemIndex = focusInfo.HomeItemIndex
            });
        }

        /// <summary>
        /// A page keeps a single selection entry; for example a deselect followed by a select of
        /// the same page leaves only the select.
        /// </summary>
        private void OnDeselect(int index)
        {
            GetFocusChangeInfo(index).SelectionChangeInfo = new SelectionChangeInfo(false);
        }

        /// <summary>
        /// Replaces any earlier selection entry for the page and keeps the scroll request.
        /// </summary>
        private void OnSelect(int index, bool scroll)
        {
            GetFocusChangeInfo(index).SelectionChangeInfo = new SelectionChangeInfo(true) { ScrollNeeded = scroll };
        }

        /// <summary>
        /// Recorded against the list page, not the card that opened the item.
        /// </summary>
        private void OnRemoveListItemOpenedFocus(int listPageIndex, ListItemIdentifier listItemId)
        {
            GetFocusChangeInfo(listPageIndex).OpenedListItemChangeInfos.Add(new OpenedListItemChangeInfo(false) { ListItemId = listItemId});
        }

        private void OnSetListItemOpenedFocus(int listPageIndex, ListItemIdentifier listItemId)
        {
            GetFocusChangeInfo(listPageIndex).OpenedListItemChangeInfos.Add(new OpenedListItemChangeInfo(true) { ListItemId = listItemId });
        }

        /// <summary>
        /// Joins the ToString text of the selection, row-and-page and barcode handlers, separated
        /// by spaces.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} {2}", _SelectionHandler, _RowAndPageFocusHandler, _BarcodeFocusHandler);
        }

        /// <summary>
        /// Releases the page getter and calls Destroy on the barcode, row-and-page and selection
        /// handlers; the object should not be used afterwards.
        /// </summary>
        public void Destroy()
        {
            _GetPageInfos = null;
            _BarcodeFocusHandler.Destroy();
            _RowAndPageFocusHandler.Destroy();
            _SelectionHandler.Destroy();
        }
    }
}
