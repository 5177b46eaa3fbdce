/*
 * Uploads the device's offline change log items to the server and later merges their server-side
 * statuses back into the local database. UploadChangeLogItems runs ThreadUpload inline or through
 * BackgroundWorkStarter; ThreadUpload builds one UploadChangeLogInfo per item marked for upload,
 * sends them in chunks of at most 100 with a blob upload always sent alone, marks each sent item
 * as uploaded and reports progress and outcome to the listener through BeginInvoke.
 * RefreshStatusesSync pages through this device's server records with a bookmark key and merges
 * status, error text, card keys, parent keys and modified values into the local items. It then
 * writes key changes and state changes in transactions of 10 and 100. Upload and refresh share the
 * "ChangeLogLastModified" setting: ThreadUpload seeds it from "ServerTime" before the first
 * upload, and every status download uses it as a lower time bound.
 */
using System;
using System.Collections.Generic;
using AldeLin.Model;
using AldeLin.Utils;
using AldeLin.Model.Configuration;
using AldeLin.Card;
using AldeLin.Offline;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;
using AldeLin.Card.FieldValues;
using System.Linq;
using AldeLin.Resources.Strings;
using AldeLin.Database;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.Data;
using System.Runtime.Serialization.Json;
using AldeLin.Utils.Blob;
using AldeLin.Utils.SystemIO;
using AldeLin.List;

namespace AldeLin.Synchronization
{
    /// <summary>
    /// Fields and helpers such as _ProgressView, _IsSynchronous, _Cancellation, _OfflineFileHelper,
    /// BeginInvoke, ModifyChangeLogState, GetUploadedStatus, DownloadCardByKey and
    /// SpreadCardKeyToChangeLogs are not declared here and come from OfflineChangeProcessorBase. An
    /// instance holds one listener, which receives every upload and refresh notification.
    /// </summary>
    public class OfflineChangeUploader : OfflineChangeProcessorBase
    {
        /// <summary>
        /// This one value sets four limits: the largest upload chunk, the page size of the status
        /// download, the row limit of GetChangeLogItem, and the number of state writes per
        /// transaction in RefreshStatusesSync. Changing it changes all four together.
        /// </summary>
        private const int STATUS_DOWNLOAD_CHUNK_SIZE = 100;

        /// <summary>
        /// Set by the constructor and cleared by UnregisterListener. Notifications are posted with
        /// BeginInvoke, so they can run after the listener has been cleared.
        /// </summary>
        private IUploadResultListener _UploadListener;

        #region Public methods

        /// <summary>
        /// Passes false for isSynchronous, so uploads started through this constructor run on a
        /// background worker.
        /// </summary>
        public OfflineChangeUploader(IUploadResultListener uploadListener, IProgressView progressView)
            : this(uploadListener, progressView, false)
        {
        }

        /// <summary>
        /// isSynchronous affects only UploadChangeLogItems. RefreshStatuses always starts
        /// background work, whatever this flag says.
        /// </summary>
        public OfflineChangeUploader(IUploadResultListener uploadListener, IProgressView progressView, bool isSynchronous)
            : base(progressView, isSynchronous)
        {
            _UploadListener = uploadListener;
        }

        /// <summary>
        /// refreshPossible is not used by the upload logic. It is passed unchanged to the
        /// listener's failure and finish callbacks. Entries in changeLogItems are later found again
        /// by their position, so the list must not be reordered or changed while an upload is
        /// running.
        /// </summary>
        public void UploadChangeLogItems(IList<VisibleChangeLogItem> changeLogItems, bool refreshPossible)
        {
            if (_IsSynchronous)
            {
                // Runs on the caller's thread. ThreadUpload catches its own exceptions and reports
                // them to the listener, so none reach the caller here.
                ThreadUpload(_ProgressView, changeLogItems, refreshPossible);
            }
            else
            {
                // In background mode, results and errors reach the caller only through the
                // listener callbacks that ThreadUpload posts. The completion delegate passes the
                // exception to OnThreadFinished.
                BackgroundWorkStarter.Start(_ProgressView,
                    delegate(IProgressView p)
                    {
                        ThreadUpload(p, changeLogItems, refreshPossible);
                    },
                    delegate(Exception ex)
                    {
                        OnThreadFinished(ex);
                    });
            }
        }

        /// <summary>
        /// Only the server is called. The local change log row is left unchanged, and the item is
        /// identified by device id, item id and creation time.
        /// </summary>
        public void RevertChangeLogItem(ChangeLogItem changeLogItem, bool allOfTheCard)
        {
            var clientInfo = CreateClientInfo();

            SessionManager.Instance.ServerCaller.RevertChangeLogItem(clientInfo.DeviceId, changeLogItem.Id, changeLogItem.CreationTime, allOfTheCard);
        }

        /// <summary>
        /// Reverts every item of this device on the server in one call. Local rows are not touched
        /// here.
        /// </summary>
        public void RevertAllChangeLogItems()
        {
            var clientInfo = CreateClientInfo();

            SessionManager.Instance.ServerCaller.RevertAllChangeLogItems(clientInfo.DeviceId);
        }

        /// <summary>
        /// Updates an item that already exists on the server. The server record is downloaded first
        /// because the update is addressed by its Key, and the modified value objects sent back are
        /// the server's own rows with client values copied into them.
        /// </summary>
        public void UploadChangeLogModifiedValues(VisibleChangeLogItem changeLogItem, Card.Card card, bool stateUploadNeeded, IEnumerable<string> modifiedFieldNames)
        {
            // A null list and an empty list both count as "no modified values". For example, an
            // empty list with stateUploadNeeded false makes the method return without any server
            // call.
            bool modifiedValuesUploadNeeded = modifiedFieldNames != null && modifiedFieldNames.Count() > 0;
            if (!stateUploadNeeded && !modifiedValuesUploadNeeded)
            {
                return;
            }

            var changeLogItemServer = DownloadChangeLogItem(changeLogItem, modifiedValuesUploadNeeded);
            var modifiedValuesToUpload = new List<ChangeLogModifiedValue>();
            if (modifiedValuesUploadNeeded)
            {
                // Only server values whose field appears in modifiedFieldNames are sent. Each such
                // field must also exist in changeLogItem.ModifiedValues, otherwise First throws
                // InvalidOperationException.
                foreach (ChangeLogModifiedValueUploaded modifiedValueServer in changeLogItemServer.ModifiedValues)
                {
                    if (modifiedFieldNames.Contains(modifiedValueServer.FieldName))
                    {
                        var modifiedValueClient = changeLogItem.ModifiedValues.First(mv => mv.FieldName == modifiedValueServer.FieldName);
                        modifiedValueServer.OriginalValue = modifiedValueClient.OriginalValue;
                        modifiedValueServer.OriginalVisibleValue = modifiedValueClient.OriginalVisibleValue;
                        modifiedValueServer.NewValue = modifiedValueClient.NewValue;
                        modifiedValueServer.NewVisibleValue = modifiedValueClient.NewVisibleValue;
                        modifiedValuesToUpload.Add(modifiedValueServer);
                    }
                }
            }

            // cardKey stays null unless a state upload was requested and the local card has a
            // non-null key that differs from the server's. An unchanged key is therefore sent as
            // null.
            string cardKey = null;
            if (stateUploadNeeded && card != null && card.Key != null &&
                card.Key != changeLogItemServer.CardKey)
            {
                cardKey = card.Key;
            }

            string temporaryOfflineKeyNewValue = null;
            // The && chain short-circuits, so card.Page is read only for a creation item already
            // in SynchronizedServer status. In that case card must not be null.
            if (changeLogItem.Status == CLStatus.SynchronizedServer
                && changeLogItem.Type == CLType.Creation && card.Page.HasTemporaryOfflineKey)
            {
                temporaryOfflineKeyNewValue = card.GetCardItemByField(card.Page.TemporaryOfflineKeyFieldName).ValueModified.GetReal();
            }

            // Sent through _Cancellation.CallSoap like the other server writes. The last argument
            // is true only when the add-on version passes IsMNPrefixInModificationLine.
            _Cancellation.CallSoap(
                delegate
                {
                    SessionManager.Instance.ServerCaller.UpdateChangeLogItem(
                        changeLogItemServer.Key,
                        cardKey,
                        changeLogItem.Status,
                        changeLogItem.ErrorType,
                        changeLogItem.ErrorText,
                        changeLogItem.FirstLine,
                        changeLogItem.SecondLine,
                        modifiedValuesToUpload,
                        temporaryOfflineKeyNewValue,
                        stateUploadNeeded,
                        IsMNPrefixInModificationLine());
                });
        }

        /// <summary>
        /// Always runs in the background, and the outcome arrives at OnRefreshStatusFinished as a
        /// RefreshResult. ThreadRefreshStatuses catches its own errors, so an exception travels
        /// inside the result, not as a thrown error.
        /// </summary>
        public void RefreshStatuses(IList<VisibleChangeLogItem> changeLogItems)
        {
            BackgroundWorkStarter.StartWithRet<RefreshResult>(_ProgressView,
                delegate(IProgressView p)
                {
                    return ThreadRefreshStatuses(p, changeLogItems);
                },
                delegate(Exception ex, RefreshResult res)
                {
                    OnRefreshStatusFinished(ex, res);
                });
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Works in two passes over the list: the first counts items, and the second builds and
        /// sends their upload infos chunk by chunk.
        /// </summary>
        private void ThreadUpload(IProgressView progressView, IList<VisibleChangeLogItem> changeLogItems, bool refreshPossible)
        {
            progressView.ProgressMessage = Strings.OFFLINE_UPLOAD_MESSAGE_PROGRESS;

            // Idle detection is switched off for the whole upload. The outer finally switches it
            // back on on every exit path, including the early returns after a failed chunk and the
            // path through the catch.
            MNPlatform.Inst.SetUserIdleDetectionMode.Invoke(false);
            try
            {
                try
                {
                    ClientInfo clientInfo = CreateClientInfo();
                    bool somethingUploaded = false;

                    // The first pass counts items marked for upload and items already uploaded,
                    // and remembers the first item to upload. Example: items [uploaded, forUpload,
                    // forUpload] give syncNeedCount 2, uploadedCount 1 and
                    // indexOfFirstItemNeedingUpload 1.
                    int syncNeedCount = 0;
                    int uploadedCount = 0;
                    int indexOfFirstItemNeedingUpload = -1;
                    for (int i = 0; i < changeLogItems.Count; i++)
                    {
                        VisibleChangeLogItem changeLogItem = changeLogItems[i];
                        if (changeLogItem.IsForUpload)
                        {
                            if (indexOfFirstItemNeedingUpload == -1)
                                indexOfFirstItemNeedingUpload = i;

                            syncNeedCount++;
                        }
                        else if (changeLogItem.IsUploaded)
                            uploadedCount++;
                    }

                    // Sends an initial report before anything is sent, with index -1. With count
                    // 2, OnProgress finds index != count - 1 and shows "0 / 2".
                    if (syncNeedCount > 0)
                        OnProgress(_ProgressView, changeLogItems[indexOfFirstItemNeedingUpload], -1, syncNeedCount, -1);

                    // Before the first upload, when no item is uploaded yet and nothing is stored,
                    // the setting is seeded from the server time. The next status download then
                    // asks only for records modified after that time.
                    if (uploadedCount == 0 && string.IsNullOrEmpty(SessionManager.Instance.SettingsByLogin.LoadSetting("ChangeLogLastModified")))
                    {
                        // This is the first upload
                        string serverTime = SessionManager.Instance.DatabaseManager.LoadSetting("ServerTime");
                        if (!string.IsNullOrEmpty(serverTime))
                        {
                            SessionManager.Instance.SettingsByLogin.SaveSetting("ChangeLogLastModified", serverTime);
                        }
                    }

                    // This check runs once, before any server call. If it throws, the catch below
                    // reports the exception as an unknown failure.
                    _Cancellation.Check();

                    // One list is reused for every chunk. UploadChunk clears it after a successful
                    // send, and countOfSentItems accumulates across chunks.
                    List<UploadChangeLogInfo> changeLogInfosOfChunk = new List<UploadChangeLogInfo>();
                    int countOfSentItems = 0;

                    for (int i = 0; i < changeLogItems.Count; i++)
                    {
                        VisibleChangeLogItem changeLogItem = changeLogItems[i];
                        if (changeLogItem.IsForUpload)
                        {
                            UploadChangeLogInfo changeLogInfo = null;
                            // Each type family has its own builder. Every builder receives the
                            // status the item will have once it is uploaded, as computed by
                            // GetUploadedStatus.
                            if (changeLogItem.Type == CLType.Update)
                            {
                                changeLogInfo = CreateUpdateUploadInfo(changeLogItem, clientInfo);
                            }
                            else if (changeLogItem.Type == CLType.Creation)
                            {
                                changeLogInfo = CreateCreationUploadInfo(changeLogItem, clientInfo);
                            }
                            else if (changeLogItem.Type == CLType.Deletion)
                            {
                                changeLogInfo = CreateDeletionUploadInfo(changeLogItem, clientInfo);
                            }
                            else if (changeLogItem.Type == CLType.FunctionCall || changeLogItem.Type == CLType.OnOpen || changeLogItem.Type == CLType.OnClose)
                            {
                                changeLogInfo = CreateFunctionCallUploadInfo(changeLogItem, clientInfo);
                            }
                            else if (changeLogItem.Type == CLType.BlobUpload || changeLogItem.Type == CLType.BlobDeletion)
                            {
                                changeLogInfo = CreateUploadOrDeleteBlobUploadInfo(changeLogItem, clientInfo);
                            }

                            // Index is the item's position in changeLogItems. UploadChunk uses it
                            // to find the item again, both to update its state and to choose the
                            // item named in a failure report.
                            changeLogInfo.Index = i;

                            //could not put together the blob uploads with others to send in a bunch, sorry
                            if (changeLogItem.Type == CLType.BlobUpload && changeLogInfosOfChunk.Count > 0)
                            {
                                // Pending non-blob items are sent first, so the blob upload starts
                                // a chunk of its own. A false result means the failure has already
                                // been reported, and the upload stops.
                                if (!UploadChunk(changeLogItems, refreshPossible, changeLogInfosOfChunk, syncNeedCount, ref somethingUploaded, ref countOfSentItems))
                                    return;
                            }

                            changeLogInfosOfChunk.Add(changeLogInfo);

                            // The chunk is flushed when it reaches 100 items, at the last list
                            // position, or right after a blob upload. Example: 250 uploadable
                            // non-blob items ending the list give chunks of 100, 100 and 50.
                            if (changeLogInfosOfChunk.Count >= STATUS_DOWNLOAD_CHUNK_SIZE || i == changeLogItems.Count - 1
                                || changeLogItem.Type == CLType.BlobUpload)
                            {
                                if (!UploadChunk(changeLogItems, refreshPossible, changeLogInfosOfChunk, syncNeedCount, ref somethingUploaded, ref countOfSentItems))
                                    return;
                            }
                        }
                    }

                    // Sends what is left when the last entries of the list were not marked for
                    // upload, because then the i == Count - 1 condition never fired.
                    if (changeLogInfosOfChunk.Count > 0)
                    {
                        if (!UploadChunk(changeLogItems, refreshPossible, changeLogInfosOfChunk, syncNeedCount, ref somethingUploaded, ref countOfSentItems))
                            return;
                    }

                    // somethingUploaded is false when no item was marked for upload, and the
                    // listener still gets the finish notification.
                    OnUploadFinished(somethingUploaded, refreshPossible);
                }
                catch (Exception ex)
                {
                    // Catches errors outside UploadChunk's own catch, such as those from the
                    // builders or the first cancellation check. Chunk send failures are reported
                    // through OnUploadFailed instead.
                    Trace.LogError(ex);
                    OnUploadFailedUnknown(ex);
                }
            }
            finally
            {
                MNPlatform.Inst.SetUserIdleDetectionMode.Invoke(true);
            }
        }

        /// <summary>
        /// Returns false after reporting a failure, and true after the chunk was sent and its items
        /// marked. count is the total number of items to upload. The ref parameters carry the
        /// caller's counters across chunks.
        /// </summary>
        private bool UploadChunk(IList<VisibleChangeLogItem> changeLogItems, bool refreshPossible, 
            List<UploadChangeLogInfo> changeLogInfosOfChunk, int count, ref bool somethingUploaded, ref int countOfSentItems)
        {
            try
            {
                _Cancellation.CallSoap(
                    delegate
                    {
                        SessionManager.Instance.ServerCaller.UploadChangeLogsToAdmin(changeLogInfosOfChunk, IsMNPrefixInModificationLine());
                    });

                // This check runs after the server call has returned. If it throws, the catch
                // reports this chunk as failed and leaves its items' local states unchanged.
                _Cancellation.Check();
                somethingUploaded = true;
            }
            catch (Exception ex)
            {
                // The failure is reported against the first item of the chunk. Items from chunks
                // sent earlier keep the uploaded state they already received.
                VisibleChangeLogItem firstItemToUpload = changeLogItems[changeLogInfosOfChunk.First().Index];
                OnUploadFailed(firstItemToUpload, ex, refreshPossible);
                return false;
            }

            //Item has been uploaded to server
            foreach (var uploadedChangeLogInfo in changeLogInfosOfChunk)
            {
                VisibleChangeLogItem changeLogItem = changeLogItems[uploadedChangeLogInfo.Index];
                // Each item in the chunk moves to the uploaded form of its current status, as
                // decided by GetUploadedStatus.
                ModifyChangeLogState(changeLogItem, GetUploadedStatus(changeLogItem.Status));
            }

            // Example with count 250 and a second chunk of 100: lastCountOfSentItems is 100,
            // countOfSentItems becomes 200, and the report uses index 199 and firstItemInChunk
            // 100. The last chunk of 50 gives index 249, which equals count - 1.
            int lastCountOfSentItems = countOfSentItems;
            countOfSentItems += changeLogInfosOfChunk.Count;
            OnProgress(_ProgressView,
                        changeLogItems[changeLogInfosOfChunk.Last().Index],
                        countOfSentItems - 1,
                        count,
                        lastCountOfSentItems);

            // Clearing happens after the progress report because that report reads Last() from the
            // chunk. The caller then fills the same list with the next chunk.
            changeLogInfosOfChunk.Clear();

            return true;
        }

        /// <summary>
        /// Posts the report through BeginInvoke. Exceptions thrown by the view or the listener are
        /// logged and not passed on.
        /// </summary>
        private void OnProgress(IProgressView progressView, VisibleChangeLogItem changeLogItem, int index, int count, int firstItemInChunk)
        {
            BeginInvoke(
                delegate
                {
                    try
                    {
                        // On the final item the progress text keeps its previous value, and only
                        // the listener is notified.
                        bool lastItem = (index == count - 1);
                        if (!lastItem)
                        {
                            progressView.ProgressMessage = string.Format("{0}\n{1} / {2}", Strings.OFFLINE_UPLOAD_MESSAGE_PROGRESS, index + 1, count);
                        }

                        // firstItemInChunk is -1 in the initial report and the count of items sent
                        // before this chunk in later reports.
                        _UploadListener.OnUploadProgress(changeLogItem, index, count, firstItemInChunk);
                    }
                    catch (Exception ex)
                    {
                        Trace.LogError(ex);
                    }
                });
        }

        private void OnUploadFailedUnknown(Exception ex)
        {
            BeginInvoke(
                delegate
                {
                    // The field is copied and null-checked inside the posted delegate, so a
                    // listener cleared by UnregisterListener before it runs is skipped.
                    var listener = _UploadListener;
                    if (listener != null)
                        listener.OnUploadFailedUnknown(ex);
                });
        }

        private void OnUploadFailed(VisibleChangeLogItem changeLogItem, Exception ex, bool refreshPossible)
        {
            BeginInvoke(
                delegate
                {
                    // Same local copy and null check as the other posted failure notification.
                    var listener = _UploadListener;
                    if (listener != null)
                        listener.OnUploadFailed(changeLogItem, ex, refreshPossible);
                });
        }

        private void OnUploadFinished(bool somethingUploaded, bool refreshPossible)
        {
            BeginInvoke(
                delegate
                {
                    // Same local copy and null check, so a finished upload after
                    // UnregisterListener notifies no one.
                    var listener = _UploadListener;
                    if (listener != null)
                        listener.OnUploadFinished(somethingUploaded, refreshPossible);
                });
        }

        private void OnThreadFinished(Exception ex)
        {
        }

        /// <summary>
        /// Parent info is built only when the item's ParentHierarchy has its own ParentHierarchy,
        /// and it is built from that inner one. A missing parent key on an offline parent is filled
        /// from the locally stored parent card.
        /// </summary>
        private UploadChangeLogInfo CreateCreationUploadInfo(VisibleChangeLogItem changeLogItem, ClientInfo clientInfo)
        {
            ParentInfo parentInfo = null;
            if (changeLogItem.ParentHierarchy != null && changeLogItem.ParentHierarchy.ParentHierarchy != null)
            {
                parentInfo = new ParentInfo(changeLogItem.ParentHierarchy.ParentHierarchy);
                parentInfo.UnifiedCardId.Key = changeLogItem.ParentCardKey;

                // If the parent card is not found, the error is logged and the key stays null, and
                // the creation is still uploaded.
                if (parentInfo.UnifiedCardId.Key == null && parentInfo.UnifiedCardId.IsOffline)
                {
                    // load key
                    try
                    {
                        CardLoadParam cardLoadParam = new CardLoadParam(parentInfo.UnifiedCardId.PageName, parentInfo.UnifiedCardId.CardId);
                        Card.Card parentCard = new CardDownloader().Load(cardLoadParam).Current.Card;

                        parentInfo.UnifiedCardId.Key = parentCard.Key;
                    }
                    catch (CardNotFoundException ex)
                    {
                        Trace.LogError(ex);
                    }
                }
            }

            // Parent info is null for an item without that nested hierarchy.
            return new CardCreator().CreateUploadInfo(clientInfo, changeLogItem, GetUploadedStatus(changeLogItem.Status), parentInfo);
        }

        private UploadChangeLogInfo CreateUpdateUploadInfo(VisibleChangeLogItem changeLogItem, ClientInfo clientInfo)
        {
            // GetKey may load the local card to find its key when the item does not store one.
            return new CardUpdater().CreateUploadInfo(clientInfo, changeLogItem, GetKey(changeLogItem), GetUploadedStatus(changeLogItem.Status));
        }

        private UploadChangeLogInfo CreateDeletionUploadInfo(VisibleChangeLogItem changeLogItem, ClientInfo clientInfo)
        {
            // Deletion uses the same key lookup as an update.
            return new CardDeleter().CreateUploadInfo(clientInfo, changeLogItem, GetKey(changeLogItem), GetUploadedStatus(changeLogItem.Status));
        }

        private UploadChangeLogInfo CreateFunctionCallUploadInfo(VisibleChangeLogItem changeLogItem, ClientInfo clientInfo)
        {
            // FunctionCall, OnOpen and OnClose items all use this builder, and their modified
            // values are passed to it as-is.
            return new FunctionExecuter().CreateFunctionUploadInfo(clientInfo, changeLogItem, GetKey(changeLogItem), GetUploadedStatus(changeLogItem.Status), changeLogItem.ModifiedValues);
        }

        /// <summary>
        /// Only the first modified value is used, so a blob item must have at least one. For a
        /// deletion, both the file path and the file name stay null.
        /// </summary>
        private UploadChangeLogInfo CreateUploadOrDeleteBlobUploadInfo(VisibleChangeLogItem changeLogItem, ClientInfo clientInfo)
        {
            bool isDeletion = changeLogItem.Type == CLType.BlobDeletion;
            Page page = SessionManager.Instance.Configuration.GetPageByName(changeLogItem.PageName);
            ChangeLogModifiedValue modValue = changeLogItem.ModifiedValues[0];
            Field valueField = page.GetFieldByName(modValue.FieldName);
            string offlineFilePath = null;
            string fileName = null;
            if (!isDeletion)
            {
                // The file saved for the item is looked up by its change log id.
                offlineFilePath = _OfflineFileHelper.GetFilePath(changeLogItem.Id);
                string filter;
                // Called with a null card. The out value, when not null, is used as the file name
                // instead of the name taken from the offline path.
                SessionManager.Instance.CacheableFileDownloader.GetFilePathAndName((Card.Card)null, page, changeLogItem.CardId, valueField, out filter);
                if (filter != null) //it was an uploaded one
                {
                    fileName = filter;
                }
                else
                {
                    fileName = MNPlatform.Inst.SystemFileHelper.GetFileName(offlineFilePath);
                }
            }

            return new FunctionExecuter().CreateUploadOrDeleteBlobUploadInfo(clientInfo, changeLogItem, GetKey(changeLogItem),
                GetUploadedStatus(changeLogItem.Status), valueField, isDeletion, offlineFilePath, fileName);
        }

        /// <summary>
        /// Returns the stored key when it is not empty, and otherwise the key of the locally stored
        /// card. If that card is not found, the stored null or empty key is returned after the
        /// error is logged.
        /// </summary>
        private static string GetKey(VisibleChangeLogItem changeLogItem)
        {
            try
            {
                if (!string.IsNullOrEmpty(changeLogItem.CardKey))
                {
                    return changeLogItem.CardKey;
                }
                else
                {
                    CardLoadParam cardLoadParam = new CardLoadParam(changeLogItem.PageName, changeLogItem.CardId);
                    Card.Card card = new CardDownloader().Load(cardLoadParam).Current.Card;
                    return card.Key;
                }
            }
            catch (CardNotFoundException ex)
            {
                Trace.LogError(ex);
                return changeLogItem.CardKey;
            }
        }

        /// <summary>
        /// If RefreshStatusesSync throws, refreshNeeded is still false because its assignment never
        /// completed. The exception is returned inside the result rather than thrown.
        /// </summary>
        private RefreshResult ThreadRefreshStatuses(IProgressView progressView, IList<VisibleChangeLogItem> changeLogItems)
        {
            progressView.ProgressMessage = Strings.OFFLINE_STATUS_REFRESH_PROGRESS_MESSAGE;

            bool refreshNeeded = false;
            try
            {
                refreshNeeded = RefreshStatusesSync(changeLogItems);
                return new RefreshResult { RefreshNeeded = refreshNeeded };
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                return new RefreshResult { RefreshNeeded = refreshNeeded, Exception = ex };
            }
        }

        /// <summary>
        /// A public, synchronous entry point that returns true when any uploaded item changed. It
        /// downloads server records page by page, applies the changes in memory, and writes key
        /// changes and state changes to the database after the paging loop.
        /// </summary>
        public bool RefreshStatusesSync(IList<VisibleChangeLogItem> changeLogItems)
        {
            // Only uploaded items are matched against server records, but the filter's minimum
            // creation time is taken over the whole list. The early return also keeps
            // changeLogItems non-empty, which Min in the filter builder requires.
            var uploadedOnly = changeLogItems.Where(cli => cli.IsUploaded).ToList();
            if (uploadedOnly.Count() == 0)
            {
                return false;
            }

            Trace.LogDebug("OfflineChangeUploader::RefreshStatusesSync started");

            var filters = CreateDownloadChangeLogItemStatusesFilter(changeLogItems);
            
            // Items that need no upload are added so that reverting a creation can also reach
            // connected items of the same cards.
            var changeLogItemsNotUploaded = new ChangeLogItemLoader().LoadChangeLogItems(UploadNeededType.NotUploadNeeded);
            IEnumerable<VisibleChangeLogItem> changeLogItemsOfUploadableCards = changeLogItems.Union(changeLogItemsNotUploaded);
            
            // Caches each card by UnifiedCardId across all pages, storing null for cards that were
            // not found, so each card is loaded at most once.
            var changedCards = new Dictionary<UnifiedCardId, Card.Card>();
            //unified card id => new card key and pagename (some element of the list filled with nulls)
            var cardKeysToSpread = new Dictionary<string, KeyValuePair<UnifiedCardId, string>>();
            // State changes are collected here and written in transactions only after all pages
            // are processed.
            List<ChangeLogItem> changeLogsToModify = new List<ChangeLogItem>();
            // Shared across every UpdateKeysToCard call in this run.
            var scannedPages = new Dictionary<string, Dictionary<string, bool>>();

            bool refreshNeeded = false;

            // Tracks the latest LastModifiedTime among matched records. DateTime.MinValue means
            // that no matched record carried one.
            DateTime maxModificationTime = DateTime.MinValue;

            string bookmarkKey = null;
            int chunksProcessed = 0;
            // Repeats while the previous page was full and left a bookmark. A following empty page
            // also ends the loop.
            do
            {
                chunksProcessed++;
                var changeLogItemStatuses = DownloadChangeLogItemStatuses(filters, ref bookmarkKey);
                Trace.LogDebug("OfflineChangeUploader::RefreshStatusesSync processing chunk " + chunksProcessed + " started");
                if (changeLogItemStatuses.Count == 0)
                {
                    break;
                }

                bool modified;
                bool anyRevertsOnServer;
                // Each local item is looked up in the page by Id and CreationTime. Items missing
                // from this page are skipped here and may match a later page.
                foreach (var changeLogItem in uploadedOnly)
                {
                    var st = changeLogItemStatuses.FirstOrDefault(
                        ch => ch.Id == changeLogItem.Id && ch.CreationTime == changeLogItem.CreationTime);

                    if (st == null)
                    {
                        continue;
                    }

                    modified = false;
                    anyRevertsOnServer = false;
                    // A changed status sets modified. SynchDismissedServer means the server
                    // reverted the item, which matters below for creation items.
                    if (changeLogItem.Status != st.Status)
                    {
                        modified = true;

                        if (st.Status == CLStatus.SynchDismissedServer)
                        {
                            anyRevertsOnServer = true;
                        }

                        changeLogItem.Status = st.Status;
                    }

                    // Error text and type are copied only for server error or warning statuses,
                    // and only when the text differs.
                    if (st.Status == CLStatus.SynchErrorServer || st.Status == CLStatus.SynchWarningServer)
                    {
                        if (changeLogItem.ErrorText != st.ErrorText)
                        {
                            modified = true;
                            changeLogItem.ErrorText = st.ErrorText;
                            changeLogItem.ErrorType = st.ErrorType;
                        }
                    }

                    UnifiedCardId cardIdFull = new UnifiedCardId(changeLogItem);
                    Card.Card card = null;

                    if (changedCards.TryGetValue(cardIdFull, out card) == false)
                    {
                        try
                        {
                            CardLoadParam cardLoadParam = new CardLoadParam(changeLogItem.PageName, changeLogItem.CardId);
                            card = new CardDownloader().Load(cardLoadParam).Current.Card;
                            changedCards[cardIdFull] = card;
                        }
                        catch (CardNotFoundException ex)
                        {
                            Trace.LogError(ex);
                            changedCards[cardIdFull] = null;
                        }
                    }

                    // A reverted creation marks its card for delete and reverts connected items. A
                    // true value in the returned map means that item's card must be deleted as
                    // well.
                    if (anyRevertsOnServer && changeLogItem.Type == CLType.Creation)
                    {
                        SessionManager.Instance.DatabaseManager.MarkCardForDelete(SessionManager.Instance.Configuration.GetPageByName(changeLogItem.PageName), changeLogItem.CardId);
                        var reverted = OfflineChangeSynchronizer.RevertConnectedChangeLogItems(changeLogItemsOfUploadableCards, changeLogItem);
                        foreach (var rev in reverted)
                        {
                            if (rev.Value == true) //if we need to delete cards for this page as well
                            {
                                SessionManager.Instance.DatabaseManager.MarkCardForDelete(SessionManager.Instance.Configuration.GetPageByName(rev.Key.PageName), rev.Key.CardId);
                            }
                        }
                    }

                    // The card's key takes precedence over the item's stored key. Null and empty
                    // are treated as equal, so currKey null against st.CardKey "" counts as no
                    // change.
                    string currKey = (card == null ? changeLogItem.CardKey : card.Key);
                    if ((currKey ?? string.Empty) != (st.CardKey ?? string.Empty))
                    {
                        modified = true;
                        // An empty server key still sets modified, but nothing is replaced.
                        if (!string.IsNullOrEmpty(st.CardKey))
                        {
                            try
                            {
                                if (card != null) //only change those real offline cards which are downloaded
                                {
                                    Page page = SessionManager.Instance.Configuration.GetPageByName(changeLogItem.PageName);
                                    // For a creation, the card's filters take their values from
                                    // the server's modified values. If any filter field is missing
                                    // there, the card is downloaded by the new key and its filters
                                    // are used instead.
                                    if (changeLogItem.Type == CLType.Creation)
                                    {
                                        //creation didn't have unique cardkey, so now it can have one if the filters are also applied in its primary key
                                        var filtersOfCard = card.GetFilters();
                                        bool filtersApplicable = true;
                                        foreach (var cardFilter in filtersOfCard)
                                        {
                                            var mv = st.ModifiedValues.Where(mv1 => mv1.FieldName == cardFilter.Field.Name).FirstOrDefault();
                                            if (mv == null)
                                            {
                                                filtersApplicable = false;
                                                break;
                                            }
                                            cardFilter.FieldValue.SetReal(mv.NewValue);
                                        }
                                        if (!filtersApplicable)
                                        {
                                            Card.Card newCard = DownloadCardByKey(page, st.CardKey);
                                            SessionManager.Instance.DatabaseManager.UpdateKeysToCard(page, changeLogItem.CardId, st.CardKey, currKey, newCard.GetFilters(), SessionManager.Instance.Configuration.Pages, scannedPages);
                                        }
                                        else
                                        {
                                            SessionManager.Instance.DatabaseManager.UpdateKeysToCard(page, changeLogItem.CardId, st.CardKey, currKey, filtersOfCard, SessionManager.Instance.Configuration.Pages, scannedPages);
                                        }
                                    }
                                }
                                //in any case, change the key of the card in the table itself

                                if (card != null)
                                    card.ReplaceKey(st.CardKey);

                                // Keys are compared and queued without their version part.
                                string newCardIdWithoutVersion = Card.Card.RemoveVersionFromKey(st.CardKey);
                                if (!string.IsNullOrEmpty(currKey))
                                {
                                    string currKeyWithoutVersion = Card.Card.RemoveVersionFromKey(currKey);
                                    // If the key's identity changed and the old key was queued,
                                    // that pending entry is applied right away and removed, so the
                                    // new entry below does not hide it.
                                    if (currKeyWithoutVersion != newCardIdWithoutVersion && cardKeysToSpread.ContainsKey(currKeyWithoutVersion))
                                    {
                                        var val = cardKeysToSpread[currKeyWithoutVersion];
                                        SpreadCardKeyToCardsAndChangeLogItems(val.Key, val.Value, currKeyWithoutVersion, changeLogItems);
                                        cardKeysToSpread.Remove(currKeyWithoutVersion);
                                    }
                                }

                                // The latest entry for a versionless key wins. It is applied after
                                // the paging loop.
                                cardKeysToSpread[newCardIdWithoutVersion] = new KeyValuePair<UnifiedCardId, string>(cardIdFull, st.CardKey);
                            }
                            catch (CardNotFoundException)
                            {
                            }
                        }
                    }

                    // Parent keys are updated only when both are non-empty and differ. The new
                    // parent key is queued with the old entry's card id only when that entry
                    // existed and the versionless keys match; otherwise the card id is null, so
                    // only change logs are updated.
                    if (!String.IsNullOrEmpty(changeLogItem.ParentCardKey) 
                        && !String.IsNullOrEmpty(st.ParentCardKey)
                        && changeLogItem.ParentCardKey != st.ParentCardKey)
                    {
                        modified = true;
                        string newParentCardIdWithoutVersion = Card.Card.RemoveVersionFromKey(st.ParentCardKey);
                        string currParentCardKeyWithoutVersion = Card.Card.RemoveVersionFromKey(changeLogItem.ParentCardKey);
                        var val = new KeyValuePair<UnifiedCardId, string>();
                        bool val2 = cardKeysToSpread.TryGetValue(currParentCardKeyWithoutVersion, out val);
                        if (currParentCardKeyWithoutVersion != newParentCardIdWithoutVersion)
                        {
                            if (val2)
                            {
                                SpreadCardKeyToCardsAndChangeLogItems(val.Key, val.Value, currParentCardKeyWithoutVersion, changeLogItems);
                                cardKeysToSpread.Remove(currParentCardKeyWithoutVersion);
                                val2 = false;
                            }
                        }
                        cardKeysToSpread[newParentCardIdWithoutVersion] = new KeyValuePair<UnifiedCardId, string>(val2 ? val.Key : null, st.ParentCardKey);
                    }

                    // The record written later uses the server's values, including a possibly
                    // empty CardKey.
                    if (modified)
                    {
                        refreshNeeded = true;
                        changeLogsToModify.Add(new ChangeLogItem
                        {
                            Id = st.Id,
                            Status = st.Status,
                            ErrorType = st.ErrorType,
                            ErrorText = st.ErrorText,
                            CardKey = st.CardKey
                        });
                    }

                    // LastModifiedTime is nullable, and null values are ignored.
                    if (st.LastModifiedTime != null && st.LastModifiedTime > maxModificationTime)
                    {
                        maxModificationTime = st.LastModifiedTime.Value;
                    }

                    // For non-blob items, server modified values are merged. Existing fields with
                    // a different NewValue are updated in memory and queued, and missing fields
                    // are inserted with IsUploadNeeded false. These writes happen immediately, per
                    // item.
                    if (changeLogItem.Type != CLType.BlobUpload)
                    {
                        //modified values' new value can be modified as well
                        List<ChangeLogModifiedValue> modValuesToInsert = new List<ChangeLogModifiedValue>();
                        List<ChangeLogModifiedValue> modValuesToUpdate = new List<ChangeLogModifiedValue>();
                        foreach (var modValueServer in st.ModifiedValues)
                        {
                            var clmv = changeLogItem.ModifiedValues.Where(clmv1 => clmv1.FieldName == modValueServer.FieldName).FirstOrDefault();
                            string val = modValueServer.NewValue;
                            string valv = modValueServer.NewVisibleValue;
                            if (clmv != null)
                            {
                                if (clmv.NewValue != val)
                                {
                                    clmv.NewValue = val;
                                    clmv.NewVisibleValue = valv;
                                    modValuesToUpdate.Add(clmv);
                                }
                            }
                            else
                            {
                                modValuesToInsert.Add(new ChangeLogModifiedValue
                                {
                                    ChangeLogItemId = changeLogItem.Id,
                                    FieldName = modValueServer.FieldName,
                                    FieldCaption = modValueServer.FieldCaption,
                                    NewValue = val,
                                    NewVisibleValue = valv,
                                    IsUploadNeeded = false
                                });
                            }
                        }
                        // The count passed is the item's in-memory modified value count, which
                        // this merge does not change.
                        SessionManager.Instance.DatabaseManager.InsertChangeLogModifiedValues(changeLogItem.Id, modValuesToInsert, changeLogItem.ModifiedValues.Count);
                        SessionManager.Instance.DatabaseManager.UpdateChangeLogModifiedValues(changeLogItem.Id, modValuesToUpdate);
                    }
                }
                Trace.LogDebug("OfflineChangeUploader::RefreshStatusesSync processing chunk " + chunksProcessed + " finished");
            } while (bookmarkKey != null);

            //Extracted here, because inside the loop, changing the collection element yielded 
            //exception on some platforms (because of iterating through the collection periodically)
            int i = 0;
            // The key-spreading entries are applied in transactions of 10, so 23 entries give
            // transactions of 10, 10 and 3. The delegate captures i, so this relies on
            // RunInTransaction running it before i advances.
            int CHUNK_SIZE = 10;
            var cardKeysToSpreadAsList = cardKeysToSpread.ToList();
            while (i < cardKeysToSpreadAsList.Count)
            {
                SessionManager.Instance.DatabaseManager.RunInTransaction(
                    delegate
                    {
                        for (int j = i; j < i + CHUNK_SIZE && j < cardKeysToSpreadAsList.Count; j++)
                        {
                            var cardToSpreadReplace = cardKeysToSpreadAsList[j];
                            SpreadCardKeyToCardsAndChangeLogItems(cardToSpreadReplace.Value.Key, cardToSpreadReplace.Value.Value, cardToSpreadReplace.Key, changeLogItems);
                        }
                    });
                i += CHUNK_SIZE;
            }

            i = 0;
            // The collected state changes are written in transactions of 100 items, with the same
            // reliance on RunInTransaction running the delegate at once.
            CHUNK_SIZE = STATUS_DOWNLOAD_CHUNK_SIZE;
            while (i < changeLogsToModify.Count)
            {
                SessionManager.Instance.DatabaseManager.RunInTransaction(
                    delegate
                    {
                        for (int j = i; j < i + CHUNK_SIZE && j < changeLogsToModify.Count; j++)
                        {
                            var changeLog = changeLogsToModify[j];
                            SessionManager.Instance.DatabaseManager.ModifyChangeLogState(changeLog.Id, changeLog.Status, changeLog.ErrorType, changeLog.ErrorText, changeLog.CardKey);
                        }
                    });
                i += CHUNK_SIZE;
            }

            // The setting becomes the formatted latest modification time. If no record had one, it
            // falls back to "ServerTime" only when no value is stored yet, and otherwise stays
            // unchanged.
            string alreadyHaveMaxModificationTime = SessionManager.Instance.SettingsByLogin.LoadSetting("ChangeLogLastModified");

            string lastModific = null;
            if (maxModificationTime == DateTime.MinValue)
            {
                //NOTE: bug fix 76581, hogy az első refresh azonnal utána ne jelezzen módosítást!
                if (string.IsNullOrEmpty(alreadyHaveMaxModificationTime))
                {
                    //az utlós V5 verziok nem includeoljak az offlineConnector objektumban a server időt!
                    lastModific = SessionManager.Instance.DatabaseManager.LoadSetting("ServerTime");
                }
            }
            else
            {
                lastModific = DateTimeFieldValue.DateToRealValue(maxModificationTime);
            }

            if (!string.IsNullOrEmpty(lastModific))
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("ChangeLogLastModified", lastModific);
            }

            Trace.LogDebug("OfflineChangeUploader::RefreshStatusesSync finished");

            return refreshNeeded;
        }

        /// <summary>
        /// A null cardIdFull skips the card row and updates only the change logs. Only items in
        /// SynchError, SynchWarning or NotSynchronized status receive the key.
        /// </summary>
        private void SpreadCardKeyToCardsAndChangeLogItems(UnifiedCardId cardIdFull, string key, string keyWithoutVersion, IList<VisibleChangeLogItem> changeLogItems)
        {
            if (cardIdFull != null)
            {
                var page = SessionManager.Instance.Configuration.GetPageByName(cardIdFull.PageName);
                SessionManager.Instance.DatabaseManager.UpdateKeyToCard(page, cardIdFull.CardId, key, keyWithoutVersion, SessionManager.Instance.Configuration.Pages);
            }

            SpreadCardKeyToChangeLogs(
                cardIdFull,
                keyWithoutVersion,
                key,
                changeLogItems,
                new List<CLStatus>() { CLStatus.SynchError, CLStatus.SynchWarning, CLStatus.NotSynchronized },
                false,
                0 //we don't care about whether the key is correct locally, because if we reach here, it is not correct
            );
        }

        /// <summary>
        /// Download status of in case of all CL items, batched
        /// </summary>
        /// <param name="filters"></param>
        /// <param name="bookmarkKey">ServerBookmarkKey value to pass or receive continuation of query. So that several
        /// chunks can be downloaded, without everything entering into memory at once.</param>
        /// <returns></returns>
        private static IList<ChangeLogItemUploaded> DownloadChangeLogItemStatuses(List<FilterCriteriaCommon> filters, ref string bookmarkKey)
        {
            // A full page of 100 stores its last Key as the bookmark for the next call, and a
            // shorter page clears it. With exactly 100 records in total, the second call returns
            // an empty list.
            var list = SessionManager.Instance.ServerCaller.GetChangeLogItems(filters, STATUS_DOWNLOAD_CHUNK_SIZE, bookmarkKey);
            if (list.Count >= STATUS_DOWNLOAD_CHUNK_SIZE)
            {
                bookmarkKey = list.Last().Key;
            }
            else
            {
                bookmarkKey = null;
            }
            return list;
        }

        /// <summary>
        /// Builds filters for this device's header lines (Line_No 0) created at or after the
        /// earliest item, and modified after the stored time when one exists.
        /// </summary>
        private static List<FilterCriteriaCommon> CreateDownloadChangeLogItemStatusesFilter(IList<VisibleChangeLogItem> changeLogItems)
        {
            var clientInfo = CreateClientInfo();
            List<FilterCriteriaCommon> filters = new List<FilterCriteriaCommon>();
            filters.Add(new FilterCriteriaCommon("Device_ID", string.Format("'{0}'", clientInfo.DeviceId)));
            string maxLastModific = SessionManager.Instance.SettingsByLogin.LoadSetting("ChangeLogLastModified");
            if (!string.IsNullOrEmpty(maxLastModific)) //checkoutable cards would be reported back again and again (as greaterthanequal)!
            {
                filters.Add(new FilterCriteriaCommon("Last_Modified_DateTime", ">" + DateTimeFieldValue.RealValueToServerFilter(maxLastModific)));
            }
            filters.Add(new FilterCriteriaCommon("Line_No", "0"));

            // Enumerable.Min throws on an empty list, so callers must pass at least one item.
            DateTime minCreationTime = changeLogItems.Min(cli => cli.CreationTime);
            AddCreationTimeFilter(minCreationTime, FilterSearchType.GreaterOrEqual, filters);
            return filters;
        }

        /// <summary>
        /// Matches one item exactly by device, creation time and Entry_ID. The header-only filter
        /// is added only when modified values are not needed.
        /// </summary>
        private ChangeLogItemUploaded DownloadChangeLogItem(ChangeLogItem changeLogItem, bool modifiedValuesAlso)
        {
            var clientInfo = CreateClientInfo();
            List<FilterCriteriaCommon> filters = new List<FilterCriteriaCommon>();
            filters.Add(new FilterCriteriaCommon("Device_ID", string.Format("'{0}'", clientInfo.DeviceId)));

            AddCreationTimeFilter(changeLogItem.CreationTime, FilterSearchType.Equal, filters);
            filters.Add(new FilterCriteriaCommon("Entry_ID", changeLogItem.Id.ToString()));

            if (!modifiedValuesAlso)
            {
                filters.Add(new FilterCriteriaCommon("Line_No", "0"));
            }

            return _Cancellation.CallSoap(
                    delegate
                    {
                        return SessionManager.Instance.ServerCaller.GetChangeLogItem(
                                filters,
                                STATUS_DOWNLOAD_CHUNK_SIZE
                            );
                    });
        }

        /// <summary>
        /// Builds a Created_DateTime2 criterion through DataDownloader.GetServerFilter, with the
        /// comparison given by filterType.
        /// </summary>
        private static void AddCreationTimeFilter(DateTime time, FilterSearchType filterType, List<FilterCriteriaCommon> filters)
        {
            filters.Add(new FilterCriteriaCommon("Created_DateTime2",
                        DataDownloader.GetServerFilter(false, false, false,
                            FieldType.DateTime,
                            new DateTimeFieldValue(time),
                            filterType,
                            true, false, true)
            ));
        }

        /// <summary>
        /// The ex argument is not read, because ThreadRefreshStatuses returns its error inside res.
        /// </summary>
        private void OnRefreshStatusFinished(Exception ex, RefreshResult res)
        {
            _UploadListener.OnStatusRefreshFinished(res.Exception, res.RefreshNeeded);
        }

        #endregion

        /// <summary>
        /// Either item may be null. In that case its id and creation time are sent as null.
        /// </summary>
        public void CheckoutChangeLogItem(ChangeLogItem checkOutChangeLog, ChangeLogItem checkInChangeLog)
        {
            var clientInfo = CreateClientInfo();
            _Cancellation.CallSoap(
                delegate
                {
                    SessionManager.Instance.ServerCaller.CheckoutChangeLogItem(
                        clientInfo.DeviceId,
                        checkOutChangeLog == null ? (int?)null : checkOutChangeLog.Id,
                        checkOutChangeLog == null ? (DateTime?)null : checkOutChangeLog.CreationTime,
                        checkInChangeLog == null ? (int?)null : checkInChangeLog.Id,
                        checkInChangeLog == null ? (DateTime?)null : checkInChangeLog.CreationTime);
                });
        }

        /// <summary>
        /// A new ClientInfo is created on each call, holding the device id and the stored query id.
        /// </summary>
        private static ClientInfo CreateClientInfo()
        {
            var clientInfo = new ClientInfo();
            clientInfo.DeviceId = DeviceHelper.GetDeviceId();
            clientInfo.QueryId = SessionManager.Instance.DatabaseManager.LoadSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID);

            return clientInfo;
        }

        /// <summary>
        /// Afterwards, OnUploadFailed, OnUploadFailedUnknown and OnUploadFinished skip their
        /// notification, including notifications already posted but not yet run.
        /// </summary>
        public void UnregisterListener()
        {
            _UploadListener = null;
        }

        /// <summary>
        /// Carries the refresh outcome from the background delegate to the completion delegate.
        /// </summary>
        private class RefreshResult
        {
            public Exception Exception { get; set; }
            public bool RefreshNeeded { get; set; }
        }

        /// <summary>
        /// Checks whether the Addon version is great enough, so that the MN prefix can be accepted upstream
        /// </summary>
        /// <returns></returns>
        private static bool IsMNPrefixInModificationLine()
        {
            return new Version(4, 9, 0, 10) <= SessionManager.Instance.DatabaseManager.AddonVersion;
        }
    }
}
