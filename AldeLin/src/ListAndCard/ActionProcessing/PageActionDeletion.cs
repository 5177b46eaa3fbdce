/*
 * Deletes cards: either the card on an opened page, or, one list item at a time, cards chosen in a
 * list through a temporary dummy card page. DeleteCard closes the pages above the card and lets
 * CardDeleter delete it. It turns modified and not-found failures into a message plus a refresh or
 * a local cleanup, closes the card's page with its on-close suppressed, and ends in
 * HandleDeletedCard, which passes the deletion and its ModificationResult to the page below.
 * DeleteCardByListItem is one step of a multi-item run: it stores the previous item's outcome,
 * decides whether to stop or finish, and deletes the next item through DeleteCardByListItemReal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.List;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.WebService.Exceptions;
using Exception = System.Exception;
using AldeLin.Calendar;
using AldeLin.Favorite;

namespace AldeLin.ListAndCard.ActionProcessing
{
    /// <summary>
    /// Marks the current action type as a deletion. DeleteCard and DeleteCardByListItem set it only
    /// when no parameter is set yet.
    /// </summary>
    public class PageActionTypeInfoParamDeletion: PageActionTypeInfoParamBase
    {
    }

    class PageActionDeletion : PageActionBase
    {
        public PageActionDeletion(PageActionParams actionParams) : base(actionParams)
        {
        }
            
        public PageActionDeletion(IList<PageControllerBase> controllers, IProgressView progressView) : base(controllers, progressView) 
        {
        }

        public bool HandleDeletedCard(CardPageInfo cardPageInfo, ModificationResult modRes)
        {
            return HandleDeletedCard(cardPageInfo, modRes, true);
        }

        /// <summary>
        /// Closes the card's page and passes the deletion and modRes (null on the not-found path)
        /// to the page directly below. If that page is a list, it optionally resets the list's
        /// barcode filter and removes unread tracking for the card. Returns whether the page below
        /// is still opened.
        /// </summary>
        public bool HandleDeletedCard(CardPageInfo cardPageInfo, ModificationResult modRes, bool resetBeforeBarcodingInfo)
        {
            PageInfosManager.Close(cardPageInfo.Index);

            SpreadCardDeletion (cardPageInfo.Card);

            var prevPageInfo = PageInfosManager.GetOpened(cardPageInfo.Index - 1);
            SpreadModificationResult (modRes, prevPageInfo.Index);

            var listPageInfo = prevPageInfo as ListPageInfo;
            if (listPageInfo != null)
            {
                if (resetBeforeBarcodingInfo && listPageInfo.BeforeBarcodingInfo != null)
                    ResetBeforeBarcodingInfo(listPageInfo);
                
                
                SessionManager.Instance.UnreadTrackingManager.RemoveReadByDeletion(cardPageInfo.Card, cardPageInfo.HierarchyItem);
            }


            return PageInfosManager.IsOpened(prevPageInfo);
        }
            
		public void DeleteCard(int cardPageIndex, bool initial)
        {
            DeleteCard(cardPageIndex, initial, false);
        }

        /// <summary>
        /// onDummyCard set to true is the list-item path: pages above are not closed first,
        /// failures always propagate, and no toast is added. Example: deleting the card at index 2
        /// closes index 3 and up, deletes the card, then closes index 2 with byDelete so the card's
        /// own on-close is skipped.
        /// </summary>
        public void DeleteCard(int cardPageIndex, bool initial, bool onDummyCard)
        {
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);
            
			if (TypeInfo.Parameter == null)
			{
				TypeInfo.Parameter = new PageActionTypeInfoParamDeletion ();
				TypeInfo.PageInfo = cardPageInfo;
			}
            
			CheckOnlineCall(cardPageInfo.Card.Page, DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallDeleteCard, cardPageInfo.Card.Page));
			
            var pageActionClose = new PageActionClose(InitParams);
            if (!onDummyCard && !pageActionClose.Close(cardPageIndex + 1, false))
                return;

			ModificationResult modRes = null;
			try
			{
				modRes = new CardDeleter().Delete(cardPageInfo.Card, GetParentCards(cardPageIndex, cardPageInfo.HierarchyItem), 
						cardPageInfo.HierarchyItem, ProgressView);
			}
			catch (CardModifiedException ex)
            {
                Trace.LogError(ex);
                if (onDummyCard)  //do not create a dummy card for a dummy card
                    throw;
                
                // Outside dummy mode, a card changed elsewhere is reported and reloaded instead of
                // deleted.
                ShowMessageBox(cardPageInfo, Strings.ERROR_TITLE, ex.Message + " " + Strings.CARD_WILL_BE_REFRESHED, true);
                new PageActionRefresh(InitParams).RefreshCard(cardPageIndex, true);
                return;
            }
			catch (CardNotFoundException ex)
			{
                Trace.LogError(ex);
                // Sets DoesBelongToCardValue, which says whether the missing card is this one.
                ex.DoesBelongToCard(cardPageInfo.Card);

                if (onDummyCard) //do not create a dummy card for a dummy card
                {
                    if (ex.DoesBelongToCardValue) //ignore data if the card was different
                        HandleDeletedCard(cardPageInfo, modRes);
                    throw;
                }
                
                // When the missing card is this one, it is treated as already deleted. modRes is
                // still null, so HandleDeletedCard passes on only the deletion itself.
                if (ex.DoesBelongToCardValue)
                {
                    ShowMessageBox(cardPageInfo, Strings.ERROR_TITLE, ex.Message + " " + Strings.CARD_WILL_BE_REFRESHED, true);
                    HandleDeletedCard(cardPageInfo, modRes);
                    return;
                }
                else
                    throw;
			}

            if (cardPageInfo.Card.Page.IsCalendarSupported && CalendarIntegration.IsEnabled(SessionManager.Instance.SettingsByLogin, null)) {
                try {
                    MNPlatform.Inst.CalendarManager.Delete (cardPageInfo.Card, SessionManager.Instance.AppDataBaseManager);
                } catch (Exception ex) {
                    Trace.LogError (ex);
                    ProgressView.ShowError (ex, null);
                }
            }

            if (!onDummyCard)
            {
                // byDelete set to true keeps this card's own on-close call from running while its
                // page closes.
                pageActionClose.Close(cardPageIndex, true);
                Result.Items.Add(new SuccessToastResultItem(cardPageInfo, Strings.DELETE_COMPLETED, SuccessToastMessageType.Deletion));
            }


			if(!cardPageInfo.Page.IsOffline)
				SessionManager.Instance.CacheableFileDownloader.DeleteOnlineFiles (cardPageInfo.Card);

            // The barcode filter is not reset here, unlike in the two-argument overload.
            HandleDeletedCard(cardPageInfo, modRes, false);

            if (initial)
            {
                new PageActionFieldControl(InitParams).Execute();
                new PageActionFieldControl(InitParams).RefreshPagesOnUpdate(cardPageInfo, RefreshedInfos);
            }
        }

        /// <summary>
        /// One step of deleting several list items. It records the previous step's outcome, then
        /// returns the error or finish result from the shared multi-execution helpers when they
        /// supply one. Otherwise it deletes the item at listItemIndex through a dummy card page and
        /// returns a success result built from countOfSuccess.
        /// </summary>
        public MultiExecutionResult<int?> DeleteCardByListItem(IList<ListItem> listItems, CardOpenByListItemParam openParam,
            Action<IDictionary<int, QuickActionResult>> failedAction,
            int? listItemIndex, int? lastExecutedListItemIndex, int? countOfSuccess, Exception lastEx)
        {
            var actualListPageInfo = PageInfosManager.GetOpenedList(openParam.ListPageIndex);
            StoreLastExecutedListItemResult(actualListPageInfo, listItems, lastExecutedListItemIndex, lastEx);

            if (TypeInfo.Parameter == null)
            {
                TypeInfo.Parameter = new PageActionTypeInfoParamDeletion();
                TypeInfo.PageInfo = actualListPageInfo;
            }

            MultiExecutionResult<int?> res;

            if (HandleMultiExecutionError(actualListPageInfo, listItems, failedAction, 
                listItemIndex, countOfSuccess, lastEx,
                    errorMessage => String.Format(Strings.ERROR_MULTI_DELETE, listItems.Last().FirstLine, errorMessage),
                    errorMessage => String.Format(Strings.ERROR_MULTI_DELETE_DO_YOU_WANT_CONTINUE, listItems[listItemIndex.Value - 1].FirstLine, errorMessage), out res))
            {
                // An error handled with no result to return lets this step go on and delete the
                // next item.
                if (res != null)
                    return res;
            }
            else
            {
                // The finish message uses the single-item text for exactly one success and a count
                // otherwise. Example: countOfSuccess 3 gives the multi-item text with 3.
                if (HandleMultiExecutionFinish(actualListPageInfo, listItems, openParam, listItemIndex, countOfSuccess, false, () => countOfSuccess.Value == 1 ? Strings.DELETE_COMPLETED : String.Format(Strings.MULTI_SUCCESS_DELETED_ITEMS, countOfSuccess.ToString()), out res))
                    return res;
            }

            var dummyPageActionParams = AddDummyCardPageInfo(actualListPageInfo, listItems, listItemIndex, openParam);

            DeleteCardByListItemReal(openParam, this, dummyPageActionParams);
            
            return CreateMultiExecutionSucessResult(ref countOfSuccess);
        }

        /// <summary>
        /// Runs DeleteCard in dummy mode, as its own action, on the card page just above the list.
        /// Error messages are copied to the owner in every case. Refreshes are copied on success,
        /// and also on a not-found error that concerns this card, before that error is rethrown.
        /// </summary>
        public static void DeleteCardByListItemReal(CardOpenByListItemParam openParam, PageActionBase ownerPageAction, PageActionParams dummyPageActionParams)
        {
            var dummyPageAction = new PageActionDeletion(dummyPageActionParams);
            try
            {
                dummyPageAction.DeleteCard(openParam.ListPageIndex + 1, true, true);
            }
            catch (CardNotFoundException ex)
            {
                if (ex.DoesBelongToCardValue)
                    ownerPageAction.StoreDummyRefreshes(openParam, dummyPageActionParams);
                throw;
            }
            finally
            {
                ownerPageAction.StoreDummyErrorMessages(dummyPageAction);
            }
            ownerPageAction.StoreDummyRefreshes(openParam, dummyPageActionParams);
        }
    }
}
