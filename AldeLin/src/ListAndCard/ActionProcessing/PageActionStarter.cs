using AldeLin.Calendar;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.Favorite;
using AldeLin.GPSTracking;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Pages;
using AldeLin.Resources.Strings;
using AldeLin.RFID;
using AldeLin.State;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.ListAndCard.ActionProcessing
{
    /// <summary>
    /// Shared by all entry points below. The state that gates them is _CurrentPageActions, plus the
    /// scanning action kept in _PageActionRFIDScanning.
    /// </summary>
    public class PageActionStarter
    {
        /// <summary>
        /// Receives the start and result notifications of every run. Destroy sets it to null, and
        /// CallResultListener then drops results.
        /// </summary>
        private IPageActionProcessingEvents _ProcessingEventsListener;
        /// <summary>
        /// The one progress view handed to every action. ExecutePageActions and CloseFast reset its
        /// message to the wait text when they start.
        /// </summary>
        private IProgressView _ProgressView;
        /// <summary>
        /// Passed unchanged to the constructor of every page action created here.
        /// </summary>
        private IList<ViewModelController.PageControllerBase> _Controllers;
        /// <summary>
        /// Used only by PageActionProcessingFinalizing at the end of each run, to compute list
        /// focus updates.
        /// </summary>
        private FocusManager _FocusManager;
        /// <summary>
        /// Also goes only to PageActionProcessingFinalizing. Destroy clears it, so runs started
        /// after Destroy get null.
        /// </summary>
        private Action _ChangePageToNormalViewMode;
        /// <summary>
        /// Actions currently registered; any entry makes CheckOtherActionRunning reject new
        /// actions. Entries are added by ExecutePageActions, or by hand in CloseFast and
        /// DownloadBlob. They are removed in CallResultListener, on a start failure, or on the
        /// early-exit paths of CloseFast, DownloadBlob and UploadBlob.
        /// </summary>
        private List<PageActionBase> _CurrentPageActions = new List<PageActionBase>();

        /// <summary>
        /// Only stores the collaborators. Every action created later receives _Controllers and
        /// _ProgressView, while the focus manager and view-mode callback are used only by the
        /// finalizing step of each run.
        /// </summary>
        public PageActionStarter(IList<ViewModelController.PageControllerBase> controllers,
            IPageActionProcessingEvents processingEventsListener, FocusManager focusManager, IProgressView progressView,
            Action changePageToNormalViewMode)
        {
            _ProcessingEventsListener = processingEventsListener;
            _ProgressView = progressView;
            _Controllers = controllers;
            _FocusManager = focusManager;
            _ChangePageToNormalViewMode = changePageToNormalViewMode;
        }

        #region Public actions
        /// <summary>
        /// Opens the card behind a list item. As with the other single-run entry points, the
        /// outcome is reported through the processing events listener, not returned.
        /// </summary>
        public void OpenListItem(ListItem listItem, CardOpenByListItemParam openParam)
        {
            // FirstLine may be null and is then logged as an empty string.
            Trace.LogInfo("[::] OpenListItem: listPageIndex = {0}, first line = {1}, card page = {2}",
                openParam.ListPageIndex.ToString(), listItem.FirstLine ?? string.Empty, openParam.CardPage.Name);

            // Rejected with a warning box while any other action is registered. Most entry points
            // below repeat this guard. ReloadCard, the RFID forwarding methods and Destroy skip
            // it, and ExecutePushNotificationCommand reports the condition through its return
            // value.
            if (CheckOtherActionRunning())
                return;

            // A new action object is built for each call; ExecutePageAction registers it and
            // stamps its TypeInfo.
            PageActionOpen pageAction = new PageActionOpen(_Controllers, _ProgressView);
            // The short ExecutePageAction overloads default to a progress-bar worker with no owner
            // and no finished callback. The lambda runs there, inside the offline-aware pipeline.
            ExecutePageAction(PageActionType.OpenListItem, pageAction, () =>
            {
                pageAction.OpenCardByListItem(listItem, openParam, true);
            });
        }

        /// <summary>
        /// Opens a list page; isListRefreshNeeded is passed through unchanged to the open action.
        /// </summary>
        public void OpenList(Page page, bool isListRefreshNeeded)
        {
            Trace.LogInfo("[::] OpenList: page = {0}, isListRefreshNeeded = {1}", page.Name, isListRefreshNeeded.ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionOpen pageAction = new PageActionOpen(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenList, pageAction, () =>
            {
                pageAction.OpenList(page, isListRefreshNeeded);
            });
        }

        /// <summary>
        /// Executes the function of a card field on the card page at cardPageIndex. gps is
        /// optional, and only its presence is logged.
        /// </summary>
        public void ExecuteFunction(int cardPageIndex, CardItem cardItem, GPSTrackingPosition gps, MNRect rect)
        {
            Trace.LogInfo("[::] ExecuteFunction: cardPageIndex = {0}, field = {1}, sendGPS = {2}",
                cardPageIndex.ToString(), cardItem.Field.Name, (gps != null).ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionFunctionExecution pageAction = new PageActionFunctionExecution(_Controllers,
                _ProgressView);
            ExecutePageAction(PageActionType.ExecuteFunction, pageAction, () =>
            {
                pageAction.Execute(cardPageIndex, cardItem, true, false, gps, rect);
            });
        }

        /// <summary>
        /// Runs the on-pressed script or operation of a field for the card page at cardPageIndex,
        /// with fixed flags after the field.
        /// </summary>
        public void ExecuteOnPressedScriptOrOperation(int cardPageIndex, Field field, GPSTrackingPosition gps)
        {
            Trace.LogInfo("[::] ExecuteOnPressedScriptOrOperation: cardPageIndex = {0}, field = {1}, sendGPS = {2}",
                cardPageIndex.ToString(), field.Name, (gps != null).ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionFunctionExecution pageAction = new PageActionFunctionExecution(_Controllers,
                _ProgressView);
            ExecutePageAction(PageActionType.ExecuteOnPressedScriptOrOperation, pageAction, () =>
            {
                pageAction.ExecuteOnPressedScriptOrOperation(cardPageIndex, field, true, false, true, gps);
            });
        }

        /// <summary>
        /// Applies the on-pressed script or operation to several list items, one call per item
        /// through the multi-execution loop, with a progress bar. failedAction is handed to every
        /// per-item call. The only difference from ExecuteFunctionOnListItems is the false passed
        /// as the ninth argument of ExecuteOnListItem.
        /// </summary>
        public void ExecuteOnPressedScriptOrOperationOnListItems(IList<ListItem> listItems, Field field,
            CardOpenByListItemParam openParam, Action<IDictionary<int, QuickActionResult>> failedAction,
            GPSTrackingPosition gps)
        {
            Trace.LogInfo("[::] ExecuteOnPressedScriptOrOperationOnListItems: listPageIndex = {0}, number of listItems = {1}, field = {2}, sendGPS = {3}",
                openParam.ListPageIndex.ToString(), listItems.Count.ToString(), field.Name, (gps != null).ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionFunctionExecution pageAction = new PageActionFunctionExecution(_Controllers,
                _ProgressView);

            // T must be a reference type, so the int? produced by each item call travels between
            // iterations inside ValueTypeWrapper. param.Param holds the wrapped result of the
            // previous call, and a missing wrapper is turned into null.
            ExecutePageActions<ValueTypeWrapper<int?>>(PageActionType.ExecuteOnPressedScriptOrOperationOnListItems,
                pageAction, (param) =>
                {
                    // Index is the item to process now and LastIndex the one processed before. The
                    // closing call after the loop has a null Index, and LastException carries the
                    // error of the previous item, if any.
                    MultiExecutionResult<int?> res = pageAction.ExecuteOnListItem(listItems, field, openParam, failedAction,
                        param.Index, param.LastIndex, (param.Param != null) ? param.Param.Value : (int?)null,
                        param.LastException, false, gps);
                    // Only Result and Break are copied back. A Break set by the item call stops
                    // the loop before the remaining items and also suppresses the closing call.
                    return new MultiExecutionResult<ValueTypeWrapper<int?>>
                    {
                        Result = new ValueTypeWrapper<int?>(res.Result),
                        Break = res.Break
                    };
                }, listItems.Count, RunningType.OwnThreadWithProgressBar, true, null);
        }

        /// <summary>
        /// Same per-item scheme as the previous method, but passes true as the ninth argument of
        /// ExecuteOnListItem. fromList is true, so a later sync error is thrown and recorded per
        /// item instead of being shown.
        /// </summary>
        public void ExecuteFunctionOnListItems(IList<ListItem> listItems, Field field,
            CardOpenByListItemParam openParam, Action<IDictionary<int, QuickActionResult>> failedAction,
            GPSTrackingPosition gps)
        {
            Trace.LogInfo(
                "[::] ExecuteFunctionOnListItems: listPageIndex = {0}, number of listItems = {1}, field = {2}, sendGPS = {3}",
                openParam.ListPageIndex.ToString(), listItems.Count.ToString(), field.Name, (gps != null).ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionFunctionExecution pageAction = new PageActionFunctionExecution(_Controllers,
                _ProgressView);

            ExecutePageActions<ValueTypeWrapper<int?>>(PageActionType.ExecuteFunctionOnListItems, pageAction, (param) =>
            {
                // Each call receives the whole list plus the index pair, so ExecuteOnListItem
                // selects the item itself.
                MultiExecutionResult<int?> res = pageAction.ExecuteOnListItem(listItems, field, openParam,
                    failedAction, param.Index, param.LastIndex,
                    (param.Param != null) ? param.Param.Value : (int?)null,
                    param.LastException, true, gps);
                return new MultiExecutionResult<ValueTypeWrapper<int?>>
                {
                    Result = new ValueTypeWrapper<int?>(res.Result),
                    Break = res.Break
                };
            }, listItems.Count, RunningType.OwnThreadWithProgressBar, true, null);
        }

        /// <summary>
        /// Opens the flow field list of a card item. openType and executeOnPressedScriptOrOperation
        /// pass straight through, followed by a fixed false.
        /// </summary>
        public void OpenFlowFieldList(int cardPageIndex, CardItem cardItem, FlowFieldListOpenType openType,
            bool executeOnPressedScriptOrOperation)
        {
            Trace.LogInfo("[::] OpenFlowFieldList: cardPageIndex = {0}, field = {1}",
                cardPageIndex.ToString(), cardItem.Field.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionFlowFieldOpen pageAction = new PageActionFlowFieldOpen(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenFlowFieldList, pageAction, () =>
            {
                pageAction.OpenFlowFieldList(cardPageIndex, cardItem, openType, executeOnPressedScriptOrOperation,
                    false);
            });
        }

        /// <summary>
        /// List-item variant: the flow field list is reached through listItem and openParam instead
        /// of an opened card page index.
        /// </summary>
        public void OpenFlowFieldListByListItem(ListItem listItem, Field field, CardOpenByListItemParam openParam,
            FlowFieldListOpenType openType, bool executeOnPressedScriptOrOperation)
        {
            Trace.LogInfo("[::] OpenFlowFieldListByListItem: listPageIndex = {0}, field = {1}",
                openParam.ListPageIndex.ToString(), field.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionFlowFieldOpen pageAction = new PageActionFlowFieldOpen(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenFlowFieldListByListItem, pageAction, () =>
            {
                pageAction.OpenFlowFieldListByListItem(listItem, field, openParam, openType,
                    executeOnPressedScriptOrOperation);
            });
        }

        /// <summary>
        /// Opens the card behind a flow field of the card page at cardPageIndex.
        /// </summary>
        public void OpenFlowFieldCard(int cardPageIndex, CardItem cardItem, FlowFieldListOpenType openType)
        {
            Trace.LogInfo("[::] OpenFlowFieldCard: cardPageIndex = {0}, field = {1}",
                cardPageIndex.ToString(), cardItem.Field.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionFlowFieldOpen pageAction = new PageActionFlowFieldOpen(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenFlowFieldCard, pageAction, () =>
            {
                pageAction.OpenFlowFieldCard(cardPageIndex, cardItem, openType, false, true);
            });
        }

        /// <summary>
        /// List-item variant of OpenFlowFieldCard. Its log tag reads OpenFlowFieldCardByListItem,
        /// which differs from the method name.
        /// </summary>
        public void OpenFlowFieldCardOnListItem(ListItem listItem, Field field, CardOpenByListItemParam openParam,
            FlowFieldListOpenType openType)
        {
            Trace.LogInfo("[::] OpenFlowFieldCardByListItem: listPageIndex = {0}, list item = {1}, field = {2}",
                openParam.ListPageIndex.ToString(), listItem.FirstLine, field.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionFlowFieldOpen pageAction = new PageActionFlowFieldOpen(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenFlowFieldCardOnListItem, pageAction, () =>
            {
                pageAction.OpenFlowFieldCardOnListItem(listItem, field, openParam, openType);
            });
        }

        /// <summary>
        /// Opens the report of a flow field of an opened card page.
        /// </summary>
        public void OpenFlowFieldReport(int cardPageIndex, CardItem cardItem, FlowFieldListOpenType openType)
        {
            Trace.LogInfo("[::] OpenFlowFieldReport: cardPageIndex = {0}, field = {1}",
                cardPageIndex.ToString(), cardItem.Field.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionFlowFieldOpen pageAction = new PageActionFlowFieldOpen(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenFlowFieldReport, pageAction, () =>
            {
                pageAction.OpenFlowFieldReport(cardPageIndex, cardItem, openType, false);
            });
        }

        /// <summary>
        /// List-item variant of OpenFlowFieldReport.
        /// </summary>
        public void OpenFlowFieldReportByListItem(ListItem listItem, Field field, CardOpenByListItemParam openParam,
            FlowFieldListOpenType openType)
        {
            Trace.LogInfo("[::] OpenFlowFieldReportByListItem: listPageIndex = {0}, list item = {1}, field = {2}",
                openParam.ListPageIndex.ToString(), listItem.FirstLine, field.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionFlowFieldOpen pageAction = new PageActionFlowFieldOpen(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenFlowFieldReportByListItem, pageAction, () =>
            {
                pageAction.OpenFlowFieldReportByListItem(listItem, field, openParam, openType);
            });
        }

        /// <summary>
        /// cardItem may be null here: the log line then omits the field name, and null is passed on
        /// to Create.
        /// </summary>
        public void CreateReport(int cardPageIndex, CardItem cardItem, GPSTrackingPosition gps, MNRect rect)
        {
            Trace.LogInfo("[::] CreateReport: cardPageIndex = {0}{1}, sendGPS = {2}",
                cardPageIndex.ToString(), cardItem == null ? "" : string.Format(", field = {0}", cardItem.Field.Name),
                (gps != null).ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionReport pageAction = new PageActionReport(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.CreateReport, pageAction, () =>
            {
                pageAction.Create(cardPageIndex, cardItem, true, gps, rect);
            });
        }

        /// <summary>
        /// Opens the report list for a page.
        /// </summary>
        public void OpenReportList(Page page)
        {
            Trace.LogInfo("[::] OpenReportList: page = {0}", page.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionReport pageAction = new PageActionReport(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenReportList, pageAction, () =>
            {
                pageAction.OpenList(page);
            });
        }

        /// <summary>
        /// Opens a report card for a page.
        /// </summary>
        public void OpenReportCard(Page page)
        {
            Trace.LogInfo("[::] OpenReportCard: page = {0}", page.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionReport pageAction = new PageActionReport(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenReportCard, pageAction, () =>
            {
                pageAction.OpenCard(page);
            });
        }

        /// <summary>
        /// Opens a saved favorite; only its numeric value is logged.
        /// </summary>
        public void OpenFavorite(FavoriteId favoriteId)
        {
            Trace.LogInfo("[::] OpenFavorite: favoriteId = {0}", favoriteId.Value.ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionOpen pageAction = new PageActionOpen(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenFavorite, pageAction, () =>
            {
                pageAction.OpenFavorite(favoriteId);
            });
        }

        /// <summary>
        /// Prints the HTML of a field of an opened card; rect is handed to the print action.
        /// </summary>
        public void PrintHtml(int cardPageIndex, Field field, MNRect rect)
        {
            Trace.LogInfo("[::] PrintHtml: cardPageIndex = {0}, field = {1}",
                cardPageIndex.ToString(), field.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionHtmlPrinting pageAction = new PageActionHtmlPrinting(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.PrintHtml, pageAction, () =>
            {
                pageAction.Print(cardPageIndex, field, rect, true);
            });
        }

        /// <summary>
        /// Prints the HTML of a field for the card behind a list item.
        /// </summary>
        public void PrintHtmlOnListItem(ListItem listItem, Field field, CardOpenByListItemParam openParam)
        {
            Trace.LogInfo("[::] PrintHtmlOnListItem: listPageIndex = {0}, list item = {1}, field = {2}",
                openParam.ListPageIndex.ToString(), listItem.FirstLine, field.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionHtmlPrinting pageAction = new PageActionHtmlPrinting(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.PrintHtmlOnListItem, pageAction, () =>
            {
                pageAction.PrintOnListItem(listItem, field, openParam, true);
            });
        }

        /// <summary>
        /// Prints the ZPL of a field of an opened card.
        /// </summary>
        public void PrintZpl(int cardPageIndex, Field field)
        {
            Trace.LogInfo("[::] PrintZpl: cardPageIndex = {0}, field = {1}",
                cardPageIndex.ToString(), field.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionZplPrinting pageAction = new PageActionZplPrinting(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.PrintZpl, pageAction, () =>
            {
                pageAction.Print(cardPageIndex, field, true);
            });
        }

        /// <summary>
        /// Prints the ZPL of a field for the card behind a list item.
        /// </summary>
        public void PrintZplOnListItem(ListItem listItem, Field field, CardOpenByListItemParam openParam)
        {
            Trace.LogInfo("[::] PrintZplOnListItem: listPageIndex = {0}, list item = {1}, field = {2}",
                openParam.ListPageIndex.ToString(), listItem.FirstLine, field.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionZplPrinting pageAction = new PageActionZplPrinting(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.PrintZplOnListItem, pageAction, () =>
            {
                pageAction.PrintOnListItem(listItem, field, openParam, true);
            });
        }

        /// <summary>
        /// Returns false only when another action blocks the start; true means the update was
        /// started, not that it succeeded. It runs on a plain thread without a progress bar, and
        /// owner reaches the reconnection check.
        /// </summary>
        public bool Update(int cardPageIndex, bool editedByBarcodeScan, object owner)
        {
            Trace.LogInfo("[::] Update: cardPageIndex = {0}, editedByBarcodeScan = {1}",
                cardPageIndex.ToString(), editedByBarcodeScan.ToString());

            if (CheckOtherActionRunning())
                return false;

            PageActionUpdate pageAction = new PageActionUpdate(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.Update, pageAction, () =>
            {
                pageAction.Update(cardPageIndex, editedByBarcodeScan, true, true, false);
            }, RunningType.OwnThreadWithoutProgressBar, owner);
            return true;
        }

        /// <summary>
        /// Per-item update of several list items without a progress bar, with the same true/false
        /// meaning as Update. The per-item failures go to failedAction through UpdateOnListItem.
        /// </summary>
        public bool UpdateOnListItems(IList<ListItem> listItems, CardOpenByListItemParam openParam,
            Action<IDictionary<int, QuickActionResult>> failedAction)
        {
            Trace.LogInfo("[::] UpdateOnListItem: listPageIndex = {0}, number of listItems = {1}",
                openParam.ListPageIndex.ToString(), listItems.Count().ToString());

            if (CheckOtherActionRunning())
                return false;

            PageActionUpdate pageAction = new PageActionUpdate(_Controllers, _ProgressView);
            ExecutePageActions<ValueTypeWrapper<int?>>(PageActionType.UpdateOnListItems, pageAction, (param) =>
            {
                // UpdateOnListItem follows the same per-item protocol as ExecuteOnListItem: its
                // int? result becomes Param of the next call.
                MultiExecutionResult<int?> res = pageAction.UpdateOnListItem(listItems, openParam, failedAction,
                    param.Index, param.LastIndex, (param.Param != null) ? param.Param.Value : (int?)null,
                    param.LastException);
                return new MultiExecutionResult<ValueTypeWrapper<int?>>
                {
                    Result = new ValueTypeWrapper<int?>(res.Result),
                    Break = res.Break
                };
            }, listItems.Count, RunningType.OwnThreadWithoutProgressBar, true, null);
            return true;
        }

        /// <summary>
        /// listPageIndex may be null, and the log then prints the text null.
        /// </summary>
        public void Create(int? listPageIndex, Page page)
        {
            Trace.LogInfo("[::] Create: listPageIndex = {0}, page = {1}",
                listPageIndex.HasValue ? listPageIndex.ToString() : "null", page.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionCreation pageAction = new PageActionCreation(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.Create, pageAction, () =>
            {
                pageAction.Create(listPageIndex, page, true);
            });
        }

        /// <summary>
        /// Opens a card for a page without a list item or card index.
        /// </summary>
        public void OpenCard(Page page)
        {
            Trace.LogInfo("[::] OpenCard: page = {0}", page.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionOpen pageAction = new PageActionOpen(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenCard, pageAction, () =>
            {
                pageAction.OpenCard(page);
            });
        }

        /// <summary>
        /// Opens a calendar entry's card by key or offline card id. cardId may be null, which is
        /// logged as null. Its log tag reads OpenCardByKeyOrCardId.
        /// </summary>
        public void OpenCardOfCalendar(Page page, string key, OfflineCardId cardId)
        {
            Trace.LogInfo("[::] OpenCardByKeyOrCardId: page = {0}, key = {1}, cardId = {2}",
                page.Name, key, (cardId == null) ? "null" : cardId.Value.ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionOpen pageAction = new PageActionOpen(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenCardOfCalendar, pageAction, () =>
            {
                pageAction.OpenCardOfCalendar(page, key, cardId);
            });
        }

        /// <summary>
        /// Moves the card page at cardPageIndex as selected by navType.
        /// </summary>
        public void NavigationMove(int cardPageIndex, NavigationType navType)
        {
            Trace.LogInfo("[::] NavigationMove: cardPageIndex = {0}, navType = {1}",
                cardPageIndex.ToString(), navType.ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionNavigation pageAction = new PageActionNavigation(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.NavigationMove, pageAction, () =>
            {
                pageAction.Move(cardPageIndex, navType, true);
            });
        }

        /// <summary>
        /// Starts creating a new card from the navigation of the card page at cardPageIndex.
        /// </summary>
        public void NavigationCreate(int cardPageIndex)
        {
            Trace.LogInfo("[::] NavigationCreate: cardPageIndex = {0}",
                cardPageIndex.ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionNavigation pageAction = new PageActionNavigation(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.NavigationCreate, pageAction, () =>
            {
                pageAction.Create(cardPageIndex, false, true);
            });
        }

        /// <summary>
        /// Opens the card referenced by a lookup field.
        /// </summary>
        public void OpenLookupCard(int cardPageIndex, CardItem item)
        {
            Trace.LogInfo("[::] OpenLookupCard: cardPageIndex = {0}, field = {1}",
                cardPageIndex.ToString(), item.Field.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionOpen pageAction = new PageActionOpen(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenLookupCard, pageAction, () =>
            {
                pageAction.OpenLookupCard(cardPageIndex, item, true);
            });
        }

        /// <summary>
        /// Refreshes an opened card; actionBeforeRefresh is handed through to the refresh action,
        /// which can call it with the progress view.
        /// </summary>
        public void RefreshCard(int cardPageIndex, Action<IProgressView> actionBeforeRefresh)
        {
            Trace.LogInfo("[::] RefreshCard: cardPageIndex = {0}",
                cardPageIndex.ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionRefresh pageAction = new PageActionRefresh(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.RefreshCard, pageAction, () =>
            {
                pageAction.RefreshCard(cardPageIndex, actionBeforeRefresh, true);
            });
        }

        /// <summary>
        /// Unlike the other entry points, this one skips the running-action check and runs
        /// synchronously on the caller thread, so it is not rejected while another action is
        /// registered. It is still added to and removed from _CurrentPageActions, is typed as
        /// RefreshCard and uses the PageActionRefresh constructor with the extra true argument.
        /// </summary>
        public void ReloadCard(int cardPageIndex, bool isToolbarResetNeeded, bool listItemRefreshNeeded)
        {
            Trace.LogInfo("[::] ReloadCard: cardPageIndex = {0}",
                cardPageIndex.ToString());

            PageActionRefresh pageAction = new PageActionRefresh(_Controllers, _ProgressView, true);
            ExecutePageAction(PageActionType.RefreshCard, pageAction, () =>
            {
                pageAction.ReloadCard(cardPageIndex, isToolbarResetNeeded, listItemRefreshNeeded);
            }, RunningType.CallerThread, null);
        }

        /// <summary>
        /// Guarded like the others, but built with the extra true argument as in ReloadCard, and
        /// reported as type RefreshCard.
        /// </summary>
        public void RefreshCardWithoutDownload(int cardPageIndex)
        {
            Trace.LogInfo("[::] RefreshCardWithoutDownload: cardPageIndex = {0}",
                cardPageIndex.ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionRefresh pageAction = new PageActionRefresh(_Controllers, _ProgressView, true);
            ExecutePageAction(PageActionType.RefreshCard, pageAction, () =>
            {
                pageAction.RefreshCardWithoutDownload(cardPageIndex);
            });
        }

        /// <summary>
        /// owner goes both to the refresh call and to ExecutePageAction, where the reconnection
        /// handler receives it.
        /// </summary>
        public void RefreshList(int listPageIndex, Action<IProgressView> actionBeforeRefresh, bool forceDownload,
            LookupSelectionInfo lookupSelectionInfo, object owner, PageActionTypeInfoParamListRefresh parameter,
            CardOpenByListItemParam cardOpenParam)
        {
            Trace.LogInfo("[::] RefreshList: cardPageIndex = {0}",
                listPageIndex.ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionRefresh pageAction = new PageActionRefresh(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.RefreshList, pageAction, () =>
            {
                pageAction.RefreshList(listPageIndex, actionBeforeRefresh, forceDownload, lookupSelectionInfo, owner,
                    parameter, cardOpenParam);
            }, owner);
        }

        /// <summary>
        /// Deletes the card shown on the page at cardPageIndex.
        /// </summary>
        public void DeleteCard(int cardPageIndex)
        {
            Trace.LogInfo("[::] DeleteCard: cardPageIndex = {0}",
                cardPageIndex.ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionDeletion pageAction = new PageActionDeletion(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.DeleteCard, pageAction, () =>
            {
                pageAction.DeleteCard(cardPageIndex, true);
            });
        }

        /// <summary>
        /// Deletes the cards behind several list items, one per loop iteration, with a progress
        /// bar. The log tag reads DeleteCard, as for the single-card variant.
        /// </summary>
        public void DeleteCardsByListItems(IList<ListItem> listItems, CardOpenByListItemParam openParam,
            Action<IDictionary<int, QuickActionResult>> failedAction)
        {
            Trace.LogInfo("[::] DeleteCard: listPageIndex = {0}",
                openParam.ListPageIndex.ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionDeletion pageAction = new PageActionDeletion(_Controllers, _ProgressView);
            ExecutePageActions<ValueTypeWrapper<int?>>(PageActionType.DeleteCardsByListItems, pageAction, (param) =>
            {
                // DeleteCardByListItem follows the same per-item protocol; a Break it returns ends
                // the remaining deletions.
                MultiExecutionResult<int?> res = pageAction.DeleteCardByListItem(listItems, openParam, failedAction,
                    param.Index, param.LastIndex, (param.Param != null) ? param.Param.Value : (int?)null,
                    param.LastException);
                return new MultiExecutionResult<ValueTypeWrapper<int?>>
                {
                    Result = new ValueTypeWrapper<int?>(res.Result),
                    Break = res.Break
                };
            }, listItems.Count, RunningType.OwnThreadWithProgressBar, true, null);
        }

        /// <summary>
        /// Opens the lookup list of a card field. modalState, selectionNeeded and caption pass
        /// through unchanged.
        /// </summary>
        public void OpenLookupList(int cardPageIndex, CardItem item, LookupListDialogState modalState, bool selectionNeeded,
            string caption)
        {
            Trace.LogInfo("[::] OpenLookupList: cardPageIndex = {0}, field = {1}",
                cardPageIndex.ToString(), item.Field.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionOpen pageAction = new PageActionOpen(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenLookupList, pageAction, () =>
            {
                pageAction.OpenLookupList(cardPageIndex, item, modalState, selectionNeeded, caption, true);
            });
        }

        /// <summary>
        /// Opens one lookup list for several list items at once; this is a single run, not a
        /// per-item loop.
        /// </summary>
        public void OpenLookupListOnListItems(IList<ListItem> listItems, CardItem cardItem,
            CardOpenByListItemParam openParam, LookupListDialogState modalState, string caption,
            bool forceShowReset)
        {
            Trace.LogInfo("[::] OpenLookupListOnListItems: listPageIndex = {0}, field = {1}",
                openParam.ListPageIndex.ToString(), cardItem.Field.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionOpen pageAction = new PageActionOpen(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenLookupListOnListItems, pageAction, () =>
            {
                pageAction.OpenLookupListOnListItems(listItems, cardItem, openParam, modalState, true, caption,
                    forceShowReset);
            });
        }

        /// <summary>
        /// Attempts a fast close first and falls back to the full Close. actionAfterClose gets true
        /// or false depending on the path and the outcome.
        /// </summary>
        public void CloseFast(int pageIndex, Action<bool> actionAfterClose)
        {
            Trace.LogInfo("[::] CloseFast: pageIndex = {0}", pageIndex.ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionClose pageAction = new PageActionClose(_Controllers, _ProgressView);
            // Registered by hand rather than through ExecutePageActions, so
            // OnPageActionProcessingStarted is not raised for the fast path.
            pageAction.TypeInfo = new PageActionTypeInfo { Type = PageActionType.CloseFast };
            _CurrentPageActions.Add(pageAction);
            _ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            try
            {
                // True means the fast close completed. The result is reported, and
                // actionAfterClose receives true after the listener has run.
                if (pageAction.CloseFast(pageIndex))
                {
                    CallResultListener(pageAction, null, null, () =>
                    {
                        ActionHelper.Call(actionAfterClose, true);
                    });
                    return;
                }
                else
                {
                    // The fast path declined, so the action is unregistered before falling back to
                    // the full Close below.
                    _CurrentPageActions.Remove(pageAction);
                }
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                // On failure the exception goes into the reported result and actionAfterClose
                // receives false.
                CallResultListener(pageAction, null, ex, () =>
                {
                    ActionHelper.Call(actionAfterClose, false);
                });
                return;
            }

            // Passing true skips the running-action check, which this call already passed at its
            // start.
            Close(pageIndex, false, actionAfterClose, true);
        }

        /// <summary>
        /// The public full close always goes through the running-action check.
        /// </summary>
        public void Close(int pageIndex, bool byDelete, Action<bool> actionAfterClose)
        {
            Close(pageIndex, byDelete, actionAfterClose, false);
        }

        private void Close(int pageIndex, bool byDelete, Action<bool> actionAfterClose, bool calledFromFastClose)
        {
            Trace.LogInfo("[::] Close: pageIndex = {0}, byDelete = {1}",
                pageIndex.ToString(), byDelete.ToString());

            if (!calledFromFastClose && CheckOtherActionRunning())
                return;

            PageActionClose pageAction = new PageActionClose(_Controllers, _ProgressView);
            // Uses the generic overload so the bool returned by Close can travel back, wrapped
            // because T must be a class.
            ExecutePageAction(PageActionType.Close, pageAction, () =>
            {
                return new ValueTypeWrapper<bool>(pageAction.Close(pageIndex, byDelete));
            }, RunningType.OwnThreadWithProgressBar, (res) =>
            {
                // A missing result counts as failure: actionAfterClose gets true only for a
                // non-null wrapper holding true.
                ActionHelper.Call(actionAfterClose, res != null && res.Value);
            });
        }

        /// <summary>
        /// The deletion action starts only if DeletionInit invokes the callback, and yesAnswered is
        /// passed to DeletionInit. Between the running check and that callback, this action is not
        /// registered.
        /// </summary>
        public void DeleteBlob(int cardPageIndex, CardItem cardItem, string itemCaption, bool? yesAnswered,
            GPSTrackingPosition gps)
        {
            Trace.LogInfo("[::] DeleteBlob: pageIndex = {0}, field = {1}, sendGPS = {2}",
                cardPageIndex.ToString(), cardItem.Field.Name, (gps != null).ToString());

            if (CheckOtherActionRunning())
                return;

            // DeletionInit runs on the calling thread before any registration.
            PageActionBlob pageAction = new PageActionBlob(_Controllers, _ProgressView);
            pageAction.DeletionInit(cardPageIndex, cardItem, yesAnswered, () =>
            {
                ExecutePageAction(PageActionType.DeleteBlob, pageAction, () =>
                {
                    pageAction.Delete(cardPageIndex, cardItem, itemCaption, gps);
                });
            });
        }

        public void DownloadBlob(int cardPageIndex, CardItem cardItem, BlobActionOption option,
            string currentCacheableImagePath, GPSTrackingPosition gps, MNRect rect)
        {
            Trace.LogInfo("[::] DownloadBlob: pageIndex = {0}, field = {1}, sendGPS = {2}",
                cardPageIndex.ToString(), cardItem.Field.Name, (gps != null).ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionBlob pageAction = new PageActionBlob(_Controllers, _ProgressView);
            // Registered under the DownloadBlobInit type while DownloadInit runs on the caller
            // thread, so concurrent starts are rejected during the init phase.
            pageAction.TypeInfo = new PageActionTypeInfo { Type = PageActionType.DownloadBlobInit };
            _CurrentPageActions.Add(pageAction);

            try
            {
                // True means DownloadInit completed the work itself: the result is reported and no
                // background download follows.
                if (pageAction.DownloadInit(cardPageIndex, cardItem, option, currentCacheableImagePath, rect))
                {
                    CallResultListener(pageAction, null, null);
                    return;
                }
                else
                {
                    // False: the init phase is unregistered, then the real download starts and
                    // registers the same object again as DownloadBlob.
                    _CurrentPageActions.Remove(pageAction);
                }
            }
            catch (Exception)
            {
                // Unregistered before rethrowing, so a failed init does not block later actions.
                _CurrentPageActions.Remove(pageAction);
                throw;
            }

            // Runs on the progress-bar worker with the same option, gps and rect that the init
            // received.
            ExecutePageAction(PageActionType.DownloadBlob, pageAction, () =>
            {
                pageAction.Download(cardPageIndex, cardItem, option, gps, rect);
            });
        }

        /// <summary>
        /// Returns false when another action is running or when an existing file was passed;
        /// otherwise it returns what UploadInit returned.
        /// </summary>
        public bool UploadBlob(int cardPageIndex, CardItem cardItem, BlobActionOption option, string caption,
            string existingPath, GPSTrackingPosition gps, MNRect rect)
        {
            Trace.LogInfo("[::] UploadBlob: pageIndex = {0}, field = {1}, sendGPS = {2}",
                cardPageIndex.ToString(), cardItem.Field.Name, (gps != null).ToString());

            if (CheckOtherActionRunning())
                return false;

            PageActionBlob pageAction = new PageActionBlob(_Controllers, _ProgressView);

            // With a file path already given, the upload starts directly and the method returns
            // false regardless of the upload's outcome.
            if (!string.IsNullOrEmpty(existingPath))
            {
                ExecutePageAction(PageActionType.UploadBlob, pageAction, () =>
                {
                    pageAction.Upload(cardPageIndex, cardItem, option, caption, existingPath, null, gps);
                });
                return false;
            }

            bool added;
            try
            {
                // Otherwise UploadInit obtains the file and passes path, name and the expected
                // file type to the callback. The upload action starts only then.
                added = pageAction.UploadInit(cardPageIndex, cardItem, option, (path, name, openFileType) =>
                {
                    ExecutePageAction(PageActionType.UploadBlob, pageAction, () =>
                    {
                        // The extension is checked against openFileType inside the action before
                        // the upload call, so the check's outcome is reported through the listener
                        // like any other action error.
                        FileOpenSaveHelper.CheckExtension(path, openFileType, Strings.FORMAT_ERROR);
                        pageAction.Upload(cardPageIndex, cardItem, option, caption, path, name, gps);
                    });
                }, rect);
            }
            catch (Exception)
            {
                // Removes the action if UploadInit throws; the exception is then rethrown to the
                // caller.
                _CurrentPageActions.Remove(pageAction);
                throw;
            }
            return added;
        }

        /// <summary>
        /// Restores the saved page stack from an app state. inOwnThread chooses between the
        /// progress-bar worker and a synchronous run on the caller thread, and finishedAction runs
        /// after the result has been reported.
        /// </summary>
        public void RestorePages(AppState state, bool loadLists, Configuration configuration,
            CurrentConnectionMode currentConnectionMode, string pushNotificationCommand, bool isRFIDEnabled,
            bool inOwnThread, Action finishedAction, CalendarCardOpenInfo calendarOpen)
        {
            Trace.LogInfo("[::] RestorePages");

            if (CheckOtherActionRunning())
                return;

            PageActionRestore pageAction = new PageActionRestore(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.Restore, pageAction, () =>
            {
                pageAction.Restore(state, loadLists, configuration, currentConnectionMode,
                    pushNotificationCommand, isRFIDEnabled, calendarOpen);
            }, inOwnThread ? RunningType.OwnThreadWithProgressBar : RunningType.CallerThread, null, finishedAction);
        }

        /// <summary>
        /// Opens the synchronization page.
        /// </summary>
        public void OpenSynch()
        {
            Trace.LogInfo("[::] OpenSynch");

            if (CheckOtherActionRunning())
                return;

            PageActionOpen pageAction = new PageActionOpen(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenSync, pageAction, () =>
            {
                pageAction.OpenSync();
            });
        }

        /// <summary>
        /// Reopens the pages belonging to a change log item whose synchronization failed.
        /// </summary>
        public void ReopenFailedSyncPages(VisibleChangeLogItem item)
        {
            Trace.LogInfo("[::] ReopenFailedSyncPages: change log id = {0}", item.Id.ToString());

            if (CheckOtherActionRunning())
                return;

            PageActionReopen pageAction = new PageActionReopen(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.ReopenFailedSyncPages, pageAction, () =>
            {
                pageAction.Reopen(item);
            });
        }

        public KeyValuePair<PushNotificationCommandResult, string> ExecutePushNotificationCommand(string command)
        {
            Trace.LogInfo("[::] ExecutePushNotificationCommand: command = {0}", command ?? "");

            // Makes the same test as CheckOtherActionRunning, but instead of showing a warning box
            // it returns OtherActionRunning with the warning text to the caller.
            if (_CurrentPageActions.Count > 0)
            {
                Trace.LogInfo("[::] CheckOtherActionRunning: true");
                return new KeyValuePair<PushNotificationCommandResult, string>(PushNotificationCommandResult.OtherActionRunning, Strings.WARNING_UPDATE_IN_PROGRESS);
            }

            PageActionFieldControl pageAction = new PageActionFieldControl(_Controllers,
                _ProgressView);
            FieldsControl fieldsControl;
            // The init step evaluates the command for the current connection mode and fills
            // fieldsControl. Any key other than Proceed is returned as is and nothing is started.
            KeyValuePair<PushNotificationCommandResult, string> res = pageAction.ExecutePushNotificationCommandInit(command,
                ConnectionStateManager.Inst.CurrentConnectionMode, out fieldsControl);
            if (res.Key != PushNotificationCommandResult.Proceed)
                return res;

            // The Proceed result is returned once the action has been handed to ExecutePageAction;
            // the command's own outcome reaches the listener separately.
            ExecutePageAction(PageActionType.ExecutePushNotificationCommand, pageAction, () =>
            {
                pageAction.ExecutePushNotificationCommand(fieldsControl);
            });
            return res;
        }

        /// <summary>
        /// Opens the RFID list of a page.
        /// </summary>
        public void OpenRFIDList(Page page)
        {
            Trace.LogInfo("[::] OpenRFIDList");

            if (CheckOtherActionRunning())
                return;

            PageActionRFID pageAction = new PageActionRFID(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenRFIDList, pageAction, () =>
            {
                pageAction.OpenList(page);
            });
        }

        /// <summary>
        /// Opens the RFID list belonging to a field of an opened card.
        /// </summary>
        public void OpenRFIDList(int cardPageIndex, CardItem cardItem)
        {
            Trace.LogInfo("[::] OpenRFIDList: cardPageIndex = {0}, field = {1}",
                cardPageIndex.ToString(), cardItem.Field.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionRFID pageAction = new PageActionRFID(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.OpenRFIDList, pageAction, () =>
            {
                pageAction.OpenList(cardPageIndex, cardItem);
            });
        }

        /// <summary>
        /// Resets the RFID list on the page at pageIndex.
        /// </summary>
        public void ResetRFIDList(int pageIndex)
        {
            Trace.LogInfo("[::] ResetRFIDList");

            if (CheckOtherActionRunning())
                return;

            PageActionRFID pageAction = new PageActionRFID(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.ResetRFIDList, pageAction, () =>
            {
                pageAction.Reset(pageIndex);
            });
        }

        /// <summary>
        /// The scanning action is kept across calls so that later StartRFIDScanning calls can
        /// attach to it and the process/finish methods can reach it. It is assigned only in
        /// StartRFIDScanning and never cleared in this class.
        /// </summary>
        PageActionRFID _PageActionRFIDScanning;
        public void StartRFIDScanning(int pageIndex, int rssiFilterValue, Action proccesingStarted)
        {
            Trace.LogInfo("[::] StartRFIDScanning");

            // An existing scanning action is first asked to attach to pageIndex. Unless it answers
            // StartNeeded, no new action is created, the running check is skipped and only
            // proccesingStarted is posted through BeginInvoke.
            if (_PageActionRFIDScanning != null)
            {
                AttachScanningResult res = _PageActionRFIDScanning.AttachScanning(pageIndex);
                if (res != AttachScanningResult.StartNeeded)
                {
                    if (proccesingStarted != null)
                        MNPlatform.Inst.BeginInvoke(proccesingStarted);
                    return;
                }
            }

            if (CheckOtherActionRunning())
                return;

            // Replaces any previous scanning action; PrepareForScanning runs on the calling thread
            // before the action is registered.
            _PageActionRFIDScanning = new PageActionRFID(_Controllers, _ProgressView);
            _PageActionRFIDScanning.PrepareForScanning();

            ExecutePageAction(PageActionType.RFIDScanning, _PageActionRFIDScanning, () =>
            {
                // Wherever StartScanning invokes this callback, the callback only posts
                // proccesingStarted through BeginInvoke, and a null callback is ignored.
                _PageActionRFIDScanning.StartScanning(pageIndex, rssiFilterValue, () =>
                {
                    if (proccesingStarted != null)
                        MNPlatform.Inst.BeginInvoke(proccesingStarted);
                });
            });
        }

        /// <summary>
        /// Forwards scanned data without any running check. This needs a prior StartRFIDScanning
        /// call, because the field is null until the first start.
        /// </summary>
        public void ProcessScannedRFIDData(IList<RFIDReadItem> readItems)
        {
            _PageActionRFIDScanning.Process(readItems);
        }

        /// <summary>
        /// Forwards to the current scanning action, with the same precondition as
        /// ProcessScannedRFIDData.
        /// </summary>
        public void FinishRFIDScanning()
        {
            Trace.LogInfo("[::] FinishRFIDscanning");
            _PageActionRFIDScanning.FinishRFIDScanning();
        }

        /// <summary>
        /// Forwards to the current scanning action, again requiring a prior start.
        /// </summary>
        public void RFIDScanningResultProcessed()
        {
            Trace.LogInfo("[::] RFIDScanningResultProcessed");
            _PageActionRFIDScanning.RFIDScanningResultProcessed();
        }

        /// <summary>
        /// Deletes the given RFID list items from the page at pageIndex.
        /// </summary>
        public void DeleteRFIDItems(int pageIndex, IList<ListItem> items)
        {
            Trace.LogInfo("[::] DeleteRFIDItems");

            if (CheckOtherActionRunning())
                return;

            PageActionRFID pageAction = new PageActionRFID(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.DeleteRFIDItems, pageAction, () =>
            {
                pageAction.Delete(pageIndex, items);
            });
        }

        /// <summary>
        /// Completes RFID processing through the finishing field, using the RSSI filter value
        /// passed in.
        /// </summary>
        public void FinishRFID(int pageIndex, CardItem finishCardItem, short rssiFilterValue)
        {
            Trace.LogInfo("[::] FinishRFID field: " + finishCardItem.Field.Name);

            if (CheckOtherActionRunning())
                return;

            PageActionRFID pageAction = new PageActionRFID(_Controllers, _ProgressView);
            ExecutePageAction(PageActionType.FinishRFID, pageAction, () =>
            {
                pageAction.Finish(pageIndex, finishCardItem, rssiFilterValue);
            });
        }
        #endregion

        #region Executors
        /// <summary>
        /// Shortest overload: no owner, a progress-bar worker and no finished callback. Each
        /// overload fills one default and delegates to the next, ending in ExecutePageActions.
        /// </summary>
        private void ExecutePageAction(PageActionType type, PageActionBase pageAction, Action startAction)
        {
            ExecutePageAction(type, pageAction, startAction, null);
        }

        /// <summary>
        /// Adds the owner; the running type stays OwnThreadWithProgressBar.
        /// </summary>
        private void ExecutePageAction(PageActionType type, PageActionBase pageAction, Action startAction, object owner)
        {
            ExecutePageAction(type, pageAction, startAction, RunningType.OwnThreadWithProgressBar, owner);
        }

        /// <summary>
        /// Adds the running type; the finished callback stays null.
        /// </summary>
        private void ExecutePageAction(PageActionType type, PageActionBase pageAction, Action startAction,
            RunningType runningType, object owner)
        {
            ExecutePageAction(type, pageAction, startAction, runningType, owner, null);
        }

        /// <summary>
        /// Adapts a plain Action to the generic form by returning a true wrapper. finishedAction,
        /// which may be null, is called without the result.
        /// </summary>
        private void ExecutePageAction(PageActionType type, PageActionBase pageAction, Action startAction,
            RunningType runningType, object owner, Action finishedAction)
        {
            ExecutePageAction<ValueTypeWrapper<bool>>(type, pageAction, () =>
            {
                startAction();
                return new ValueTypeWrapper<bool>(true);
            }, runningType, owner, (x) =>
            {
                ActionHelper.Call(finishedAction);
            });
        }

        /// <summary>
        /// Generic form without an owner; it is used by Close to get its bool result back.
        /// </summary>
        private void ExecutePageAction<T>(PageActionType type, PageActionBase pageAction, Func<T> startFunction,
            RunningType runningType, Action<T> finishedAction)
            where T : class
        {
            ExecutePageAction<T>(type, pageAction, startFunction, runningType, null, finishedAction);
        }

        /// <summary>
        /// Single-run form: countOfFunctionCall is null and fromList false, so the core makes
        /// exactly one call and the lambda ignores the loop parameter.
        /// </summary>
        private void ExecutePageAction<T>(PageActionType type, PageActionBase pageAction, Func<T> startFunction,
            RunningType runningType, object owner, Action<T> finishedAction)
            where T : class
        {
            ExecutePageActions<T>(type, pageAction, (param) =>
            {
                return new MultiExecutionResult<T>
                {
                    Result = startFunction()
                };
            }, null, runningType, false, owner, finishedAction);
        }

        /// <summary>
        /// Multi-run form without an owner; the per-item entry points call it with the list's
        /// count.
        /// </summary>
        private void ExecutePageActions<T>(PageActionType type, PageActionBase pageAction,
            Func<MultiExecutionParam<T>, MultiExecutionResult<T>> startFunction, int? countOfFunctionCall,
            RunningType runningType, bool fromList, Action<T> finishedAction)
            where T : class
        {
            ExecutePageActions<T>(type, pageAction, startFunction, countOfFunctionCall, runningType, fromList, null,
                finishedAction);
        }

        /// <summary>
        /// Common start of every run. It registers the action first, so CheckOtherActionRunning
        /// blocks new actions from this point on, tells the listener that processing started,
        /// stamps the type and dispatches on runningType. Each branch reports the run through
        /// CallResultListener, which unregisters the action again.
        /// </summary>
        private void ExecutePageActions<T>(PageActionType type, PageActionBase pageAction,
            Func<MultiExecutionParam<T>, MultiExecutionResult<T>> startFunction, int? countOfFunctionCall,
            RunningType runningType, bool fromList, object owner, Action<T> finishedAction)
            where T : class
        {
            _CurrentPageActions.Add(pageAction);
            _ProcessingEventsListener.OnPageActionProcessingStarted();
            // TypeInfo is set before any run, because SetIsStartedInConnectedOffline and the
            // result listener both read it.
            pageAction.TypeInfo = new PageActionTypeInfo { Type = type };

            try
            {
                _ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

                // Filled by the finalizing step with list focus infos keyed by page index, and
                // handed to the listener together with the result.
                Dictionary<int, ListFocusInfo> updatedListFocusInfos = new Dictionary<int, ListFocusInfo>();

                if (runningType == RunningType.OwnThreadWithProgressBar)
                {
                    BackgroundWorkHelper.BackgroundWorkStarter.StartWithRet<MultiExecutionResult<T>>(_ProgressView,
                        p =>
                        {
                            // Names the worker thread.
                            ThreadHierarchy.Inst.SetName("pga");
                            MultiExecutionResult<T> res = new MultiExecutionResult<T>();
                            res = ExecutePageOneOrMorePageActions<T>(pageAction, startFunction, countOfFunctionCall,
                                res, updatedListFocusInfos, fromList, runningType, owner);
                            return res;
                        }, (ex, res) =>
                        {
                            // Receives the worker's exception and result; the exception reaches
                            // the listener inside the processing result.
                            CallResultListener<T>(pageAction, finishedAction, ex, res, updatedListFocusInfos);
                        });
                }
                else if (runningType == RunningType.OwnThreadWithoutProgressBar)
                {
                    // Plain thread: errors are caught inside
                    // ExecutePageOneOrMorePageActionsWithErrorHandling and handed over as
                    // resThread and exThread.
                    ActionHelper.CallInThread(() =>
                    {
                        Exception exThread;
                        MultiExecutionResult<T> resThread;
                        ExecutePageOneOrMorePageActionsWithErrorHandling<T>(pageAction, startFunction,
                            countOfFunctionCall, fromList, runningType, owner,
                            updatedListFocusInfos, out resThread, out exThread);

                        // The result is reported through BeginInvoke, so the listener is not
                        // called on the background thread.
                        MNPlatform.Inst.BeginInvoke(() =>
                        {
                            CallResultListener<T>(pageAction, finishedAction, exThread, resThread, updatedListFocusInfos);
                        });
                    });
                }
                else
                {
                    // CallerThread: the whole run, including the listener, completes before this
                    // method returns.
                    MultiExecutionResult<T> res;
                    Exception ex;
                    ExecutePageOneOrMorePageActionsWithErrorHandling<T>(pageAction, startFunction, countOfFunctionCall,
                        fromList, runningType, owner, updatedListFocusInfos, out res, out ex);
                    CallResultListener<T>(pageAction, finishedAction, ex, res, updatedListFocusInfos);
                }
            }
            catch (Exception)
            {
                // Any exception escaping the dispatch above lands here. The action is unregistered
                // so it does not block all later actions, and the exception is not rethrown.
                _CurrentPageActions.Remove(pageAction);
            }
        }

        /// <summary>
        /// Adapts the typed result: finishedAction receives res.Result, or null when no result
        /// object exists, after the listener has been notified.
        /// </summary>
        private void CallResultListener<T>(PageActionBase pageAction, Action<T> finishedAction, Exception ex,
            MultiExecutionResult<T> res, Dictionary<int, ListFocusInfo> updatedListFocusInfos)
            where T : class
        {
            CallResultListener(pageAction, updatedListFocusInfos, ex, () =>
            {
                ActionHelper.Call(finishedAction, (res != null) ? res.Result : null);
            });
        }

        /// <summary>
        /// Runs the action and turns a thrown exception into outEx, logged, with outRes set to
        /// null, so threaded and caller-thread runs report errors the same way.
        /// </summary>
        private void ExecutePageOneOrMorePageActionsWithErrorHandling<T>(PageActionBase pageAction,
            Func<MultiExecutionParam<T>, MultiExecutionResult<T>> startFunction, int? countOfFunctionCall,
            bool fromList, RunningType runningType, object owner, Dictionary<int, ListFocusInfo> updatedListFocusInfos,
            out MultiExecutionResult<T> outRes, out Exception outEx)
            where T : class
        {
            try
            {
                MultiExecutionResult<T> res = new MultiExecutionResult<T>();
                outRes = ExecutePageOneOrMorePageActions<T>(pageAction, startFunction, countOfFunctionCall, res,
                    updatedListFocusInfos, fromList, runningType, owner);
                outEx = null;
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                outRes = null;
                outEx = ex;
            }
        }

        /// <summary>
        /// Runs startFunction once, or once per item plus a closing call, and always finalizes
        /// afterwards. With countOfFunctionCall = 3, the calls get (Index, LastIndex) = (0, null),
        /// (1, 0), (2, 1) and then the closing call (null, 2). Each call's Result is passed to the
        /// next as Param. A failing item is logged, its exception goes to the next call as
        /// LastException, and the loop continues.
        /// </summary>
        private MultiExecutionResult<T> ExecutePageOneOrMorePageActions<T>(PageActionBase pageAction,
            Func<MultiExecutionParam<T>, MultiExecutionResult<T>> startFunction, int? countOfFunctionCall,
            MultiExecutionResult<T> lastResult, Dictionary<int, ListFocusInfo> updatedListFocusInfos,
            bool fromList, RunningType runningType, object owner)
            where T : class
        {
            // Set only when the run throws out of the inner block; Finalize then receives true.
            bool hasException = false;
            // Created per run and destroyed in the outer finally whatever happens.
            PageActionProcessingFinalizing pageActionProcessingFinalizing =
                new PageActionProcessingFinalizing(_FocusManager, _ProgressView, _ChangePageToNormalViewMode);

            try
            {
                try
                {
                    if (countOfFunctionCall == null)
                    {
                        // The connection mode is decided right before the call; in the loop it is
                        // decided again for every item.
                        SetIsStartedInConnectedOffline(pageAction, runningType, owner);
                        // The single call gets Index 0, with neither LastIndex nor LastException.
                        lastResult = ExecutePageAction(pageAction, startFunction,
                            new MultiExecutionParam<T>(lastResult.Result, 0, null, null), fromList);
                    }
                    else
                    {
                        Exception lastException = null;
                        for (int i = 0; i < countOfFunctionCall.Value; i++)
                        {
                            try
                            {
                                SetIsStartedInConnectedOffline(pageAction, runningType, owner);
                                // Cleared per item so that RefreshPages and RefreshDrillDowns for
                                // this item do not reprocess pages collected for the previous one.
                                pageAction.RefreshedInfos.Clear();
                                lastResult = ExecutePageAction(pageAction, startFunction,
                                    new MultiExecutionParam<T>(lastResult.Result, i, (i == 0) ? (int?)null : i - 1,
                                        lastException), fromList);
                                // Reset after a successful item, so an exception is passed only to
                                // the call directly after the failure.
                                lastException = null;
                                if (lastResult.Break)
                                    break;
                            }
                            catch (Exception ex)
                            {
                                Trace.LogError(ex);
                                lastException = ex;
                            }
                        }
                        // Closing call with a null Index. Its result is discarded, and the
                        // lastResult of the last successful item is returned. For an empty list it
                        // still runs, with LastIndex -1. Unlike item exceptions, an exception
                        // thrown here aborts the run.
                        if (!lastResult.Break)
                            ExecutePageAction(pageAction, startFunction,
                                new MultiExecutionParam<T>(lastResult.Result, null, countOfFunctionCall.Value - 1,
                                    lastException), fromList);
                    }
                }
                catch (Exception)
                {
                    // The exception is rethrown after the flag is set, so the finally below still
                    // finalizes with hasException = true.
                    hasException = true;
                    throw;
                }
                finally
                {
                    // Finalize runs on success and failure. Its focus infos are merged into the
                    // shared dictionary, later keys overwriting earlier ones.
                    IDictionary<int, ListFocusInfo> updatedListFocuses =
                        pageActionProcessingFinalizing.Finalize(pageAction, hasException);
                    if (updatedListFocuses != null)
                        foreach (KeyValuePair<int, ListFocusInfo> focus in updatedListFocuses)
                            updatedListFocusInfos[focus.Key] = focus.Value;
                }
                // Reached only when no exception was thrown.
                pageActionProcessingFinalizing.CheckPredefinedFilterChange(pageAction);
            }
            finally
            {
                // Destroy runs even when finalizing or the filter check throws.
                pageActionProcessingFinalizing.Destroy();
            }
            return lastResult;
        }

        /// <summary>
        /// Decides whether the next call takes the connected-offline path of ExecutePageAction.
        /// Actions that force not-started mode skip the reconnection attempt. Otherwise
        /// ReconnectIfNeeded gets the running type, type info, progress view and owner, and the
        /// flag then reflects the connection state after that attempt.
        /// </summary>
        private void SetIsStartedInConnectedOffline(PageActionBase pageAction, RunningType runningType, object owner)
        {
            if (pageAction.ForceNotStartedInConnectedOfflineMode)
            {
                pageAction.InitParams.IsStartedInConnectedOfflineMode = false;
                return;
            }
            new ReconnectionHandler(MNPlatform.Inst.ModalDialogHandler, ConnectionStateManager.Inst).ReconnectIfNeeded(
                runningType, pageAction.TypeInfo, _ProgressView, owner);

            pageAction.InitParams.IsStartedInConnectedOfflineMode = ConnectionStateManager.Inst.IsConnectedOffline;
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Runs one call of the action. Online, the call runs directly. In connected-offline mode
        /// it runs in a database transaction together with loading and synchronizing the pending
        /// change log items. A non-connection failure of the first pending item throws, a failure
        /// of a later item sets notInitialChangeLogError and is reported after the refresh, and a
        /// lost connection is kept in noConnectionException without failing the action.
        /// </summary>
        private MultiExecutionResult<U> ExecutePageAction<U>(PageActionBase pageAction,
            Func<MultiExecutionParam<U>, MultiExecutionResult<U>> startFunction, MultiExecutionParam<U> par,
            bool fromList)
        {
            MultiExecutionResult<U> res = new MultiExecutionResult<U>();
            if (!pageAction.IsStartedInConnectedOfflineMode)
            {
                try
                {
                    // A cancelled card creation is not an error here, and the empty result is
                    // returned.
                    res = ExecutePageActionReal(pageAction, startFunction, par);
                }
                catch (CreationCanceledException)
                {
                    // Nothing to do
                }

                // Online runs only notify that change log items may have changed; no
                // synchronization happens on this path.
                ConnectionStateManager.Inst.OnChangeLogItemsChanged();
                return res;
            }

            // Collects the synchronizer's outcome: UnknownException, ExceptionOfChangeLogItem and
            // FailedChanglogItem are read after the sync.
            SynchResultListener synchResultListener = new SynchResultListener(pageAction);
            // Set when the failing item is not the first pending one.
            bool notInitialChangeLogError = false;
            // A disconnection error kept here suppresses the page refresh below but is not thrown.
            Exception noConnectionException = null;
            // Assigned inside the transaction and read by RefreshPages afterwards.
            List<VisibleChangeLogItem> changeLogItems = null;
            try
            {
                // The action, the change log cleanup and the synchronization all run in this one
                // transaction callback.
                SessionManager.Instance.DatabaseManager.RunInTransaction(() =>
                {
                    bool canceled = false;
                    try
                    {
                        res = ExecutePageActionReal(pageAction, startFunction, par);
                    }
                    catch (CreationCanceledException)
                    {
                        // Remembered so the leftover change log items of the cancelled creation
                        // can be discarded below.
                        canceled = true;
                    }

                    // Only pending items that still need uploading are loaded. With none, the
                    // lambda returns early and also skips OnChangeLogItemsChanged.
                    changeLogItems = (new ChangeLogItemLoader()).LoadChangeLogItems(UploadNeededType.UploadedNeededPendingOnly).ToList();
                    if (changeLogItems.Count() == 0)
                        return;

                    // HandleCanceledCardCreation removes items from this list, which may leave it
                    // empty.
                    if (canceled)
                        HandleCanceledCardCreation(pageAction, changeLogItems);
                    if (changeLogItems.Count() == 0)
                        return;

                    OfflineChangeSynchronizer synchronizer =
                        new OfflineChangeSynchronizer(synchResultListener, _ProgressView, null, true);
                    synchronizer.SetChangeLogItems(changeLogItems);
                    synchronizer.SynchChangeLogItems(false, true);

                    // An unknown exception that only means no connection is kept and not thrown.
                    // Any other one resets the page infos, is reported as a sync error and is
                    // thrown out of the transaction.
                    if (synchResultListener.UnknownException != null)
                    {
                        if (AldeLinServiceCaller.IsDisconnectedException(synchResultListener.UnknownException))
                        {
                            noConnectionException = synchResultListener.UnknownException;
                        }
                        else
                        {
                            pageAction.PageInfosManager.Reset();
                            ConnectionStateManager.Inst.OnSyncErrorOccured(synchResultListener.UnknownException,
                                synchResultListener.FailedChanglogItem);
                            throw synchResultListener.UnknownException;
                        }
                    }

                    // The same split applies to an error tied to a change log item. When it
                    // belongs to the first pending item, the action itself is treated as failed.
                    if (synchResultListener.ExceptionOfChangeLogItem != null)
                    {
                        if (AldeLinServiceCaller.IsDisconnectedException(synchResultListener.ExceptionOfChangeLogItem))
                        {
                            noConnectionException = synchResultListener.ExceptionOfChangeLogItem;
                        }
                        else
                        {
                            if (synchResultListener.FailedChanglogItem ==
                                changeLogItems.First())
                            {
                                // A CardNotFoundException closes the opened page of the card it
                                // belongs to; other errors reset the page infos.
                                if (synchResultListener.ExceptionOfChangeLogItem is CardNotFoundException)
                                    ClosePagesIfCardDeleted(pageAction.PageInfosManager,
                                        (CardNotFoundException) synchResultListener.ExceptionOfChangeLogItem);
                                else
                                    pageAction.PageInfosManager.Reset();
                                throw synchResultListener.ExceptionOfChangeLogItem;
                            }
                            // A later item failed, so the action is not failed here; the error is
                            // reported after the refresh.
                            notInitialChangeLogError = true;
                        }
                    }

                    ConnectionStateManager.Inst.OnChangeLogItemsChanged();
                });
            }
            catch (CardModifiedException ex)
            {
                // Without a failed change log item the exception did not come from
                // synchronization, so it is rethrown unchanged.
                if (synchResultListener.FailedChanglogItem == null)
                    throw;
                Exception newException = null;
                try
                {
                    // For a list item the original message is kept, and for a card a generic text
                    // is used. Both get a note that the item or card will be refreshed.
                    string errorMessage = ((ex.OnListItem) ?
                        string.Format("{0}\n{1}", ex.Message, Strings.TEXT_LIST_ITEM_WILL_BE_REFRESHED) :
                        string.Format("{0}\n{1}", Strings.ERROR_CARD_HAS_MODIFIED_BY_OTHER_USER, Strings.CARD_WILL_BE_REFRESHED));

                    bool isHandled = ex.Handled;
                    // When ex.Handled is already set, no message is passed and none is shown. The
                    // new exception's Handled is the refresh's return value, which is true only
                    // when the refresh showed the message itself.
                    isHandled = RefreshCardByFailedChangeLogItem(pageAction, synchResultListener.FailedChanglogItem,
                        (isHandled) ? null : errorMessage);
                    // The card's success toast is removed as well, so the listener does not report
                    // success for the rejected change.
                    RemoveSuccessToastMessageByFailedChangeLogItem(pageAction, synchResultListener.FailedChanglogItem);
                    newException = new CardModifiedException(errorMessage, ex.InnerException) {Handled = isHandled};
                }
                catch(Exception ex2)
                {
                    // If building the replacement fails, the failure is logged and the original
                    // exception is rethrown below.
                    Trace.LogError(ex2);
                }

                if (newException != null)
                    throw newException;
                throw;
            }

            // Page refreshes are skipped while the connection is lost; the action's own result is
            // still returned.
            if (noConnectionException == null)
            {
                try
                {
                    _ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

                    // A later item rejected as modified gets its card refreshed silently; its
                    // error text comes from the notInitialChangeLogError block below.
                    if (notInitialChangeLogError && synchResultListener.FailedChanglogItem != null &&
                        synchResultListener.ExceptionOfChangeLogItem is CardModifiedException)
                        RefreshCardByFailedChangeLogItem(pageAction, synchResultListener.FailedChanglogItem, null);

                    // Otherwise a recorded failed item only removes the success toast of its card.
                    if (!notInitialChangeLogError && synchResultListener.FailedChanglogItem != null)
                        RemoveSuccessToastMessageByFailedChangeLogItem(pageAction, synchResultListener.FailedChanglogItem);
                    
                    // Collects and refreshes the pages affected by the synchronized items, then
                    // reloads the affected drill-downs.
                    RefreshPages(pageAction, changeLogItems);
                    RefreshDrillDowns(pageAction);
                }
                catch (CardKeyConstraintException ex)
                {
                    // A key clash in the local database is shown to the user. Any other refresh
                    // error is only logged and does not fail the action.
                    Trace.LogError(ex);
                    _ProgressView.Show(Strings.ERROR_TITLE, Strings.ERROR_ITEM_ALREADY_EXISTS_IN_CLIENT_DB);
                }
                catch(Exception ex)
                {
                    Trace.LogError(ex);
                }
            }

            // Reported after the refresh. In a multi-item run the message is thrown, so the loop
            // records it as LastException for the next call. Otherwise it is shown and the result
            // is still returned.
            if (notInitialChangeLogError)
            {
                ConnectionStateManager.Inst.OnSyncErrorOccured(null, synchResultListener.FailedChanglogItem);
                string message = string.Format(Strings.PROMPT_UPDATE_SYNC_ERROR,
                    synchResultListener.FailedChanglogItem.ErrorText);
                if (fromList)
                    throw new Exception(message);
                _ProgressView.Show(Strings.ERROR_TITLE, message);
            }
            return res;
        }

        /// <summary>
        /// Receives synchronization progress. For function calls whose return value came back, it
        /// applies that value to the matching opened card page.
        /// </summary>
        class SynchResultListener : SynchResultListenerBase
        {
            /// <summary>
            /// The action whose opened pages are searched and whose init params build the field
            /// control action.
            /// </summary>
            public PageActionBase _PageAction;
            public SynchResultListener(PageActionBase pageAction)
            {
                _PageAction = pageAction;
            }

            override protected void OnSynchProgress(VisibleChangeLogItem changeLogItem, string functionCallReturnValue,
                int index, int count)
            {
                // Only synchronized function calls with a non-empty return value matter.
                if (changeLogItem.Type != CLType.FunctionCall ||
                    !changeLogItem.IsStatusSynchronized ||
                    string.IsNullOrEmpty(functionCallReturnValue))
                    return;

                // Searches from the topmost opened page downwards and stops before index 0, which
                // is never considered. Only the topmost card with the same page name and card id
                // is updated.
                for (int i = _PageAction.PageInfosManager.GetOpenedCount() - 1; i > 0; i--)
                {
                    CardPageInfo cp = _PageAction.PageInfosManager.GetOpened(i) as CardPageInfo;
                    if (cp != null && cp.Page.Name == changeLogItem.PageName &&
                        cp.Card.OfflineCardId == changeLogItem.CardId)
                    {
                        new PageActionFieldControl(_PageAction.InitParams).Execute(
                            i, functionCallReturnValue, false);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Cleans up after a cancelled card creation. From index 1 on, the first opened card page
        /// without an offline id is found, and every page after it is marked closed. Change log
        /// items are then deleted from the end of the list back to and including the last Creation
        /// item, whose card is marked for deletion. Example: [Update A, Creation B, Update B]
        /// leaves [Update A]. Without a Creation item, every item is deleted.
        /// </summary>
        private static void HandleCanceledCardCreation(PageActionBase pageAction,
            List<VisibleChangeLogItem> changeLogItems)
        {
            bool hasCreation = false;
            // Starts at 1, so the first opened page is never checked or marked closed.
            for (int i = 1; i < pageAction.PageInfosManager.GetOpenedCount(); i++)
            {
                PageInfo page = pageAction.PageInfosManager.GetOpened(i);
                if (!hasCreation)
                {
                    CardPageInfo cp = page as CardPageInfo;
                    if (cp != null)
                    {
                        if (cp.Card.OfflineCardId == null)
                            hasCreation = true;
                    }
                }
                else
                {
                    ((ListAndCardPageInfo)page).SetModificationTypeToClosed();
                }
            }

            // Walks backwards so RemoveAt does not shift items not yet visited.
            for (int i = changeLogItems.Count - 1; i >= 0; i--)
            {
                VisibleChangeLogItem item = changeLogItems[i];
                SessionManager.Instance.DatabaseManager.DeleteChangeLogItem(item);
                changeLogItems.RemoveAt(i);
                if (item.Type == CLType.Creation)
                {
                    SessionManager.Instance.DatabaseManager.MarkCardForDelete(
                        SessionManager.Instance.Configuration.GetPageByName(item.PageName), item.CardId);
                    // Stops at the first Creation item found from the end; older items stay for
                    // synchronization.
                    break;
                }
            }
        }

        /// <summary>
        /// For each opened list or card page, the change log items are scanned in order until the
        /// first item with the page's name, and that page is queued once for refresh. Scanning
        /// stops early at an unsynchronized item or at a ListRefresh or CardRefresh item. Queued
        /// card pages are refreshed first, then queued list pages that are still open.
        /// </summary>
        private static void RefreshPages(PageActionBase pageAction, IList<VisibleChangeLogItem> changeLogItems)
        {
            for (int i = 0; i < pageAction.PageInfosManager.GetOpenedCount(); i++)
            {
                PageInfo pageInfo = pageAction.PageInfosManager.GetOpened(i);
                ListPageInfo listPageInfo = pageInfo as ListPageInfo;
                CardPageInfo cardPageInfo = pageInfo as CardPageInfo;
                if (listPageInfo == null && cardPageInfo == null)
                    continue;
                foreach (VisibleChangeLogItem item in changeLogItems)
                {
                    // Items after the first unsynchronized or refresh-type item are ignored for
                    // this page.
                    if (!item.IsStatusSynchronized)
                        break;
                    if (item.Type == CLType.ListRefresh)
                        break;
                    if (item.Type == CLType.CardRefresh)
                        break;

                    if (listPageInfo != null)
                    {
                        if (listPageInfo.Page.Name == item.PageName)
                        {
                            // Pages already present in RefreshedInfos are not queued twice.
                            if (PageActionFieldControl.ContainsRefreshedPage(listPageInfo,
                                    pageAction.RefreshedInfos) == false)
                            {
                                pageAction.RefreshedInfos.Add(new RefreshedInfo(listPageInfo));
                                break;
                            }
                            break;
                        }
                    }
                    else
                    {
                        if (cardPageInfo.Card.Page.Name == item.PageName)
                        {
                            if (PageActionFieldControl.ContainsRefreshedPage(cardPageInfo,
                                    pageAction.RefreshedInfos) == false)
                            {
                                pageAction.RefreshedInfos.Add(new RefreshedInfo(cardPageInfo));
                            }

                            // A synchronized creation lets the card page offer adding it to
                            // favorites.
                            if (item.Type == CLType.Creation)
                                cardPageInfo.HasFavoriteMenu = ListAndCardControllerBase.FavoriteMenu.Add;

                            break;
                        }
                    }
                }
            }

            // Card refreshes may append new entries to RefreshedInfos, and
            // RefreshCardsWithFieldControl processes those itself before the list pages are
            // refreshed.
            RefreshCardsWithFieldControl(pageAction, 0);
            // Refreshing the other affected list pages
            foreach (RefreshedInfo refreshedInfo in pageAction.RefreshedInfos)
            {
                // Closed pages and entries without a page are skipped here; RefreshDrillDowns
                // handles the latter.
                if (refreshedInfo.PageInfo != null &&
                    refreshedInfo.PageInfo.ModificationType != PageModificationType.Closed)
                {
                    ListPageInfo listPage = refreshedInfo.PageInfo as ListPageInfo;
                    if (listPage != null)
                    {
                        new PageActionRefresh(pageAction.InitParams).RefreshListSimple(listPage, false);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the card pages among RefreshedInfos from startIndex on. Refreshing can add
        /// entries, so the count is fixed first, and a recursive call covers only the entries added
        /// during this pass. It ends once a pass adds none. Example: with 2 entries, refreshing
        /// index 1 adds one, so a second pass covers index 2 only.
        /// </summary>
        private static void RefreshCardsWithFieldControl(PageActionBase pageAction, int startIndex)
        {
            int curCount = pageAction.RefreshedInfos.Count;

            for (int i = startIndex; i < curCount; i++)
            {
                RefreshedInfo refreshedInfo = pageAction.RefreshedInfos[i];
                // Entries without a page or whose page is closed are skipped, as are list pages.
                if (refreshedInfo.PageInfo == null ||
                    refreshedInfo.PageInfo.ModificationType == PageModificationType.Closed)
                    continue;

                CardPageInfo cardPage = refreshedInfo.PageInfo as CardPageInfo;
                if (cardPage != null)
                    new PageActionRefresh(pageAction.InitParams).RefreshCard(cardPage.Index, null, true, false);
            }

            if (pageAction.RefreshedInfos.Count > curCount)
                RefreshCardsWithFieldControl(pageAction, curCount);
        }

        /// <summary>
        /// Reloads drill-down data for RefreshedInfos entries that have no page. Two entries count
        /// as the same when page name, card id and relation number match and their fields are both
        /// null or both set with equal names; each such group is downloaded once. The card is
        /// loaded fresh through CardDownloader, and IsDrillDownCard chooses between the drill-down
        /// list and the drill-down card.
        /// </summary>
        private static void RefreshDrillDowns(PageActionBase pageAction)
        {
            List<RefreshedInfo> processedDrilldowns = new List<RefreshedInfo>();
            foreach (RefreshedInfo refreshedInfo in pageAction.RefreshedInfos)
            {
                if (refreshedInfo.PageInfo == null)
                {
                    bool exist = false;
                    foreach (RefreshedInfo processedDrilldown in processedDrilldowns)
                    {
                        if (processedDrilldown.Card.Page.Name == refreshedInfo.Card.Page.Name &&
                            processedDrilldown.Card.OfflineCardId == refreshedInfo.Card.OfflineCardId)
                        {
                            // Together these nested field tests mean: both fields are null, or
                            // both are set with the same name.
                            if (processedDrilldown.Field != null || refreshedInfo.Field == null)
                            {
                                if (processedDrilldown.Field == null || refreshedInfo.Field != null)
                                {
                                    if (processedDrilldown.Field == null ||
                                        processedDrilldown.Field.Name == refreshedInfo.Field.Name)
                                    {
                                        if (processedDrilldown.Relation.No == refreshedInfo.Relation.No)
                                        {
                                            exist = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (exist == false)
                    {
                        if (refreshedInfo.IsDrillDownCard == false)
                            PageActionFieldControl.DownloadDrillDownList(new CardDownloader().Load(
                                    new CardLoadParam(refreshedInfo.Card.Page, refreshedInfo.Card.OfflineCardId)).
                                    Current.Card, refreshedInfo.Field, refreshedInfo.Relation, null, true, false,
                                null, pageAction.InitParams.ProgressView);
                        else
                            PageActionFieldControl.DownloadDrillDownCard(new CardDownloader().Load(
                                    new CardLoadParam(refreshedInfo.Card.Page, refreshedInfo.Card.OfflineCardId)).
                                    Current.Card, refreshedInfo.Relation, null, true, false, null,
                                pageAction.InitParams.ProgressView);
                        // Recorded after the download, so later duplicates of this entry are
                        // skipped.
                        processedDrilldowns.Add(refreshedInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the first opened card page that matches the change log item's page and card.
        /// For an Update item it optionally shows errorMessage, resets the page and merges the card
        /// through MergeModifiedCard. Returns true only when a message was shown; it returns false
        /// when no page matches, the item is not an Update, or errorMessage is null.
        /// </summary>
        private static bool RefreshCardByFailedChangeLogItem(PageActionBase pageAction,
            VisibleChangeLogItem changeLogItem, string errorMessage)
        {
            for (int i = 0; i < pageAction.PageInfosManager.GetOpenedCount(); i++)
            {
                CardPageInfo cardPageInfo = pageAction.PageInfosManager.GetOpened(i) as CardPageInfo;
                if (cardPageInfo != null && cardPageInfo.Card.Page.Name == changeLogItem.PageName &&
                    cardPageInfo.Card.OfflineCardId == changeLogItem.CardId)
                {
                    bool repeated = false;
                    new PageActionRefresh(pageAction.InitParams).RefreshCardSimple(cardPageInfo, false);
                    if (changeLogItem.Type == CLType.Update)
                    {
                        if (errorMessage != null)
                        {
                            repeated = true;
                            pageAction.ShowMessageBox(cardPageInfo, Strings.ERROR_TITLE, errorMessage, false);
                        }
                        // The card is taken after RefreshCardSimple and before Reset, then merged
                        // back into the reset page with its barcode-scan flag.
                        Card.Card card = cardPageInfo.Card;
                        cardPageInfo.Reset();
                        new PageActionUpdate(pageAction.InitParams).MergeModifiedCard(cardPageInfo, card,
                            cardPageInfo.EditedByBarcodeScan);
                    }
                    return repeated;
                }
            }
            return false;
        }

        /// <summary>
        /// Drops the success toast that the action produced for the card of a failed change log
        /// item. Only the first matching card page is handled, and for item types without a toast
        /// counterpart nothing is removed.
        /// </summary>
        private static void RemoveSuccessToastMessageByFailedChangeLogItem(PageActionBase pageAction,
            VisibleChangeLogItem changeLogItem)
        {
            for (int i = 0; i < pageAction.PageInfosManager.GetOpenedCount(); i++)
            {
                SuccessToastMessageType toastType;
                PageInfo page = pageAction.PageInfosManager.GetOpened(i);
                CardPageInfo cardPageInfo = page as CardPageInfo;
                if (cardPageInfo != null && cardPageInfo.Card.Page.Name == changeLogItem.PageName &&
                    cardPageInfo.Card.OfflineCardId == changeLogItem.CardId)
                {
                    switch (changeLogItem.Type)
                    {
                        case CLType.Update:
                            toastType = SuccessToastMessageType.Update;
                            break;
                        case CLType.Deletion:
                            toastType = SuccessToastMessageType.Deletion;
                            break;
                        case CLType.FunctionCall:
                            toastType = SuccessToastMessageType.FunctionCall;
                            break;
                        case CLType.BlobUpload:
                            toastType = SuccessToastMessageType.BlobUpload;
                            break;
                        case CLType.BlobDeletion:
                            toastType = SuccessToastMessageType.BlobDeletion;
                            break;
                        default:
                            continue;
                    }

                    // The toast is looked up in ToastMessages for this page and type, and removed
                    // from Result.Items.
                    SuccessToastResultItem item = pageAction.Result.ToastMessages.FirstOrDefault(tm =>
                        tm is SuccessToastResultItem && tm.CardPageInfo == page &&
                        ((SuccessToastResultItem) tm).Type == toastType) as SuccessToastResultItem;
                    if (item != null)
                        pageAction.Result.Items.Remove(item);
                    break;
                }
            }
        }

        /// <summary>
        /// Closes the first opened card page the exception belongs to. If the page now at the
        /// previous index is a list page, the card is removed from that list's items.
        /// </summary>
        private static void ClosePagesIfCardDeleted(PageInfosManager pageInfosManager, CardNotFoundException ex)
        {
            for (int i = 0; i < pageInfosManager.GetOpenedCount(); i++)
            {
                CardPageInfo cardPage = pageInfosManager.GetOpened(i) as CardPageInfo;
                if (cardPage!= null && ex.DoesBelongToCard(cardPage.Card))
                {
                    pageInfosManager.Close(i);
                    ListPageInfo listPage = pageInfosManager.GetOpened(i - 1) as ListPageInfo;
                    if (listPage != null)
                        new ListItemsManager(listPage, false).RemoveItem(cardPage.Card);
                    break;
                }
            }
        }

        /// <summary>
        /// Runs the start function after bringing open offline cards in line with the database. If
        /// ReloadCardsFromDb closed a list page because its predefined filter relation changed, the
        /// function is not called and an empty result is returned. A cancelled online call is
        /// logged and also yields the empty result.
        /// </summary>
        private MultiExecutionResult<K> ExecutePageActionReal<K>(PageActionBase pageAction,
            Func<MultiExecutionParam<K>, MultiExecutionResult<K>> startFunction, MultiExecutionParam<K> par)
        {
            MultiExecutionResult<K> res = new MultiExecutionResult<K>();

            if (ReloadCardsFromDb(pageAction) == false)
                return res;

            try
            {
                res = startFunction(par);
            }
            catch (OnlineCallCanceledException ex)
            {
                if (ex != null)
                    Trace.LogError(ex);
                else
                    throw;
            }
            return res;
        }

        /// <summary>
        /// Convenience form without a follow-up action.
        /// </summary>
        private void CallResultListener(PageActionBase pageAction,
            IDictionary<int, ListFocusInfo> updatedListFocuses, Exception ex)
        {
            CallResultListener(pageAction, updatedListFocuses, ex, null);
        }

        /// <summary>
        /// Unregisters the action first, so the running check is already released when the listener
        /// and actionAfter run and they can start a new action. After Destroy the listener is null,
        /// and both the result and actionAfter are dropped.
        /// </summary>
        private void CallResultListener(PageActionBase pageAction,
            IDictionary<int, ListFocusInfo> updatedListFocuses, Exception ex, Action actionAfter)
        {
            _CurrentPageActions.Remove(pageAction);

            // The listener is null after Destroy. In that case the result is dropped.
            if (_ProcessingEventsListener == null)
            {
                Trace.LogInfo("[::] App has already been killed");
                return;
            }
            // AllPageInfos and Result are taken from the action, so the listener sees the page
            // stack as the action left it.
            _ProcessingEventsListener.OnPageActionProcessed(new PageActionProcessingResult
            {
                ActionTypeInfo = pageAction.TypeInfo,
                Ex = ex,
                AllPageInfos = pageAction.PageInfosManager.AllPageInfos,
                Result = pageAction.Result,
                UpdatedListFocuses = updatedListFocuses
            });

            if (actionAfter != null)
                actionAfter();
        }

        /// <summary>
        /// Returns true, after showing a warning, whenever any action is registered. This is the
        /// one-action-at-a-time rule shared by the entry points.
        /// </summary>
        private bool CheckOtherActionRunning()
        {
            if (_CurrentPageActions.Count == 0)
                return false;

            Trace.LogInfo("[::] CheckOtherActionRunning: true");
            MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.WARNING_UPDATE_IN_PROGRESS, null);
            return true;
        }

        /// <summary>
        /// Re-reads each open offline card that has an offline id from the database. Where the
        /// stored key differs, an updated clone of the card is put on the page. A list page
        /// directly after such a card is then checked: if its hierarchy relation changed, it is
        /// closed and false skips the action; otherwise differing predefined filter values are
        /// copied from the card and the list is refreshed.
        /// </summary>
        private bool ReloadCardsFromDb(PageActionBase pageAction)
        {
            int? possibleFilterChangeCardIndex = null;
            Card.Card possibleFilterChangeCard = null;
            CardDownloader cardDownloader = new CardDownloader();

            for (int i = 0; i < pageAction.PageInfosManager.GetOpenedCount(); i++)
            {
                PageInfo currentPage = pageAction.PageInfosManager.GetOpened(i);
                CardPageInfo cardPage = currentPage as CardPageInfo;

                if (cardPage != null)
                {
                    // Online pages and cards without an offline id are skipped.
                    if (cardPage.Card.Page.IsOffline == false || cardPage.Card.OfflineCardId == null)
                        continue;

                    Card.Card downloadedCard;
                    try
                    {
                        downloadedCard = cardDownloader.Load(new CardLoadParam(
                            cardPage.Page, cardPage.Card.OfflineCardId)).Current.Card;
                    }
                    catch (CardNotFoundException ex)
                    {
                        // A card missing from the database is logged and left as it is.
                        Trace.LogError(ex);
                        continue;
                    }

                    // Only a changed key marks a possible filter change; the old card is kept for
                    // comparison with the list below it.
                    if (downloadedCard.Key != cardPage.Card.Key)
                    {
                        possibleFilterChangeCardIndex = i;
                        possibleFilterChangeCard = cardPage.Card;
                        Card.Card newCard = cardPage.Card.Clone();
                        newCard.Replace(downloadedCard);
                        cardPage.SetCard(newCard, TagNameHelper.GetCardTagNameByCard(newCard));
                        cardPage.Card.Replace(downloadedCard);
                    }
                }
                else
                {
                    ListPageInfo listPage = currentPage as ListPageInfo;
                    // Only a list page directly after a changed card is checked, and
                    // possibleFilterChangeCardIndex holds only the most recent change.
                    if (listPage != null && possibleFilterChangeCardIndex.HasValue &&
                        possibleFilterChangeCardIndex.Value == i - 1)
                    {
                        CardPageInfo owner = pageAction.PageInfosManager.GetOpenedCard(i - 1);
                        // The relation the list was opened with comes from the old card's field,
                        // selected by the list's RelationNo. ownerRelation is the relation the
                        // updated card now has for that field.
                        Relation relation = possibleFilterChangeCard.GetCardItemByField(listPage.HierarchyItem.FieldName).Field.Relations[listPage.HierarchyItem.RelationNo];
                        Relation ownerRelation = owner.Card.GetCardItemByField(listPage.HierarchyItem.FieldName).Relation;

                        if (relation.No != ownerRelation.No)
                        {
                            if (MNPlatform.Inst.PlatformType != MNPlatformType.Portal)
                                _ProgressView.Show(Strings.WARNING_TITLE,
                                    string.Format(Strings.WARNING_PREDEFINED_FILTER_CHANGED, CardTitleHelper.GetTitle(owner.Card, false)));

                            // The list is closed and false is returned, so ExecutePageActionReal
                            // skips the action. The warning is not shown on the Portal platform.
                            new PageActionClose(pageAction.InitParams).Close(listPage.Index, false);
                            return false;
                        }

                        bool refreshNeeded = false;
                        IList<FilterCriteria> filters = FilterHelper.GetCardPredefinedFilters(owner.Card,
                            ownerRelation);
                        // Each predefined filter of the list whose field also appears in the
                        // card's current filters takes the card's value when the two differ.
                        foreach (ListFilterCriteria listPageFilter in listPage.Filter.Predefined)
                        {
                            foreach (FilterCriteria filter in filters)
                            {
                                if (filter.Field.Name == listPageFilter.Field.Name &&
                                    filter.FieldValue.GetReal() != listPageFilter.FieldValue.GetReal())
                                {
                                    listPageFilter.FieldValue.SetReal(filter.FieldValue.GetReal(), true);
                                    refreshNeeded = true;
                                }
                            }
                        }

                        // The list is refreshed once, however many filters changed.
                        if (refreshNeeded)
                            new PageActionRefresh(pageAction.InitParams).RefreshListSimple(listPage);
                    }
                }
            }
            return true;
        }
        #endregion

        #region Destroy Methods

        /// <summary>
        /// Detaches the listener and the view-mode callback, after which CallResultListener drops
        /// results. Running actions are not stopped, and _CurrentPageActions is not cleared.
        /// </summary>
        public void Destroy()
        {
            _ProcessingEventsListener = null;
            _ChangePageToNormalViewMode = null;
        }

        #endregion

    }
}
