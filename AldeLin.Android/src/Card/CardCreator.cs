/*
 * Builds a new card for a page and turns its equal-type predefined filters into the card's
 * starting field values. For an offline page the card is made locally: one item per field,
 * defaults set, filter values applied, the number series advanced and saved, and a temporary key
 * filled in if nothing else set it. For an online page the server creates the card only when every
 * insert-required field has an equal filter. Otherwise a blank local item is used, with the filter
 * values passed as predefined values. The file also builds upload records for created change-log
 * items and collects default values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using AldeLin.Database.Tables;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;

namespace AldeLin.Card
{
    public class CardCreator
    {
        /// <summary>
        /// Always passes true for executeOperationOrScript, so offline creation goes through
        /// OfflineLogicExecutor.
        /// </summary>
        internal ModificationResult Create(Page page, Page listPage, IList<Card> parentCards, IList<FilterCriteria> predefinedFilters, ChangeLogHierarchyItem parentHierarchyItem, IProgressView progressView, out bool cancelled)
        {
            return Create(page, listPage, parentCards, predefinedFilters, parentHierarchyItem, progressView, true, out cancelled);
        }

        internal ModificationResult Create(Page page, Page listPage, IList<Card> parentCards, IList<FilterCriteria> predefinedFilters, ChangeLogHierarchyItem parentHierarchyItem, IProgressView progressView, bool executeOperationOrScript, out bool cancelled)
        {
            // Only the offline executor path can set cancelled; every other path reports false.
            cancelled = false;
            if (page.IsOffline)
            {
                Card card = CreateOfflineCard(page, predefinedFilters);
                // With false, the raw offline card is returned and the executor is never run.
                if (!executeOperationOrScript)
                    return new ModificationResult(card, parentHierarchyItem, CardModificationType.Creation);

                return new OfflineLogicExecutor(progressView).Create(card, parentCards, parentHierarchyItem, out cancelled);
            }

            // Only equality filters count. For example, a range filter on a required field leaves
            // that field unfilled, so the local blank path is taken.
            IList<FilterCriteria> searchFilters = predefinedFilters.Where(f => f.SearchType == FilterSearchType.Equal).ToList();
            IList<FilterCriteriaCommon> searchFiltersCommon = searchFilters.Select(s => s.ToCommon()).ToList();
            bool areAllRequiredFieldsFilled = AreAllRequiredFieldsFilled(page, searchFiltersCommon);
            if (areAllRequiredFieldsFilled)
            {
                // Server path: the returned rows are copied in order into a Data, which then
                // builds the card.
                IList<DataItem> dataItems = SessionManager.Instance.ServerCaller.CreateCard(page, searchFiltersCommon);
                Data data = CreateData(page, dataItems);
                try
                {
                    return new ModificationResult(data.CreateCard(page, listPage), parentHierarchyItem, CardModificationType.Creation);
                }
                catch (CardNotFoundException exc)
                {
                    Trace.LogError(exc);
                    // Rethrown with the page name and the filters used, carrying the inner
                    // exception of the caught one rather than the caught exception itself.
                    throw new CardNotFoundException(page.Name, searchFilters, exc.InnerException);
                }
            }

            // Fallback when some required field has no equal filter: a single item with one slot
            // per page field is built locally, keyed by an empty string.
            Data tempData = new Data();
            tempData.CreateItem("", page.Fields.Count);
            try
            {
                // Two equal filters on the same field name make ToDictionary throw
                // ArgumentException, which the catch below does not handle.
                IDictionary<string, string> pred = searchFilters == null ? null : searchFilters.ToDictionary(pf => pf.Field.Name, pf => pf.FieldValue.GetReal());
                return new ModificationResult(tempData.CreateCard(page, listPage, pred, true), parentHierarchyItem, CardModificationType.Creation);
            }
            catch (CardNotFoundException exc)
            {
                Trace.LogError(exc);
                throw new CardNotFoundException(page.Name, searchFilters, exc.InnerException);
            }
        }
        
        /// <summary>
        /// Server-only creation from common filter criteria, with no local fallback: a missing
        /// required field throws a plain Exception before any server call. The card is built with a
        /// null list page.
        /// </summary>
        internal Card SynchOfflineCreation(Page page, IList<FilterCriteriaCommon> filterCrits)
        {
            bool areAllRequiredFieldsFilled = AreAllRequiredFieldsFilled(page, filterCrits);
            if (!areAllRequiredFieldsFilled)
                throw new Exception("!areAllRequiredFieldsFilled");
            
            IList<DataItem> dataItems = SessionManager.Instance.ServerCaller.CreateCard(page, filterCrits);
            Data data = CreateData(page, dataItems);
            try
            {
                return data.CreateCard(page, null);
            }
            catch (CardNotFoundException exc)
            {
                Trace.LogError(exc);
                throw new CardNotFoundException(page.Name, filterCrits, exc.InnerException);
            }
        }

        /// <summary>
        /// Maps a change-log item to an upload record of type Creation. Parent page, key and id are
        /// null when parentInfo or its UnifiedCardId is null. RelationNo (-1 without parentInfo)
        /// and FieldName still come from parentInfo when only UnifiedCardId is missing.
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
                ParentPageName = (parentInfo == null || parentInfo.UnifiedCardId == null) ? null : parentInfo.UnifiedCardId.PageName,
                ParentKey = (parentInfo == null || parentInfo.UnifiedCardId == null) ? null : parentInfo.UnifiedCardId.Key,
                ParentId = (parentInfo == null || parentInfo.UnifiedCardId == null) ? null : parentInfo.UnifiedCardId.CardId,
                ParentRelationNo = (parentInfo == null) ? -1 : parentInfo.RelationNo,
                ParentFieldName = (parentInfo == null) ? null : parentInfo.FieldName
            };
        }

        /// <summary>
        /// Checks each insert-required field for a filter with the same field name. An empty filter
        /// list returns false as soon as one required field exists, and a page with no required
        /// fields returns true.
        /// </summary>
        private bool AreAllRequiredFieldsFilled(Page page, IList<FilterCriteriaCommon> predefinedFilters)
        {
            foreach (Field field in page.Fields)
            {
                if (field.IsRequiredForInsert)
                {
                    bool hasFilter = false;
                    foreach (FilterCriteriaCommon pf in predefinedFilters)
                    {
                        if (pf.FieldName == field.Name)
                        {
                            hasFilter = true;
                            break;
                        }
                    }

                    if (!hasFilter)
                        return false;
                }
            }

            return true;
        }

        private static Card CreateOfflineCard(Page page, IList<FilterCriteria> filterCrits)
        {
            return CreateOfflineCard(page, filterCrits, null);
        }

        public static Card CreateOfflineCard(Page page, IList<FilterCriteria> filterCrits, OfflineCardId cardId)
        {
            var items = new List<CardItem>();
            foreach (Field field in page.Fields)
            {
                // The last-modified field gets no item, so items are looked up by field name below.
                if (page.IsLastModifiedField(field))
                    continue;

                // Fields that have a default start from SetToMinValue; the rest keep the factory's
                // initial value.
                IFieldValue fieldValue = FieldValueFactory.Create(field);
                if (page.HasDefault(field))
                    fieldValue.SetToMinValue();

                var item = new CardItem(fieldValue, field);
                items.Add(item);
            }

            // Records whether the temporary-key field already got a value from a filter or from
            // the number series. If it did, the generated temporary key is not applied.
            bool key = false;
            foreach (FilterCriteria filterCrit in filterCrits.Where(f => f.SearchType == FilterSearchType.Equal))
            {
                // Items are looked up by field name, so a filter on a skipped field is ignored.
                CardItem item = items.FirstOrDefault(i => i.Field.Name == filterCrit.Field.Name);
                if (item == null)
                    continue;
                // A filter value containing an operator is not copied. The item is marked Manually
                // only when SetTextReal accepts the text.
                if (!filterCrit.FieldValue.ContainsOperator && item.SetTextReal(filterCrit.FieldValue.GetReal()))
                {
                    if (page.HasTemporaryOfflineKey && item.Field.Name == page.TemporaryOfflineKeyFieldName)
                        key = true;

                    item.ModificationType = CardItemModificationType.Manually;
                }
            }

            // Runs after the filters, so an accepted series number replaces a filter value on the
            // same field.
            string noSeriesFieldName = SetNoSeries(page, items);
            if (noSeriesFieldName == page.TemporaryOfflineKeyFieldName)
                key = true;

            if (!key)
                SetTemporaryOfflineKey(page, items);

            return new Card(page, page, items, null, cardId);
        }

        /// <summary>
        /// Maps each field with a default to the real text of its minimum value. A repeated field
        /// name keeps the last value.
        /// </summary>
        public static IDictionary<string, string> CollectDefaultValues(Page page)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (Field field in page.GetFieldsWithDefault())
            {
                IFieldValue fieldValue = FieldValueFactory.Create(field);
                fieldValue.SetToMinValue();
                dic[field.Name] = fieldValue.GetReal();
            }

            return dic;
        }

        /// <summary>
        /// Finds the last run of digits in noSeries.Last, adds Increment, and keeps the width with
        /// leading zeros. For example, "INV0099" with increment 1: the backward scan sets endIdx=6
        /// and startIdx=3, number "0099" becomes 99+1=100, formatted "D4" as "0100", giving
        /// "INV0100". For "A12B" the prefix is "A" and the postfix "B". When the sum needs more
        /// digits than the run has, "D" widens it, so "99"+1 gives "100".
        /// </summary>
        private static string SetNoSeries(Page page, List<CardItem> items)
        {
            NoSeries noSeries = SessionManager.Instance.DatabaseManager.GetNoSeries(page.Name);
            if (noSeries == null)
                return null;
            
            Field noSeriesField = page.GetFieldByName(noSeries.FieldName);
            if (noSeriesField == null)
                throw new Exception("Invalid no series configuration: field name is empty!");

            int startIdx = -1;
            int endIdx = -1;
            // A null or empty Last, or one with no digits, leaves endIdx at -1 and throws
            // ERROR_INVALID_NO_SERIES.
            if (!string.IsNullOrEmpty(noSeries.Last))
            {
                for (int i = noSeries.Last.Length - 1; i >= 0; i--)
                {
                    char c = noSeries.Last[i];
                    if (char.IsNumber(c))
                    {
                        if (endIdx == -1)
                            endIdx = i;
                        else
                            startIdx = i;
                    }
                    else if (endIdx != -1)
                        break;
                }
            }

            if (endIdx == -1)
                throw new Exception(Strings.ERROR_INVALID_NO_SERIES);

            // A single-digit run never sets startIdx, so it is set to the same position as endIdx.
            if (startIdx == -1)
                startIdx = endIdx;

            string number = noSeries.Last.Substring(startIdx, endIdx - startIdx + 1);
            int numValue = Int32.Parse(number);
            string nextNumberValue = (numValue + noSeries.Increment).ToString("D" + (endIdx - startIdx + 1));
            string prefix = string.Empty;
            string postfix = string.Empty;
            if (startIdx >= 0)
                prefix = noSeries.Last.Substring(0, startIdx);

            if (endIdx != (noSeries.Last.Length - 1))
                postfix = noSeries.Last.Substring(endIdx + 1);

            string nextNoSeries = prefix + nextNumberValue + postfix;
            // The last-modified field has no item, so First throws if the series points at that
            // field.
            CardItem item = items.First(i => i.Field.Name == noSeriesField.Name);
            // The counter is saved only when the item accepted the value, so a rejected value does
            // not use up a number.
            if (item.SetTextReal(nextNoSeries))
            {
                item.ModificationType = CardItemModificationType.Manually;
                noSeries.Last = nextNoSeries;
                SessionManager.Instance.DatabaseManager.UpdateNoSeries(noSeries);
            }

            return noSeriesField.Name;
        }

        /// <summary>
        /// Fills the temporary-key field with GetTemporaryOfflineKey(0). It marks the item
        /// ByOperation rather than Manually, which sets it apart from values supplied by filters or
        /// the series.
        /// </summary>
        private static void SetTemporaryOfflineKey(Page page, List<CardItem> items)
        {
            if (!page.HasTemporaryOfflineKey)
                return;

            CardItem item = items.FirstOrDefault(f => f.Field.Name == page.TemporaryOfflineKeyFieldName);
            if (item == null)
                return;

            if (item.SetTextReal(page.GetTemporaryOfflineKey(0)))
                item.ModificationType = CardItemModificationType.ByOperation;
        }

        /// <summary>
        /// Copies the server rows into a new Data in their given order.
        /// </summary>
        public static Data CreateData(Page page, IList<DataItem> items)
        {
            Data newData = new Data();
            foreach (DataItem item in items)
            {
                newData.AddItem(item);
            }
            return newData;
        }
    }
}
