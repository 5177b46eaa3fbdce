using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.GPSTracking;
using AldeLin.Model.Configuration;
using AldeLin.Utils;

namespace AldeLin.Offline
{
    /// <summary>
    /// Runs the business logic of a change made to an offline card and stores its outcome. A page
    /// with a script template runs its JavaScript when the platform supports it; otherwise the
    /// configured field operations run. Every card the logic touched is written through
    /// IDatabaseManager.ModifyCard, which also records the change log entries, and comes back in
    /// the ModificationResult: the changed card as Current, the other cards as Others.
    /// </summary>
    public class OfflineLogicExecutor
    {
        /// <summary>
        /// A script round that stops before the last replayed item is run again from where it
        /// stopped; this bounds the rounds of one change.
        /// </summary>
        private const int MAX_EXECUTION_ROUNDS = 20;

        private IProgressView _ProgressView;

        public OfflineLogicExecutor(IProgressView progressView)
        {
            _ProgressView = progressView;
        }

        #region Card modifications

        public ModificationResult Create(Card.Card card, IList<Card.Card> parentCards, ChangeLogHierarchyItem parentHierarchyItem, out bool cancelled)
        {
            cancelled = false;
            return Modify(card, parentCards, parentHierarchyItem, CLType.Creation, null);
        }

        /// <summary>
        /// Creates the cards one by one and returns their new offline ids in the order of cards.
        /// With hideOfflineError a failed card is logged with its description and gets a null id;
        /// otherwise the first failure is thrown.
        /// </summary>
        public IList<OfflineCardId> Create(IList<Card.Card> cards, IList<Card.Card> parentCards, ChangeLogHierarchyItem parentHierarchyItem, RFIDGroupInfo rfidGroupInfo, bool hideOfflineError, string[] errorDescriptions, out bool cancelled)
        {
            cancelled = false;
            var cardIds = new List<OfflineCardId>();
            for (int i = 0; i < cards.Count; i++)
            {
                try
                {
                    var result = Modify(cards[i], parentCards, parentHierarchyItem, CLType.Creation, rfidGroupInfo);
                    cardIds.Add(result.Current.Card == null ? null : result.Current.Card.OfflineCardId);
                }
                catch (Exception ex)
                {
                    if (!hideOfflineError)
                        throw;

                    Trace.LogError(string.Format("OfflineLogicExecutor::Create: {0}: {1}",
                        errorDescriptions != null && i < errorDescriptions.Length ? errorDescriptions[i] : cards[i].Page.Name, ex.Message));
                    cardIds.Add(null);
                }
            }
            return cardIds;
        }

        public ModificationResult Update(Card.Card card, IList<Card.Card> parentCards, ChangeLogHierarchyItem hierarchyItem)
        {
            return Modify(card, parentCards, hierarchyItem, CLType.Update, null);
        }

        public void Update(IList<Card.Card> cards, IList<Card.Card> parentCards, ChangeLogHierarchyItem hierarchyItem, RFIDGroupInfo rfidGroupInfo)
        {
            foreach (var card in cards)
            {
                Modify(card, parentCards, hierarchyItem, CLType.Update, rfidGroupInfo);
            }
        }

        public ModificationResult Delete(Card.Card card, IList<Card.Card> parentCards, ChangeLogHierarchyItem hierarchyItem, RFIDGroupInfo rfidGroupInfo)
        {
            return Modify(card, parentCards, hierarchyItem, CLType.Deletion, rfidGroupInfo);
        }

        private ModificationResult Modify(Card.Card card, IList<Card.Card> parentCards, ChangeLogHierarchyItem hierarchyItem, CLType type, RFIDGroupInfo rfidGroupInfo)
        {
            // A new card takes its offline id before the logic runs, so the script and the change
            // log address it by that id.
            if (type == CLType.Creation && card.OfflineCardId == null)
                card.OfflineCardId = SessionManager.Instance.DatabaseManager.GetNextCardId(card.Page);

            if (IsScriptRun(card.Page))
            {
                return RunScript(card, parentCards, hierarchyItem, new ChangeLogItems(card, type, true, hierarchyItem, null, null, false, null), null, null, rfidGroupInfo, false);
            }

            var operationExecutor = new OperationExecutor();
            CardCache cardCache;
            if (type == CLType.Creation)
                cardCache = operationExecutor.CreateCard(card, hierarchyItem);
            else if (type == CLType.Update)
                cardCache = operationExecutor.UpdateCard(card, hierarchyItem);
            else
                cardCache = operationExecutor.DeleteCard(card, hierarchyItem);

            // The entry of the card is built after the operations, so the values they set on it are
            // stored too. The cards the operations changed follow as non-initial entries, whose
            // values are not marked for upload.
            var changeLogItems = new ChangeLogItems(card, type, true, hierarchyItem, null, null, false, null);
            foreach (var entry in cardCache.GetAll())
            {
                if (entry.Card == card)
                    continue;

                foreach (var modificationType in entry.ModificationTypes.Distinct())
                {
                    changeLogItems.Add(new ChangeLogItems(entry.Card, ToCLType(modificationType), false, entry.HierarchyItem, null, null, false, null).Items);
                }
            }

            return Store(changeLogItems, card, hierarchyItem, cardCache, rfidGroupInfo, false);
        }

        #endregion

        #region Functions and events

        /// <summary>
        /// Runs the function field's operations and records the function call, with the fields
        /// they use as its parameters, for the upload.
        /// </summary>
        public ModificationResult CallFunction(Card.Card card, IList<Card.Card> parentCards, ChangeLogHierarchyItem hierarchyItem, ChangeLogHierarchyItem childHierarchyItem,
            Field field, bool fromFieldControl, GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo)
        {
            var paramFields = new OperationExecutor().RunFieldOperations(card, field);
            var changeLogItems = new ChangeLogItems(card, field, paramFields, true, hierarchyItem, childHierarchyItem, null, fromFieldControl, gps);
            return Store(changeLogItems, card, hierarchyItem, null, rfidGroupInfo, false);
        }

        /// <summary>
        /// Runs the script's OnPressed event of the field; null when the page has no script to run.
        /// </summary>
        public ModificationResult HandleButtonPressed(Card.Card card, IList<Card.Card> parentCards, ChangeLogHierarchyItem hierarchyItem,
            Field field, bool fromFieldControl, GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo)
        {
            if (!IsScriptRun(card.Page))
                return null;

            return RunScript(card, parentCards, hierarchyItem, new ChangeLogItems(), CreateEventItem(card, JSChangeLogItemTypeEnum.ButtonPressed, field.Name), gps, rfidGroupInfo, false);
        }

        /// <summary>
        /// Runs the OnPressed event of the flow field, then the OnOpen event of the flow field card
        /// it opens; that card's result is added to Others. Null when neither script runs.
        /// </summary>
        public ModificationResult HandleButtonPressedAndOnOpen(Card.Card card, IList<Card.Card> parentCards, ChangeLogHierarchyItem hierarchyItem,
            Field field, Page flowFieldPage, OfflineCardId flowFieldCardId)
        {
            var result = HandleButtonPressed(card, parentCards, hierarchyItem, field, false, null, null);
            if (!IsScriptRun(flowFieldPage))
                return result;

            var flowFieldCard = new CardDownloader().Load(new CardLoadParam(flowFieldPage, flowFieldCardId)
            {
                FillRelatedVisibleValues = false,
                NotDeletedOnly = true
            }).Current.Card;
            var flowFieldParents = new List<Card.Card> { card };
            if (parentCards != null)
                flowFieldParents.AddRange(parentCards);
            var relation = card.GetCardItemByField(field.Name).Relation;
            var flowFieldHierarchyItem = HierarchyItemHelper.CreateCardHierarchyItem(card, relation, field, hierarchyItem);

            var onOpenResult = HandleOnOpen(flowFieldCard, flowFieldParents, flowFieldHierarchyItem);
            if (result == null)
                result = new ModificationResult(card, hierarchyItem);
            if (onOpenResult != null)
            {
                result.Others.Add(onOpenResult.Current);
                result.Others.AddRange(onOpenResult.Others);
            }
            return result;
        }

        /// <summary>
        /// Runs the script's OnOpen event; null when the page has no script to run.
        /// </summary>
        public ModificationResult HandleOnOpen(Card.Card card, IList<Card.Card> parentCards, ChangeLogHierarchyItem parentHierarchyItem)
        {
            if (!IsScriptRun(card.Page))
                return null;

            return RunScript(card, parentCards, parentHierarchyItem, new ChangeLogItems(), CreateEventItem(card, JSChangeLogItemTypeEnum.OnOpen, null), null, null, false);
        }

        /// <summary>
        /// Runs the script's OnClose event; the changes it makes are marked as initiated by the
        /// close. Without a script the card comes back unchanged.
        /// </summary>
        public ModificationResult HandleOnClose(Card.Card card, IList<Card.Card> parentCards, ChangeLogHierarchyItem hierarchyItem)
        {
            if (!IsScriptRun(card.Page))
                return new ModificationResult(card, hierarchyItem);

            return RunScript(card, parentCards, hierarchyItem, new ChangeLogItems(), CreateEventItem(card, JSChangeLogItemTypeEnum.OnClose, null), null, null, true);
        }

        /// <summary>
        /// Records the page's online OnOpen function for the upload, so the server calls it when
        /// the offline changes are synchronised.
        /// </summary>
        public void CallOnOpenFunction(Card.Card card, IList<Card.Card> parentCards, ChangeLogHierarchyItem parentHierarchyItem)
        {
            if (string.IsNullOrEmpty(card.Page.OnOpenFunctionName))
                return;

            Store(new ChangeLogItems(card, CLType.OnOpen, true, parentHierarchyItem, null, null, false, null), card, parentHierarchyItem, null, null, false);
        }

        /// <summary>
        /// Records the page's online OnClose function for the upload.
        /// </summary>
        public void CallOnCloseFunction(Card.Card card, IList<Card.Card> parentCards, ChangeLogHierarchyItem hierarchyItem)
        {
            if (string.IsNullOrEmpty(card.Page.OnCloseFunctionName))
                return;

            Store(new ChangeLogItems(card, CLType.OnClose, true, hierarchyItem, null, null, false, null), card, hierarchyItem, null, null, true);
        }

        #endregion

        #region Script execution

        private static bool IsScriptRun(Page page)
        {
            var executor = SessionManager.Instance.JavaScriptExecutor;
            return page.HasTemplate && MNPlatform.Inst.PlatformBehavior.IsJSSupported && executor != null && executor.IsEngineInitialized;
        }

        private static JSChangeLogItem CreateEventItem(Card.Card card, JSChangeLogItemTypeEnum type, string fieldName)
        {
            return new JSChangeLogItem
            {
                Type = type,
                OfflineCardId = card.OfflineCardId == null ? 0 : card.OfflineCardId.Value,
                PageName = card.Page.Name,
                FieldName = fieldName,
                Validate = true,
                IsInitial = true
            };
        }

        /// <summary>
        /// Replays the user's changes and the event in the page script and stores the changes the
        /// script recorded. A round that stops before the last item has its changes applied to the
        /// card cache and the next round goes on after the processed index; a round that makes no
        /// progress ends the run.
        /// </summary>
        private ModificationResult RunScript(Card.Card card, IList<Card.Card> parentCards, ChangeLogHierarchyItem hierarchyItem, ChangeLogItems initialItems,
            JSChangeLogItem eventItem, GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            var jsItems = initialItems.GetJSChangeLogItems();
            if (eventItem != null)
                jsItems.Add(eventItem);
            for (int i = 0; i < jsItems.Count; i++)
            {
                jsItems[i].IsInitial = true;
                jsItems[i].Id = i.ToString();
            }

            var executor = SessionManager.Instance.JavaScriptExecutor;
            var cardCache = new CardCache();
            cardCache.Add(card, hierarchyItem, true);
            var rootId = new UnifiedCardId(card);
            var changeLogItems = new ChangeLogItems();
            int? skipIndex = null;
            for (int round = 0; round < MAX_EXECUTION_ROUNDS; round++)
            {
                var result = executor.Execute(card, parentCards, hierarchyItem, jsItems, round, cardCache, skipIndex, gps, _ProgressView);

                var newItems = result.ChangeLogItems.Where(item => skipIndex == null || item.ProcessedIndex > skipIndex.Value).ToList();
                foreach (var item in newItems)
                {
                    // A recorded change is the user's own when it replays one of the given items.
                    item.IsInitial = jsItems.Any(jsItem => jsItem.Type == item.Type && jsItem.PageName == item.PageName
                        && jsItem.FieldName == item.FieldName && jsItem.ProcessedIndex == item.ProcessedIndex);
                }
                changeLogItems.Add(cardCache, rootId, hierarchyItem, newItems, null);

                if (result.ProcessedIndex >= result.MaxProcessedIndex || (skipIndex != null && result.ProcessedIndex <= skipIndex.Value))
                    break;
                skipIndex = result.ProcessedIndex;
            }

            return Store(changeLogItems, card, hierarchyItem, cardCache, rfidGroupInfo, isInitiatedByOnClose);
        }

        #endregion

        #region Storing and results

        private static ModificationResult Store(ChangeLogItems changeLogItems, Card.Card card, ChangeLogHierarchyItem hierarchyItem, CardCache cardCache,
            RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose)
        {
            if (changeLogItems.Items.Count == 0)
                return new ModificationResult(card, hierarchyItem);

            AssignNewCardIds(changeLogItems);
            var data = SessionManager.Instance.DatabaseManager.ModifyCard(changeLogItems, DatabaseManagerUtils.CreateChangeLogCreationTime(), rfidGroupInfo, isInitiatedByOnClose);
            if (data.Current.Page == null)
                return new ModificationResult(card, hierarchyItem);

            var result = new ModificationResult();
            result.Current = CreateEntry(data.Current, card, hierarchyItem, cardCache);
            foreach (var other in data.Others)
            {
                result.Others.Add(CreateEntry(other, null, null, cardCache));
            }
            return result;
        }

        /// <summary>
        /// Cards the script created carry no id or a temporary one (zero or below); each gets the
        /// next offline id of its page, and the later entries of the same card follow it.
        /// </summary>
        private static void AssignNewCardIds(ChangeLogItems changeLogItems)
        {
            var newIds = new Dictionary<string, OfflineCardId>();
            foreach (var item in changeLogItems.Items)
            {
                var oldKey = item.PageName + "|" + (item.CardId == null ? string.Empty : item.CardId.Value.ToString());
                if (item.Type == CLType.Creation && (item.CardId == null || item.CardId.Value <= 0))
                {
                    var page = SessionManager.Instance.Configuration.GetPageByName(item.PageName);
                    newIds[oldKey] = SessionManager.Instance.DatabaseManager.GetNextCardId(page);
                }

                OfflineCardId newId;
                if (newIds.TryGetValue(oldKey, out newId))
                    item.CardId = newId;
            }
        }

        /// <summary>
        /// The stored card is read back from the returned data; a deleted card has no data and the
        /// card that was changed is returned instead.
        /// </summary>
        private static ModificationResultEntry CreateEntry(ModificationResultDataEntry dataEntry, Card.Card card, ChangeLogHierarchyItem hierarchyItem, CardCache cardCache)
        {
            Card.Card resultCard = null;
            var listPage = card != null && card.Page.Name == dataEntry.Page.Name ? card.ListPage : dataEntry.Page;
            if (dataEntry.Data != null && dataEntry.Data.Items.Count > 0)
            {
                resultCard = dataEntry.Data.CreateCard(dataEntry.Page, listPage);
            }
            else
            {
                var cacheEntry = cardCache == null ? null : cardCache.Get(new UnifiedCardId(dataEntry.Page.Name, dataEntry.CardId, null, true));
                resultCard = cacheEntry != null ? cacheEntry.Card : card;
            }

            var entry = new ModificationResultEntry
            {
                Card = resultCard,
                HierarchyItem = dataEntry.HierarchyItem ?? hierarchyItem
            };
            foreach (var type in dataEntry.Types)
            {
                entry.Types.Add(type);
            }
            return entry;
        }

        private static CLType ToCLType(CardModificationType type)
        {
            switch (type)
            {
                case CardModificationType.Creation:
                    return CLType.Creation;
                case CardModificationType.Deletion:
                    return CLType.Deletion;
                default:
                    return CLType.Update;
            }
        }

        #endregion

        #region Static helpers

        /// <summary>
        /// Shows a script error with its debug option; false for any other error, which the caller
        /// shows itself.
        /// </summary>
        public static bool HandleOfflineLogicError(Exception ex)
        {
            return HandleOfflineLogicError(ex, true);
        }

        public static bool HandleOfflineLogicError(Exception ex, bool playErrorSound)
        {
            var jsException = ex as JavaScriptException ?? (ex == null ? null : ex.InnerException as JavaScriptException);
            if (jsException == null)
                return false;

            JavaScriptExecutor.HandleJavaScriptError(jsException, playErrorSound);
            return true;
        }

        /// <summary>
        /// Folds each update that needs no upload into the next update of the same card when no
        /// other entry of that card lies between them: the later entry takes over the earlier
        /// original values and the fields only the earlier one changed, and the earlier entry is
        /// removed. The later entry keeps its place and modified time, and entries are never
        /// replaced, only removed, so callers can still look them up by reference.
        /// </summary>
        public static void OptimizeNotUploadNeeded<T, TValue>(IList<T> changeLogItems)
            where T : IChangeLogItem<TValue>
            where TValue : ChangeLogModifiedValue
        {
            var lastItemByCard = new Dictionary<string, T>();
            for (int i = 0; i < changeLogItems.Count; i++)
            {
                var item = changeLogItems[i];
                var cardKey = item.PageName + "|" + (item.CardId == null ? string.Empty : item.CardId.Value.ToString());
                T previous;
                if (IsFoldable<T, TValue>(item) && lastItemByCard.TryGetValue(cardKey, out previous) && IsFoldable<T, TValue>(previous))
                {
                    int insertAt = 0;
                    foreach (var previousValue in previous.ModifiedValues)
                    {
                        var value = item.ModifiedValues.FirstOrDefault(v => v.FieldName == previousValue.FieldName);
                        if (value == null)
                        {
                            item.ModifiedValues.Insert(insertAt++, previousValue);
                        }
                        else
                        {
                            value.OriginalValue = previousValue.OriginalValue;
                            value.OriginalVisibleValue = previousValue.OriginalVisibleValue;
                        }
                    }
                    changeLogItems.RemoveAt(changeLogItems.IndexOf(previous));
                    i--;
                }
                lastItemByCard[cardKey] = item;
            }
        }

        private static bool IsFoldable<T, TValue>(T item)
            where T : IChangeLogItem<TValue>
            where TValue : ChangeLogModifiedValue
        {
            return item.Type == CLType.Update && !item.IsStatusSynchronized && !item.IsStatusDismissed
                && item.ModifiedValues.All(v => !v.IsUploadNeeded);
        }

        #endregion
    }
}
