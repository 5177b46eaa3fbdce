/*
 * Closes the stack of opened pages from a given index up to the top, running each card's on-close
 * logic before its page is removed. Close starts at the topmost page and works down to the target,
 * one page per recursive step. IsOnCloseFunctionCallNeeded decides which on-close calls a card
 * needs, ExecuteOnCloseFunction runs them and merges any JavaScript modification results into one
 * ModificationResult, and CloseCurrentAndNext removes the page and moves down. Indices of cards
 * sitting on a list are collected before closing and checked afterwards, to reset barcode
 * filtering on the list and copy quick-action values into the matching list item. CloseFast skips
 * all on-close logic and succeeds only when no page needs any.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.List;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.WebService.Exceptions;

namespace AldeLin.ListAndCard.ActionProcessing
{
    class PageActionClose : PageActionBase
    {
        public PageActionClose(PageActionParams actionParams) : base(actionParams)
        {
        }
            
        public PageActionClose(IList<PageControllerBase> controllers, IProgressView progressView) : base(controllers, progressView) 
        {
        }

        /// <summary>
        /// Kinds of on-close work a card may need. IsOnCloseFunctionCallNeeded adds the online
        /// entry (CallOnline or CreateOnlineCallChangeLog) before CallJavaScript, and
        /// ExecuteOnCloseFunction runs them in that order.
        /// </summary>
        enum CloseCallType
        {
            CallOnline,
            CreateOnlineCallChangeLog,
            CallJavaScript
        }

        /// <summary>
        /// Closes everything from index upward with a single PageInfosManager.Close call, but only
        /// if no page in that range needs an on-close call (checked with byDelete and
        /// isOpenedByListItem both false). Otherwise nothing is closed and false is returned.
        /// </summary>
        public bool CloseFast(int index)
        {
            var closeAll = true;
            for(var i = index; i < PageInfosManager.GetOpenedCount(); i++)
                if (IsOnCloseFunctionCallNeeded(PageInfosManager.GetOpened(i), false, false).Count > 0)
                {
                    closeAll = false;
                    break;
                }
            if (closeAll)
            {
                Trace.LogInfo("PageActionClose::CloseFast: close pages");
                PageInfosManager.Close(index);
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool Close(int index, bool byDelete)
        {
            return Close(index, byDelete, false, out _);
        }

        /// <summary>
        /// State shared by every recursive step of one Close call: the target index, the delete and
        /// list-item flags, and ErrorMessage, which gathers on-close failures in list-item mode
        /// until the target page is reached.
        /// </summary>
        class CloseParams
        {
            public int Index { get; private set; }
            public bool ByDelete { get; private set; }
            public bool IsOpenedByListItem { get; private set; }
            public string ErrorMessage { get; set; }

            public CloseParams(int index, bool byDelete, bool isOpenedByListItem)
            {
                Index = index;
                ByDelete = byDelete;
                IsOpenedByListItem = isOpenedByListItem;
            }
        }

        public void CloseOpenedByListItem(int index)
        {
            Close(index, false, true, out _);
        }

        public bool Close(int index, bool byDelete, out ModificationResult modRes)
        {
            return Close(index, byDelete, false, out modRes);
        }

        /// <summary>
        /// Returns true when all pages from index up are closed. Returns false when the user
        /// declined to go on after an on-close failure; in that case the pages above the failing
        /// one are already closed. modRes receives the merged result of the JavaScript on-close
        /// handlers, or stays null if none returned one.
        /// </summary>
        public bool Close(int index, bool byDelete, bool isOpenedByListItem, out ModificationResult modRes)
        {
            modRes = null;
            // An index past the last opened page leaves nothing to close, which counts as success.
            if (PageInfosManager.GetOpenedCount() - 1 < index)
            {
                return true;
            }
            var closeParams = new CloseParams(index, byDelete, isOpenedByListItem);

            // This must be collected before closing, because the later steps need to know which
            // card pages sat directly on a list while those pages were still open.
            var openedCardPageIndices = CollectFromListOpenedCardPageIndices(index);

            // Starts at the topmost page so that pages close from the top down to index.
            var result = CloseOrExecuteOnClose(PageInfosManager.GetOpenedCount() - 1, ref modRes, closeParams);

            RefreshListWithOriFilterIfByBarcodeOpenedCardClosed(openedCardPageIndices);

            CopyClosedCardModifiedValuesToListItem(openedCardPageIndices);

            return result;
        }

        /// <summary>
        /// Handles one page, then recurses downward through CloseCurrentAndNext. A page with no
        /// pending on-close work is closed directly; otherwise its calls run first. On Portal, a
        /// failure becomes part of one shared error message box and closing continues. In list-item
        /// mode, messages are gathered and thrown as one exception at the target page. Elsewhere
        /// the user is asked whether to close anyway, and a no answer returns false, leaving this
        /// page and those below open.
        /// </summary>
        private bool CloseOrExecuteOnClose(int currentIndex, ref ModificationResult modRes, CloseParams parameters)
        {
            Trace.LogInfo("PageActionClose::CloseOrExecuteOnClose: called " + currentIndex);

            var pageInfo = PageInfosManager.GetOpened(currentIndex);
            if (IsOnCloseFunctionCallNeeded(pageInfo, parameters.ByDelete && currentIndex == parameters.Index, parameters.IsOpenedByListItem).Count == 0)
            {
                // In list-item mode, errors gathered from higher pages are raised here when the
                // target page itself needs no call, so they are still reported.
                if (parameters.IsOpenedByListItem && currentIndex == parameters.Index && !string.IsNullOrEmpty(parameters.ErrorMessage))
                {
                    ThrowExIfOpenedByListItem(parameters.ErrorMessage);
                }

                return CloseCurrentAndNext(currentIndex, ref modRes, parameters);
            }

			// The cast holds because IsOnCloseFunctionCallNeeded returns an empty list for
			// anything that is not a CardPageInfo.
			CardPageInfo cardPageInfo = (CardPageInfo)pageInfo;
            try
            {
				modRes = ExecuteOnCloseFunction(currentIndex, modRes, parameters);
                // Marking the card keeps its on-close logic from running a second time if a lower
                // page fails and Close is called again.
                cardPageInfo.IsOnCloseFunctionCalled = true;
			}
            catch (Exception ex)
            {
                Trace.LogError(ex);

                bool error =false;
				if (MNPlatform.Inst.PlatformType == MNPlatformType.Portal)
				{
					// Failures from several cards are gathered into the first on-close message box
					// already in Result, instead of adding one box per card.
					var alreadyDisplayedError = Result.MessagesBoxes.FirstOrDefault(mb => mb.FromOnClose);
					if (alreadyDisplayedError == null)
					{
						Result.Items.Add(new MessageBoxResultItem(cardPageInfo,
								Strings.ERROR_TITLE, ex.Message, true));
					}
					else
					{
						alreadyDisplayedError.appendText(cardPageInfo, ex.Message);
					}

					error = true;
				}
				else if (parameters.IsOpenedByListItem)
            	{
					// Messages are joined with a newline. Example: with target 2, failures on
					// pages 4 and then 3 leave ErrorMessage as msg4, then msg4\nmsg3.
					if (parameters.ErrorMessage == null)
					{
						parameters.ErrorMessage = ex.Message;
					}
					else
						parameters.ErrorMessage = parameters.ErrorMessage + "\n" + ex.Message;

					if (currentIndex == parameters.Index)
					{
						ThrowExIfOpenedByListItem(parameters.ErrorMessage);
					}
					error = true;
            	}
                else if (InitParams.ProgressView.ShowYesNoQuestion(Strings.ERROR_TITLE,
                    string.Format(Strings.ERROR_ON_CLOSE_FUNCTION, cardPageInfo.Title ?? CardTitleHelper.GetTitle(cardPageInfo.Card, true), ex.Message)))
                {
					error = true;
                }
                
				// Each of the three branches that sets error lets closing go on past the failed
				// card. The remaining case, a declined question, falls through to return false.
				if (error)
				{
					//give up OnClose call
					cardPageInfo.IsOnCloseFunctionCalled = true;
					return CloseCurrentAndNext(currentIndex, ref modRes, parameters);
				}

                // Stops here: this page and all pages below stay open, while pages above that were
                // already closed stay closed.
                return false;
            }
            return CloseCurrentAndNext(currentIndex, ref modRes, parameters);
        }

        /// <summary>
        /// Always throws; the gathered message is wrapped in the list-item error text.
        /// </summary>
        private static void ThrowExIfOpenedByListItem(string errorMessage)
        {
            throw new Exception(string.Format(Strings.ERROR_ON_CLOSE_FUNCTION_BY_LIST_ITEM, errorMessage));
        }

        /// <summary>
        /// Closes currentIndex, then recurses to the page below until the target index itself is
        /// closed, so the recursion depth equals the number of pages being closed.
        /// </summary>
        private bool CloseCurrentAndNext(int currentIndex, ref ModificationResult modRes, CloseParams parameters)
        {
            PageInfosManager.Close(currentIndex);
			if (parameters.Index < currentIndex)
            {
                return CloseOrExecuteOnClose(currentIndex - 1, ref modRes, parameters);
            }
            else
            {
                GC.Collect(); //this might be high CPU intensive, so call it only once
                return true;
            }
        }

        /// <summary>
        /// Runs each pending call for the card at currentIndex and returns the ModificationResult
        /// to carry forward. The call list is recomputed with the same arguments
        /// CloseOrExecuteOnClose used. A CardNotFoundException is swallowed, and the remaining
        /// calls still run, only when the page has SkipOnCloseIfDeleted set. Any other exception
        /// propagates to CloseOrExecuteOnClose.
        /// </summary>
        private ModificationResult ExecuteOnCloseFunction(int currentIndex, ModificationResult modRes, CloseParams parameters)
        {
            var cardPageInfo = InitParams.PageInfosManager.GetOpenedCard(currentIndex);
            InitParams.ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            var calls = IsOnCloseFunctionCallNeeded(cardPageInfo, parameters.ByDelete && currentIndex == parameters.Index, parameters.IsOpenedByListItem);

            ModificationResult currentModRes = modRes;
            foreach (var call in calls)
            {
                try
                {
                    switch (call)
                    {
                        case CloseCallType.CallJavaScript:
                            currentModRes = new OfflineLogicExecutor(InitParams.ProgressView).HandleOnClose(cardPageInfo.Card, GetParentCards(cardPageInfo.Index, cardPageInfo.HierarchyItem), cardPageInfo.HierarchyItem);
                            // With no earlier result, the new JavaScript result is returned as it
                            // is. Otherwise its entries are merged into the earlier result, which
                            // is then returned, so a single ModificationResult builds up across
                            // all closed cards.
                            if (modRes != null)
                            {
                                var entries = new List<ModificationResultEntry>();
                                if (currentModRes.Current != null)
                                    entries.Add(currentModRes.Current);
                                entries.AddRange(currentModRes.Others);

                                foreach (var newModEntry in entries)
                                {
                                    // Entries match on page name plus OfflineCardId, where two
                                    // null ids count as equal. Example: an existing entry for page
                                    // Orders with id 5 and a new Orders entry with id 5 merge,
                                    // with the new card replacing the old one and the new types
                                    // added to the old entry's types. A new Orders entry with a
                                    // null id is added as a separate entry.
                                    var mre = modRes.Others.FirstOrDefault(entry => entry.Card.Page.Name == newModEntry.Card.Page.Name &&
                                                                                (entry.Card.OfflineCardId == null && newModEntry.Card.OfflineCardId == null ||
                                                                                    entry.Card.OfflineCardId != null && newModEntry.Card.OfflineCardId != null && entry.Card.OfflineCardId.Value == newModEntry.Card.OfflineCardId.Value));

                                    if (mre == null)
                                        modRes.Others.Add(newModEntry);
                                    else
                                    {
                                        mre.Card = newModEntry.Card;
                                        foreach (var modType in newModEntry.Types)
                                            mre.Types.Add(modType);
                                    }
                                }

                                currentModRes = modRes;
                            }
                            break;
						case CloseCallType.CreateOnlineCallChangeLog :
							// Records the online on-close call through the offline executor
							// instead of calling the server; its return value is not used.
							new OfflineLogicExecutor (InitParams.ProgressView).CallOnCloseFunction (cardPageInfo.Card, GetParentCards (cardPageInfo.Index, cardPageInfo.HierarchyItem), cardPageInfo.HierarchyItem);
							break;
                        case CloseCallType.CallOnline:
                            // The settings id is specific to closing a card of this page.
                            CheckOnlineCall(DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallCloseCard, cardPageInfo.Page));
                            var result = new FunctionExecuter().ExecuteOnClose(cardPageInfo.Page, cardPageInfo.Card.Key, cardPageInfo.Card.GetFilters());
                            // A non-empty return value from the server is handed to field control
                            // for this same page index.
                            if (!string.IsNullOrEmpty(result.ReturnValue))
                                new PageActionFieldControl(InitParams).Execute(currentIndex, result.ReturnValue);
                            break;
                    }
                }
                catch (CardNotFoundException ex)
                {
                    Trace.LogError(ex);
                    if (!cardPageInfo.Page.SkipOnCloseIfDeleted)
                        throw;
                    
					Trace.LogInfo("CardNotFoundException not displayed because SkipOnCloseIfDeleted set");
                }
            }

            return currentModRes;
        }

        /// <summary>
        /// Despite its name, returns the list of calls to make, which is empty when none is needed.
        /// Nothing is called for non-card pages, newly added cards (unless opened by a list item),
        /// sync-failed cards, invisible cards, the card being deleted, cards whose on-close already
        /// ran, and cards still in delayed creation. Example: an offline page with both an
        /// OnCloseFunctionName and a JavaScript on-close, outside connected offline mode, on a
        /// JavaScript-capable platform, yields CreateOnlineCallChangeLog then CallJavaScript. The
        /// same page when not offline yields only CallOnline.
        /// </summary>
        private IList<CloseCallType> IsOnCloseFunctionCallNeeded(PageInfo pageInfo, bool byDelete, 
            bool isOpenedByListItem)
        {
            var res = new List<CloseCallType>();
            var cardPageInfo = pageInfo as CardPageInfo;
            if (cardPageInfo == null)
                return res;

            if (cardPageInfo.ModificationType == PageModificationType.Added && !isOpenedByListItem
                || cardPageInfo.Type == CardControllerType.SyncFailed || cardPageInfo.Type == CardControllerType.SyncFailedParent || !cardPageInfo.IsVisible
                || (byDelete || cardPageInfo.IsOnCloseFunctionCalled || cardPageInfo.Card.IsInDelayedCreationPhase()))
                return res;

            var onlineCallNeeded = !string.IsNullOrEmpty(cardPageInfo.Page.OnCloseFunctionName);
            var jsCallNeeded = cardPageInfo.Page.JSOnCloseDefined
                               && MNPlatform.Inst.PlatformBehavior.IsJSSupported;

            if (onlineCallNeeded)
            {
                // Pages that are not offline, or any page when started in connected offline mode,
                // call the server directly. Offline pages otherwise only log the call.
                if (!cardPageInfo.Page.IsOffline || IsStartedInConnectedOfflineMode)
                {
                    res.Add(CloseCallType.CallOnline);
                }
                else if (cardPageInfo.Page.IsOffline)
                {
                    res.Add(CloseCallType.CreateOnlineCallChangeLog);
                }
            }
            // JavaScript on-close runs only for offline pages or in connected offline mode, and
            // only if the platform supports JavaScript.
            if (jsCallNeeded)
            {
                if (cardPageInfo.Page.IsOffline || IsStartedInConnectedOfflineMode )
                {
                    res.Add(CloseCallType.CallJavaScript);
                }
            }

            return res;
        }

        /// <summary>
        /// Returns each index i from max(index, 2) upward whose first page info is a card not
        /// marked Closed, where level i-1 holds exactly one page info and that info is a list.
        /// Starting at 2 means a card at index 1 is never collected. Example: levels list(0),
        /// list(1), card(2), card(3) yield [2], because level 3 sits on a card, not a list.
        /// </summary>
        private List<int> CollectFromListOpenedCardPageIndices(int index)
        {
            var openedCardPageIndices = new List<int>();
            for (var i = Math.Max(index, 2); i < PageInfosManager.GetOpenedCount(); i++)
            {
                var prevPageInfo = PageInfosManager.AllPageInfos[i].First();
                var beforePrevPageInfo = PageInfosManager.AllPageInfos[i - 1].First();
                if (prevPageInfo.ModificationType != PageModificationType.Closed &&
                    prevPageInfo is CardPageInfo && PageInfosManager.AllPageInfos[i - 1].Count == 1 && beforePrevPageInfo is ListPageInfo)
                {
                    openedCardPageIndices.Add(i);
                }
            }

            return openedCardPageIndices;
        }

        /// <summary>
        /// Reads page infos after closing. For the first collected card now marked Closed, it
        /// resets the list below to its pre-barcode state. It skips the reset when that list is
        /// itself closed, has no BeforeBarcodingInfo, shows more than one item, or is the target of
        /// a running FilterByBarcode refresh. Only that first closed card is considered, since
        /// every branch returns.
        /// </summary>
        private void RefreshListWithOriFilterIfByBarcodeOpenedCardClosed(List<int> openedCardPageIndices)
        {
            foreach (var i in openedCardPageIndices)
            {
                var prevPageInfo = PageInfosManager.AllPageInfos[i].First();
                var beforePrevPageInfo = PageInfosManager.AllPageInfos[i - 1].First() as ListPageInfo;
                if (prevPageInfo.ModificationType == PageModificationType.Closed)
                {
                    if (beforePrevPageInfo.ModificationType == PageModificationType.Closed)
                        return;

                    // A null ListItems passes this check, so only a list with two or more items
                    // keeps its barcode filter.
                    if (beforePrevPageInfo.BeforeBarcodingInfo == null || beforePrevPageInfo.ListItems != null && beforePrevPageInfo.ListItems.Count > 1)
                        return;

                    // Skips the reset when the running action is the barcode filtering of this
                    // same list, which the reset would otherwise undo.
                    if (TypeInfo.Type == PageActionType.RefreshList && TypeInfo.PageInfo.Index == i - 1 && TypeInfo.Parameter is PageActionTypeInfoParamListRefresh)
                    {
                        var typeInfoParam = (PageActionTypeInfoParamListRefresh) TypeInfo.Parameter;
                        if (typeInfoParam.Type == ListRefreshType.FilterByBarcode)
                            return;
                    }
                    ResetBeforeBarcodingInfo(beforePrevPageInfo);
                    return;
                }
            }
        }

        /// <summary>
        /// For the first collected card now marked Closed, copies its modified quick-action field
        /// values onto the list item with the same offline id and keys. It then refreshes that
        /// item's texts and marks both the list and the item as modified. Nothing changes when the
        /// list is closed or empty, no item matches, or no quick-action field was modified.
        /// </summary>
        private void CopyClosedCardModifiedValuesToListItem(List<int> openedCardPageIndices)
        {
            foreach (var i in openedCardPageIndices)
            {
                var cardPageInfo = (CardPageInfo)PageInfosManager.AllPageInfos[i].First();
                var listPageInfo = (ListPageInfo)PageInfosManager.AllPageInfos[i - 1].First();

                if (cardPageInfo.ModificationType == PageModificationType.Closed)
                {
                    if (listPageInfo.ModificationType == PageModificationType.Closed)
                        return;

                    if (listPageInfo.ListItems == null || listPageInfo.ListItems.Count == 0)
                        return;

                    var listItemIdentifier = new ListItemIdentifier(cardPageInfo.Card.OfflineCardId, cardPageInfo.Card.GetKeys(), 0);
                    var itemManager = new ListItemsManager(null, listPageInfo.ListItems, false);
                    var listItem = itemManager.FindListItemByIdentifier(listItemIdentifier);
                    if (listItem == null)
                        return;

                    var modifiedValues = new Dictionary<string, Card.FieldValues.IFieldValue>();
                    foreach (var value in cardPageInfo.Card.Items.Where(item => item.IsModified && item.Field.IsQuickAction))
                    {
                        // Each value is passed through Clone before it is stored; if a field name
                        // repeats, the last value wins.
                        modifiedValues[value.Field.Name] = value.ValueModified.Clone();
                    }

                    if (modifiedValues.Count == 0)
                        return;

                    listItem.ReplaceModifiedValues(modifiedValues);
                    listItem.RefreshTexts(listPageInfo.Page.TextFormats);
                    listPageInfo.SetModificationTypeToModified();
                    listPageInfo.SetItemModifiedDirectly(listItemIdentifier);

                    return;
                }
            }
        }
    }
}
