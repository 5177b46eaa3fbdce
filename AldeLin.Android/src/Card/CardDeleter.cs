/*
 * Deletes a card, either through offline processing or directly on the server, and builds the
 * change-log upload record for a deletion. Delete picks the path from the card's page: offline
 * pages go to OfflineLogicExecutor, and online pages call the server and wrap the card in a
 * Deletion result. SyncOfflineDeletion makes only the server call and returns no result object.
 */
using System.Collections.Generic;
using AldeLin.Messages;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Synchronization;
using AldeLin.WebService.Caller;

namespace AldeLin.Card
{
    public class CardDeleter
    {
        public ModificationResult Delete(Card card, IList<Card> parentCards, ChangeLogHierarchyItem hierarchyItem, IProgressView progressView)
        {
            // A card still in its delayed creation phase yields null, so no offline or server call
            // is made and callers get no ModificationResult.
            if (card.IsInDelayedCreationPhase())
            {
                return null;
            }

            if (card.Page.IsOffline)
            {
                return new OfflineLogicExecutor(progressView).Delete(card, parentCards, hierarchyItem);
            }
            else
            {
                SessionManager.Instance.ServerCaller.DeleteCard(card.Page, card.Key);
                return new ModificationResult(card, hierarchyItem, Database.CardModificationType.Deletion);
            }
        }

        public void SyncOfflineDeletion(Page page, string key)
        {
            SessionManager.Instance.ServerCaller.DeleteCard(page, key);
        }

        /// <summary>
        /// Copies the change-log item's identity, texts and error fields into the upload record;
        /// Type is set to Deletion whatever the item's own type is.
        /// </summary>
        public UploadChangeLogInfo CreateUploadInfo(ClientInfo clientInfo, VisibleChangeLogItem changeLogItem, string key, CLStatus uploadedState)
        {
            var uploadInfo = new UploadChangeLogInfo {
                DeviceId = clientInfo.DeviceId,
                QueryId = clientInfo.QueryId,
                ChangeLogId = changeLogItem.Id,
                CreationTime = changeLogItem.CreationTime, 
                PageName = changeLogItem.PageName,
                Id = changeLogItem.CardId,
                Key = key,
                Type = CLType.Deletion, 
                Status = uploadedState,
                FirstLine = changeLogItem.FirstLine,
                SecondLine = changeLogItem.SecondLine,
                ErrorType = changeLogItem.ErrorType,
                ErrorMessage = changeLogItem.ErrorText };
            return uploadInfo;
        }
    }
}
