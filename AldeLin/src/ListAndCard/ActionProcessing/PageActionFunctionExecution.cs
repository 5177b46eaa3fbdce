/*
 * Runs a card field's function or button-press logic and turns the outcome into result items
 * (toasts, sounds, files to display, stage validation) and refresh or close flags on open pages.
 * The public Execute overloads all lead to one private Execute, which calls FunctionExecuter
 * online or, on offline pages, ExecuteOnPressedScriptOrOperation with OfflineLogicExecutor. It
 * then spreads the modification result, handles deletion, file output and the Close and Refresh
 * mobile types, and runs field control when initial. ExecuteOnListItem handles one list item per
 * call by opening a dummy card page above the list, running either path on it, storing its errors
 * and refreshes, and closing it.
 */
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.GPSTracking;
using AldeLin.List;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.ViewModelController;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;
using System;
using System.Linq;

namespace AldeLin.ListAndCard.ActionProcessing
{
    class PageActionFunctionExecution : PageActionBase
    {
        public PageActionFunctionExecution(PageActionParams actionParams)
            : base(actionParams)
        {
        }
        
        public PageActionFunctionExecution(IList<PageControllerBase> controllers, IProgressView progressView)
            : base(controllers, progressView)
        {
        }

        /// <summary>
        /// Only function fields are run here, online through FunctionExecuter with the card's key
        /// and filters, before the card is shown; the call's return value is dropped, and only a
        /// Refresh mobile type marks the card page for refresh.
        /// </summary>
        public void ExecuteBeforeCardOpening(CardPageInfo cardPageInfo, CardItem cardItem)
        {
            if (!cardItem.Field.IsFunction)
                return;
            
            new FunctionExecuter().Execute(cardPageInfo.Card.Page, cardItem.Field.Name, cardItem.Field.FunctionName, cardPageInfo.Card.Key, cardPageInfo.Card.GetFilters(), null);

            if (cardItem.Field.MobileType != MobileType.Refresh)
                return;

            cardPageInfo.IsRefreshNeeded = true;
        }

        public string Execute(int cardPageIndex, CardItem cardItem, bool initial, GPSTrackingPosition gps, bool fromFieldControl)
        {
            return Execute(cardPageIndex, cardItem.Field, initial, fromFieldControl, gps, null);
        }

        public string Execute(int cardPageIndex, CardItem cardItem, bool initial, bool fromFieldControl, GPSTrackingPosition gps, MNRect rect)
        {
            return Execute(cardPageIndex, cardItem.Field, initial, fromFieldControl, gps, rect);
        }

        /// <summary>
        /// Always asks for success notifications; list-item execution calls the longer overload
        /// directly to turn them off.
        /// </summary>
        private string Execute(int cardPageIndex, Field field, bool initial, bool fromFieldControl, GPSTrackingPosition gps, MNRect rect)
        {
            return Execute(cardPageIndex, field, initial, fromFieldControl, rect, true, gps);
        }

        /// <summary>
        /// Returns the card item id reported by the online FunctionExecuter call, or null on the
        /// offline path, after a deletion or for a Close field.
        /// </summary>
        private string Execute(int cardPageIndex, Field field, bool initial, bool fromFieldControl, MNRect rect, bool addSuccessNotifications, GPSTrackingPosition gps)
        {
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            ModificationResult modificationResult = null;
            var openedCardItemId = (string) null;

            string localPath = null;

            // Modified card items are pushed through PerformUpdateOnModifiedCardItems before the
            // function runs, except on non-initial calls and calls coming from field control.
            if (initial && !fromFieldControl)
            {
                PerformUpdateOnModifiedCardItems(cardPageInfo);
            }

            try
            {
                try
                {
                    // File-producing fields take the online path even on offline pages, because
                    // only FunctionExecuter fills localPath; the offline path leaves it null,
                    // which would end in the "no file specified" error below.
                    var needActionResultOperation = field.IsPDF || field.IsExcel || field.IsImageOrSignature;
                    if (!cardPageInfo.Page.IsOffline || needActionResultOperation)
                    {
                        // CheckOnlineCall is given a settings id built from the function-execution
                        // id and the card's page before the online call is made.
                        CheckOnlineCall(null, DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallFunctionExecution, cardPageInfo.Card.Page));
                        localPath = new FunctionExecuter().Execute(cardPageInfo.Card.Page, field, cardPageInfo.Card.Key, cardPageInfo.Card.GetFilters(), null, gps, out openedCardItemId);
                    }
                    else
                    {
                        modificationResult = ExecuteOnPressedScriptOrOperation(cardPageInfo, field, true, fromFieldControl, gps);
                    }
                }
                catch (CardNotFoundException e)
                {
                    if (e.DoesBelongToCard(cardPageInfo.Card))
                        new PageActionClose(InitParams).Close(cardPageIndex, true);
                    throw;
                }

                // Other open pages receive the offline result before the current card is handled;
                // on the online path modificationResult is still null here.
                SpreadModificationResult(modificationResult);

                // A deleted current card ends the call with null, so none of the file, close or
                // refresh handling below runs.
                if (modificationResult != null && modificationResult.IsCurrentDeleted)
                {
                    new PageActionDeletion(InitParams).HandleDeletedCard(cardPageInfo, modificationResult);

                    if (addSuccessNotifications)
                    {
                        Result.Items.Add(new SuccessToastResultItem(cardPageInfo, Strings.DELETE_COMPLETED, SuccessToastMessageType.Deletion));
                        Result.Items.Add(new SoundNotificationResultItem(cardPageInfo, true));
                    }

                    if (initial)
                        new PageActionFieldControl(InitParams).Execute();

                    return null;
                }

                // For file fields no success toast is added; an empty path gives an error toast
                // and failure sound, otherwise PDF and Excel are shown by type, and images and
                // signatures as a picture captioned with the field name, using the field's
                // cacheable-blob flag.
                if (field.IsPDF || field.IsExcel || field.IsImageOrSignature)
                {
                    if (string.IsNullOrEmpty(localPath))
                    {
                        Result.Items.Add(new ToastResultItem(cardPageInfo, Strings.ERROR_NO_FILE_SPECIFIED));
                        Result.Items.Add(new SoundNotificationResultItem(cardPageInfo, false));
                    }
                    else
                    {
                        FileToDisplayResultItem fileToDisplayResultItem;
                        if (field.IsPDF || field.IsExcel)
                        {
                            fileToDisplayResultItem = new FileToDisplayResultItem(cardPageInfo, field.IsPDF
                                ? FileToDisplayType.Pdf : FileToDisplayType.Excel, localPath, null, false, false, rect, true);
                        }
                        else
                        {
                            fileToDisplayResultItem = new FileToDisplayResultItem(cardPageInfo, FileToDisplayType.Picture, localPath, field.LocalizedName, false, field.IsCacheableBlob, rect, true);
                        }
                        Result.Items.Add(fileToDisplayResultItem);
                    }
                }
                else if (addSuccessNotifications)
                {
                    // The toast wording depends on whether the page is offline, followed by the
                    // field caption looked up through GetFieldCaptionByFC.
                    Result.Items.Add(new SuccessToastResultItem(cardPageInfo, String.Format("{0} {1}", cardPageInfo.Page.IsOffline ? Strings.FUNCTION_EXECUTED_OFFLINE : Strings.FUNCTION_EXECUTED, cardPageInfo.GetFieldCaptionByFC(field)), SuccessToastMessageType.FunctionCall));
                    Result.Items.Add(new SoundNotificationResultItem(cardPageInfo, true));
                }

                if (field.IsWorkflowMandatory)
                    Result.Items.Add(new StageManipulationResultItem(cardPageInfo, field, StageManipulationType.Validate));

                var modificationResultHandled = false;

                // An updated current card is spread and merged here, and the flag set below stops
                // the later refresh from loading the card again.
                if (modificationResult != null && modificationResult.IsCurrentUpdated)
                {
                    SpreadCurrentCardUpdate(cardPageInfo, modificationResult, cardPageInfo.TagName, false,
                        cardPageInfo.Card.Key);
                    MergeModifiedCard(cardPageInfo, modificationResult.Current.Card, false);
                    modificationResultHandled = true;
                }

                // For a Close field the card is flagged for closing and the list page just beneath
                // it is told to refresh and that its parent could be deleted; for cardPageIndex 3
                // this needs at least 2 opened pages and looks at page 2.
                if (field.MobileType == MobileType.Close)
                {
                    cardPageInfo.CloseNeeded = true;
                    if (cardPageIndex > 1 && PageInfosManager.GetOpenedCount() >= cardPageIndex - 1)
                    {
                        var listPageInfo = PageInfosManager.GetOpened(cardPageIndex - 1) as ListPageInfo;
                        if (listPageInfo != null)
                        {
                            listPageInfo.IsRefreshNeeded = true;
                            listPageInfo.ParentCouldBeDeleted = true;
                        }
                    }
                    if (initial)
                    {
                        if (!string.IsNullOrEmpty(openedCardItemId))
                        {
                            new PageActionFieldControl(InitParams).Execute(cardPageIndex, openedCardItemId);
                        }
                        else
                        {
                            new PageActionFieldControl(InitParams).Execute();
                        }
                    }

                    return null;
                }

                // A refresh is needed only when no update was merged above and the field is a
                // Refresh type, PDF or Excel; image and signature fields never trigger it.
                var needRefresh = false;
                if (!modificationResultHandled)
                {
                    if (field.MobileType == MobileType.Refresh ||
                    (field.IsPDF || field.IsExcel))
                    {
                        needRefresh = true;
                    }
                }

                if (needRefresh)
                    AddRefreshCardToChangeLog(cardPageInfo, cardPageInfo);

                // Initial calls only flag the refresh and leave the work to field control and
                // RefreshPagesOnUpdate; non-initial calls refresh the card at once through
                // PageActionRefresh.
                if (initial)
                {
                    if (needRefresh)
                        cardPageInfo.IsRefreshNeeded = true;

                    if (!string.IsNullOrEmpty(openedCardItemId))
                    {
                        new PageActionFieldControl(InitParams).Execute(cardPageIndex, openedCardItemId);
                    }
                    else
                    {
                        new PageActionFieldControl(InitParams).Execute();
                    }
                    new PageActionFieldControl(InitParams).RefreshPagesOnUpdate(cardPageInfo, RefreshedInfos);
                }
                else if (needRefresh)
                {
                    new PageActionRefresh(InitParams).RefreshCard(cardPageIndex, initial);
                }
            }
            catch (Exception)
            {
                Result.Items.Add(new SoundNotificationResultItem(cardPageInfo, false));
                throw;
            }

            return openedCardItemId;
        }

        public ModificationResult ExecuteOnPressedScriptOrOperation(CardPageInfo cardPageInfo, Field field, bool isFunctionCall, bool fromFieldControl, GPSTrackingPosition gps)
        {
            return ExecuteOnPressedScriptOrOperation(cardPageInfo, field, isFunctionCall, fromFieldControl, gps, null);
        }

        /// <summary>
        /// Returns null without running anything when the page is online, when the template version
        /// is 0 for a button press, or when the platform has no JS support for a button press.
        /// Function calls go to CallFunction with the child hierarchy item; button presses go to
        /// HandleButtonPressed without it. The wait message is set even when null is returned.
        /// </summary>
        public ModificationResult ExecuteOnPressedScriptOrOperation(CardPageInfo cardPageInfo, Field field, bool isFunctionCall, bool fromFieldControl, GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo)
        {
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            if (!cardPageInfo.Page.IsOffline || (cardPageInfo.Page.TemplateVersion == 0 && !isFunctionCall))
                return null;

            if (isFunctionCall)
            {
                return new OfflineLogicExecutor(ProgressView).CallFunction(cardPageInfo.Card, GetParentCards(cardPageInfo.Index, cardPageInfo.HierarchyItem),
                                           cardPageInfo.HierarchyItem, cardPageInfo.ChildHierarchyItem, field, fromFieldControl, gps, rfidGroupInfo);
            }

            if(!MNPlatform.Inst.PlatformBehavior.IsJSSupported)
            {
                return null;
            }

            return new OfflineLogicExecutor(ProgressView).HandleButtonPressed(cardPageInfo.Card, GetParentCards(cardPageInfo.Index, cardPageInfo.HierarchyItem),
                cardPageInfo.HierarchyItem, field, fromFieldControl, gps, rfidGroupInfo);
        }

        /// <summary>
        /// Runs a button press (isFunctionCall false) on an opened card, always saving modified
        /// items first. A null result returns at once, so field control is skipped too. Update,
        /// deletion and changes to other cards are handled as exclusive cases in that order.
        /// </summary>
        public void ExecuteOnPressedScriptOrOperation(int cardPageIndex, Field field, bool initial, bool fromFieldControl, bool addSuccessNotifications, GPSTrackingPosition gps)
        {
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            PerformUpdateOnModifiedCardItems(cardPageInfo);

            var modificationResult = ExecuteOnPressedScriptOrOperation(cardPageInfo, field, false, fromFieldControl, gps);

            if (modificationResult == null)
                return;

            var message = string.Format("{0} {1}", Strings.FUNCTION_EXECUTED, field.LocalizedName);

            if (modificationResult.IsCurrentUpdated)
            {
                HandleRefreshedCurrentCard(cardPageInfo, modificationResult);

                if (addSuccessNotifications)
                {
                    Result.Items.Add(new SuccessToastResultItem(cardPageInfo, message, SuccessToastMessageType.FunctionCall));
                    Result.Items.Add(new SoundNotificationResultItem(cardPageInfo, true));
                }
            }
            else if (modificationResult.IsCurrentDeleted)
            {
                new PageActionDeletion(InitParams).HandleDeletedCard(cardPageInfo, modificationResult);

                if (addSuccessNotifications)
                {
                    Result.Items.Add(new SuccessToastResultItem(cardPageInfo, Strings.DELETE_COMPLETED, SuccessToastMessageType.Deletion));
                    Result.Items.Add(new SoundNotificationResultItem(cardPageInfo, true));
                }
            }
            else if(modificationResult.Others.Count() > 0)
            {
                SpreadModificationResult(modificationResult);

                if (addSuccessNotifications)
                {
                    Result.Items.Add(new SuccessToastResultItem(cardPageInfo, message, SuccessToastMessageType.FunctionCall));
                    Result.Items.Add(new SoundNotificationResultItem(cardPageInfo, true));
                }
            }

            if (initial)
                new PageActionFieldControl(InitParams).Execute();
        }

        /// <summary>
        /// Called once per list item, with the previous call's index and exception. The last result
        /// is stored first. HandleMultiExecutionError may return a result to stop or ask, and
        /// HandleMultiExecutionFinish builds the final success message. Otherwise the item at
        /// listItemIndex is run on a dummy card page at ListPageIndex + 1.
        /// </summary>
        public MultiExecutionResult<int?> ExecuteOnListItem(IList<ListItem> listItems, Field field, CardOpenByListItemParam openParam, Action<IDictionary<int, QuickActionResult>> failedAction, 
                                                            int? listItemIndex, int? lastExecutedListItemIndex, int? countOfSuccess, Exception lastEx, bool isFunction, GPSTrackingPosition gps)
        {
            var listPageInfo = PageInfosManager.GetOpenedList(openParam.ListPageIndex);
            StoreLastExecutedListItemResult(listPageInfo, listItems, lastExecutedListItemIndex, lastEx);
            MultiExecutionResult<int?> result;
            if (HandleMultiExecutionError(listPageInfo, listItems, failedAction, listItemIndex, countOfSuccess, lastEx,
                errorMessage => string.Format(Strings.ERROR_MULTI_EXECUTION, listItems.Last().FirstLine, errorMessage),
                errorMessage => string.Format(Strings.ERROR_MULTI_EXECUTION_DO_YOU_WANT_CONTINUE, listItems[listItemIndex.Value - 1].FirstLine, errorMessage),
                out result))
            {
                if (result != null)
                    return result;
            }
            else if (HandleMultiExecutionFinish(listPageInfo, listItems, openParam, listItemIndex, countOfSuccess, true, 
                () =>
                {
                    // One success gives "executed" plus the field name; for example, 4 successes
                    // use the multi-success format with "4" and the field name.
                    return countOfSuccess.Value == 1 ?
                        String.Format("{0} {1}", Strings.FUNCTION_EXECUTED, field.LocalizedName) : 
                        String.Format(Strings.MULTI_SUCCESS_EXECUTED_ITEMS, countOfSuccess.ToString(), field.LocalizedName);
                }, out result))
            {
                return result;
            }

            var actionParams = AddDummyCardPageInfo(listPageInfo, listItems, listItemIndex, openParam);
            var pageActionFunctionExecution = new PageActionFunctionExecution(actionParams);
            try
            {
                if (isFunction)
                    pageActionFunctionExecution.Execute(openParam.ListPageIndex + 1, field, true, false, null, false, gps);
                else
                    pageActionFunctionExecution.ExecuteOnPressedScriptOrOperation(openParam.ListPageIndex + 1, field, true, false, false, gps);
            }
            finally
            {
                // Errors from the dummy run are stored even when it throws, before the exception
                // leaves this method.
                StoreDummyErrorMessages(pageActionFunctionExecution);
            }

            // Refreshes are stored before the dummy page is closed, and only when the run did not
            // throw.
            StoreDummyRefreshes(openParam, actionParams); 
            new PageActionClose(actionParams).CloseOpenedByListItem(openParam.ListPageIndex + 1);           

            return CreateMultiExecutionSucessResult(ref countOfSuccess);
        }
    }
}
