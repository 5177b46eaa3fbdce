/*
 * Builds, merges and stores filter criteria for list pages and for the relations between cards and
 * lists. GetFilterItems and GetFlowFilterItems decide which page fields become editable filter
 * items. SaveFlowFilters writes flow filter values back through the session's database manager,
 * per page and field. The relation helpers turn a relation's filter definitions, card values and
 * stored flow filter values into FilterCriteria lists, and add a device-id filter when the page
 * has a device-id field. Most methods read SessionManager.Instance, and the static IsOData flag
 * shapes every server filter string read or written here, so both must be set before these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Barcode;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Utils;

namespace AldeLin.List.Filter 
{
    /// <summary>
    /// Holds no state except IsOData; every other input comes from arguments or
    /// SessionManager.Instance at call time.
    /// </summary>
    public static class FilterHelper
    {
        

        /// <summary>
        /// Passed to FieldValueFactory.CreateWithServerFilterValue and GetServerFilter to pick the
        /// server filter format. Being static, one setting applies to every caller.
        /// </summary>
        public static bool IsOData { get; set; }

        /// <summary>
        /// Always removes configured filters that the show/hide settings mark as hidden, and lets
        /// the caller decide on flow filter fields.
        /// </summary>
        public static List<FilterItem> GetFilterItems(Page page, IList<ListFilterCriteria> predefinedFilters, IList<ListFilterCriteria> configuredFilters, bool skipFlowField)
        {
            return GetFilterItems(page, predefinedFilters, configuredFilters, skipFlowField, true);
        }

        /// <summary>
        /// Always skips flow filter fields and keeps hidden configured filters.
        /// </summary>
        public static List<FilterItem> GetFilterItems(Page page, IList<ListFilterCriteria> predefinedFilters, IList<ListFilterCriteria> configuredFilters)
        {
            return GetFilterItems(page, predefinedFilters, configuredFilters, true, false);
        }

        /// <summary>
        /// Each page field runs through a chain of exclusion tests in page order, and every
        /// survivor becomes a FilterItem with an empty value. Hidden fields are then dropped, and
        /// configured criteria are copied onto the remaining items.
        /// </summary>
        public static List<FilterItem> GetFilterItems(Page page, IList<ListFilterCriteria> predefinedFilters, IList<ListFilterCriteria> configuredFilters, bool skipFlowField, bool removeHiddenConfiguredFilters)
        {
            var isBarcodingEnabled = BarcodeManager.IsInitialized && BarcodeManager.IsEnabled;
            var isOffline = page.IsOffline;

            var filterItems = new List<FilterItem>();
            foreach (var field in page.Fields)
            {
                // A field named by any predefined filter is left out, whatever that filter's value
                // is.
                if (predefinedFilters != null && predefinedFilters.Any(pf => pf.Field.Name == field.Name))
                {
                    continue;
                }

                // Only non-grouped configured filters exclude the field. A field whose configured
                // entries are all grouped stays in, and gets its criteria copied at the end of
                // this method.
                if (configuredFilters != null && configuredFilters.Any(pf => pf.Field.Name == field.Name && !pf.IsGrouped))
                {
                    continue;
                }

                if (field.IsDisplayInMenu)
                {
                    continue;
                }

                if (!field.IsVisible || !field.IsVisibleAsFilter || field.IsBlob)
                {
                    continue;
                }

                if (field.IsGlobal)
                {
                    continue;
                }

                if (skipFlowField && field.IsFlowFilter)
                {
                    continue;
                }

                // Offline pages apply their own configured filters as predefined ones (see
                // GetPageFilters), so those fields are not offered again.
                if (isOffline && page.Filters.Any(f => f.SourceField.Name == field.Name))
                {
                    continue;
                }

                var barcodeFieldInfos = RelatedBarcodeHelper.GetBarcodeFieldsForField(field);
                // Fields with HasSearchType start as BeginMatch and all others as Equal. The value
                // comes from FieldValueFactory.Create, so it is empty until the user or a
                // configured filter sets it.
                filterItems.Add(new FilterItem(page, field,
                    new FilterCriteria(field, FieldValueFactory.Create(field), field.HasSearchType ? FilterSearchType.BeginMatch : FilterSearchType.Equal), isBarcodingEnabled, barcodeFieldInfos));
            }

            var hiddenFilterFields = new List<string>();
            // Hidden fields are removed after the items are built, so hidden fields lose their
            // configured criteria as well.
            if (removeHiddenConfiguredFilters)
            {
                hiddenFilterFields = SessionManager.Instance.ShowHideFieldManager.GetHiddenFilterFields(page.Name);
                filterItems.RemoveAll(lfc => hiddenFilterFields.Contains(lfc.Field.Name));
            }

            if (configuredFilters != null)
            {
                foreach (var sf in filterItems)
                {
                    // Only the first configured entry with the same field name is used. Any
                    // non-grouped entry would have excluded the field earlier, so cf here is
                    // always a grouped entry.
                    var cf = configuredFilters.FirstOrDefault(c => c.Field.Name == sf.Field.Name);
                    if (cf != null)
                    {
                        sf.Filter = cf.Copy();
                    }
                }
            }

            return filterItems;
        }

        /// <summary>
        /// Unlike GetFilterItems, this selects every flow filter field that is visible as a filter,
        /// without checking IsVisible. Stored flow filter values for the page are then filled in.
        /// </summary>
        public static List<FilterItem> GetFlowFilterItems(Page page)
        {
            var isBarcodingEnabled = BarcodeManager.IsInitialized && BarcodeManager.IsEnabled;

            var filterItems = page.Fields.Where(f => f.IsFlowFilter && f.IsVisibleAsFilter).Select(f => new FilterItem(page, f, new FilterCriteria(f, FieldValueFactory.Create(f)), isBarcodingEnabled, RelatedBarcodeHelper.GetBarcodeFieldsForField(f))).ToList();

            // Returning early avoids a database read when the page has no such fields.
            if (filterItems.Count == 0)
            {
                return filterItems;
            }

            // Decides which stored column counts: RealValue, parsed as a server filter with
            // IsOData, or VisibleValue, parsed as editable text.
            var isRealFlowFilterValueSupported = SessionManager.Instance.AddonVersionHelper.IsRealFlowFilterValueDownloaded;
            var flowFilters = SessionManager.Instance.DatabaseManager.GetFlowFilters(page.Name);
            foreach (var filterItem in filterItems)
            {
                // An item with no stored row keeps the empty default value.
                var flowFilter = flowFilters.FirstOrDefault(ff => ff.FieldName == filterItem.Field.Name);
                if (flowFilter != null)
                {
                    if (isRealFlowFilterValueSupported)
                    {
                        filterItem.Filter.FieldValue = FieldValueFactory.CreateWithServerFilterValue(filterItem.Field, flowFilter.RealValue, IsOData);
                    }
                    else
                    {
                        filterItem.Filter.FieldValue = FieldValueFactory.CreateWithEditableValue(filterItem.Field, flowFilter.VisibleValue, true);
                    }
                }
            }

            return filterItems;
        }

        /// <summary>
        /// Compares the given filters with the stored flow filter rows of all the pages and writes
        /// every changed row in one UpdateFlowFilters call. pages[0] is the current page, and a
        /// missing filter clears a stored value only there; flow fields of the other pages with no
        /// filter are left alone.
        /// </summary>
        public static IList<FlowFilterItem> SaveFlowFilters(Page[] pages, IList<ListFilterCriteria> filters)
        {
            var currentFlowFilterItems = new List<FlowFilterItem>();
            foreach (var page in pages)
            {
                // All stored rows are read up front, so each field can be matched by page name and
                // field name without another query.
                currentFlowFilterItems.AddRange(SessionManager.Instance.DatabaseManager.GetFlowFilters(page.Name));
            }

            var changedFlowFilterItems = new List<FlowFilterItem>();
            // One UTC tick value stamps every row changed in this call.
            var modificationTime = DateTime.Now.ToUniversalTime().Ticks;
            var isRealFlowFilterValueSupported = SessionManager.Instance.AddonVersionHelper.IsRealFlowFilterValueDownloaded;
            foreach (var page in pages)
            {
                // The match is by name, so any later page with the same name as pages[0] is also
                // treated as current.
                var isCurrentPage = page.Name == pages[0].Name;
                foreach (var field in page.Fields.Where(f => f.IsFlowFilter))
                {
                    // Filters are matched by field name only, so one criteria applies to equally
                    // named flow fields on every page.
                    var filter = filters.FirstOrDefault(f => f.Field.Name == field.Name);
                    var fi = currentFlowFilterItems.FirstOrDefault(item => item.PageName == page.Name && item.FieldName == field.Name);
                    if (filter == null)
                    {
                        if (isCurrentPage)
                        {
                            if (fi == null)
                            {
                                // A new cleared row gets no ModifiedTime.
                                changedFlowFilterItems.Add(new FlowFilterItem() { PageName = page.Name, FieldName = field.Name, RealValue = string.Empty, VisibleValue = string.Empty });
                            }
                            else
                            {
                                // An existing row is only rewritten when it still holds a value,
                                // so clearing an already empty row changes nothing.
                                if (!string.IsNullOrEmpty(fi.VisibleValue) || !string.IsNullOrEmpty(fi.RealValue))
                                {
                                    fi.RealValue = string.Empty;
                                    fi.VisibleValue = string.Empty;
                                    fi.ModifiedTime = modificationTime;
                                    changedFlowFilterItems.Add(fi);
                                }
                            }
                        }
                    }
                    else
                    {
                        var realValue = filter.FieldValue.GetServerFilter(false, true, IsOData);
                        var visibleValue = filter.FieldValue.GetEditable();
                        if (fi == null)
                        {
                            // A new row is stamped only when the filter has a value; an empty
                            // filter is stored with a null time.
                            changedFlowFilterItems.Add(new FlowFilterItem() { PageName = page.Name, FieldName = field.Name, RealValue = realValue, VisibleValue = visibleValue, ModifiedTime = filter.FieldValue.HasValue ? modificationTime : (long?)null });
                            continue;
                        }
                        // && binds tighter than ||, so only the column that counts is compared:
                        // RealValue when the real value is supported, VisibleValue otherwise.
                        if (isRealFlowFilterValueSupported && realValue != fi.RealValue || !isRealFlowFilterValueSupported && visibleValue != fi.VisibleValue)
                        {
                            fi.RealValue = realValue;
                            fi.VisibleValue = visibleValue;
                            fi.ModifiedTime = modificationTime;
                            changedFlowFilterItems.Add(fi);
                        }
                        else if (filter.FieldValue.HasValue && string.IsNullOrEmpty(fi.RealValue))
                        {
                            fi.RealValue = realValue;
                            fi.VisibleValue = visibleValue;
                            fi.ModifiedTime = null;
                            changedFlowFilterItems.Add(fi);
                        }
                    }
                }
            }
            // Every changed row is written here, including those with a null ModifiedTime.
            SessionManager.Instance.DatabaseManager.UpdateFlowFilters(changedFlowFilterItems);

            // Only rows whose Modified property is true are returned, even though all changed rows
            // were written above.
            return changedFlowFilterItems.Where(ffi => ffi.Modified).ToList();
        }


        /// <summary>
        /// Each comparison type maps to the search type of the same name; any other value falls
        /// back to Equal instead of throwing.
        /// </summary>
        public static FilterSearchType ConvertComparisonTypeToSearchType(ComparisonType compType)
        {
            switch (compType)
            {
                case ComparisonType.Equal:
                    return FilterSearchType.Equal;
                case ComparisonType.NotEqual:
                    return FilterSearchType.NotEqual;
                case ComparisonType.Greater:
                    return FilterSearchType.Greater;
                case ComparisonType.GreaterOrEqual:
                    return FilterSearchType.GreaterOrEqual;
                case ComparisonType.Less:
                    return FilterSearchType.Less;
                case ComparisonType.LessOrEqual:
                    return FilterSearchType.LessOrEqual;
                default:
                    return FilterSearchType.Equal;
            }
        }

        /// <summary>
        /// Adds the page's offline filters, then the device-id filter, to the ListFilter as
        /// predefined entries. Online pages contribute only the device-id filter.
        /// </summary>
        public static void AddPagePredefinedFilters(Page page, ListFilter filter)
        {
            foreach (var f in GetPageFilters(page))
            {
                filter.AddPredefined(f.SourceField, FieldValueFactory.CreateWithRealValue(f.SourceField, f.Value), ConvertComparisonTypeToSearchType(f.ComparisonType), false, false);
            }

            if (page.DeviceIdField != null)
            {
                filter.AddPredefined(page.DeviceIdField, CreateDeviceIdFieldValue(page), FilterSearchType.Equal, false, false);
            }
        }

        /// <summary>
        /// Each page filter replaces an earlier criteria on the same field and is added at the end.
        /// Example: the list holds Status=Open from a relation and the page filter is
        /// Status=Released, so Open is removed and Released appended. The device-id filter follows
        /// if it is still missing.
        /// </summary>
        public static void AddPagePredefinedFilters(Page page, List<FilterCriteria> predefinedFilters)
        {
            foreach (var currentFilter in GetPageFilters(page))
            {
                FilterCriteria foundFilter = predefinedFilters.FirstOrDefault(f => f.Field.Name == currentFilter.SourceField.Name);
                if (foundFilter != null)
                {
                    // Remove drops only the first criteria with this field name; any further ones
                    // stay.
                    predefinedFilters.Remove(foundFilter);
                }
                predefinedFilters.Add(new FilterCriteria(currentFilter.SourceField, FieldValueFactory.CreateWithRealValue(currentFilter.SourceField, currentFilter.Value), ConvertComparisonTypeToSearchType(currentFilter.ComparisonType)));
            }

            AddDeviceIdFilterIfNeeded(page, predefinedFilters);
        }

        /// <summary>
        /// A null relation adds nothing; otherwise the relation's related page decides.
        /// </summary>
        public static void AddDeviceIdFilterIfNeeded(Relation relation, IList<FilterCriteria> filters)
        {
            if (relation == null)
            {
                return;
            }

            AddDeviceIdFilterIfNeeded(relation.RelatedPage, filters);
        }

        /// <summary>
        /// Any existing criteria on the device-id field wins, whatever its value, so this never
        /// adds a second one.
        /// </summary>
        public static void AddDeviceIdFilterIfNeeded(Page page, IList<FilterCriteria> filters)
        {
            if (page.DeviceIdField == null)
            {
                return;
            }

            if (filters.Any(x => x.Field.Name == page.DeviceIdField.Name))
            {
                return;
            }

            filters.Add(new FilterCriteria(page.DeviceIdField, CreateDeviceIdFieldValue(page), FilterSearchType.Equal));

        }

        /// <summary>
        /// The value is the current device's id from DeviceHelper, matched with Equal by the
        /// callers.
        /// </summary>
        private static IFieldValue CreateDeviceIdFieldValue(Page page)
        {
            return FieldValueFactory.CreateWithRealValue(page.DeviceIdField, DeviceHelper.GetDeviceId());
        }

        /// <summary>
        /// Only offline pages contribute their configured filters; online pages yield an empty
        /// list.
        /// </summary>
        private static IEnumerable<AldeLin.Model.Configuration.Filter> GetPageFilters(Page page)
        {
            if (!page.IsOffline)
            {
                return new List<AldeLin.Model.Configuration.Filter>();
            }

            return page.Filters;
        }

        /// <summary>
        /// The creation variant skips relation filters of type FilterType.Filter (see
        /// GetPredefinedFiltersOfRelation).
        /// </summary>
        public static IList<FilterCriteria> GetCardPredefinedFiltersForCreation(Card.Card card, Relation relation)
        {
            return GetCardPredefinedFilters(card, relation, CardItemValueType.Modified, true);
        }

        public static IList<FilterCriteria> GetCardPredefinedFilters(Card.Card card, Relation relation)
        {
            return GetCardPredefinedFilters(card, relation, CardItemValueType.Modified, false);
        }

        public static IList<FilterCriteria> GetCardPredefinedFilters(Card.Card card, Relation relation, CardItemValueType cardItemValueType)
        {
            return GetCardPredefinedFilters(card, relation, cardItemValueType, false);
        }

        /// <summary>
        /// The card's values are keyed by field name using the requested value type; ToDictionary
        /// throws if two card items share a field name.
        /// </summary>
        private static IList<FilterCriteria> GetCardPredefinedFilters(Card.Card card, Relation relation, CardItemValueType cardItemValueType, bool isForCreation)
        {
            var fieldValuesByFieldName = card.Items.ToDictionary(item => item.Field.Name, item => item.GetValue(cardItemValueType));
            var resultFilters = GetPredefinedFiltersOfRelation(card.Page, relation, fieldValuesByFieldName, null, isForCreation);
            // if no filter is provided by the codeunit we fall back to providing a filter based on the device id (if exists)
            AddDeviceIdFilterIfNeeded(relation, resultFilters);
            return resultFilters;
        }

        /// <summary>
        /// Each relation filter is resolved in order, and filters that get no value are skipped. A
        /// Field filter on a flow field reads the stored flow value. Other Field filters take the
        /// card value and fall back to an existing criteria from filtersByFieldName. Every other
        /// type uses the current time or the filter's constant Value.
        /// </summary>
        public static IList<FilterCriteria> GetPredefinedFiltersOfRelation(Page page,
            Relation relation, IDictionary<string, IFieldValue> fieldValuesByFieldName, IDictionary<string, FilterCriteria> filtersByFieldName, bool isForCreation)
        {
            var resultFilters = new List<FilterCriteria>();
            if (relation == null)
            {
                return resultFilters;
            }
            // Stored flow rows are read once for the page and reused for every relation filter.
            var flowFilterItems = SessionManager.Instance.DatabaseManager.GetFlowFilters(page.Name);
            foreach (var filter in relation.Filters)
            {
                IFieldValue newFieldValue = null;
                FilterCriteria fc = null;
                if (filter.Type == FilterType.Field)
                {
                    var sourceField = page.GetFieldByName(filter.SourceField.Name);
                    if (sourceField.IsFlowFilter)
                    {
                        var flowFilterItem = flowFilterItems.FirstOrDefault(ff => ff.FieldName == sourceField.Name);
                        var isRealFlowFilterValueSupported = SessionManager.Instance.AddonVersionHelper.IsRealFlowFilterValueDownloaded;
                        // No stored row, or an empty value in the column that counts, adds no
                        // criteria for this filter.
                        if (flowFilterItem == null || (isRealFlowFilterValueSupported && string.IsNullOrEmpty(flowFilterItem.RealValue)) || (!isRealFlowFilterValueSupported && string.IsNullOrEmpty(flowFilterItem.VisibleValue)))
                        {
                            continue;
                        }
                        if (isRealFlowFilterValueSupported)
                        {
                            newFieldValue = FieldValueFactory.CreateWithServerFilterValue(sourceField, flowFilterItem.RealValue, IsOData);
                        }
                        else
                        {
                            newFieldValue = FieldValueFactory.CreateWithEditableValue(sourceField, flowFilterItem.VisibleValue, true);
                        }
                    }
                    else if (!(fieldValuesByFieldName != null && fieldValuesByFieldName.TryGetValue(sourceField.Name, out newFieldValue)) && filtersByFieldName != null)
                    {
                        // A criteria found here is added as it stands, keeping its own field and
                        // search type instead of being rebuilt on DestField.
                        filtersByFieldName.TryGetValue(sourceField.Name, out fc);
                    }
                }
                else
                {
                    // During creation, Filter-type entries are skipped, while every other
                    // non-Field type is still applied.
                    if (filter.Type == FilterType.Filter && isForCreation)
                    {
                        continue;
                    }
                    if (filter.IsCurrentTimeSetNeeded)
                    {
                        // The local current time is used, not UTC.
                        newFieldValue = FieldValueFactory.CreateWithDate(filter.DestField, DateTime.Now);
                    }
                    else
                    {
                        newFieldValue = FieldValueFactory.Create(filter.DestField);
                        // A null Value still yields a criteria, carrying the empty default value
                        // from Create.
                        if (filter.Value != null)
                        {
                            newFieldValue.SetReal(filter.Value);
                        }
                    }
                }

                if (fc == null && newFieldValue != null)
                {
                    // The new criteria targets the relation's DestField and keeps the filter's
                    // type, with the comparison mapped by ConvertComparisonTypeToSearchType.
                    fc = new FilterCriteria(filter.DestField, newFieldValue, ConvertComparisonTypeToSearchType(filter.ComparisonType), false, filter.Type);
                }

                if (fc != null)
                {
                    resultFilters.Add(fc);
                }
            }

            return resultFilters;
        }

        /// <summary>
        /// Card filters are computed once and shared by every relation recorded. Each info with an
        /// OriginalRelation adds that relation plus the relation chain below its related page. The
        /// first info without one ends the whole method, after recording its Relation if that is
        /// set.
        /// </summary>
        public static Dictionary<Relation, IList<FilterCriteria>> CollectFiltersForRelations(IList<BarcodeFieldInfo> infos, Card.Card card, Relation relation)
        {
            var cardFilters = GetCardPredefinedFilters(card, relation);
            var fieldValues = new Dictionary<string, IFieldValue>();
            var resultFilters = new Dictionary<Relation, IList<FilterCriteria>>();
            foreach (var filter in cardFilters)
            {
                // Keys are the criteria field names, so the next step matches its source fields
                // against these names. Add throws if two card criteria share a field.
                fieldValues.Add(filter.Field.Name, filter.FieldValue);
            }

            foreach (var info in infos)
            {
                if (info.OriginalRelation == null)
                {
                    if (info.Relation != null)
                    {
                        resultFilters.Add(info.Relation, cardFilters);
                    }
                    return resultFilters;
                }
                resultFilters.Add(info.OriginalRelation, cardFilters);
                var relPage = info.OriginalRelation.RelatedPage;
                // ToDictionary rejects repeated keys, so the merged chains must not contain the
                // same relation twice.
                resultFilters = resultFilters.Union(CollectFiltersForRelations(relPage, info.AllRelations, fieldValues)).ToDictionary(pair => pair.Key, pair => pair.Value);
            }
            return resultFilters;
        }

        /// <summary>
        /// Walks relations as a chain. Each relation is evaluated on the current page with the
        /// current values. When it has a RelatedPgCodeField, the next relation is evaluated on its
        /// related page with values taken from its filters. Example: for [A, B], where A has a code
        /// field, B is evaluated on A.RelatedPage with A's filter values.
        /// </summary>
        public static Dictionary<Relation, IList<FilterCriteria>> CollectFiltersForRelations(Page page, List<Relation> relations, IDictionary<string, IFieldValue> fieldValuesByFieldName)
        {
            var resultFilters = new Dictionary<Relation, IList<FilterCriteria>>();
            var fieldValues = fieldValuesByFieldName;
            foreach (var rel in relations)
            {
                resultFilters.Add(rel, GetPredefinedFiltersOfRelation(page, rel, fieldValues, null, false));
                if (rel.RelatedPgCodeField != null)
                {
                    var dict = new Dictionary<string, IFieldValue>();
                    // The new values are keyed by criteria field name, and Add throws if two
                    // criteria share a field.
                    foreach (var fg in resultFilters.Last().Value)
                    {
                        dict.Add(fg.Field.Name, fg.FieldValue);
                    }
                    fieldValues = dict;
                    page = rel.RelatedPage;
                }
            }

            return resultFilters;
        }

        /// <summary>
        /// Recursive form returning a list of pairs, so a relation can appear more than once. It
        /// descends only through relations of the code field whose own code field is a barcode or
        /// has further relations.
        /// </summary>
        public static IEnumerable<KeyValuePair<Relation, IList<FilterCriteria>>> CollectFiltersForRelations(Page page, Relation relation, IDictionary<string, IFieldValue> fieldValuesByFieldName)
        {
            var resultFilters = new List<KeyValuePair<Relation, IList<FilterCriteria>>>();
            resultFilters.Add(new KeyValuePair<Relation, IList<FilterCriteria>>(relation, GetPredefinedFiltersOfRelation(page, relation, fieldValuesByFieldName, null, false)));
            if (relation.RelatedPgCodeField != null)
            {
                var dict = new Dictionary<string, IFieldValue>();
                foreach (var fg in resultFilters.Last().Value)
                {
                    dict.Add(fg.Field.Name, fg.FieldValue);
                }
                // A child with a code field that is neither a barcode nor has relations is
                // skipped, which ends the recursion on that branch.
                foreach (var rel in relation.RelatedPgCodeField.GetRelations(false).Where(x => x.RelatedPgCodeField != null && (x.RelatedPgCodeField.IsBarcode || x.RelatedPgCodeField.GetRelations(false).Count() > 0)))
                {
                    resultFilters.AddRange(CollectFiltersForRelations(relation.RelatedPage, rel, dict));
                }
            }

            return resultFilters;
        }

        /// <summary>
        /// A null saved filter leaves the items unchanged. Items named in configuredFilterNames
        /// also keep their search type. Every other item takes the search type of the first non-own
        /// saved configured entry for the same field.
        /// </summary>
        public static void ApplyLastUsedSearchType(SavedFilter savedFilter, List<FilterItem> filters, List<string> configuredFilterNames)
        {
            if (savedFilter != null)
            {
                foreach (var fi in filters)
                {
                    if (!configuredFilterNames.Contains(fi.Filter.Field.Name))
                    {
                        var configuredField = savedFilter.ConfiguredFilters.Where(cf => cf.Field.Name == fi.Filter.Field.Name && !cf.IsOwn).FirstOrDefault();
                        if (configuredField != null)
                        {
                            fi.Filter.SearchType = configuredField.SearchType;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the value in single quotes only for non-flow Code or Text fields. Example: "ABC"
        /// on a Code field becomes "'ABC'", while on an Integer or flow filter field it is returned
        /// unchanged.
        /// </summary>
        public static string AppendApostrophesToBarcode(string barcode, Field field)
        {
            if (field.IsFlowFilter)
            {
                return barcode;
            }
            if (!field.IsCode && !field.IsText)
            {
                return barcode;
            }

            return string.Format("'{0}'", barcode);
        }

        /// <summary>
        /// Maps a relation's filters onto its destination fields. A Field-type filter copies the
        /// real value of the list's predefined criteria on its source field. A filter without a
        /// source field uses its constant Value. Filters without a destination field, or with no
        /// match, add nothing; a null relation yields an empty list.
        /// </summary>
        public static List<FilterCriteria> CollectListPredefinedFilters(List<FilterCriteria> listPredefinedFilters, Relation relation)
        {
            var predefinedListFilters = new List<FilterCriteria>();

            if (relation == null)
            {
                return predefinedListFilters;
            }
            foreach (var filter in relation.Filters)
            {
                if (filter.DestField == null)
                {
                    continue;
                }
                if (filter.SourceField != null)
                {
                    if (listPredefinedFilters != null)
                    {
                        // The Type test sits inside the lambda, so a filter with a source field
                        // but a non-Field type never matches and adds nothing.
                        var predef = listPredefinedFilters.Where(pf => pf.Field.Name == filter.SourceField.Name && filter.Type == FilterType.Field).FirstOrDefault();
                        if (predef != null)
                        {
                            predefinedListFilters.Add(new FilterCriteria(filter.DestField,
                                FieldValueFactory.CreateWithRealValue(filter.DestField, predef.FieldValue.GetReal()), ConvertComparisonTypeToSearchType(filter.ComparisonType)));
                        }
                    }
                }
                else
                {
                    predefinedListFilters.Add(new FilterCriteria(filter.DestField,
                        FieldValueFactory.CreateWithRealValue(filter.DestField, filter.Value), ConvertComparisonTypeToSearchType(filter.ComparisonType)));
                }
            }

            return predefinedListFilters;
        }

        /// <summary>
        /// Only BeginMatch, AnyMatch and Equal have codes ("a*", "*a*", "a"), and GetFilterTypeEnum
        /// reverses them. Any other value throws ArgumentException.
        /// </summary>
        public static string GetFilterTypeString(FilterSearchType filterSearchType)
        {
            switch (filterSearchType)
            {
                case FilterSearchType.BeginMatch:
                    return "a*";
                case FilterSearchType.AnyMatch:
                    return "*a*";
                case FilterSearchType.Equal:
                    return "a";
                default:
                    throw new ArgumentException("FilterSearchType enum value cannot be converted to string!");
            }
        }

        /// <summary>
        /// Accepts exactly the three codes from GetFilterTypeString. Anything else, including a
        /// different case, throws.
        /// </summary>
        public static FilterSearchType GetFilterTypeEnum(string type)
        {
            switch (type)
            {
                case "a*":
                    return FilterSearchType.BeginMatch;
                case "*a*":
                    return FilterSearchType.AnyMatch;
                case "a":
                    return FilterSearchType.Equal;
                default:
                    throw new ArgumentException("FilterSearchType string cannot be converted to enum!");
            }
        }

        /// <summary>
        /// Puts predefined entries first, flagged true, then configured entries, flagged false,
        /// each in input order. A null sequence contributes nothing.
        /// </summary>
        public static List<KeyValuePair<T, bool>> JoinFilters<T>(IEnumerable<T> predefinedFilters, IEnumerable<T> configuredFilters)
        {
            var filters = new List<KeyValuePair<T, bool>>();
            if (predefinedFilters != null)
            {
                filters.AddRange(predefinedFilters.Select(f => new KeyValuePair<T, bool>(f, true)));
            }
            if (configuredFilters != null)
            {
                filters.AddRange(configuredFilters.Select(f => new KeyValuePair<T, bool>(f, false)));
            }

            return filters;
        }

        /// <summary>
        /// The parent hierarchy item names the relation field on the card's page, and RelationNo
        /// indexes that field's Relations. The field and the related page are returned through the
        /// out parameters.
        /// </summary>
        public static List<FilterCriteria> CalculateChildListPredefinedFilter(Card.Card card, ChangeLogHierarchyItem listHierarchyItem,
            out Field relationField, out Page page)
        {
            var cardHierarchyItem = listHierarchyItem.ParentHierarchy;
            relationField = card.Page.GetFieldByName(cardHierarchyItem.FieldName);
            var relation = relationField.Relations[cardHierarchyItem.RelationNo];
            page = relation.RelatedPage;
            return CalculateChildListPredefinedFilter(card, relationField, relation);
        }

        /// <summary>
        /// Relation filters from the card come first. The device-id filter is already added there
        /// for the relation's page, so the page step below never adds it twice.
        /// </summary>
        public static List<FilterCriteria> CalculateChildListPredefinedFilter(Card.Card card, Field relationField, Relation relation)
        {
            var predefinedFilters = new List<FilterCriteria>();
            predefinedFilters.AddRange(GetCardPredefinedFilters(card, relation));
            // Page filters of the related page are added after the relation filters and replace any
            // on the same field.
            AddPagePredefinedFilters(relation.RelatedPage, predefinedFilters);
            return predefinedFilters;
        }

        /// <summary>
        /// Looks up the default with no parent page or field, not on a related page, and with
        /// hidden configured filters removed.
        /// </summary>
        public static SavedFilter GetDefaultFilter(string pageName, string favoriteName)
        {
            return GetDefaultFilter(pageName, null, null, false, favoriteName, true);
        }

        /// <summary>
        /// Returns null when the saved filters manager has no default. Otherwise it returns the
        /// Copy() result, with the page's hidden filter fields removed from its configured filters
        /// when asked.
        /// </summary>
        public static SavedFilter GetDefaultFilter(string pageName, string parentPageName, string parentFieldName, bool onRelatedPage, string favoriteName, bool removeHiddenConfiguredFilters)
        {
            var defaultFilter = SessionManager.Instance.SavedFiltersManager.GetDefault(pageName, parentPageName, parentFieldName, onRelatedPage, favoriteName);
            if (defaultFilter == null)
            {
                return null;
            }

            var result = defaultFilter.Copy();

            var hiddenFilterFields = new List<string>();
            if (removeHiddenConfiguredFilters)
            {
                hiddenFilterFields = SessionManager.Instance.ShowHideFieldManager.GetHiddenFilterFields(pageName);
                // RemoveAll is applied to the result of Copy(), not to the object returned by the
                // manager.
                result.ConfiguredFilters.RemoveAll(lfc => hiddenFilterFields.Contains(lfc.Field.Name));

            }

            return result;
        }

        /// <summary>
        /// The comparison depends on order: the same criteria in a different order compare unequal.
        /// Two empty lists compare equal.
        /// </summary>
        public static bool CompareFilters(IList<FilterCriteria> filters1, IList<FilterCriteria> filters2)
        {
            if (filters1.Count != filters2.Count)
            {
                return false;
            }

            for (int i = 0; i < filters1.Count; i++)
            {
                if (!filters1[i].Compare(filters2[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns nothing when the selection has an OriginalRelation or lacks a relation with
        /// additional code fields. Otherwise each additional code field present on the page and not
        /// global becomes a filter, with its value taken by position from the selection values.
        /// </summary>
        public static Dictionary<Field, IFieldValue> GetAdditionalCodeFieldFilters(FieldSelectionResult fieldSelRes, bool placeApostrophe, Page page)
        {
            var filters = new Dictionary<Field, IFieldValue>();
            if (fieldSelRes.Info.OriginalRelation != null || fieldSelRes.Info.Relation == null || fieldSelRes.Info.Relation.RelatedPgAdditionalCodeFields == null)
            {
                return filters;
            }
            int i = 0;
            foreach (AdditonalCodeField acf in fieldSelRes.Info.Relation.RelatedPgAdditionalCodeFields)
            {
                // A skipped field still advances i, so the value positions stay aligned. Example:
                // with fields [X not on page, Y], Y takes Values[2].
                if (!page.Fields.Contains(acf.SourceField) || acf.SourceField.IsGlobal)
                {
                    i++;
                    continue;
                }
                var field = acf.SourceField;
                // Values[0] is never read here; additional code fields start at index 1.
                var value = fieldSelRes.Values[1 + i].Value;
                if (placeApostrophe)
                {
                    value = AppendApostrophesToBarcode(fieldSelRes.Values[1 + i].Value, field);
                }
                var fieldValue = FieldValueFactory.CreateWithRealValue(field, value);
                // Dictionary.Add throws if the same field is listed twice among the additional
                // code fields.
                filters.Add(field, fieldValue);
                i++;
            }

            return filters;
        }

        /// <summary>
        /// Builds a throwaway Text field that holds only the name, matched with Equal.
        /// </summary>
        public static FilterCriteria CreateSimpleFilter(string name, string value)
        {
            return CreateSimpleFilter(name, value, FilterSearchType.Equal);
        }
        
        public static FilterCriteria CreateSimpleFilter(string name, string value, FilterSearchType filterSearchType)
        {
            return new FilterCriteria(new Field { Name = name, Type = FieldType.Text }, new TextFieldValue(value), filterSearchType);
        }

        /// <summary>
        /// Integer counterpart, always matched with Equal.
        /// </summary>
        public static FilterCriteria CreateSimpleFilter(string name, int value)
        {
            return new FilterCriteria(new Field { Name = name, Type = FieldType.Integer }, new IntegerFieldValue(value), FilterSearchType.Equal);
        }

        public static FilterCriteria CreateSimpleFilter(string name, DateTime? value)
        {
            return CreateSimpleFilter(name, value, FilterSearchType.Equal, false);
        }

        /// <summary>
        /// Only this overload lets the caller set isLastModified; the two-argument overload passes
        /// false.
        /// </summary>
        public static FilterCriteria CreateSimpleFilter(string name, DateTime? value, FilterSearchType filterSearchType, bool isLastModified)
        {
            return new FilterCriteria(new Field { Name = name, Type = FieldType.DateTime }, new DateTimeFieldValue(value), filterSearchType, isLastModified);
        }
    }
}
