/*
 * Deletes cards, either through the offline logic executor or directly on the server, and builds
 * the upload record used to synchronize an offline deletion. Deleting all offline cards of a page
 * goes straight to the local database.
 */
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.Database;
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
            return Delete(card, parentCards, hierarchyItem, null, progressView);
        }

        public ModificationResult Delete(Card card, IList<Card> parentCards, ChangeLogHierarchyItem hierarchyItem, RFIDGroupInfo rfIdGroup, IProgressView progressView)
        {
            // A card still in its delayed creation phase returns null with no offline or server
            // call, so callers must handle a null result.
            if (card.IsInDelayedCreationPhase())
            {
                return null;
            }

            if (card.Page.IsOffline)
            {
                var logicExecutor = new OfflineLogicExecutor(progressView);
                return logicExecutor.Delete(card, parentCards, hierarchyItem, rfIdGroup);
            }

            // Online deletion sends the card key together with its filters, and the result reports
            // the card as deleted.
            SessionManager.Instance.ServerCaller.DeleteCard(card.Page, card.Key, card.GetFilters());
            return new ModificationResult(card, hierarchyItem, CardModificationType.Deletion);
        }

        public void DeleteAllOffline(Page page)
        {
            SessionManager.Instance.DatabaseManager.DeleteCards(page);
        }

        public void SyncOfflineDeletion(Page page, string key, IList<FilterCriteria> keyFilters)
        {
            SessionManager.Instance.ServerCaller.DeleteCard(page, key, keyFilters, false);
        }

        /// <summary>
        /// Unlike the creation record, this carries the card key but no modified values and no
        /// parent details.
        /// </summary>
        public UploadChangeLogInfo CreateUploadInfo(ClientInfo clientInfo, VisibleChangeLogItem changeLogItem, string key, CLStatus uploadedState)
        {
            return new UploadChangeLogInfo
            {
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
                ErrorMessage = changeLogItem.ErrorText
            };
        }
    }
}
