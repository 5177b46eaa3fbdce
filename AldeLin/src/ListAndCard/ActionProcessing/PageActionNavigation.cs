/*
 * Replaces the card on a given page index with another card. Create puts a newly created card
 * there, and Move loads the first, previous, next or last card of the list page just beneath it.
 * Both close the current card through PageActionClose, spread the close result to the page below,
 * and stop if that page is no longer opened. They then add the new card page at the same index,
 * spread its modification result, and run field control when initial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Favorite;
using AldeLin.List;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.ListAndCard.ActionProcessing
{
    class PageActionNavigation : PageActionBase
    {
        public PageActionNavigation(PageActionParams actionParams)
            : base(actionParams)
        {
        }

        public PageActionNavigation(IList<PageControllerBase> controllers, IProgressView progressView)
            : base(controllers, progressView)
        {
        }

        /// <summary>
        /// Returns without action when inserting is not allowed, when insert-with-list is not
        /// allowed and the card sits above index 1, or while the card is in its delayed creation
        /// phase.
        /// </summary>
        public void Create(int cardPageIndex, bool replaceCurrentPossible, bool initial)
        {
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);
            var parentPageInfo = PageInfosManager.GetOpened(cardPageIndex - 1);

            if (!cardPageInfo.Card.InsertAllowed || (!cardPageInfo.Card.InsertWithListAllowed && cardPageIndex > 1) 
                || cardPageInfo.Card.IsInDelayedCreationPhase())
                return;

            if (parentPageInfo is ListPageInfo && ((ListPageInfo)parentPageInfo).IsMapMode)
            {
                ProgressView.ShowWarning(Strings.WARNING_CARD_CREATION_IN_MAP_MODE);
                return;
            }

            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            CheckOnlineCall(cardPageInfo.Card.Page, DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallNavigationCreate, cardPageInfo.Card.Page));

            ModificationResult modificationCloseResult;
            // A refused close ends creation with the current card left open.
            if(!new PageActionClose(InitParams).Close(cardPageIndex, false, out modificationCloseResult))
                return;

            SpreadModificationResult(modificationCloseResult, cardPageIndex - 1);

            // Spreading the close result can close the parent page, and then nothing is created.
            if (!PageInfosManager.IsOpened(parentPageInfo))
                return;
            
            var listPageInfo = parentPageInfo as ListPageInfo;
            var parentCards = GetParentCards(cardPageIndex, cardPageInfo.HierarchyItem);
            
            bool isCreationCancelled;
            // Creation filters come from the list page beneath; when the parent is a card, an
            // empty filter list is used.
            var modificationCreateResult = new CardCreator().Create(cardPageInfo.Page, cardPageInfo.Card.ListPage,
                parentCards, (listPageInfo == null ? new List<FilterCriteria>() : listPageInfo.CreationFilters), cardPageInfo.HierarchyItem, ProgressView, out isCreationCancelled);

            // The new card page is added before the cancellation check, so a cancelled creation
            // still leaves it open, and CreationCanceledException then skips the spreading below.
            AddCardPage(cardPageIndex, TagNameHelper.GetCardTagNameByCard(modificationCreateResult.Current.Card),
                cardPageInfo.Type, modificationCreateResult.Current.Card, cardPageInfo.HierarchyItem,
                CardTitleHelper.GetTitle(modificationCreateResult.Current.Card, true), AddType.AddedNew, false, true, null,
                ListAndCardControllerBase.FavoriteMenu.Add, null, cardPageInfo.IsNavigationPossible, null);

            if (isCreationCancelled)
                throw new CreationCanceledException();

            if (listPageInfo != null)
                SpreadCardCreation(modificationCreateResult.Current.Card, listPageInfo);

            SpreadModificationResult(modificationCreateResult, cardPageIndex);

            if (initial)
                new PageActionFieldControl(InitParams).Execute();
        }

        /// <summary>
        /// Returns true only when a new card was loaded and added; CheckOnlineCall runs before
        /// checking that the page beneath is a list.
        /// </summary>
        public bool Move(int cardPageIndex, NavigationType type, bool initial)
        {
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);
            CheckOnlineCall(cardPageInfo.Card.Page, DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallNavigationMove, cardPageInfo.Card.Page));

            if (!(PageInfosManager.GetOpened(cardPageIndex - 1) is ListPageInfo))
                return false;

            var listPageInfo = PageInfosManager.GetOpenedList(cardPageIndex - 1);

            ListItem listItem = null;
            
            ListItemsManager listItemsManager;
            // In map mode only items with a filled map location count, matched by index into
            // MapPoints; a null MapPoints gives an empty list.
            if (listPageInfo.IsMapMode)
            {
                listItemsManager = new ListItemsManager(listPageInfo.Page,
                    listPageInfo.MapPoints == null ? new List<ListItem>() :
                    listPageInfo.ListItems.Where(li => li.Index < listPageInfo.MapPoints.Count && listPageInfo.MapPoints[li.Index].IsLocationFilled).ToList(), false);
            }
            else
            {
                listItemsManager = new ListItemsManager(listPageInfo, false);
            }
            switch (type)
            {
                case NavigationType.First:
                    listItem = listItemsManager.GetFirstListItem();
                    break;
                // Previous and next are found relative to the tag name of the card now shown.
                case NavigationType.Prev:
                    var currentCardTagName = TagNameHelper.GetCardTagNameByCard(cardPageInfo.Card, true);
                    listItem = listItemsManager.GetPreviousListItem(currentCardTagName);
                    break;
                case NavigationType.Next:
                    var currentCardTagName1 = TagNameHelper.GetCardTagNameByCard(cardPageInfo.Card, true);
                    listItem = listItemsManager.GetNextListItem(currentCardTagName1);
                    break;
                case NavigationType.Last:
                    listItem = listItemsManager.GetLastListItem();
                    break;
            }

            // When Prev, Next or Last find no item, the first item is used instead; First with no
            // item, or an empty list, returns false.
            if (listItem == null)
            {
                if (type == NavigationType.First)
                    return false;
                listItem = listItemsManager.GetFirstListItem();
                if (listItem == null)
                    return false;
            }

            var newListItemTagName = TagNameHelper.GetCardTagNameByListItem(cardPageInfo.Card.Page, listItem);
            // A target card already open on the stack is not opened again: First and Prev report
            // the start of the list, Next and Last its end, so a Next that falls back to an open
            // first card reports the end.
            if (PageInfosManager.GetOpenedIndex(newListItemTagName) > 0)
            {
                if (type == NavigationType.First || type == NavigationType.Prev)
                    Result.Items.Add(new ToastResultItem(cardPageInfo, Strings.NAVIGATION_REACHED_THE_BEGINNING_OF_THE_LIST));
                else
                    Result.Items.Add(new ToastResultItem(cardPageInfo, Strings.NAVIGATION_REACHED_THE_END_OF_LIST));
                return false;
            }

            // The page beneath is taken before closing, because spreading the close result can
            // remove it and it is checked afterwards.
            var cardPageInfoReference = PageInfosManager.GetOpened(cardPageIndex - 1);

            ModificationResult modificationCloseResult;
            if (!new PageActionClose(InitParams).Close(cardPageIndex, false, out modificationCloseResult))
                return false;
            
            SpreadModificationResult(modificationCloseResult, cardPageIndex - 1);

            if (!PageInfosManager.IsOpened(cardPageInfoReference))
                return false;

            // The card is loaded by its offline id and the list item's filters, with its on-open
            // function called, deleted cards excluded and cacheable images downloaded.
            var cardDownloadParam = new CardDownloadParam(cardPageInfo.Page)
            {
                ProgressView = ProgressView,
                ListPage = cardPageInfo.Card.ListPage,
                CardId = listItem.OfflineCardId,
                Filters = listItem.GetFilters(),
                DownloadCacheableImages = true,
                CallOnOpenFunction = true,
                NotDeletedOnly = true,
                ParentCards = GetParentCards(listPageInfo.Index, listPageInfo.HierarchyItem),
                ParentHierarchy = cardPageInfo.HierarchyItem,
                IsConnectedOffline = IsStartedInConnectedOfflineMode,
            };

            string openedCardItemId;
            var modificationResult = new CardDownloader().LoadOrDownload(cardDownloadParam, out openedCardItemId);
            AddCardPage(cardPageIndex, TagNameHelper.GetCardTagNameByCard(modificationResult.Current.Card),
    cardPageInfo.Type, modificationResult.Current.Card, cardPageInfo.HierarchyItem,
    CardTitleHelper.GetTitle(modificationResult.Current.Card, true), AddType.AddedExisting, false, true, null,
    ListAndCardControllerBase.FavoriteMenu.Add, null, true, openedCardItemId);

            SpreadModificationResult(modificationResult, cardPageIndex);

            // The item id returned by the download lets field control handle the on-open result
            // for that card item.
            if (initial)
                ExecuteFieldControlWithOnOpenResultHandling(cardPageIndex, openedCardItemId);

            return true;
        }
    }
}
