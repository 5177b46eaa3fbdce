/*
 * Shared base for processing offline changes. It updates change log item status in the database
 * and in memory, maps a failed upload's exception to a status, error type and message, and
 * rewrites card keys in pending change log items and stored cards after the server assigns a new
 * key. Work is run inline when the processor is synchronous and posted through the platform's
 * BeginInvoke otherwise. Cancel signals the per-instance cancellation object that cancelable
 * downloads are routed through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.WebService;
using AldeLin.WebService.Exceptions;

namespace AldeLin.Synchronization
{
    public class OfflineChangeProcessorBase : ICancelable
    {
        protected IProgressView _ProgressView;
        protected bool _IsSynchronous;

        protected OfflineFileHelper _OfflineFileHelper = new OfflineFileHelper(SessionManager.Instance.FileHelper);
        protected BackgroundSyncCancellation _Cancellation = new BackgroundSyncCancellation();

        public OfflineChangeProcessorBase(IProgressView progressView, bool isSynchronous)
        {
            _ProgressView = progressView;
            _IsSynchronous = isSynchronous;
        }

        public void Cancel()
        {
            Trace.LogInfo("OfflineChangeProcessorBase:Cancel: called");
            _Cancellation.Cancel();
        }

        /// <summary>
        /// Writes the status to the database first, then sets it on the item so both agree.
        /// </summary>
        protected static void ModifyChangeLogState(VisibleChangeLogItem changeLogItem, CLStatus status)
        {
            SessionManager.Instance.DatabaseManager.ModifyChangeLogState(changeLogItem.Id, status);
            changeLogItem.Status = status;
        }

        protected static void ModifyChangeLogState(VisibleChangeLogItem changeLogItem, CLStatus status, CLErrorType errorType, string errorText, string cardKey)
        {
            SessionManager.Instance.DatabaseManager.ModifyChangeLogState(changeLogItem.Id, status, errorType, errorText, cardKey);
            changeLogItem.Status = status;
            changeLogItem.ErrorType = errorType;
            changeLogItem.ErrorText = errorText;
            // State and error are persisted here directly, so the item no longer needs a deferred
            // save.
            changeLogItem.DeferredSaveNeeded = false;
        }

        /// <summary>
        /// Checks run in order and the first match wins; isUploaded selects the Server variant of
        /// each status. Example: a CardNotFoundException on an Update whose card the server no
        /// longer returns gives SynchError or SynchErrorServer with type Deleted. The same
        /// exception on a Creation skips the deletion check and, when it has an inner exception,
        /// shows that inner message.
        /// </summary>
        protected static void HandleErrorStatus(Exception ex, AldeLin.Card.Card card, CLType currentType, bool isUploaded,
            out CLStatus status, out CLErrorType errorType, out string errorText)
        {
            errorText = ex.Message;
            status = isUploaded ? CLStatus.SynchErrorServer : CLStatus.SynchError;
            errorType = CLErrorType.NotSpecified;
            // A concurrent modification is reported as a warning, not an error.
            if (ex is CardModifiedException)
            {
                status = isUploaded ? CLStatus.SynchWarningServer : CLStatus.SynchWarning;
                errorType = CLErrorType.OtherUserHasModified;
            }
            else if (IsDeletedException(ex, card, currentType))
            {
                errorType = CLErrorType.Deleted;
                errorText = Strings.ERROR_CARD_HAS_DELETED_BY_OTHER_USER;
            }
            else if (ex is CardNotFoundException && ex.InnerException != null)
                errorText = ex.InnerException.Message;
            else if (ex is CardKeyConstraintException)
                errorText = Strings.ERROR_ITEM_ALREADY_EXISTS_IN_CLIENT_DB;
            else if (ex is InvalidServerOrInstanceException && ((InvalidServerOrInstanceException)ex).IsBadRequest)
                errorText = ex.Message + Strings.ERROR_TOO_BIG_FILE;
        }

        private static bool IsDeletedException(Exception ex)
        {
            // Besides CardNotFoundException, any message containing a configurable fragment
            // (per-login setting, default "does not exist.") counts as a possible deletion.
            if (ex is CardNotFoundException || ex.Message.Contains(SessionManager.Instance.SettingsByLogin.LoadSetting("UpMessagePartDoesNotExists", "does not exist.")))
                return true;
            return false;
        }

        /// <summary>
        /// Confirms a suspected deletion with a forced online download of the card using its own
        /// filters; only a CardNotFoundException from that download confirms it. A successful
        /// download, any other failure (only logged), a null card and a Creation all yield false.
        /// </summary>
        private static bool IsDeletedException(Exception ex, AldeLin.Card.Card card, CLType currentType)
        {
            if (!IsDeletedException(ex))
                return false;
            if (card == null)
                return false;
            if (currentType == CLType.Creation)
                return false;

            try
            {
                CardDownloader downloader = new CardDownloader();
                downloader.LoadOrDownload(new CardDownloadParam(card.Page) { ListPage = card.ListPage, Filters = card.GetFilters(), ForceOnline = true });
            }
            catch (CardNotFoundException otherEx)
            {
                Trace.LogError(otherEx);
                return true;
            }
            catch (Exception otherEx)
            {
                Trace.LogError(otherEx);
            }

            return false;
        }

        /// <summary>
        /// Maps a local status to its Server counterpart; any other status, including one already
        /// on the Server side, is returned unchanged.
        /// </summary>
        protected static CLStatus GetUploadedStatus(CLStatus status)
        {
            switch (status)
            {
                case CLStatus.NotSynchronized:
                    return CLStatus.NotSynchronizedServer;
                case CLStatus.Synchronized:
                    return CLStatus.SynchronizedServer;
                case CLStatus.SynchDismissed:
                    return CLStatus.SynchDismissedServer;
                case CLStatus.SynchError:
                    return CLStatus.SynchErrorServer;
                case CLStatus.SynchWarning:
                    return CLStatus.SynchWarningServer;
                default:
                    return status;
            }
        }

        protected void BeginInvoke(Action action)
        {
            // A synchronous processor runs the action at once on the calling thread, so it has
            // finished when this returns.
            if(_IsSynchronous)
            {
                action();
                return;
            }
            MNPlatform.Inst.BeginInvoke(action);
        }

        protected void BeginInvokeWithParam(Action<object> action, object param)
        {
            if (_IsSynchronous)
            {
                action(param);
                return;
            }
            MNPlatform.Inst.BeginInvokeWithParam(action, param);
        }

        protected AldeLin.Card.Card DownloadCardByKey(Page page, string key)
        {
            return DownloadCardByKey(page, key, true);
        }

        protected AldeLin.Card.Card DownloadCardByKey(Page page, string key, bool isCancelable)
        {
            Func<AldeLin.Card.Card> downloadFunc = () =>
            {
                CardDownloader downloader = new CardDownloader();
                return downloader.Download(page, key, isCancelable);
            };

            // Cancelable downloads go through the cancellation object that Cancel() signals;
            // others call the downloader directly.
            if (isCancelable)
            {
                return _Cancellation.CallSoap(() => { return downloadFunc(); });
            }
        
            return downloadFunc();
        }

        /// <summary>
        /// Copies a new card key to the change log items from startIndex on whose status is in
        /// statuses. An item matches when its card id equals unifiedCardId, or when the unique id
        /// of its key equals oldUniqueId. Its parent key is matched by parent card id when it has
        /// one, and by key otherwise. With deferredSave the items are only flagged for a later
        /// save; otherwise each kind of match found triggers one bulk database update, up to four.
        /// </summary>
        protected void SpreadCardKeyToChangeLogs(UnifiedCardId unifiedCardId,
            string oldUniqueId, string newKey,
            IList<VisibleChangeLogItem> changeLogItems, IList<CLStatus> statuses, bool deferredSave, int startIndex)
        {
            bool anyUpdatedOnScreen = false;
            bool anyUpdated = false;
            bool anyUpdatedOnScreenParent = false;
            bool anyUpdatedParent = false;
            for (int i = startIndex; i < changeLogItems.Count; i++)
            {
                VisibleChangeLogItem currentItem = changeLogItems[i];
                if (!statuses.Any(s => s == currentItem.Status))
                    continue;

                UnifiedCardId currentUnifiedCardId = new UnifiedCardId(currentItem);
                if (unifiedCardId == currentUnifiedCardId)
                {
                    currentItem.CardKey = newKey;
                    if (deferredSave)
                        currentItem.DeferredSaveNeeded = true;
                    anyUpdatedOnScreen = true;
                }
                else if (!string.IsNullOrEmpty(currentItem.CardKey) && !string.IsNullOrEmpty(oldUniqueId) &&
                         NAVKeyHelper.GetUniqueIdFromKey(currentItem.CardKey) == oldUniqueId)
                {
                    currentItem.CardKey = newKey;
                    if (deferredSave)
                        currentItem.DeferredSaveNeeded = true;
                    anyUpdated = true;
                }

                // The parent id is built with the parent page's offline flag; the key-based parent
                // match runs only for items with no parent card id.
                if (currentItem.ParentCardId != null)
                {
                    UnifiedCardId parentUnifiedCardId = new UnifiedCardId(currentItem, true,
                        SessionManager.Instance.Configuration.GetPageByName(currentItem.ParentPageName).IsOffline);
                    if (unifiedCardId == parentUnifiedCardId)
                    {
                        currentItem.ParentCardKey = newKey;
                        if (deferredSave)
                            currentItem.DeferredSaveNeeded = true;
                        anyUpdatedOnScreenParent = true;
                    }
                }
                else if (!string.IsNullOrEmpty(currentItem.ParentCardKey) && !string.IsNullOrEmpty(oldUniqueId) &&
                         NAVKeyHelper.GetUniqueIdFromKey(currentItem.ParentCardKey) == oldUniqueId)
                {
                    currentItem.ParentCardKey = newKey;
                    if (deferredSave)
                        currentItem.DeferredSaveNeeded = true;
                    anyUpdatedParent = true;
                }
            }

            if (!deferredSave)
            {
                if (anyUpdated)
                    SessionManager.Instance.DatabaseManager.SetChangeLogsKey(oldUniqueId, newKey, statuses.ToArray(), false);
                if (anyUpdatedParent)
                    SessionManager.Instance.DatabaseManager.SetChangeLogsKey(oldUniqueId, newKey, statuses.ToArray(), true);
                if (anyUpdatedOnScreen)
                    SessionManager.Instance.DatabaseManager.SetChangeLogsKey(unifiedCardId.CardId, unifiedCardId.PageName, newKey, statuses.ToArray(), false);
                if (anyUpdatedOnScreenParent)
                    SessionManager.Instance.DatabaseManager.SetChangeLogsKey(unifiedCardId.CardId, unifiedCardId.PageName, newKey, statuses.ToArray(), true);
            }
        }

        /// <summary>
        /// Stores the new key and its version on the local card when cardId is given, using the key
        /// criterias when supplied. Then, for each other offline page on the same table, it finds
        /// that page's local copy through system id filters built from the new key, downloads it
        /// again by its key, and stores the server's key when it differs.
        /// </summary>
        protected void UpdateKeysToCardForOData(Page page, OfflineCardId cardId, string newKey, IList<FilterCriteria> keyCriterias)
        {
            if (cardId != null)
            {
                if (keyCriterias != null)
                    SessionManager.Instance.DatabaseManager.UpdateKeysToCard(page, cardId, newKey, NAVKeyHelper.GetVersionFromKey(newKey), keyCriterias);
                else
                    SessionManager.Instance.DatabaseManager.UpdateKeyToCard(page, cardId, newKey, NAVKeyHelper.GetVersionFromKey(newKey));
            }

            IList<FilterCriteria> systemIdFilters = null;
            IList<Page> otherPages = SessionManager.Instance.Configuration.GetOtherOfflinePagesByTableNo(page);
            foreach (Page otherPage in otherPages)
            {
                // The filters are built once, and only when another page exists.
                if (systemIdFilters == null)
                    systemIdFilters = DatabaseManagerUtils.CreateSystemIdFilters(newKey);
                AldeLin.Card.Card card;
                AldeLin.Card.Card downloadedCard;
                try
                {
                    card = new CardDownloader().LoadOrDownload(new CardDownloadParam(otherPage) { Filters = systemIdFilters }).Current.Card;
                    downloadedCard = DownloadCardByKey(otherPage, card.Key);
                }
                catch (CardNotFoundException otherEx)
                {
                    // A page whose copy cannot be found is logged and skipped, and the loop goes
                    // on with the next page.
                    Trace.LogError(otherEx);
                    continue;
                }
                if (downloadedCard.Key != card.Key)
                    SessionManager.Instance.DatabaseManager.UpdateKeyToCard(otherPage, card.OfflineCardId, downloadedCard.Key, NAVKeyHelper.GetVersionFromKey(downloadedCard.Key));
            }
        }
    }
}
