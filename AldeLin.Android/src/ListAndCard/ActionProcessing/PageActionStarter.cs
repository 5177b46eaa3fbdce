/*
 * Routes user requests such as opening lists and cards, running functions, printing, updating,
 * creating, deleting, closing, blob transfer and page restore to page action objects, and lets
 * only one run at a time. Each public entry method refuses to start while _CurrentPageAction is
 * set, builds a new action from the shared controllers and progress view, and passes a start
 * lambda to ExecutePageAction. That method runs the lambda off the calling thread, and
 * CallResultListener then clears the current action and notifies the listener. Before each run,
 * open offline cards are reloaded from the local database; after it, predefined filters of child
 * pages are checked. When an action starts in connected offline mode, it runs inside a database
 * transaction, its pending change-log items are synchronized at once, and open pages and
 * drill-downs are refreshed from the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Favorite;
using AldeLin.Database;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.State;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.ViewModelController;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;
using AldeLin.Offline;
using AldeLin.Resources.Strings;

namespace AldeLin.ListAndCard.ActionProcessing
{
    public class PageActionStarter
    {
        /// <summary>
        /// Notified once for each finished action with the error or null, all page infos and the
        /// action's result. Destroy sets it to null; after that, completions still release the
        /// running action but notify nobody.
        /// </summary>
        private IPageActionResultListener _ResultListener;
        /// <summary>
        /// Shared by every page action this class creates. Its ProgressMessage is reset to the
        /// please-wait text before each run, and it shows the warnings and errors raised during
        /// synchronization.
        /// </summary>
        private IProgressView _ProgressView;
        /// <summary>
        /// Passed unchanged to every page action constructor; this class never reads it itself.
        /// </summary>
        private IList<PageControllerBase> _Controllers;
        /// <summary>
        /// The action now in flight. A non-null value means busy: CheckOtherActionRunning rejects
        /// new requests until CallResultListener or a failure path sets it back to null.
        /// </summary>
        private PageActionBase _CurrentPageAction;
        
        #region constructor

        /// <summary>
        /// Stores the collaborators only; nothing runs until an entry method is called.
        /// </summary>
        public PageActionStarter(IList<PageControllerBase> controllers, IPageActionResultListener resultListener, IProgressView progressView)
        {
            _ResultListener = resultListener;
            _ProgressView = progressView;
            _Controllers = controllers;
        }

        #endregion constructor
        
        /// <summary>
        /// Like the other entry methods, this returns silently after CheckOtherActionRunning has
        /// warned the user. Otherwise the card is opened from the list row in the background with
        /// the progress view shown.
        /// </summary>
        public void OpenListItem(int listPageIndex, ListItem listItem, Page cardPage, Page listPage, 
            ChangeLogHierarchyItem listHierarchyItem, ChangeLogHierarchyItem cardHierarchyItem)
        {
            // FirstLine may be null, so an empty string is logged in its place.
            Trace.LogInfo("[::] OpenListItem: listPageIndex = {0}, first line = {1}, card page = {2}", listPageIndex.ToString(), listItem.FirstLine ?? string.Empty, cardPage.Name);
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionOpen pageAction = new PageActionOpen(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.OpenCardByListItem(listPageIndex, listItem, cardPage, listPage, listHierarchyItem, cardHierarchyItem, true));
        }
        
        /// <summary>
        /// isListRefreshNeeded is passed through unchanged to PageActionOpen.OpenList.
        /// </summary>
        public void OpenList(Page page, bool isListRefreshNeeded)
        {
            Trace.LogInfo("[::] OpenList: page = {0}, isListRefreshNeeded = {1}", page.Name, isListRefreshNeeded.ToString());
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionOpen pageAction = new PageActionOpen(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.OpenList(page, isListRefreshNeeded));
        }

        /// <summary>
        /// Flow-field items and flow-field report items open through the flow-field action. Any
        /// other item runs its on-pressed script or operation through the function action with the
        /// flags false, true, false. No log line is written here.
        /// </summary>
        public void HandleDisplayInMenuToolbarClicked(int cardPageIndex, CardItem cardItem)
        {
            if (CheckOtherActionRunning())
            {
                return;
            }
            if (cardItem.IsFlowFieldReport || cardItem.IsFlowField)
            {
                PageActionFlowFieldOpen pageActionFFOpen = new PageActionFlowFieldOpen(_Controllers, _ProgressView);
                ExecutePageAction(pageActionFFOpen,
                    () => pageActionFFOpen.Open(cardPageIndex, cardItem));
            }
            else
            {
                PageActionFunctionExecution pageActionFFFunction = new PageActionFunctionExecution(_Controllers, _ProgressView);
                ExecutePageAction(pageActionFFFunction,
                    () => pageActionFFFunction.ExecuteOnPressedScriptOrOperation(cardPageIndex, cardItem.Field, false, true, false));
            }
        }

        public void ExecuteFunction(int cardPageIndex, CardItem cardItem)
        {
            Trace.LogInfo("[::] ExecuteFunction: cardPageIndex = {0}, field = {1}", cardPageIndex.ToString(), cardItem.Field.Name);
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionFunctionExecution pageAction = new PageActionFunctionExecution(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.Execute(cardPageIndex, cardItem, true, false));
        }
        
        public void ExecuteOnPressedScriptOrOperation(int cardPageIndex, Field field, bool isFunctionCall)
        {
            Trace.LogInfo("[::] ExecuteOnPressedScriptOrOperation: cardPageIndex = {0}, field = {1}, isFunctionCall = {2}", cardPageIndex.ToString(), field.Name, isFunctionCall.ToString());
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionFunctionExecution pageAction = new PageActionFunctionExecution(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.ExecuteOnPressedScriptOrOperation(cardPageIndex, field, isFunctionCall, true, false));
        }
        
        public void OpenFlowFieldList(int cardPageIndex, CardItem cardItem, FlowFieldListOpenType openType, bool executeOnPressedScriptOrOperation)
        {
            Trace.LogInfo("[::] OpenFlowFieldList: cardPageIndex = {0}, field = {1}", cardPageIndex.ToString(), cardItem.Field.Name);
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionFlowFieldOpen pageAction = new PageActionFlowFieldOpen(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.OpenFlowFieldList(cardPageIndex, cardItem, openType, executeOnPressedScriptOrOperation, false));
        }

        public void OpenFlowFieldCard(int cardPageIndex, CardItem cardItem, FlowFieldListOpenType openType)
        {
            Trace.LogInfo("[::] OpenFlowFieldCard: cardPageIndex = {0}, field = {1}", cardPageIndex.ToString(), cardItem.Field.Name);
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionFlowFieldOpen pageAction = new PageActionFlowFieldOpen(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.OpenFlowFieldCard(cardPageIndex, cardItem, openType, false));
        }

        public void OpenFlowFieldReport(int cardPageIndex, CardItem cardItem, FlowFieldListOpenType openType)
        {
            Trace.LogInfo("[::] OpenFlowFieldReport: cardPageIndex = {0}, field = {1}", cardPageIndex.ToString(), cardItem.Field.Name);
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionFlowFieldOpen pageAction = new PageActionFlowFieldOpen(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.OpenFlowFieldReport(cardPageIndex, cardItem, openType, false));
        }

        public void CreateReport(int cardPageIndex, CardItem cardItem)
        {
            // cardItem may be null here; the field part is then left out of the log, and the null
            // item is still passed to PageActionReport.Create.
            Trace.LogInfo("[::] CreateReport: cardPageIndex = {0}{1}", cardPageIndex.ToString(), cardItem == null ? "" : string.Format(", field = {0}", cardItem.Field.Name));
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionReport pageAction = new PageActionReport(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.Create(cardPageIndex, cardItem, true));
        }
        
        public void OpenReportList(Page page)
        {
            Trace.LogInfo("[::] OpenReportList: page = {0}", page.Name);
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionReport pageAction = new PageActionReport(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.OpenList(page));
        }

        public void OpenReportCard(Page page)
        {
            Trace.LogInfo("[::] OpenReportCard: page = {0}", page.Name);
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionReport pageAction = new PageActionReport(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.OpenCard(page));
        }
        
        public void OpenFavorite(FavoriteId favoriteId)
        {
            Trace.LogInfo("[::] OpenFavorite: favoriteId = {0}", favoriteId.Value.ToString());
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionOpen pageAction = new PageActionOpen(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.OpenFavorite(favoriteId));
        }
        
        public void PrintHtml(int cardPageIndex, Field field)
        {
            Trace.LogInfo("[::] PrintHtml: cardPageIndex = {0}, field = {1}", cardPageIndex.ToString(), field.Name);
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionHtmlPrinting pageAction = new PageActionHtmlPrinting(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.Print(cardPageIndex, field, true));
        }
        
        public void PrintZpl(int cardPageIndex, Field field, string printerName)
        {
            Trace.LogInfo("[::] PrintZpl: cardPageIndex = {0}, field = {1}, printerName = {2}", cardPageIndex.ToString(), field.Name, printerName);
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionZplPrinting pageAction = new PageActionZplPrinting(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.Print(cardPageIndex, field, true, printerName));
        }
        
        /// <summary>
        /// Unlike the other entry methods, this returns whether the update was started, which is
        /// false only when another action is running. It runs without the progress view on a plain
        /// thread, and the outcome arrives later through the listener.
        /// </summary>
        public bool Update(int cardPageIndex, bool editedByBarcodeScan)
        {
            Trace.LogInfo("[::] Update: cardPageIndex = {0}, editedByBarcodeScan = {1}", cardPageIndex.ToString(), editedByBarcodeScan.ToString());
            if (CheckOtherActionRunning())
            {
                return false;
            }
            PageActionUpdate pageAction = new PageActionUpdate(_Controllers, _ProgressView);
            // showProgress false selects the MNPlatform thread path in the generic
            // ExecutePageAction instead of BackgroundWorkStarter.
            ExecutePageAction(pageAction,
                () => pageAction.Update(cardPageIndex, editedByBarcodeScan, true), false);
            return true;
        }
        
        /// <summary>
        /// listPageIndex is optional; null is logged as the text null and passed on unchanged to
        /// PageActionCreation.Create.
        /// </summary>
        public void Create(int? listPageIndex, Page page)
        {
            Trace.LogInfo("[::] Create: listPageIndex = {0}, page = {1}", listPageIndex.HasValue ? listPageIndex.ToString() : "null", page.Name);
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionCreation pageAction = new PageActionCreation(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.Create(listPageIndex, page, true));
        }
        
        public void OpenCard(Page page)
        {
            Trace.LogInfo("[::] OpenCard: page = {0}", page.Name);
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionOpen pageAction = new PageActionOpen(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.OpenCard(page));
        }
        
        public void NavigationMove(int cardPageIndex, NavigationType navType)
        {
            Trace.LogInfo("[::] NavigationMove: cardPageIndex = {0}, navType = {1}", cardPageIndex.ToString(), navType.ToString());
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionNavigation pageAction = new PageActionNavigation(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.Move(cardPageIndex, navType, true));
        }
        
        public void NavigationCreate(int cardPageIndex)
        {
            Trace.LogInfo("[::] NavigationCreate: cardPageIndex = {0}", cardPageIndex.ToString());
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionNavigation pageAction = new PageActionNavigation(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.Create(cardPageIndex, false, true));
        }
        
        public void OpenLookupCard(int cardPageIndex, CardItem item)
        {
            Trace.LogInfo("[::] OpenLookupCard: cardPageIndex = {0}, field = {1}", cardPageIndex.ToString(), item.Field.Name);
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionOpen pageAction = new PageActionOpen(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.OpenLookupCard(cardPageIndex, item, true));
        }
        
        /// <summary>
        /// actionBeforeRefresh is handed to the refresh action; this method never calls it itself.
        /// </summary>
        public void RefreshCard(int cardPageIndex, Action<IProgressView> actionBeforeRefresh)
        {
            Trace.LogInfo("[::] RefreshCard: cardPageIndex = {0}", cardPageIndex.ToString());
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionRefresh pageAction = new PageActionRefresh(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.RefreshCard(cardPageIndex, actionBeforeRefresh, true));
        }
        
        public void DeleteCard(int cardPageIndex)
        {
            Trace.LogInfo("[::] DeleteCard: cardPageIndex = {0}", cardPageIndex.ToString());
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionDeletion pageAction = new PageActionDeletion(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.DeleteCard(cardPageIndex, true));
        }
        
        public void OpenLookupList(int cardPageIndex, CardItem item, LookupListDialogState modalState)
        {
            Trace.LogInfo("[::] OpenLookupList: cardPageIndex = {0}, field = {1}", cardPageIndex.ToString(), item.Field.Name);
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionOpen pageAction = new PageActionOpen(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.OpenLookupList(cardPageIndex, item, modalState, true));
        }

        /// <summary>
        /// Tries a synchronous close on the calling thread first. On success, or when that close
        /// throws, the listener is notified at once and actionAfterClose receives true or false. If
        /// CloseFast returns false, the regular background Close takes over with the same callback.
        /// </summary>
        public void CloseFast(int pageIndex, Action<bool> actionAfterClose)
        {
            Trace.LogInfo("[::] CloseFast: pageIndex = {0}", pageIndex.ToString());
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionClose pageAction = new PageActionClose(_Controllers, _ProgressView);
            // Set by hand because this path bypasses ExecutePageAction. It marks the class busy
            // and gives CallResultListener the action to report.
            _CurrentPageAction = pageAction;
            _ProgressView.ProgressMessage = Strings.PLEASE_WAIT;
            try
            {
                bool success = pageAction.CloseFast(pageIndex);
                if (success)
                {
                    CallResultListener(null, () => ActionHelper.Call(actionAfterClose, true));
                    return;
                }
            }
            catch (Exception ex)
            {
                // The exception is reported to the listener and not rethrown, so the caller learns
                // of the failure only through actionAfterClose(false).
                Trace.LogError(ex);
                CallResultListener(ex, () => ActionHelper.Call(actionAfterClose, false));
                return;
            }
            // _CurrentPageAction still holds the fast-close action here, so the private overload
            // is told to skip the busy check, which would otherwise reject this very close.
            Close(pageIndex, false, actionAfterClose, true);
        }

        /// <summary>
        /// Public close, which goes through the usual busy check.
        /// </summary>
        public void Close(int pageIndex, bool byDelete, Action<bool> actionAfterClose)
        {
            Close(pageIndex, byDelete, actionAfterClose, false);
        }

        /// <summary>
        /// calledFromFastClose is true only when called from CloseFast.
        /// </summary>
        private void Close(int pageIndex, bool byDelete, Action<bool> actionAfterClose, bool calledFromFastClose)
        {
            Trace.LogInfo("[::] Close: pageIndex = {0}, byDelete = {1}", pageIndex.ToString(), byDelete.ToString());
            if (!calledFromFastClose && CheckOtherActionRunning())
            {
                return;
            }
            PageActionClose pageAction = new PageActionClose(_Controllers, _ProgressView);
            // The bool result is wrapped because the generic overload requires a reference type.
            // actionAfterClose receives the value returned by Close. If the action returned no
            // result, false is passed.
            ExecutePageAction(pageAction,
                () => new ValueTypeWrapper<bool>(pageAction.Close(pageIndex, byDelete)),
                true,
                (res) => ActionHelper.Call(actionAfterClose, res != null && res.Value));
        }
        
        /// <summary>
        /// DeletionInit receives yesAnswered and a callback. The action is made current, and the
        /// deletion started in the background, only when DeletionInit invokes that callback; until
        /// then no action is marked as running.
        /// </summary>
        public void DeleteBlob(int cardPageIndex, CardItem cardItem, string itemCaption, bool? yesAnswered)
        {
            Trace.LogInfo("[::] DeleteBlob: pageIndex = {0}, field = {1}", cardPageIndex.ToString(), cardItem.Field.Name);
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionBlob pageAction = new PageActionBlob(_Controllers, _ProgressView);
            
            pageAction.DeletionInit(cardPageIndex, cardItem, yesAnswered, delegate
            {
                ExecutePageAction(pageAction,
                    () => pageAction.Delete(cardPageIndex, cardItem, itemCaption));
            });
        }

        /// <summary>
        /// DownloadInit runs synchronously on the calling thread, with the action already marked
        /// current. If it returns true, the work is finished without a background run and
        /// CallResultListener releases the action. If it throws, the action is released and the
        /// exception is rethrown to the caller. Otherwise the download runs through
        /// ExecutePageAction.
        /// </summary>
        public void DownloadBlob(int cardPageIndex, CardItem cardItem, BlobActionOption option, string currentCacheableImagePath, MNRect rect)
        {
            Trace.LogInfo("[::] DownloadBlob: pageIndex = {0}, field = {1}", cardPageIndex.ToString(), cardItem.Field.Name);
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionBlob pageAction = new PageActionBlob(_Controllers, _ProgressView);
            _CurrentPageAction = pageAction;
            try
            {
                if (pageAction.DownloadInit(cardPageIndex, cardItem, option, currentCacheableImagePath, rect))
                {
                    // No exception and no follow-up action; this call also clears
                    // _CurrentPageAction.
                    CallResultListener(null);
                    return;
                }
            }
            catch (Exception)
            {
                _CurrentPageAction = null;
                throw;
            }
            ExecutePageAction(pageAction,
                () => pageAction.Download(cardPageIndex, cardItem, option));
        }
        
        /// <summary>
        /// With an existing path, the upload starts at once and false is returned. Otherwise
        /// UploadInit gets a callback that takes the chosen path, name and file type, and
        /// UploadInit's return value is passed back. The upload runs only when that callback fires.
        /// </summary>
        public bool UploadBlob(int cardPageIndex, CardItem cardItem, BlobActionOption option, string caption, string existingPath, MNRect rect)
        {
            Trace.LogInfo("[::] UploadBlob: pageIndex = {0}, field = {1}", cardPageIndex.ToString(), cardItem.Field.Name);
            if (CheckOtherActionRunning())
            {
                return false;
            }
            PageActionBlob pageAction = new PageActionBlob(_Controllers, _ProgressView);

            if (!string.IsNullOrEmpty(existingPath))
            {
                ExecutePageAction(pageAction,
                    () => pageAction.Upload(cardPageIndex, cardItem, option, caption, existingPath, null));
                return false;
            }
            
            try
            {
                return pageAction.UploadInit(cardPageIndex, cardItem, option,
                    (path, name, openFileType) =>
                    ExecutePageAction(pageAction,
                        () =>
                        {
                            // Runs inside the started work, so anything it throws is handed to the
                            // listener as the action's exception, like other action errors.
                            FileOpenSaveHelper.CheckExtension(path, openFileType, Strings.FORMAT_ERROR);
                            pageAction.Upload(cardPageIndex, cardItem, option, caption, path, name);
                        }), rect);
            }
            catch (Exception)
            {
                // The callback may already have marked the action current. Clearing it here keeps
                // a failed start from blocking later requests, and the exception is then rethrown.
                _CurrentPageAction = null;
                throw;
            }
        }

        /// <summary>
        /// loadLists is forwarded to Restore. The outcome is reported to the listener like any
        /// other action.
        /// </summary>
        public void RestorePages(PagesState state, bool loadLists)
        {
            Trace.LogInfo("[::] RestorePages");
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionRestore pageAction = new PageActionRestore(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.Restore(state, loadLists));
        }

        public void ReopenFailedSyncPages(VisibleChangeLogItem item)
        {
            Trace.LogInfo("[::] ReopenFailedSyncPages: chnage log id = {0}", item.Id.ToString());
            if (CheckOtherActionRunning())
            {
                return;
            }
            PageActionReopen pageAction = new PageActionReopen(_Controllers, _ProgressView);
            ExecutePageAction(pageAction,
                () => pageAction.Reopen(item));
        }

        /// <summary>
        /// Shorthand for an action that has no result of interest and runs with the progress view.
        /// </summary>
        private void ExecutePageAction(PageActionBase pageAction, Action startAction)
        {
            ExecutePageAction(pageAction, startAction, true);
        }

        /// <summary>
        /// Adapts an Action to the generic overload by returning a wrapped true. No finishedAction
        /// is given, so that value is dropped after the listener is called.
        /// </summary>
        private void ExecutePageAction(PageActionBase pageAction, Action startAction, bool showProgress)
        {
            ExecutePageAction(pageAction,
                () =>
                {
                    startAction();
                    return new ValueTypeWrapper<bool>(true);
                },
                showProgress,
                null);
        }

        /// <summary>
        /// Marks the action current, records whether it starts in connected offline mode, then runs
        /// it off the calling thread. With progress, BackgroundWorkStarter runs the work and passes
        /// the exception and result to CallResultListener. Without progress, a raw thread catches
        /// and logs the exception itself and posts the same call through BeginInvoke.
        /// finishedAction runs after the listener and receives the result, which in the thread path
        /// stays null when the work threw.
        /// </summary>
        private void ExecutePageAction<T>(PageActionBase pageAction, Func<T> startFunction, bool showProgress, Action<T> finishedAction) where T : class
        {
            _CurrentPageAction = pageAction;
            try
            {
                _ProgressView.ProgressMessage = Strings.PLEASE_WAIT;
                // Captured once before the work starts. The private run method reads this flag to
                // choose between the direct path and the transaction-and-sync path, so a
                // connection change during the run does not switch paths.
                pageAction.IsStartedInConnectedOfflineMode = ConnectionStateManager.Inst.IsConnectedOffline;
                if (showProgress)
                {
                    BackgroundWorkStarter.StartWithRet(_ProgressView,
                       (p) => ExecutePageAction(pageAction, startFunction),
                       (ex, res) => CallResultListener(ex, () => ActionHelper.Call(finishedAction, res)));
                }
                else
                {
                    MNPlatform.Inst.StartThread(() =>
                    {
                        // res stays null when the work throws; exception stays null when it
                        // completes.
                        T res = null;
                        Exception exception = null;
                        try
                        {
                            res = ExecutePageAction(pageAction, startFunction);
                        }
                        catch (Exception ex)
                        {
                            Trace.LogError(ex);
                            exception = ex;
                        }
                        // The listener call is posted through BeginInvoke instead of being made on
                        // this worker thread.
                        MNPlatform.Inst.BeginInvoke(() =>
                            CallResultListener(exception, () => ActionHelper.Call(finishedAction, res)));
                    });
                }
            }
            catch (Exception)
            {
                // Only failures while starting the work land here. The action is released so the
                // class does not stay busy, and the exception is not passed on.
                _CurrentPageAction = null;
            }
        }
        
        /// <summary>
        /// Collects the outcome of the immediate synchronization, so the caller can inspect it
        /// after SynchChangeLogItems returns: the failing item with its exception, or an exception
        /// not tied to any item. Finish, change and cancel notifications are ignored.
        /// </summary>
        private class SynchResultListener : ISynchResultListener
        {
            /// <summary>
            /// Gives access to the page infos and init params of the action whose changes are being
            /// synchronized.
            /// </summary>
            public PageActionBase _PageAction;

            public SynchResultListener(PageActionBase pageAction)
            {
                _PageAction = pageAction;
            }

            public Exception ExceptionOfChangeLogItem { get; private set; }
            public VisibleChangeLogItem FailedChanglogItem { get; private set; }
            public Exception UnknownException { get; private set; }

            void ISynchResultListener.OnSynchFinished(bool noItemsToSynch) { }
            void ISynchResultListener.OnSynchFailed(VisibleChangeLogItem changeLogItem, Exception ex)
            {
                // Each call overwrites the previous one, so only the last reported item and
                // exception are kept.
                FailedChanglogItem = changeLogItem;
                ExceptionOfChangeLogItem = ex;
            }
            void ISynchResultListener.OnSynchFailedUnknown(Exception ex)
            {
                UnknownException = ex;
            }
            /// <summary>
            /// Applies a function call's return value to the open card the call came from.
            /// </summary>
            void ISynchResultListener.OnSynchProgress(VisibleChangeLogItem changeLogItem, string functionCallReturnValue, int index, int count)
            {
                // Only synchronized function-call items with a non-empty return value are applied;
                // every other progress report is ignored.
                if (changeLogItem.Type != CLType.FunctionCall || !changeLogItem.IsStatusSynchronized || string.IsNullOrEmpty(functionCallReturnValue))
                {
                    return;
                }
                // Scans from the topmost opened page down to index 1, and the first match wins;
                // index 0 is never checked. Example: with 4 opened pages, indexes 3, 2 and 1 are
                // tried in that order.
                for (int i = _PageAction.PageInfosManager.GetOpenedCount() - 1; i > 0; i--)
                {
                    CardPageInfo cardPageInfo = _PageAction.PageInfosManager.GetOpened(i) as CardPageInfo;
                    if (cardPageInfo != null && cardPageInfo.Page.Name == changeLogItem.PageName && cardPageInfo.Card.OfflineCardId == changeLogItem.CardId)
                    {
                        // Runs field control on page i with the returned value, using a new action
                        // built from the same init params.
                        new PageActionFieldControl(_PageAction.InitParams).Execute(i, functionCallReturnValue);
                        return;
                    }
                }
            }
            void ISynchResultListener.OnChangeLogItemsChanged(bool refresh, bool force) { }
            void ISynchResultListener.OnSynchCancelled() { }
        }

        /// <summary>
        /// Runs the start function on the worker thread. Outside connected offline mode, it only
        /// runs the action and signals that change-log items may have changed. In connected offline
        /// mode, the action and an immediate upload of its pending change-log items share one
        /// database transaction. Sync failures are sorted three ways: a disconnection skips the
        /// refresh, a failure of the first item is thrown, and a failure of a later item is shown
        /// after refreshing.
        /// </summary>
        private U ExecutePageAction<U>(PageActionBase pageAction, Func<U> startFunction)
        {
            U res = default(U);
            if (!pageAction.IsStartedInConnectedOfflineMode)
            {
                try
                {
                    res = ExecutePageActionReal(pageAction, startFunction);
                }
                catch (CreationCanceledException) 
                {
                    //this is not an error, creation was explicitly canceled by the user
                }
                // Called even when creation was cancelled, so change-log listeners are notified
                // either way.
                ConnectionStateManager.Inst.OnChangeLogItemsChanged();
                return res;
            }
            SynchResultListener synchResultListener = new SynchResultListener(pageAction);
            // Set when an item other than the first pending one failed for a reason other than
            // lost connection. The pages are then still refreshed, and the error is shown at the
            // end instead of thrown.
            bool notInitialChangeLogError = false;
            // Only checked for null below: a disconnection during sync skips the page refresh and
            // is not raised as an error by this method.
            Exception noConnectionException = null;
            List<VisibleChangeLogItem> changeLogItems = null;
            try
            {
                // Returning early from the delegate ends only the delegate. The code after the
                // transaction still runs, with changeLogItems possibly empty.
                SessionManager.Instance.DatabaseManager.RunInTransaction(() =>
                {
                    bool cancelled = false;                    
                    try
                    {
                        res = ExecutePageActionReal(pageAction, startFunction);
                    }
                    catch (CreationCanceledException)
                    {
                        //this is not an error, creation was explicitly canceled by the user
                        cancelled = true;
                    }
                    // Only items that still need upload are loaded. The list is a local copy, so
                    // HandleCanceledCardCreation can remove entries from it.
                    changeLogItems = new ChangeLogItemLoader().LoadChangeLogItems(UploadNeededType.UploadedNeededPendingOnly).ToList();
                    if (changeLogItems.Count() == 0)
                    {
                        return;
                    }
                    // A cancelled creation first discards its own trailing change-log items and
                    // closes the pages above the unsaved card. Other items may remain to be
                    // synchronized, hence the second empty check.
                    if (cancelled)
                    {
                        HandleCanceledCardCreation(pageAction, changeLogItems);
                    }
                    if (changeLogItems.Count() == 0)
                    {
                        return;
                    }
                    // The synchronizer reports through synchResultListener, whose properties are
                    // read right after SynchChangeLogItems returns.
                    OfflineChangeSynchronizer changeSynchronizer = new OfflineChangeSynchronizer(synchResultListener, _ProgressView, null, true);
                    changeSynchronizer.SetChangeLogItems(changeLogItems);
                    changeSynchronizer.SynchChangeLogItems(false, true);
                    if (synchResultListener.UnknownException != null)
                    {
                        // A disconnection is recorded instead of thrown, and the per-item checks
                        // below still run.
                        if (AldeLinServiceCaller.IsDisconnectedException(synchResultListener.UnknownException))
                        {
                            noConnectionException = synchResultListener.UnknownException;
                        }
                        else
                        {
                            // Any other unknown failure resets the page infos and is reported to
                            // the connection state manager together with the failed item, which
                            // may be null. The method then aborts by throwing out of the
                            // transaction delegate.
                            pageAction.PageInfosManager.Reset();
                            ConnectionStateManager.Inst.OnSyncErrorOccured(synchResultListener.UnknownException, synchResultListener.FailedChanglogItem);
                            throw synchResultListener.UnknownException;
                        }
                    }
                    if (synchResultListener.ExceptionOfChangeLogItem != null)
                    {
                        if (AldeLinServiceCaller.IsDisconnectedException(synchResultListener.ExceptionOfChangeLogItem))
                        {
                            noConnectionException = synchResultListener.ExceptionOfChangeLogItem;
                        }
                        else
                        {
                            // Reference comparison with the first pending item. When that item
                            // failed, the error is thrown: a missing card closes the pages that
                            // show it, and any other error resets the page infos.
                            if (synchResultListener.FailedChanglogItem == changeLogItems.First())
                            {
                                if (synchResultListener.ExceptionOfChangeLogItem is CardNotFoundException)
                                {
                                    ClosePagesIfCardDeleted(pageAction.PageInfosManager, (CardNotFoundException)synchResultListener.ExceptionOfChangeLogItem);
                                }
                                else
                                {
                                    pageAction.PageInfosManager.Reset();
                                }
                                throw synchResultListener.ExceptionOfChangeLogItem;
                            }
                            else
                            {
                                // A later item failed, so the error is deferred: pages are
                                // refreshed first and the error is shown at the end.
                                notInitialChangeLogError = true;
                            }
                        }
                    }
                    ConnectionStateManager.Inst.OnChangeLogItemsChanged();                    
                });
            }
            catch (CardModifiedException cardModifiedEx)
            {
                CardModifiedException newEx = null;
                try 
                {
                    RefreshPageIfOtherUserHasModified(pageAction, synchResultListener.FailedChanglogItem);
                    newEx = new CardModifiedException(Strings.ERROR_CARD_HAS_MODIFIED_BY_OTHER_USER + "\n" + Strings.CARD_WILL_BE_REFRESHED, cardModifiedEx.InnerException); 
                }
                catch (Exception ex) { Trace.LogError(ex); }
                if (newEx != null)
                {
                    throw newEx;
                }
                else
                {
                    throw;
                }
            }
            // Skipped whenever a sync exception was a disconnection. Otherwise the pages touched
            // by synchronized items are refreshed, then the drill-downs.
            if (noConnectionException == null)
            {
                try
                {
                    _ProgressView.ProgressMessage = Strings.PLEASE_WAIT;
                    // For a deferred later-item CardModifiedException, the card of the failed item
                    // is reloaded before the general refresh.
                    if (notInitialChangeLogError && synchResultListener.ExceptionOfChangeLogItem is CardModifiedException)
                    {
                        RefreshPageIfOtherUserHasModified(pageAction, synchResultListener.FailedChanglogItem);
                    }
                    RefreshPages(pageAction, changeLogItems);
                    RefreshDrillDowns(pageAction);
                }
                catch (CardKeyConstraintException ex)
                {
                    Trace.LogError(ex);
                    _ProgressView.Show(Strings.ERROR_TITLE, Strings.ERROR_ITEM_ALREADY_EXISTS_IN_CLIENT_DB);
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                }
            }
            // The deferred later-item failure is reported to the connection state manager without
            // an exception, and shown to the user with the item's error text.
            if (notInitialChangeLogError)
            {
                ConnectionStateManager.Inst.OnSyncErrorOccured(null, synchResultListener.FailedChanglogItem);
                _ProgressView.Show(Strings.ERROR_TITLE, string.Format(Strings.PROMPT_UPDATE_SYNC_ERROR, synchResultListener.FailedChanglogItem.ErrorText));
            }
            return res;
        }

        /// <summary>
        /// Undoes a card creation the user cancelled. The first opened card page from index 1 that
        /// has no offline card id is taken as the unsaved card, and every page after it is marked
        /// closed. Change-log items are then deleted from the database and from the list, starting
        /// at the end, up to and including the latest Creation item, whose card is marked for
        /// delete. Example: items [Update A, Creation B, Update B] leave only [Update A].
        /// </summary>
        private static void HandleCanceledCardCreation(PageActionBase pageAction, List<VisibleChangeLogItem> changeLogItems)
        {
            bool found = false;
            for (int i = 1; i < pageAction.PageInfosManager.GetOpenedCount(); i++)
            {
                PageInfo pageInfo = pageAction.PageInfosManager.GetOpened(i);
                if (!found)
                {
                    CardPageInfo cardPageInfo = pageInfo as CardPageInfo;
                    if (cardPageInfo != null && cardPageInfo.Card.OfflineCardId == null)
                    {
                        found = true;
                    }
                }
                else
                {
                    // The cast requires every page after the unsaved card to be a
                    // ListAndCardPageInfo.
                    ListAndCardPageInfo cardPageInfo = (ListAndCardPageInfo)pageInfo;
                    cardPageInfo.SetModificationTypeToClosed();
                }
            }
            // If no Creation item exists, every pending item is deleted.
            for (int i = changeLogItems.Count - 1; i >= 0; i--)
            {
                VisibleChangeLogItem item = changeLogItems[i];
                SessionManager.Instance.DatabaseManager.DeleteChangeLogItem(item);
                changeLogItems.RemoveAt(i);
                if (item.Type == CLType.Creation)
                {
                    SessionManager.Instance.DatabaseManager.MarkCardForDelete(SessionManager.Instance.Configuration.GetPageByName(item.PageName), item.CardId);
                    break;
                }
            }
        }

        /// <summary>
        /// Checks each opened list or card page against the synchronized change-log items and adds
        /// at most one RefreshedInfo per page. Cards are then refreshed first, and non-closed lists
        /// after them.
        /// </summary>
        private static void RefreshPages(PageActionBase pageAction, IList<VisibleChangeLogItem> changeLogItems)
        {
            for (int i = 0; i < pageAction.PageInfosManager.GetOpenedCount(); i++)
            {
                PageInfo pageInfo = pageAction.PageInfosManager.GetOpened(i);
                ListPageInfo listPageInfo = pageInfo as ListPageInfo;
                CardPageInfo cardPageInfo = pageInfo as CardPageInfo;
                if (listPageInfo == null && cardPageInfo == null)
                {
                    continue;
                }
                foreach (VisibleChangeLogItem item in changeLogItems)
                {
                    // Items are scanned in order, and scanning stops at the first one not yet
                    // synchronized, so later items never cause a refresh even if they were
                    // synchronized. Example: statuses [synced, failed, synced] let only the first
                    // item match.
                    if (!item.IsStatusSynchronized)
                    {
                        break;
                    }
                    if (listPageInfo != null)
                    {
                        if (listPageInfo.Page.Name != item.PageName)
                        {
                            continue;
                        }
                        if (PageActionFieldControl.ContainsRefreshedPage(listPageInfo, pageAction.RefreshedInfos))
                        {
                            break;
                        }
                        pageAction.RefreshedInfos.Add(new RefreshedInfo(listPageInfo));
                        break;
                    }
                    else if (cardPageInfo.Card.Page.Name == item.PageName)
                    {
                        if (!PageActionFieldControl.ContainsRefreshedPage(cardPageInfo, pageAction.RefreshedInfos))
                        {
                            pageAction.RefreshedInfos.Add(new RefreshedInfo(cardPageInfo));
                        }
                        // A matching creation item switches the card's favorite menu state to Add.
                        if (item.Type == CLType.Creation)
                        {
                            cardPageInfo.HasFavoriteMenu = ListAndCardControllerBase.FavoriteMenu.Add;
                        }
                        break;
                    }
                }
            }
            // Cards are refreshed before lists; the list loop below also sees any infos that the
            // card refreshes added.
            RefreshCardsWithFieldControl(pageAction, 0);
            foreach (RefreshedInfo refreshedInfo in pageAction.RefreshedInfos)
            {
                // Closed pages, and infos with no page info such as drill-downs, are skipped.
                if (refreshedInfo.PageInfo != null && refreshedInfo.PageInfo.ModificationType != PageModificationType.Closed)
                {
                    ListPageInfo listPageInfo = refreshedInfo.PageInfo as ListPageInfo;
                    if (listPageInfo != null)
                    {
                        new PageActionRefresh(pageAction.InitParams).RefreshListSimple(listPageInfo, false);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the card pages among RefreshedInfos from startIndex on. The count is taken up
        /// front, and if the refreshes added infos, the method recurses for only the new tail.
        /// Example: 3 infos grow to 5, so a second call handles indexes 3 and 4.
        /// </summary>
        private static void RefreshCardsWithFieldControl(PageActionBase pageAction, int startIndex)
        {
            int refreshedCount = pageAction.RefreshedInfos.Count;
            for (int i = startIndex; i < refreshedCount; i++)
            {
                RefreshedInfo refreshedInfo = pageAction.RefreshedInfos[i];
                if (refreshedInfo.PageInfo != null && refreshedInfo.PageInfo.ModificationType != PageModificationType.Closed)
                {
                    CardPageInfo cardPageInfo = refreshedInfo.PageInfo as CardPageInfo;
                    if (cardPageInfo != null)
                    {
                        new PageActionRefresh(pageAction.InitParams).RefreshCard(cardPageInfo.Index, null, true);
                    }
                }
            }
            if (pageAction.RefreshedInfos.Count > refreshedCount)
            {
                RefreshCardsWithFieldControl(pageAction, refreshedCount);
            }
        }

        /// <summary>
        /// Handles the RefreshedInfos that have no page info. For each distinct combination of page
        /// name, offline card id, field and relation number, the card is loaded from the local
        /// database, and its drill-down list is downloaded again, or its drill-down card when
        /// IsDrillDownCard is set. Duplicate combinations are refreshed only once.
        /// </summary>
        private static void RefreshDrillDowns(PageActionBase pageAction)
        {
            List<RefreshedInfo> refreshedDrilldownCardInfos = new List<RefreshedInfo>();
            foreach (RefreshedInfo info in pageAction.RefreshedInfos)
            {
                if (info.PageInfo == null)
                {
                    bool found = false;
                    foreach (RefreshedInfo refreshedInfo in refreshedDrilldownCardInfos)
                    {
                        if ((refreshedInfo.Card.Page.Name != info.Card.Page.Name) || (refreshedInfo.Card.OfflineCardId != info.Card.OfflineCardId))
                        {
                            continue;
                        }

                        // A null field matches only another null field; the name check below runs
                        // only when both fields are set.
                        if (refreshedInfo.Field == null && info.Field != null)
                        {
                            continue;
                        }

                        if (refreshedInfo.Field != null && info.Field == null)
                        {
                            continue;
                        }

                        if (refreshedInfo.Field != null && refreshedInfo.Field.Name != info.Field.Name)
                        {
                            continue;
                        }

                        if (refreshedInfo.Relation.No != info.Relation.No)
                        {
                            continue;
                        }
                        found = true;
                        break;
                    }
                    if (!found)
                    {
                        //we have to refresh the card in the database
                        if (!info.IsDrillDownCard)
                        {
                            // The card is loaded from the local database by page and offline id
                            // before the download.
                            AldeLin.Card.Card card = new CardDownloader().Load(new CardLoadParam(info.Card.Page, info.Card.OfflineCardId)).Current.Card;
                            PageActionFieldControl.DownloadDrillDownList(card, info.Field, info.Relation, null, true, null, pageAction.InitParams.ProgressView);
                        }
                        else
                        {
                            AldeLin.Card.Card card = new CardDownloader().Load(new CardLoadParam(info.Card.Page, info.Card.OfflineCardId)).Current.Card;
                            PageActionFieldControl.DownloadDrillDownCard(card, info.Relation, true, null, pageAction.InitParams.ProgressView);
                        }
                        refreshedDrilldownCardInfos.Add(info);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes only the first opened card page that shows the item's card, matched by page
        /// name and offline card id.
        /// </summary>
        private static void RefreshPageIfOtherUserHasModified(PageActionBase pageAction, VisibleChangeLogItem changeLogItem)
        {
            for (int i = 0; i < pageAction.PageInfosManager.GetOpenedCount(); i++)
            {
                PageInfo page = pageAction.PageInfosManager.GetOpened(i);
                CardPageInfo cardPageInfo = page as CardPageInfo;
                if (cardPageInfo != null && cardPageInfo.Card.Page.Name == changeLogItem.PageName && cardPageInfo.Card.OfflineCardId == changeLogItem.CardId)
                {
                    new PageActionRefresh(pageAction.InitParams).RefreshCardSimple(cardPageInfo, false);
                    return;
                }
            }
        }

        /// <summary>
        /// Closes the first opened card page whose card the exception refers to. If the page at the
        /// previous index is a list, the card is removed from it. Only one card page is handled.
        /// </summary>
        private static void ClosePagesIfCardDeleted(PageInfosManager pageInfosManager, CardNotFoundException ex)
        {
            for (int i = 0; i < pageInfosManager.GetOpenedCount(); i++)
            {
                PageInfo page = pageInfosManager.GetOpened(i);
                CardPageInfo cardPageInfo = page as CardPageInfo;
                if (cardPageInfo != null && ex.DoesBelongToCard(cardPageInfo.Card))
                {
                    pageInfosManager.Close(i);
                    // After the page at index i is closed, i - 1 is the page that came before it.
                    PageInfo listPageInfoBase = pageInfosManager.GetOpened(i - 1);
                    ListPageInfo listPageInfo = listPageInfoBase as ListPageInfo;
                    if (listPageInfo != null)
                    {
                        new ListItemsManager(listPageInfo, false).RemoveItem(cardPageInfo.Card);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Common core of both run paths. Open offline cards are reloaded first, and default(K) is
        /// returned without running the action when that reload closed a dependent list. A
        /// cancelled online call is logged and also yields default(K). Afterwards, except for
        /// restores, changed predefined filters are checked.
        /// </summary>
        private K ExecutePageActionReal<K>(PageActionBase pageAction, Func<K> startFunction)
        {
            K res = default(K);
            if (!ReloadCardsFromDb(pageAction))
            {
                return res;
            }
            try
            {
                res = startFunction();
            }
            catch (OnlineCallCanceledException ex)
            {
                Trace.LogError(ex);
            }
            if (!(pageAction is PageActionRestore))
            {
                CheckPredefinedFilterChange(pageAction);
            }
            return res;
        }

        private void CallResultListener(Exception ex)
        {
            CallResultListener(ex, null);
        }

        /// <summary>
        /// Takes and clears the current action before notifying, so the listener and actionAfter
        /// can already start another action without being rejected as busy. actionAfter runs even
        /// when Destroy has removed the listener.
        /// </summary>
        private void CallResultListener(Exception ex, Action actionAfter)
        {
            PageActionBase a = _CurrentPageAction;
            _CurrentPageAction = null;
            if (_ResultListener != null)
            {
                _ResultListener.OnPageActionProcessed(ex, a.PageInfosManager.AllPageInfos, a.Result);
            }
            if (actionAfter != null)
            {
                actionAfter();
            }
        }

        #region helpers
        
        /// <summary>
        /// Shows the update-in-progress warning and returns true while an action is current.
        /// </summary>
        private bool CheckOtherActionRunning()
        {
            if (_CurrentPageAction == null)
            {
                return false;
            }
            Trace.LogInfo("[::] CheckOtherActionRunning: true");
            MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.WARNING_UPDATE_IN_PROGRESS, null);
            return true;
        }
        
        /// <summary>
        /// Looks for a card page whose edits changed a value that a child page's predefined filter
        /// depends on. If one is found, it warns the user (except on the portal platform) and
        /// closes the child page, which is the page right after the card by index. Only the first
        /// such card is handled.
        /// </summary>
        protected void CheckPredefinedFilterChange(PageActionBase pageAction)
        {
            for (int i = 1; i < pageAction.PageInfosManager.GetOpenedCount(); i++)
            {
                CardPageInfo cardPageInfo = pageAction.PageInfosManager.GetOpened(i) as CardPageInfo;
                if (cardPageInfo == null)
                {
                    continue;
                }
                // A card on the top page has no child to check, so scanning ends.
                if (cardPageInfo.Index + 1 > pageAction.PageInfosManager.GetOpenedCount() - 1)
                {
                    return;
                }
                ListAndCardPageInfo listOfCardPageInfo = (ListAndCardPageInfo)pageAction.PageInfosManager.GetOpened(cardPageInfo.Index + 1);
                if (listOfCardPageInfo.HierarchyItem == null)
                {
                    continue;
                }
                // Scanning stops entirely, not just for this card, when the child was not opened
                // through a field of this card's page.
                if (listOfCardPageInfo.HierarchyItem.PageName != cardPageInfo.Page.Name || listOfCardPageInfo.HierarchyItem.FieldName == null)
                {
                    return;
                }
                Relation relation = cardPageInfo.Page.GetFieldByName(listOfCardPageInfo.HierarchyItem.FieldName).Relations[listOfCardPageInfo.HierarchyItem.RelationNo];
                bool predefModified = false;
                // Original and current card items are compared position by position, so both cards
                // must list the same fields in the same order. Example: if Customer changed from
                // C1 to C2 and a filter maps Customer to the list's Customer No. criterion, which
                // still holds C1, predefModified becomes true.
                for (int j = 0; j < cardPageInfo.Card.Items.Count; j++)
                {
                    CardItem oriItem = cardPageInfo.OriginalCard.Items[j];
                    CardItem newItem = cardPageInfo.Card.Items[j];
                    if (!oriItem.ValueOriginal.Equals(newItem.ValueModified))
                    {
                        Filter filter = relation.Filters.FirstOrDefault(f => f.SourceField != null && f.SourceField.Name == oriItem.Field.Name);
                        if (filter != null)
                        {
                            ListPageInfo listPageInfoTyped = listOfCardPageInfo as ListPageInfo;
                            if (listPageInfoTyped == null)
                            {
                                // A child card counts as changed only if its destination field now
                                // holds a value that differs from the new source value.
                                CardPageInfo cardPageInfoTyped = (CardPageInfo)listOfCardPageInfo;
                                if (cardPageInfoTyped.Card.GetCardItemByField(filter.DestField).ValueModified.Equals(newItem.ValueModified))
                                {
                                    //the predefined filter did not change even though it's its source field value did
                                }
                                else
                                {
                                    predefModified = true;
                                    break;
                                }
                            }
                            else
                            {
                                // For a child list, a destination field without a predefined
                                // criterion is ignored.
                                ListFilterCriteria fc = listPageInfoTyped.Filter.Predefined.FirstOrDefault(f => f.Field.Name == filter.DestField.Name);
                                if (fc == null)
                                {
                                    continue;
                                }
                                if (!fc.FieldValue.Equals(newItem.ValueModified))
                                {
                                    predefModified = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (predefModified)
                {
                    if (MNPlatform.Inst.PlatformType != MNPlatformType.Portal)
                    {
                        _ProgressView.Show(Strings.WARNING_TITLE, string.Format(Strings.WARNING_PREDEFINED_FILTER_CHANGED, CardTitleHelper.GetTitle(cardPageInfo.Card)));
                    }
                    // Closes the child through a new close action built from the same init params;
                    // this does not go through this class's busy check.
                    new PageActionClose(pageAction.InitParams).Close(listOfCardPageInfo.Index, false);
                    return;
                }
            }
        }

        /// <summary>
        /// Re-reads from the local database every open offline card that has an offline id; a card
        /// missing from the database is logged and skipped. When the stored key differs from the
        /// shown one, the page's card is updated to the loaded data, and the list page right after
        /// it is checked. A different relation closes that list and returns false, so the pending
        /// action is skipped. Otherwise, predefined criteria that differ are copied from the card
        /// and the list is refreshed.
        /// </summary>
        protected bool ReloadCardsFromDb(PageActionBase pageAction)
        {
            int? cardDeletedAtIndex = null;
            AldeLin.Card.Card deletedCard = null;
            CardDownloader cardDL = new CardDownloader();
            for (int i = 0; i < pageAction.PageInfosManager.GetOpenedCount(); i++)
            {
                PageInfo pageInfo = pageAction.PageInfosManager.GetOpened(i);
                CardPageInfo cardPageInfo = pageInfo as CardPageInfo;
                if (cardPageInfo != null)
                {
                    if (cardPageInfo.Card.Page.IsOffline && cardPageInfo.Card.OfflineCardId != null)
                    {
                        AldeLin.Card.Card loadedCard;
                        try
                        {
                            loadedCard = cardDL.Load(new CardLoadParam(cardPageInfo.Page, cardPageInfo.Card.OfflineCardId)).Current.Card;
                        }
                        catch (CardNotFoundException ex)
                        {
                            Trace.LogError(ex);
                            continue;
                        }
                        // A changed key is the trigger; cards whose key is unchanged are left as
                        // they are, even if other values differ.
                        if (loadedCard.Key != cardPageInfo.Card.Key)
                        {
                            cardDeletedAtIndex = i;
                            deletedCard = cardPageInfo.Card;
                            AldeLin.Card.Card clone = cardPageInfo.Card.Clone();
                            clone.Replace(loadedCard);
                            cardPageInfo.SetCard(clone, TagNameHelper.GetCardTagNameByCard(clone));
                            cardPageInfo.Card.Replace(loadedCard);
                        }
                    }
                }
                else
                {
                    ListPageInfo listPageInfo = pageInfo as ListPageInfo;
                    // Only a list directly after the re-keyed card is checked, and only the most
                    // recent re-keyed card is remembered.
                    if (listPageInfo != null && cardDeletedAtIndex.HasValue && cardDeletedAtIndex.Value == i - 1)
                    {
                        cardPageInfo = pageAction.PageInfosManager.GetOpenedCard(i - 1);
                        // The relation is looked up on the captured card's field by the list's
                        // hierarchy relation number, then compared by number with the relation the
                        // current card item holds.
                        Relation relation = deletedCard.GetCardItemByField(listPageInfo.HierarchyItem.FieldName).Field.Relations[listPageInfo.HierarchyItem.RelationNo];
                        Relation oldRelation = cardPageInfo.Card.GetCardItemByField(listPageInfo.HierarchyItem.FieldName).Relation;
                        if (relation.No != oldRelation.No)
                        {
                            if (MNPlatform.Inst.PlatformType != MNPlatformType.Portal)
                            {
                                _ProgressView.Show(Strings.WARNING_TITLE, string.Format(Strings.WARNING_PREDEFINED_FILTER_CHANGED, CardTitleHelper.GetTitle(cardPageInfo.Card)));
                            }
                            new PageActionClose(pageAction.InitParams).Close(listPageInfo.Index, false);
                            return false;
                        }
                        bool predefModified = false;
                        IList<FilterCriteria> predefFilters = FilterHelper.GetCardPredefinedFilters(cardPageInfo.Card, oldRelation);
                        foreach (ListFilterCriteria fc in listPageInfo.Filter.Predefined)
                        {
                            foreach (FilterCriteria pc in predefFilters)
                            {
                                // Criteria are matched by field name, and a differing value is
                                // overwritten with the card's value.
                                if (pc.Field.Name == fc.Field.Name && pc.FieldValue.GetReal() != fc.FieldValue.GetReal())
                                {
                                    fc.FieldValue.SetReal(pc.FieldValue.GetReal(), true);
                                    predefModified = true;
                                }
                            }
                        }
                        if (predefModified)
                        {
                            new PageActionRefresh(pageAction.InitParams).RefreshListSimple(listPageInfo);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Drops the listener so that completions arriving later notify nobody; a running action
        /// still finishes and is released.
        /// </summary>
        public void Destroy()
        {
            _ResultListener = null;
        }
        
        #endregion helpers
    }
}
