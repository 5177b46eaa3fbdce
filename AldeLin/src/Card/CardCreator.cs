/*
 * Creates cards, either locally for offline pages or through the server caller for online pages,
 * and builds the upload records used when offline creations are synchronized. Creation values come
 * only from Equal-type predefined filters. Online, the server creates the card only when every
 * insert-required field has a value; otherwise the card is built locally in lazy creation mode.
 * Offline cards get defaults, then filter values, then the next number from the page's number
 * series, and last a temporary offline key if the key field is still unset. With an OData login,
 * server results are downloaded again after creation, and the returned data is kept if that fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using AldeLin.List;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;

namespace AldeLin.Card
{
    public class CardCreator
    {
        internal ModificationResult Create(Page page, Page listPage, IList<Card> parentCards, IList<FilterCriteria> predefinedFilters, ChangeLogHierarchyItem parentHierarchyItem, IProgressView progressView, out bool cancelled)
        {
            return Create(page, listPage, parentCards, predefinedFilters, parentHierarchyItem, progressView, true, out cancelled);
        }

        /// <summary>
        /// Offline pages never reach the server. The card is built locally and, when
        /// executeOperationOrScript is true, passed to the offline logic executor, whose result and
        /// cancelled flag are returned as they are. When it is false, a plain creation result is
        /// returned and cancelled stays false.
        /// </summary>
        internal ModificationResult Create(Page page, Page listPage, IList<Card> parentCards, IList<FilterCriteria> predefinedFilters, ChangeLogHierarchyItem parentHierarchyItem, IProgressView progressView, bool executeOperationOrScript, out bool cancelled)
        {
            cancelled = false;

            Card card;

            if (page.IsOffline)
            {
                card = CreateOfflineCard(page, predefinedFilters);

                if (!executeOperationOrScript) 
                { 
                    return new ModificationResult(card, parentHierarchyItem, CardModificationType.Creation); 
                }

                var logicExecutor = new OfflineLogicExecutor(progressView);
                var result = logicExecutor.Create(card, parentCards, parentHierarchyItem, out cancelled);  
                return result;
            }

            var creationValues = CreateCreationValues(predefinedFilters);

            // The server creates the card only when every insert-required field appears among the
            // creation values. For example, a page whose required field is No, with filters only
            // on Name, goes to the local branch below.
            if (AreAllRequiredFieldsFilled(page, creationValues))
            {
                var data = SessionManager.Instance.ServerCaller.CreateCard(page, creationValues);
                try
                {
                    card = data.CreateCard(page, listPage);
                }
                catch (CardNotFoundException ex)
                {
                    Trace.LogError(ex);
                    // Rethrown with the page name and the values that were sent, keeping the
                    // original inner exception, so the error shows which creation failed.
                    throw new CardNotFoundException(page.Name, creationValues, ex.InnerException);
                }
                // Runs after the card exists on the server, so with OData the returned card is
                // replaced by a fresh download of the same key.
                card = RefreshCardIfOData(card);

                return new ModificationResult(card, parentHierarchyItem, CardModificationType.Creation);                
            }
            else
            {
                // No server call is made in this branch: the card is built from a new local Data
                // item and the creation values keyed by field name, with the lazy creation flag
                // set.
                var data = new Data();
                data.CreateItem("", page.Fields.Count);

                try
                {
                    return new ModificationResult(data.CreateCard(page, listPage, creationValues?.ToDictionary(pf => pf.Field.Name, pf => pf.Value), /*lazyCreationCase:*/ true), parentHierarchyItem, CardModificationType.Creation);
                }
                catch (CardNotFoundException ex)
                {
                    Trace.LogError(ex);
                    throw new CardNotFoundException(page.Name, creationValues, ex.InnerException);
                }
            }
        }

        /// <summary>
        /// For OData logins, downloads the card again by its key and keeps the original list page
        /// on the new instance. Any exception is logged and the original card is returned
        /// unchanged.
        /// </summary>
        public static Card RefreshCardIfOData(Card oriCard)
        {
            if (!SessionManager.Instance.LoginConfiguration.IsOData)
                return oriCard;

            try
            {
                var newCard = new CardDownloader().Download(oriCard.Page, oriCard.Key, false);
                newCard.ListPage = oriCard.ListPage;
                return newCard;
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                return oriCard;
            }
        }

        /// <summary>
        /// Replaces an item with its downloaded copy only when the download yields exactly one
        /// item. An exception stops the loop and is only logged, so items already replaced stay
        /// refreshed and the later ones keep the original data.
        /// </summary>
        private static Data RefreshCardsIfOData(Page page, Data data)
        {
            if (!SessionManager.Instance.LoginConfiguration.IsOData)
                return data;

            try
            {
                for (int i = 0; i < data.Items.Count; i++)
                {
                    var itemPath = data.Items[i];
                    var newData = CardDownloader.DownloadData(page, itemPath.Key, false);
                    if (newData.Items.Count == 1)
                    {
                        data.Items[i] = newData.Items[0];
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
            }

            return data;
        }

        /// <summary>
        /// Bulk creation, one card per filter set. Offline, the cards go through the offline logic
        /// executor, and each returned id is wrapped together with its index. Online, all creation
        /// value lists go to the server in a single call.
        /// </summary>
        internal IList<ListItemIdentifier> Create(Page page, Page listPage, IList<Card> parentCards, IList<IList<FilterCriteria>> predefinedFiltersList, ChangeLogHierarchyItem parentHierarchyItem, IProgressView progressView, RFIDGroupInfo rfidGroupInfo, bool hideOfflineError, string[] errorDescriptions, out bool cancelled)
        {
            cancelled = false;

            if (page.IsOffline)
            {
                var cards = new List<Card>();

                foreach (var predefinedFilters in predefinedFiltersList)
                {
                    cards.Add(CreateOfflineCard(page, predefinedFilters));
                }

                var logicExecutor = new OfflineLogicExecutor(progressView);
                var cardIds = logicExecutor.Create(cards, parentCards, parentHierarchyItem, rfidGroupInfo, hideOfflineError, errorDescriptions, out cancelled);

                var listItemIdentifiers = new List<ListItemIdentifier>();
                for (int i = 0; i < cardIds.Count; i++)
                {
                    listItemIdentifiers.Add(new ListItemIdentifier(cardIds[i], null, i));
                }

                return listItemIdentifiers;
            }

            var creationValuesList = new List<IList<FieldAndValue>>();
            foreach (var predefinedFilters in predefinedFiltersList)
            {
                var creationValues = CreateCreationValues(predefinedFilters);
                creationValuesList.Add(creationValues);
            }

            var data = SessionManager.Instance.ServerCaller.CreateCards(page, creationValuesList);
            data = RefreshCardsIfOData(page, data);
            return data.CreateListItemIds(page);
        }

        /// <summary>
        /// Only Equal filters become creation values; other search types are dropped, and each
        /// value is taken through GetReal.
        /// </summary>
        private static IList<FieldAndValue> CreateCreationValues(IList<FilterCriteria> predefinedFilters)
        {
            return predefinedFilters
                .Where(f => f.SearchType == FilterSearchType.Equal).
                Select(f => new FieldAndValue(f.Field, f.FieldValue.GetReal())).
                ToList();
        }

        /// <summary>
        /// Used when an offline creation is uploaded. Missing required fields throw here instead of
        /// falling back to lazy creation, the server call passes false for updateServerCacheNeeded,
        /// and the card gets no list page.
        /// </summary>
        internal Card SynchOfflineCreation(Page page, IList<FieldAndValue> creationValues)
        {
            if (!AreAllRequiredFieldsFilled(page, creationValues))
            {
                throw new Exception("!areAllRequiredFieldsFilled");
            }

            var data = SessionManager.Instance.ServerCaller.CreateCard(page, creationValues, /*updateServerCacheNeeded:*/false);
            Card card;
            try
            {
                card = data.CreateCard(page, null);
            }
            catch (CardNotFoundException ex)
            {
                Trace.LogError(ex);
                throw new CardNotFoundException(page.Name, creationValues, ex.InnerException);
            }
            return RefreshCardIfOData(card);
        }

        /// <summary>
        /// Parent data is optional. With no parentInfo, or no UnifiedCardId on it, the parent page,
        /// key and id are null. The relation number is -1 only when parentInfo itself is null.
        /// </summary>
        internal UploadChangeLogInfo CreateUploadInfo(ClientInfo clientInfo, VisibleChangeLogItem changeLogItem, CLStatus uploadedState, ParentInfo parentInfo)
        {
            return new UploadChangeLogInfo
            {
                DeviceId = clientInfo.DeviceId,
                QueryId = clientInfo.QueryId,
                ChangeLogId = changeLogItem.Id,
                CreationTime = changeLogItem.CreationTime,
                PageName = changeLogItem.PageName,
                Id = changeLogItem.CardId,
                Type = CLType.Creation,
                Status = uploadedState,
                Parameters = changeLogItem.ModifiedValuesForUpload,
                FirstLine = changeLogItem.FirstLine,
                SecondLine = changeLogItem.SecondLine,

                ErrorType = changeLogItem.ErrorType,
                ErrorMessage = changeLogItem.ErrorText,

                // Child creation
                ParentPageName = parentInfo == null || parentInfo.UnifiedCardId == null ? null : parentInfo.UnifiedCardId.PageName,
                ParentKey = parentInfo == null || parentInfo.UnifiedCardId == null ? null : parentInfo.UnifiedCardId.Key,
                ParentId = parentInfo == null || parentInfo.UnifiedCardId == null ? null : parentInfo.UnifiedCardId.CardId,
                ParentRelationNo = parentInfo == null ? -1 : parentInfo.RelationNo,
                ParentFieldName = parentInfo == null ? null : parentInfo.FieldName
            };
        }

        /// <summary>
        /// Fields are matched by name. A page with no insert-required fields always passes, and an
        /// empty value list fails as soon as one required field exists.
        /// </summary>
        private bool AreAllRequiredFieldsFilled(Page page,  IList<FieldAndValue> values)
        {
            foreach (var field in page.Fields)
            {
                if (!field.IsRequiredForInsert)
                    continue;

                var found = false;
                foreach (var value in values)
                {
                    if (value.Field.Name == field.Name)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    return false;
            }

            return true;
        }

        private static Card CreateOfflineCard(Page page, IList<FilterCriteria> filterCrits)
        {
            return CreateOfflineCard(page, filterCrits, null);
        }

        /// <summary>
        /// Order matters. The number series runs after filter values are applied, so it can
        /// overwrite a filter value on its field. The temporary key comes last and is skipped when
        /// a filter or the number series already chose the key field.
        /// </summary>
        public static Card CreateOfflineCard(Page page, IList<FilterCriteria> filterCrits, OfflineCardId cardId)
        {
            var items = CreateItemsForOfflineCard(page, filterCrits, true, out bool offlineKeySetByPredefinedFilter);

            if (SetNoSeries(page, items) == page.TemporaryOfflineKeyFieldName)
                offlineKeySetByPredefinedFilter = true;

            if (!offlineKeySetByPredefinedFilter)
                SetTemporaryOfflineKey(page, items);

            return new Card(page, page, items, null, cardId);
        }

        /// <summary>
        /// Builds one item per page field except the last-modified field, seeding fields that have
        /// defaults through SetToMinValue when setDefaults is true. The out flag reports whether an
        /// Equal filter set the page's temporary offline key field.
        /// </summary>
        public static List<CardItem> CreateItemsForOfflineCard(Page page, IList<FilterCriteria> filterCrits, bool setDefaults, out bool temporaryOfflineKeySetByPredefinedFilter)
        {
            var items = new List<CardItem>();

            foreach (var field in page.Fields)
            {
                if (page.IsLastModifiedField(field))
                    continue;

                var value = FieldValueFactory.Create(field);

                if (setDefaults && page.HasDefault(field))
                {
                    value.SetToMinValue();
                }

                var item = new CardItem(value, field);
                items.Add(item);
            }

            // Items are looked up by field name, so a filter on the skipped last-modified field is
            // ignored.
            temporaryOfflineKeySetByPredefinedFilter = false;

            // set filters
            var eqFilters = filterCrits.Where(f => f.SearchType == FilterSearchType.Equal);
            foreach (var filter in eqFilters)
            {
                CardItem item = items.FirstOrDefault(i => i.Field.Name == filter.Field.Name);
                if (item == null)
                    continue;
                // Filter values that contain an operator are not copied. An item is marked as
                // manually modified only when SetTextReal accepts the value.
                if ((!filter.FieldValue.ContainsOperator) && item.SetTextReal(filter.FieldValue.GetRealNullable()))
                {
                    if (page.HasTemporaryOfflineKey && item.Field.Name == page.TemporaryOfflineKeyFieldName)
                        temporaryOfflineKeySetByPredefinedFilter = true;

                    item.ModificationType = CardItemModificationType.Manually;
                }
            }

            return items;
        }

        /// <summary>
        /// Maps each field that has a default to the real text of that default, computed the same
        /// way offline cards seed theirs.
        /// </summary>
        public static IDictionary<string, string> CollectDefaultValues(Page page)
        {
            var items = new Dictionary<string, string>();

            foreach (var field in page.GetFieldsWithDefault())
            {
                var value = FieldValueFactory.Create(field);
                value.SetToMinValue();
                items[field.Name] = value.GetReal();
            }

            return items;
        }

        public static Card CreateCard(Page page, ListItem listItem)
        {
            return CreateCard(page, listItem, true);
        }

        /// <summary>
        /// Builds a card from a list row. Fields absent from the list page get only their default,
        /// fields present take the row's value, and the last-modified field is skipped as in
        /// offline creation.
        /// </summary>
        public static Card CreateCard(Page page, ListItem listItem, bool calculateFirstLine)
        {
            var items = new List<CardItem>();

            foreach (var field in page.Fields)
            {
                if (page.IsLastModifiedField(field))
                    continue;

                var value = FieldValueFactory.Create(field);
                var listItemField = listItem.GetFieldByName(field.Name);

                // The field is not included in the list page so set only its default value
                if (listItemField == null)
                {
                    if (page.HasDefault(field))
                        value.SetToMinValue();
                }
                else
                {
                    value.SetReal(listItemField.Value, false);
                }

                var item = new CardItem(value, field);
                // For a row marked as modified, both its original and its current value are
                // carried into the card item.
                if(listItemField != null && listItemField.IsModified)
                    item.SetRestoredValues(listItemField.OriginalValue, listItemField.Value, false);

                items.Add(item);
            }

            return new Card(page, page, items, listItem.Key, listItem.OfflineCardId, false, calculateFirstLine);
        }

        /// <summary>
        /// Reads the series from the database on every call, increments the last run of digits in
        /// its Last value and writes the result to the series field. The new value is persisted
        /// only when the item accepts it. Returns null when the page has no series, otherwise the
        /// series field name.
        /// </summary>
        public static string SetNoSeries(Page page, List<CardItem> items)
        {
            NoSeries noSeries = SessionManager.Instance.DatabaseManager.GetNoSeries(page.Name); // we're not caching no series
            if (noSeries == null)
                return null;

            Field noSeriesField = page.GetFieldByName(noSeries.FieldName);
            if (noSeriesField == null)
                throw new Exception("Invalid no series configuration: field name is empty!");

            int startDigitPosition = -1;
            int endDigitPosition = -1;
            // find the last group of digits
            if (!string.IsNullOrEmpty(noSeries.Last))
            {
                for (var i = noSeries.Last.Length - 1; i >= 0; i--)
                {
                    if (Char.IsNumber(noSeries.Last[i]))
                    {
                        if (endDigitPosition == -1)
                            endDigitPosition = i;
                        else
                            startDigitPosition = i;
                    }
                    else if (endDigitPosition != -1)
                        break;
                }
            }

            if (endDigitPosition == -1)
                throw new Exception(Strings.ERROR_INVALID_NO_SERIES);

            // A one-digit run leaves startDigitPosition unset, so both ends point to the same
            // position.
            if (startDigitPosition == -1)
                startDigitPosition = endDigitPosition;

            // last number
            int lastDigit = Int32.Parse(noSeries.Last.Substring(startDigitPosition, endDigitPosition - startDigitPosition + 1));
            // add increment
            lastDigit += noSeries.Increment;
            // convert to string
            string number = lastDigit.ToString("D" + (endDigitPosition - startDigitPosition + 1).ToString());

            var last1 = string.Empty;
            var last2 = string.Empty;
            // get first and last parts
            if (startDigitPosition >= 0)
                last1 = noSeries.Last.Substring(0, startDigitPosition);
            if (endDigitPosition != noSeries.Last.Length - 1)
                last2 = noSeries.Last.Substring(endDigitPosition + 1);

            // concatenate
            var last = last1 + number + last2;

            CardItem item = items.First(i => i.Field.Name == noSeriesField.Name);
            if (item.SetTextReal(last))
            {
                item.ModificationType = CardItemModificationType.Manually;
                // update no series
                noSeries.Last = last;
                
                SessionManager.Instance.DatabaseManager.UpdateNoSeries(noSeries);
            }

            return noSeriesField.Name;
        }

        private static void SetTemporaryOfflineKey(Page page, List<CardItem> items)
        {
            if (!page.HasTemporaryOfflineKey)
                return;

            var item = items.FirstOrDefault(f => f.Field.Name == page.TemporaryOfflineKeyFieldName);
            if (item == null)
                return;

            // Marked ByOperation, unlike filter and number series values, which are marked
            // Manually.
            if (item.SetTextReal(page.GetTemporaryOfflineKey(0)))
                item.ModificationType = CardItemModificationType.ByOperation;
        }

        /// <summary>
        /// Builds items as for an offline card but without defaults, number series or temporary
        /// key, so only Equal filter values are filled.
        /// </summary>
        public static Card CreateCardForDummyListItem(Page page, IList<FilterCriteria> filterCrits, OfflineCardId cardId)
        {
            // offlineKeySetByPredefinedFilter will have no matter in this context
            var items = CreateItemsForOfflineCard(page, filterCrits, false, out bool offlineKeySetByPredefinedFilter);
            return new Card(page, page, items, null, cardId);
        }
    }
}
