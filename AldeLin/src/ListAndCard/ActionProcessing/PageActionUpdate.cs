/*
 * Sends a card page's pending changes through CardUpdater, merges the server reply into the page
 * and repeats until nothing is left to send. Update checks the online call and runs one round.
 * ProcessUpdate then merges, spreads or deletes, and calls Update again while
 * PrepareCardForUpdating still finds changes. Failures are turned into user-facing exceptions
 * after the in-progress flags on the card items are cleared. UpdateOnListItem drives the same flow
 * for list items: it adds a dummy card after the list, copies the edited fields into it, updates
 * it and closes it.
 */
using AldeLin.Calendar;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.List;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using AldeLin.WebService.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.ListAndCard.ActionProcessing
{
  internal class PageActionUpdate : PageActionUpdateBase
  {
    #region Constructor, Destructor

    public PageActionUpdate(PageActionParams actionParams) : base(actionParams)
    {
    }

    public PageActionUpdate(IList<PageControllerBase> controllers, IProgressView progressView)
        : base(controllers, progressView)
    {
    }

    #endregion

    #region Update

    /// <summary>
    /// Used by ProcessUpdate for follow-up rounds, so byUser and onListItem are both false there.
    /// </summary>
    private bool Update(int cardPageIndex, bool editedByBarcodeScan, bool initial)
    {
      return Update(cardPageIndex, editedByBarcodeScan, initial, false, false);
    }

    /// <summary>
    /// Returns the value from ProcessUpdate: true when changes were processed or the card was
    /// deleted, false when nothing was sent or spreading stopped the update. Any failure is
    /// rethrown after translation.
    /// </summary>
    public bool Update(int cardPageIndex, bool editedByBarcodeScan, bool initial, bool byUser, bool onListItem)
    {
      CardPageInfo cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);
      try
      {
        CheckOnlineCall(cardPageInfo.Card.Page, DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallUpdateCard, cardPageInfo.Card.Page));
      }
      catch (OnlineCallCanceledException)
      {
        // A canceled online call leaves no update running, so the in-progress flags are cleared
        // before the cancellation propagates.
        ResetIsUpdateInProgress(cardPageInfo);
        throw;
      }

      try
      {
        // Only a round that is both initial and started by the user marks the card; later rounds
        // come through the private overload with byUser false.
        if ((initial & byUser))
        {
          cardPageInfo.IsUpdateStartedOnThisCard = true;
        }

        ModificationResult modRes = new CardUpdater().Update(cardPageInfo.Card, GetParentCards(cardPageIndex, cardPageInfo.HierarchyItem), cardPageInfo.HierarchyItem, ProgressView);
        bool updated = ProcessUpdate(cardPageInfo, modRes, editedByBarcodeScan, initial, onListItem);

        // Calendar sync runs only when the client sent changes, the card still exists and its page
        // supports calendars. Its errors are logged and swallowed, so they do not change the
        // update result.
        if ((modRes.Current.Types.Count() > 0) && !modRes.IsCurrentDeleted && cardPageInfo.Card.Page.IsCalendarSupported)
        {
          bool calendarIntegrationEnabled = CalendarIntegration.IsEnabled(SessionManager.Instance.SettingsByLogin, null);
          if (calendarIntegrationEnabled)
          {
            try
            {
              MNPlatform.Inst.CalendarManager.Update(cardPageInfo.Card, SessionManager.Instance.AppDataBaseManager);
            }
            catch (Exception ex)
            {
              Trace.LogError(ex);
            }
          }
        }

        return updated;
      }
      catch (System.Exception ex)
      {
        Trace.LogError(ex);
        System.Exception newEx = ex;
        // A card missing on the server triggers a reload of the card. If the reload succeeds, the
        // inner exception (or the original one) is reported; if it fails, the reload's own
        // exception replaces it.
        if (ex is WebService.Exceptions.CardNotFoundException)
        {
          try
          {
            CardDownloader cardDownloader = new CardDownloader();
            cardDownloader.LoadOrDownload(new CardDownloadParam(cardPageInfo.Card.Page)
            {
              ProgressView = this.ProgressView,
              ListPage = cardPageInfo.Card.ListPage,
              Filters = cardPageInfo.Card.GetFilters(),
              DownloadCacheableImages = false,
              IsConnectedOffline = this.IsStartedInConnectedOfflineMode
            });

            newEx = ex.InnerException ?? ex;
          }
          catch (System.Exception ex2)
          {
            newEx = ex2;
            Trace.LogError(ex2);
          }
        }

        if (ex is System.FormatException)
        {
          newEx = new System.Exception(Strings.FORMAT_ERROR);
        }

        // Runs on every failure path, before the exception is translated further, so the next
        // update starts without stale in-progress flags.
        ResetIsUpdateInProgress(cardPageInfo);

        // A failure sound is queued for every failed update.
        Result.Items.Add(new SoundNotificationResultItem(cardPageInfo, false));

        var cardNotFoundException = newEx as CardNotFoundException;
        // Only a not-found error tied to this card closes it and the pages after it; the message
        // then says another user deleted the card.
        if (cardNotFoundException != null && cardNotFoundException.DoesBelongToCard(cardPageInfo.Card))           // see the logic in CardNotFoundException.DoesBelongToCard!
        {
          HandleDeletion(cardPageInfo, null);

          newEx = new System.Exception(Strings.ERROR_CARD_HAS_DELETED_BY_OTHER_USER);
        }

        var cardModifiedException = newEx as CardModifiedException;
        if (cardModifiedException != null)
        {
          // The card is refreshed after the message and the exception is marked Handled, but it is
          // still thrown below.
          ShowMessageBox(cardPageInfo, Strings.ERROR_TITLE, Strings.ERROR_CARD_HAS_MODIFIED_BY_OTHER_USER + "\n" + Strings.CARD_WILL_BE_REFRESHED, false);
          new PageActionRefresh(InitParams).RefreshCard(cardPageInfo.Index, false);

          cardModifiedException.Handled = true;
        }

        var cardKeyConstraintException = newEx as CardKeyConstraintException;
        if (cardKeyConstraintException != null)
        {
          newEx = new System.Exception(Strings.ERROR_ITEM_ALREADY_EXISTS_IN_CLIENT_DB);
        }

        throw newEx;
      }
    }

    /// <summary>
    /// Handles one step of a multi-item update. It records the previous item's result, lets the
    /// shared error and finish handlers end the run, and otherwise updates the item at
    /// listItemIndex through a dummy card.
    /// </summary>
    public MultiExecutionResult<int?/*listItemIndex*/> UpdateOnListItem(IList<ListItem> listItems, CardOpenByListItemParam openParam, Action<IDictionary<int /*ListControlAddInParam.index*/, QuickActionResult>> failedAction, int? listItemIndex, int? lastExecutedListItemIndex, int? countOfSuccess, System.Exception lastEx)
    {
      ListPageInfo listPageInfo = PageInfosManager.GetOpenedList(openParam.ListPageIndex);

      PageActionBase.StoreLastExecutedListItemResult(listPageInfo, listItems, lastExecutedListItemIndex, lastEx);

      MultiExecutionResult<int?/*listItemIndex*/> multiExecResult;

      // The continue question names listItems[listItemIndex - 1], the item executed just before,
      // while the final error names the last list item.
      if (HandleMultiExecutionError(listPageInfo, listItems, failedAction, listItemIndex, countOfSuccess, lastEx,

            (errorMessage) => string.Format(Strings.ERROR_MULTI_UPDATE, listItems.Last().FirstLine, errorMessage),

            (errorMessage) => string.Format(Strings.ERROR_MULTI_UPDATE_DO_YOU_WANT_CONTINUE, listItems[listItemIndex.Value - 1].FirstLine, errorMessage),

            out multiExecResult))
      {
        // A true error result with a null execution result lets the run go on, so the current item
        // is still updated below.
        if (multiExecResult != null)
        {
          return multiExecResult;
        }
      }
      else if (HandleMultiExecutionFinish(listPageInfo, listItems, openParam, listItemIndex, countOfSuccess, true,

          /* alert message */ 
          () => countOfSuccess.Value == 1 ? Strings.UPDATE_COMPLETED : string.Format(Strings.MULTI_SUCCESS_UPDATE, countOfSuccess.ToString()), 

          out multiExecResult))
      {
        // The finish alert is the plain completed text for a single success and the formatted
        // count otherwise, e.g. 3 successes give the multi-success text with 3.
        return multiExecResult;
      }


      // UpdateOnListItemReal expects the dummy card page at ListPageIndex + 1, right after the
      // list page.
      PageActionParams dummyPageActionParams = AddDummyCardPageInfo(listPageInfo, listItems, listItemIndex, openParam);
      UpdateOnListItemReal(listItems, openParam, listItemIndex, this, dummyPageActionParams);

      return PageActionBase.CreateMultiExecutionSucessResult(ref countOfSuccess);
    }

    /// <summary>
    /// Static so other page actions can reuse it. It updates the dummy card with a fresh
    /// PageActionUpdate and reports messages and refreshes back to ownerPageAction.
    /// </summary>
    public static void UpdateOnListItemReal(IList<AldeLin.List.ListItem> listItems, CardOpenByListItemParam openParam, int? listItemIndex, PageActionBase ownerPageAction, PageActionParams dummyPageActionParams)
    {
      PageActionUpdate pageActionUpdate = new PageActionUpdate(dummyPageActionParams);

      CardPageInfo dummyCardPageInfo = dummyPageActionParams.PageInfosManager.GetOpenedCard(openParam.ListPageIndex + 1);

      foreach (ListItemField listItemField in listItems[listItemIndex.Value].Values)
      {
        // Only edited fields are copied. Each one is flagged as in progress, so a failed update
        // can clear it again through ResetIsUpdateInProgress.
        if (listItemField.IsModified)
        {
          CardItem cardItem = dummyCardPageInfo.Card.GetCardItemByField(listItemField.Field.Name);

          cardItem.IsUpdateInProgress = true;

          cardItem.SetRestoredValues(listItemField.OriginalValue, listItemField.Value, false);
        }
      }

      try
      {
        // initial and byUser are true, so this run marks the card and performs the first-round
        // field control.
        pageActionUpdate.Update(dummyCardPageInfo.Index, false, true, byUser: true, onListItem: true);
      }
      finally
      {
        // Error messages and refreshes collected on the dummy action reach the owner even when the
        // update throws.
        ownerPageAction.StoreDummyErrorMessages(pageActionUpdate);
        ownerPageAction.StoreDummyRefreshes(openParam, dummyPageActionParams);
      }

      // The dummy card is closed only after a successful update; an exception skips this line.
      new PageActionClose(dummyPageActionParams).CloseOpenedByListItem(dummyCardPageInfo.Index);
    }

    #endregion

    #region Private methods

    private static void ResetIsUpdateInProgress(CardPageInfo cardPageInfo)
    {
      // To avoid to double send CardItem.AldeLinValue in next Update
      // Example: Task list detail page ("Task Checklist" field)
      foreach (CardItem cardItem in cardPageInfo.Card.Items)
      {
        // Each cleared flag also marks the page Modified; a page still marked Added keeps that
        // state.
        if (cardItem.IsUpdateInProgress)
        {
          cardItem.IsUpdateInProgress = false;
          cardPageInfo.SetModificationTypeToModified();
        }
      }
    }

    /// <summary>
    /// Returns false when the client sent nothing or spreading stopped the update, and true when
    /// the card was deleted or every change is already saved. Otherwise it starts another Update
    /// round and returns that round's result.
    /// </summary>
    protected bool ProcessUpdate(CardPageInfo cardPageInfo, ModificationResult modRes, bool editedByBarcodeScan, bool initial, bool onListItem)
    {
      if (modRes.Current.Types.Count() == 0 /* no client modification */)
      {
        return false;
      }

      if (modRes.IsCurrentDeleted)
      {
        HandleDeletion(cardPageInfo, modRes);

        Result.Items.Add(new SuccessToastResultItem(cardPageInfo, Strings.DELETE_COMPLETED, SuccessToastMessageType.Deletion));
        Result.Items.Add(new SoundNotificationResultItem(cardPageInfo, true));

        // Field control and page refresh run only on the first round.
        if (initial)
        {
          new PageActionFieldControl(InitParams).Execute();
          new PageActionFieldControl(InitParams).RefreshPagesOnUpdate(cardPageInfo, RefreshedInfos);
        }
        return true;
      }
      else
      {
        string oldStringey = null, newPageKey = null;
        // Captured before merging so the round in which the card leaves the delayed creation phase
        // can be detected below.
        bool oldDelayedCreationPhase = cardPageInfo.Card.IsInDelayedCreationPhase();

        try
        {
          MergeModifiedCard(cardPageInfo, modRes.Current.Card, editedByBarcodeScan, out oldStringey, out newPageKey);            // It throws CardModifiedException if the card is modified on the server

          if (cardPageInfo.Type == CardControllerType.Normal)
          {
            // A Normal card whose key is now filled gets an Add favorite menu when no menu was
            // set.
            if (cardPageInfo.Card.KeyFilled && (cardPageInfo.HasFavoriteMenu == 0))
            {
                cardPageInfo.HasFavoriteMenu = ListAndCardControllerBase.FavoriteMenu.Add;
            }

            // True only when the phase was true before the merge and is false after it.
            bool delayedCreationOver = !cardPageInfo.Card.IsInDelayedCreationPhase() && oldDelayedCreationPhase;
            if (delayedCreationOver && UnreadStateTrackingManager.IsUnreadStateTrackingEnabled(cardPageInfo.Page))
            {
              SessionManager.Instance.UnreadTrackingManager.SetToReadByCard(false, cardPageInfo.Card, cardPageInfo.HierarchyItem, SetToReadExistingChangeType.Created);
            }

            // When spreading the update returns false, no further round is sent.
            if (!SpreadCurrentAndOtherCardUpdate(cardPageInfo, modRes, oldStringey, delayedCreationOver, newPageKey))
            {
              if (initial)
              {
                new PageActionFieldControl(InitParams).Execute();                                       // Need for IsCardPageUnchanged method
              }
              return false;
            }
          }

          if (!cardPageInfo.Card.PrepareCardForUpdating())       // collect the changed card modifications for save
          {
            if (initial)
            {
              new PageActionFieldControl(InitParams).Execute();
              new PageActionFieldControl(InitParams).RefreshPagesOnUpdate(cardPageInfo, RefreshedInfos);
            }

            // The success toast appears only if the card is still open and field control produced
            // no message boxes or edit fields; the success sound is queued either way.
            if (PageInfosManager.IsOpened(cardPageInfo) && (Result.FCMessageBoxes.Count() == 0) && (Result.FCEditFields.Count() == 0))
            {
              Result.Items.Add(new SuccessToastResultItem(cardPageInfo, Strings.UPDATE_COMPLETED, SuccessToastMessageType.Update, false, onListItem));
            }
            Result.Items.Add(new SoundNotificationResultItem(cardPageInfo, true, onListItem));
            return true;    // nothing changed
          }
        }
        catch (Exception)
        {
          // Merge or spreading failures queue a failure sound and are rethrown unchanged to
          // Update's handler.
          Result.Items.Add(new SoundNotificationResultItem(cardPageInfo, false, onListItem));
          throw;
        }
      }

      // Changes remain after merging, so another round is sent with byUser and onListItem false;
      // this repeats until one round returns directly.
      return Update(cardPageInfo.Index, editedByBarcodeScan, initial);
    }

    /// <summary>
    /// Closes the card and every page after it, spreads the deletion, then applies modRes to the
    /// page before it. modRes is null when this is called from the not-found path in Update.
    /// </summary>
    private void HandleDeletion(CardPageInfo cardPageInfo, ModificationResult modRes)
    {
      PageInfosManager.Close(cardPageInfo.Index);
      SpreadCardDeletion(cardPageInfo.Card);

      SpreadModificationResult(modRes, cardPageInfo.Index - 1);
    }

    #endregion
  }
}
