/*
 * Reloads opened card and list pages from local storage or the server and marks their page infos
 * as modified. Every card refresh goes through GetRefreshedCard, which builds a CardDownloadParam
 * from the card's own page, offline id, list page and filters. List refreshes build a
 * ListDownloadParam from the page's real filter copies and its hierarchy item. The "Simple"
 * methods only download and store. RefreshCard and RefreshList first run CheckOnlineCall and then
 * the optional pre-refresh callback before downloading. RefreshList and ReloadCard also record one
 * of the parameter objects declared below in TypeInfo, together with the affected page info.
 */
using System;
using System.Collections.Generic;
using AldeLin.ViewModelController;
using AldeLin.List;
using AldeLin.Card;
using AldeLin.Offline;
using AldeLin.WebService.Exceptions;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.Resources.Strings;
using AldeLin.Synchronization;

namespace AldeLin.ListAndCard.ActionProcessing
{
    class PageActionRefresh : PageActionUpdateBase
    {
        /// <summary>
        /// Backs the ForceNotStartedInConnectedOfflineMode override. Only the three-argument
        /// constructor sets it; the other constructors leave it false.
        /// </summary>
        private bool _ForceNotStartedInConnectedOfflineMode;

        public override bool ForceNotStartedInConnectedOfflineMode
        {
            get
            {
                return _ForceNotStartedInConnectedOfflineMode;
            }
        }

        public PageActionRefresh(PageActionParams actionParams)
            : base(actionParams)
        {

        }

        /// <summary>
        /// Delegates with forceNotStartedInConnectedOfflineMode set to false.
        /// </summary>
        public PageActionRefresh(IList<PageControllerBase> controllers, IProgressView progressView)
            : this(controllers, progressView, false)
        {
        }

        public PageActionRefresh(IList<PageControllerBase> controllers, IProgressView progressView, bool forceNotStartedInConnectedOfflineMode)
            : base(controllers, progressView)
        {
            _ForceNotStartedInConnectedOfflineMode = forceNotStartedInConnectedOfflineMode;
        }

        public void RefreshCardSimple(int cardPageIndex)
        {
            CardPageInfo cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            RefreshCardSimple(cardPageInfo);
        }

        public void RefreshCardSimple(CardPageInfo cardPageInfo)
        {
            RefreshCardSimple(cardPageInfo, false);
        }

        /// <summary>
        /// Passing forceOffline true makes IsConnectedOffline false in the download parameters,
        /// whatever mode the session started in. The card object is replaced, and its tag name is
        /// recomputed from the refreshed card rather than kept from the old one.
        /// </summary>
        public void RefreshCardSimple(CardPageInfo cardPageInfo, bool forceOffline)
        {
            Card.Card refreshedCard = GetRefreshedCard(cardPageInfo, forceOffline);

            cardPageInfo.SetCard(refreshedCard, TagNameHelper.GetCardTagNameByCard(refreshedCard));

            cardPageInfo.SetModificationTypeToModified();
        }

        public void RefreshCard(int cardPageIndex, bool initial)
        {
            RefreshCard(cardPageIndex, null, initial);
        }

        public void RefreshCard(int cardPageIndex, Action<IProgressView> actionBeforeRefresh, bool initial)
        {
            RefreshCard(cardPageIndex, actionBeforeRefresh, initial, true);
        }

        /// <summary>
        /// The order matters. A card in delayed creation returns before any online check. The
        /// online-call check and the callback run before the download. The page is marked modified
        /// inside HandleRefreshedCurrentCard, and field control runs only after that.
        /// isRefreshSavingToChangeLogNeeded is true when callers use the shorter overloads.
        /// </summary>
        public void RefreshCard(int cardPageIndex, Action<IProgressView> actionBeforeRefresh, bool initial, bool isRefreshSavingToChangeLogNeeded)
        {
            CardPageInfo currentCardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            if (currentCardPageInfo.Card.IsInDelayedCreationPhase())
            {
                //refresh not needed - will be done after card creation is finished
                return;
            }

            // The settings id combines the refresh-card id with the card's page, so a remembered
            // answer is tied to that page.
            CheckOnlineCall(currentCardPageInfo.Card.Page, DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallRefreshCard, currentCardPageInfo.Card.Page));

            if (actionBeforeRefresh != null)
                actionBeforeRefresh(ProgressView);

            Card.Card refreshedCard;
            try
            {
                refreshedCard = GetRefreshedCard(currentCardPageInfo);
            }
            catch (CardNotFoundException ex)
            {
                // Only a not-found error for this very card closes its page. A not-found error
                // that refers to another card is rethrown unchanged.
                if (ex.DoesBelongToCard(currentCardPageInfo.Card))
                {
                    // The page is closed before throwing, so the card that no longer exists does
                    // not stay open. The caller then receives a plain Exception carrying the
                    // localized message.
                    new PageActionClose(InitParams).Close(cardPageIndex, true);
                    throw new Exception(Strings.ERROR_NO_CARD_IN_GETCARD);
                }
                else
                    throw;
            }

            HandleRefreshedCurrentCard(currentCardPageInfo, refreshedCard);

            if (initial)
                new PageActionFieldControl(InitParams).Execute(isRefreshSavingToChangeLogNeeded);
        }

        public Card.Card GetRefreshedCard(CardPageInfo cardPageInfo)
        {
            return GetRefreshedCard(cardPageInfo, false);
        }

        /// <summary>
        /// IsConnectedOffline is true only when the action started in connected offline mode and
        /// forceOffline is false. NotDeletedOnly is always set, and the method returns the
        /// Current.Card of the download result.
        /// </summary>
        public Card.Card GetRefreshedCard(CardPageInfo cardPageInfo, bool forceOffline)
        {
            return new CardDownloader().LoadOrDownload(new CardDownloadParam(cardPageInfo.Card.Page)
            {
                ProgressView = ProgressView,
                CardId = cardPageInfo.Card.OfflineCardId,
                ListPage = cardPageInfo.Card.ListPage,
                Filters = cardPageInfo.Card.GetFilters(),
                DownloadCacheableImages = true,
                IsConnectedOffline = IsStartedInConnectedOfflineMode && !forceOffline,
                NotDeletedOnly = true
            }).Current.Card;
        }

        /// <summary>
        /// Makes no download. It marks the card modified and stores a reload parameter carrying the
        /// toolbar flag, so the reload is described through TypeInfo. It can also update the card's
        /// row in the list page opened just before it.
        /// </summary>
        public void ReloadCard(int cardPageIndex, bool isToolbarResetNeeded, bool listItemRefreshNeeded)
        {
            CardPageInfo cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            cardPageInfo.SetModificationTypeToModified();

            TypeInfo.Parameter = new PageActionTypeInfoParamCardReload(isToolbarResetNeeded);
            TypeInfo.PageInfo = cardPageInfo;

            if (listItemRefreshNeeded)
            {
                // Assumes the parent list sits at cardPageIndex - 1. If that page is not a
                // ListPageInfo, the "as" cast yields null and the list update is skipped. For
                // example, card index 3 checks page 2.
                ListPageInfo listPageInfo = PageInfosManager.GetOpened(cardPageIndex - 1) as ListPageInfo;
                if (listPageInfo != null)
                {
                    ListItemIdentifier itemIdentifier;
                    // ModifyItem returns true and outputs the item identifier only when a matching
                    // row was changed. Only then is the list marked modified and that row flagged
                    // as modified directly.
                    if (new ListItemsManager(listPageInfo, false).ModifyItem(cardPageInfo.Card, null, out itemIdentifier))
                    {
                        listPageInfo.SetModificationTypeToModified();
                        listPageInfo.SetItemModifiedDirectly(itemIdentifier);
                    }
                }
            }
        }

        /// <summary>
        /// Only flags the card as modified, with no download or reload parameter.
        /// </summary>
        public void RefreshCardWithoutDownload(int cardPageIndex)
        {
            PageInfosManager.GetOpenedCard(cardPageIndex).SetModificationTypeToModified();
        }

        public void RefreshListSimple(int listPageIndex)
        {
            ListPageInfo listPageInfo = PageInfosManager.GetOpenedList(listPageIndex);
            RefreshListSimple(listPageInfo);
        }

        public void RefreshListSimple(ListPageInfo listPageInfo)
        {
            RefreshListSimple(listPageInfo, false);
        }

        /// <summary>
        /// Exceptions are not handled here. On failure the list is emptied before rethrowing, so
        /// the old rows do not stay visible. The finally block marks the page modified on both
        /// paths.
        /// </summary>
        public void RefreshListSimple(ListPageInfo listPageInfo, bool forceOffline)
        {
            try
            {
                IList<ListItem> result = new ListDownloader().LoadOrDownload(new ListDownloadParam(listPageInfo.Page)
                {
                    ProgressView = ProgressView,
                    PredefinedFilters = listPageInfo.Filter.RealPredefinedCopies,
                    ConfiguredFilters = listPageInfo.Filter.RealConfiguredCopies,
                    ParentCardHierarchyItem = listPageInfo.HierarchyItem,
                    IsConnectedOffline = IsStartedInConnectedOfflineMode && !forceOffline
                });

                // Unread tracking runs before SetListItems, so it still sees the old items
                // alongside the new result.
                HandleListUnreadStateTracking(listPageInfo, result);

                listPageInfo.SetListItems(result);
            }
            catch (Exception)
            {
                listPageInfo.SetListItems(new List<ListItem>());
                throw;
            }
            finally
            {
                listPageInfo.SetModificationTypeToModified(true);
            }
        }

        /// <summary>
        /// TypeInfo is set before the try block, so it is recorded even when the download fails.
        /// Unlike RefreshListSimple, this method swallows exceptions. An
        /// OnlineCallCanceledException returns with the list untouched. Any other error is shown
        /// through ProgressView, and the list is replaced by a single EmptyListItem.
        /// </summary>
        public void RefreshList(int listPageIndex, Action<IProgressView> actionBeforeRefresh, bool forceDownload,
            LookupSelectionInfo lookupSelectionInfo, object owner, PageActionTypeInfoParamListRefresh parameters, CardOpenByListItemParam cardOpenParam)
        {
            ListPageInfo listPageInfo = PageInfosManager.GetOpenedList(listPageIndex);

            TypeInfo.Parameter = parameters;
            TypeInfo.PageInfo = listPageInfo;

            IList<ListItem> list;

            try
            {
                CheckOnlineCall(listPageInfo.Page, DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallRefreshList, listPageInfo.Page), ProgressView, owner);

                if (actionBeforeRefresh != null)
                    actionBeforeRefresh(ProgressView);

                ProgressView.ProgressMessage = Strings.SEARCH_PROGRESS;

                // Here IsConnectedOffline comes from the current connection state instead of the
                // start mode. OnlineOnly is set for lookup lists whose page has no temporary
                // offline key.
                list = new ListDownloader().LoadOrDownload(new ListDownloadParam(listPageInfo.Page)
                {
                    ProgressView = ProgressView,
                    PredefinedFilters = listPageInfo.Filter.RealPredefinedCopies,
                    ConfiguredFilters = listPageInfo.Filter.RealConfiguredCopies,
                    ParentCardHierarchyItem = listPageInfo.HierarchyItem,
                    ForceDownload = forceDownload,
                    OnlineOnly = !listPageInfo.Page.HasTemporaryOfflineKey && listPageInfo.IsLookup,
                    IsConnectedOffline = ConnectionStateManager.Inst.IsConnectedOffline
                });

                if (listPageInfo.IsLookup)
                {
                    // For lookup lists an empty entry may be added according to the relation and
                    // filter. The row to select is then derived from the earlier selection and the
                    // original items against this new list.
                    list = PageActionOpen.AddEmptyListItemIfNeeded(list, lookupSelectionInfo.Relation, listPageInfo.Filter);

                    bool allSelected;
                    int? indexToBeSelected = PageActionOpen.CalculateSelectedListItemIndex(list, lookupSelectionInfo, listPageInfo.SelectionInfo.SelectedListItemInfos, listPageInfo.OriginalListItems, out allSelected);

                    listPageInfo.SetListItems(list);

                    if (indexToBeSelected != null)
                    {
                        // The selection is replaced by a fresh dictionary that holds only the
                        // computed index, marked NotExecuted. When no index results, the previous
                        // selection stays as it was.
                        listPageInfo.SelectionInfo.SelectedListItemInfos = new Dictionary<int, QuickActionResult>();
                        listPageInfo.SelectionInfo.SelectedListItemInfos[indexToBeSelected.Value] = QuickActionResult.NotExecuted;
                    }
                }
                else
                {
                    HandleListUnreadStateTracking(listPageInfo, list);
                    listPageInfo.SetListItems(list);

                    // For a barcode filter, the pre-barcode state is stored. When exactly one row
                    // matches, its card is opened at once. With 0 or 2+ rows, the list is just
                    // shown.
                    if (parameters.Type == ListRefreshType.FilterByBarcode)
                    {
                        listPageInfo.SetBeforeBarcodingInfo(parameters.BeforeBarcodingInfo);

                        if (listPageInfo.ListItems != null && listPageInfo.ListItems.Count == 1)
                            new PageActionOpen(InitParams).OpenCardByListItem(listPageInfo.ListItems[0], cardOpenParam, true);
                    }
                }

                listPageInfo.SetModificationTypeToModified(true);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);

                // A cancelled online call only gets logged. It returns before the error display
                // and before the list is reset or marked modified.
                if (ex is OnlineCallCanceledException)
                    return;

                ProgressView.ShowError(ex, owner);
                listPageInfo.SetListItems(new List<ListItem>() { new EmptyListItem() });
                listPageInfo.SetModificationTypeToModified(true);
            }
        }

    }

    /// <summary>
    /// Immutable once constructed. RefreshList reads Type to detect barcode filtering and reads
    /// BeforeBarcodingInfo from it. IsFilterChanged is only carried along for whoever reads
    /// TypeInfo.
    /// </summary>
    public class PageActionTypeInfoParamListRefresh : PageActionTypeInfoParamBase
    {
        public ListRefreshType Type
        {
            get;
            private set;
        }

        public BeforeBarcodingInfo BeforeBarcodingInfo
        {
            get;
            private set;
        }

        public bool IsFilterChanged
        {
            get;
            private set;
        }

        public PageActionTypeInfoParamListRefresh(ListRefreshType type, BeforeBarcodingInfo beforeBarcodingInfo, bool isFilterChanged)
        {
            Type = type;
            BeforeBarcodingInfo = beforeBarcodingInfo;
            IsFilterChanged = isFilterChanged;
        }
    }

    /// <summary>
    /// Carries the toolbar-reset flag that ReloadCard places in TypeInfo.
    /// </summary>
    public class PageActionTypeInfoParamCardReload : PageActionTypeInfoParamBase
    {
        public bool IsToolbarResetNeeded
        {
            get;
            private set;
        }

        public PageActionTypeInfoParamCardReload(bool isToolbarResetNeeded)
        {
            IsToolbarResetNeeded = isToolbarResetNeeded;
        }
    }

    /// <summary>
    /// Holds the list filter in place before barcode filtering, plus a WasRefreshed flag. Unlike
    /// Filter, that flag stays settable after construction.
    /// </summary>
    public class BeforeBarcodingInfo
    {
        public List.Filter.ListFilter Filter
        {
            get;
            private set;
        }

        public bool WasRefreshed
        {
            get;
            set;
        }

        public BeforeBarcodingInfo(List.Filter.ListFilter filter, bool wasRefreshed)
        {
            Filter = filter;
            WasRefreshed = wasRefreshed;
        }
    }
}
