/*
 * Pushes a card's edited field values to its page's data source and returns the resulting card
 * wrapped in a ModificationResult. Update gathers the modified items as filter criteria and hands
 * offline pages to OfflineLogicExecutor. Other pages go to SessionManager's server caller, which
 * creates the card while it is in delayed creation and updates it by key otherwise, and
 * CardCreator rebuilds the response into a card. SynchOfflineUpdate replays logged values against
 * the server by key, and CreateUploadInfo packages a logged update for upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Database;
using AldeLin.Logic;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Offline.Localization;
using AldeLin.Resources;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.WebService;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;
using AldeLin.WebService.Parser;

namespace AldeLin.Card
{
    public class CardUpdater
    {
        public ModificationResult Update(Card card, IList<Card> parentCards, ChangeLogHierarchyItem hierarchyItem, IProgressView progressView)
        {
            var modifiedFilters = GetModifiedFiltersFromCard(card);
            // With nothing edited, no call is made and the result carries the card as it is, with
            // no modification type.
            if (modifiedFilters.Count == 0)
               return new ModificationResult(card, hierarchyItem);

            // Offline pages never reach the server caller below.
            if (card.Page.IsOffline)
                return new OfflineLogicExecutor(progressView).Update(card, parentCards, hierarchyItem, card.IsInDelayedCreationPhase());

            var modifiedFiltersForUpload = modifiedFilters.Select(s => s.ToCommon()).ToList();
            IList<DataItem> outputData;
            // A card in delayed creation goes through CreateCard without a key; any other card is
            // updated by its Key.
            if (card.IsInDelayedCreationPhase())
                outputData = SessionManager.Instance.ServerCaller.CreateCard(card.Page, modifiedFiltersForUpload);
            else
                outputData = SessionManager.Instance.ServerCaller.UpdateCard(card.Page, card.Key, modifiedFiltersForUpload);

            var serverCreatedData = CardCreator.CreateData(card.Page, outputData);
            try
            {
                return new ModificationResult(serverCreatedData.CreateCard(card.Page, card.ListPage), hierarchyItem, CardModificationType.Update);
            }
            catch (CardNotFoundException ex)
            {
                Trace.LogError(ex);
                // The rethrown exception names the page and the modified filters and carries the
                // caught exception's inner exception, not the caught exception itself.
                throw new CardNotFoundException(card.Page.Name, modifiedFilters, ex.InnerException);
            }
        }

        public Card SynchOfflineUpdate(Page page, IList<ChangeLogModifiedValue> modifiedValues, string key)
        {
            // Each logged value becomes a filter criterion of field name and new value, and the
            // page serves as both page and list page when the card is rebuilt.
            var outputData = SessionManager.Instance.ServerCaller.UpdateCard(page, key, modifiedValues.Select(mv => new FilterCriteriaCommon(mv.FieldName, mv.NewValue)).ToList());
            var serverCreatedData = CardCreator.CreateData(page, outputData);
            try
            {
                return serverCreatedData.CreateCard(page, page);
            }
            catch (CardNotFoundException ex)
            {
                Trace.LogError(ex);
                throw new CardNotFoundException(page.Name, key, ex.InnerException);
            }
        }

        public UploadChangeLogInfo CreateUploadInfo(ClientInfo clientInfo, VisibleChangeLogItem changeLogItem, string key, CLStatus uploadedState)
        {
            // Always typed as an Update; client identity comes from clientInfo, the key and status
            // from the arguments, and everything else from the change-log item.
            return new UploadChangeLogInfo()
            {
                DeviceId = clientInfo.DeviceId,
                QueryId = clientInfo.QueryId,
                ChangeLogId = changeLogItem.Id,
                CreationTime = changeLogItem.CreationTime,
                PageName = changeLogItem.PageName,
                Id = changeLogItem.CardId,
                Key = key,
                Type = CLType.Update,
                Status = uploadedState,
                Parameters = changeLogItem.ModifiedValuesForUpload,
                FirstLine = changeLogItem.FirstLine,
                SecondLine = changeLogItem.SecondLine,
                ErrorType = changeLogItem.ErrorType,
                ErrorMessage = changeLogItem.ErrorText
            };
        }

        private IList<FilterCriteria> GetModifiedFiltersFromCard(Card card)
        {
            // Only items flagged IsModified are kept, each paired with its modified value, in the
            // card's item order.
            return card.Items.Where(i => i.IsModified).Select(i => new FilterCriteria(i.Field, i.ValueModified)).ToList();
        }
    }
}
