/*
 * Builds the filter items a list screen offers, and stores and reads back the flow filter values
 * kept by SessionManager's DatabaseManager. Ordinary filters come from a page's fields after
 * dropping fields that are already constrained or unsuitable, and flow filter fields are handled
 * separately. Stored flow filter values are read either as server filter text or as editable text,
 * chosen by whether the add-on version is at least 4.6. Predefined criteria for related lists and
 * cards are derived from Relation filters. On an offline page they also come from the page's own
 * filters. Search types are mapped between ComparisonType, FilterSearchType and short display
 * patterns.
 */
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using Factories = AldeLin.Card.FieldValues.FieldValueFactory;
using AldeLin.Barcode;

namespace AldeLin.List.Filter
{
    public static class FilterHelper
    {
        /// <summary>
        /// This function will collect all the fields which could be used as filter.
        /// Skips fields with IsBlob=true and IsGlobal=true
        /// </summary>
        /// <param name="page">Page from which we collect the fields</param>
        /// <returns>List of filter items</returns>
        public static List<FilterItem> GetFilterItems(Page page, IList<ListFilterCriteria> predefinedFilters, IList<ListFilterCriteria> configuredFilters)
        {
            // Flow filter fields are excluded here because they are built by GetFlowFilterItems
            // instead.
            return GetFilterItems(page, predefinedFilters, configuredFilters, true);
        }

        /// <summary>
        /// Builds one FilterItem per remaining field, in the order of page.Fields, and then
        /// overlays configured values on the items that survive.
        /// </summary>
        public static List<FilterItem> GetFilterItems(Page page, IList<ListFilterCriteria> predefinedFilters, IList<ListFilterCriteria> configuredFilters, bool skipFlowField)
        {
            // Evaluated once and passed to every item, so the barcode state is the same for all
            // items in one call.
            bool isBarcodingEnabled = BarcodeManager.IsInitialized && BarcodeManager.IsEnabled;
            bool isOffline = page.IsOffline;
            List<FilterItem> filters = new List<FilterItem>();
            foreach (Field field in page.Fields)
            {
                // If the field is in the predefined filters of the list, then don't make it available to the user
                if (predefinedFilters != null && predefinedFilters.Any((pf) => pf.Field.Name == field.Name)) continue;
                // A configured filter hides its field only when it is not grouped, so a grouped
                // configured field still gets an item and receives its configured value below.
                if (configuredFilters != null && configuredFilters.Any((pf) => pf.Field.Name == field.Name && !pf.IsGrouped)) continue;

                // If the field is hidden in the client (IsVisible == false) then don't make it available to the user
                if (field.IsDisplayInMenu || !field.IsVisible || field.IsBlob || field.IsGlobal) continue;
                // This check is off only when a caller passes false, which lets flow filter fields
                // appear alongside ordinary ones.
                if (skipFlowField && field.Class == FieldClass.FlowFilter) continue;
                // On an offline page, the page's own filters become predefined filters through
                // AddPagePredefinedFilters, so offering those fields again would let the user
                // override a fixed constraint.
                if (isOffline && page.Filters.Any(f => f.SourceField.Name == field.Name)) continue;

                IList<BarcodeFieldInfo> barcodeFields = RelatedBarcodeHelper.GetBarcodeFieldsForField(field);

                // Fields with a search type start as exact matches; all other fields start as
                // prefix matches (BeginMatch, shown as "a*").
                FilterCriteria criteria = new FilterCriteria(field, Factories.Create(field), field.HasSearchType ? FilterSearchType.Equal : FilterSearchType.BeginMatch);
                FilterItem filterItem = new FilterItem(
                    page,
                    field,
                    criteria,
                    isBarcodingEnabled,
                    barcodeFields,
                    null);
                filters.Add(filterItem);
            }

            // Only items whose fields got past the checks above are overlaid. Because non-grouped
            // configured fields were skipped, in practice this fills in grouped configured
            // filters.
            if (configuredFilters != null)
            {
                foreach (FilterItem fi in filters)
                {
                    // The first configured filter with the same field name wins, whether or not it
                    // is the grouped one.
                    FilterCriteria predefinedFilter = configuredFilters.FirstOrDefault((cf) => cf.Field.Name == fi.Field.Name);
                    if (predefinedFilter != null)
                    {
                        // Replaces the default criteria built above, including its search type,
                        // with the configured filter's Copy().
                        fi.Filter = predefinedFilter.Copy();
                    }
                }
            }
            return filters;
        }

        /// <summary>
        /// Returns one item per flow filter field of the page, pre-filled with the value last
        /// stored for that page and field, if any.
        /// </summary>
        public static List<FilterItem> GetFlowFilterItems(Page page)
        {
            bool isBarcodingEnabled = BarcodeManager.IsInitialized && BarcodeManager.IsEnabled;
            FilterItem CreateFilterItem(Field f) => new FilterItem(
                page,
                f,
                new FilterCriteria(f, Factories.Create(f)),
                isBarcodingEnabled,
                RelatedBarcodeHelper.GetBarcodeFieldsForField(f),
                null);
            // These items use the FilterCriteria constructor's default search type, unlike
            // GetFilterItems, which chooses Equal or BeginMatch.
            List<FilterItem> filters = page.Fields
                .Where(f => f.Class == FieldClass.FlowFilter)
                .Select(CreateFilterItem)
                .ToList();

            // Returning early avoids a database read when the page has no flow filter fields.
            if (filters.Count == 0)
            {
                return filters;
            }

            // With an add-on version of 4.6 or later, the stored server filter text is used; with
            // 4.5, for example, the flag is false and the visible editable text is parsed instead.
            bool filterIsRealValue = new Version("4.6") <= SessionManager.Instance.DatabaseManager.AddonVersion;
            IList<FlowFilterItem> flowFilters = SessionManager.Instance.DatabaseManager.GetFlowFilters(page.Name);
            foreach (FilterItem filterItem in filters)
            {
                // Stored entries are matched by field name only; the list was already read for
                // this page's name.
                FlowFilterItem flowFilterItem = flowFilters.FirstOrDefault((ff) => ff.FieldName == filterItem.Field.Name);
                if (flowFilterItem != null)
                {
                    if (filterIsRealValue)
                    {
                        // Rebuilds the value from the server filter text saved by SaveFlowFilters
                        // through GetServerFilter.
                        filterItem.Filter.FieldValue = Factories.CreateWithServerFilterValue(filterItem.Field, flowFilterItem.RealValue);
                    }
                    else
                    {
                        filterItem.Filter.FieldValue = Factories.CreateWithEditableValue(filterItem.Field, flowFilterItem.VisibleValue, true);
                    }
                }
            }
            return filters;
        }

        /// <summary>
        /// Compares the current flow filter criteria against the stored entries of every given
        /// page, writes the entries that need updating, and returns those whose Modified flag is
        /// set.
        /// </summary>
        public static IList<FlowFilterItem> SaveFlowFilters(Page[] pages, IList<ListFilterCriteria> filters)
        {
            List<FlowFilterItem> cfis = new List<FlowFilterItem>();

            foreach (var page in pages)
            {
                // Entries for all pages are loaded up front, so each field can be matched by both
                // page name and field name below.
                cfis.AddRange(SessionManager.Instance.DatabaseManager.GetFlowFilters(page.Name));
            }

            List<FlowFilterItem> flowFilterItemsChanged = new List<FlowFilterItem>();
            // A single UTC tick count is taken, so every entry changed in this call gets the same
            // ModifiedTime.
            long ticksNow = DateTime.Now.ToUniversalTime().Ticks;
            bool filterIsRealValue = new Version("4.6") <= SessionManager.Instance.DatabaseManager.AddonVersion;
            foreach (var page in pages)
            {
                // The first page in the array is the only one whose stored values are cleared when
                // a criterion is missing; for other pages, a missing criterion leaves the stored
                // entry as it is.
                var isFirstPage = page.Name == pages[0].Name;
                foreach (var field in page.Fields.Where(f => f.Class == FieldClass.FlowFilter))
                {
                    // Criteria are matched by field name only, so a criterion applies to a
                    // same-named flow filter field on every page.
                    ListFilterCriteria filter = filters.FirstOrDefault((f) => f.Field.Name == field.Name);
                    FlowFilterItem cfi = cfis.FirstOrDefault((fi) => fi.PageName == page.Name && fi.FieldName == field.Name);
                    if (filter == null)
                    {
                        if (isFirstPage)
                        {
                            if (cfi == null)
                            {
                                // A field that has no criterion and no stored entry gets an empty
                                // entry with a null ModifiedTime, so it is recorded without
                                // counting as a user change.
                                flowFilterItemsChanged.Add(new FlowFilterItem
                                {
                                    PageName = page.Name,
                                    FieldName = field.Name,
                                    RealValue = string.Empty,
                                    VisibleValue = string.Empty,
                                    ModifiedTime = null
                                });
                            }
                            else if (!string.IsNullOrEmpty(cfi.VisibleValue) || !string.IsNullOrEmpty(cfi.RealValue))
                            {
                                // An existing entry that still holds a value is cleared and
                                // time-stamped. An entry that is already empty is left out, so no
                                // write is made for it.
                                cfi.RealValue = string.Empty;
                                cfi.VisibleValue = string.Empty;
                                cfi.ModifiedTime = ticksNow;
                                flowFilterItemsChanged.Add(cfi);
                            }
                        }
                        continue;
                    }
                    // Both the server filter form and the editable form are stored, so the entry
                    // can be read back under either add-on version rule.
                    string realVal = filter.FieldValue.GetServerFilter(false, true);
                    string visibleVal = filter.FieldValue.GetEditable();
                    // A new entry is time-stamped only when the criterion actually has a value.
                    if (cfi == null)
                    {
                        FlowFilterItem ffi = new FlowFilterItem
                        {
                            PageName = page.Name,
                            FieldName = field.Name,
                            RealValue = realVal,
                            VisibleValue = visibleVal,
                            ModifiedTime = filter.FieldValue.HasValue ? ticksNow : (long?)null
                        };
                        flowFilterItemsChanged.Add(ffi);
                    }
                    else if (filterIsRealValue && realVal != cfi.RealValue || !filterIsRealValue && visibleVal != cfi.VisibleValue)
                    {
                        cfi.RealValue = realVal;
                        cfi.VisibleValue = visibleVal;
                        cfi.ModifiedTime = ticksNow;
                        flowFilterItemsChanged.Add(cfi);
                    }
                    else if (filter.FieldValue.HasValue && string.IsNullOrEmpty(cfi.RealValue))
                    {
                        cfi.RealValue = realVal;
                        cfi.VisibleValue = visibleVal;
                        cfi.ModifiedTime = null;
                        flowFilterItemsChanged.Add(cfi);
                    }
                }
            }
            // All collected entries, including empty new ones, are written in one call before the
            // result is filtered.
            SessionManager.Instance.DatabaseManager.UpdateFlowFilters(flowFilterItemsChanged);
            return flowFilterItemsChanged.Where((ffi) => ffi.Modified).ToList();
        }

        /// <summary>
        /// Maps each comparison to the search type of the same name; any other ComparisonType falls
        /// back to Equal.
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
        /// Adds a filter to the predefined filters of the list based on the filters of the main page
        /// </summary>
        /// <param name="page">In case the page is offline then all the existing filters of the page will be added to the predefined filters</param>
        /// <param name="filter">Filter criteria which will be modified</param>
        public static void AddPagePredefinedFilters(Page page, ListFilter filter)
        {
            // Has an effect only for offline pages, because GetPageFilters yields nothing for
            // online pages.
            foreach (Model.Configuration.Filter pageFilter in GetPageFilters(page))
            {
                filter.AddPredefined(
                    pageFilter.SourceField,
                    Factories.CreateWithRealValue(pageFilter.SourceField, pageFilter.Value, true),
                    FilterHelper.ConvertComparisonTypeToSearchType(pageFilter.ComparisonType),
                    false,
                    false,
                    true);
            }
        }

        /// <summary>
        /// Adds a filter to the predefined filters of the list based on the filters of the main page
        /// </summary>
        /// <param name="page">In case the page is offline then all the existing filters of the page will be added to the predefined filters</param>
        /// <param name="predefinedFilters">List of predefined filters which will be modified</param>
        public static void AddPagePredefinedFilters(Page page, List<FilterCriteria> predefinedFilters)
        {
            // For each offline page filter, an existing criterion on the same field is removed and
            // the page's one is appended at the end. This keeps one entry per field but can change
            // the list order.
            foreach (var currentFilter in GetPageFilters(page))
            {
                var filter = predefinedFilters.FirstOrDefault((f) => f.Field.Name == currentFilter.SourceField.Name);
                if (filter != null)
                {
                    // Only the first match is removed, so earlier duplicates for the same field
                    // would remain.
                    predefinedFilters.Remove(filter);
                }
                predefinedFilters.Add(new FilterCriteria(
                    currentFilter.SourceField,
                    Factories.CreateWithRealValue(currentFilter.SourceField, currentFilter.Value, true),
                    FilterHelper.ConvertComparisonTypeToSearchType(currentFilter.ComparisonType)));
            }
        }

        /// <summary>
        /// Online pages give an empty sequence, so their filters never become client-side
        /// predefined filters.
        /// </summary>
        private static IEnumerable<Model.Configuration.Filter> GetPageFilters(Page page)
        {
            return page.IsOffline ? page.Filters : new List<Model.Configuration.Filter>();
        }

        public static IList<FilterCriteria> GetCardPredefinedFiltersForCreation(Card.Card card, Relation relation)
        {
            // Uses the modified card values and leaves out relation entries of type Filter, which
            // only constrain listing and not the values of a newly created record.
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
        /// Turns each relation filter into a criterion on its destination field, taking the value
        /// from a stored flow filter, a card item, the current time or the filter's constant value.
        /// Entries that produce no value are dropped. A null relation gives an empty list.
        /// </summary>
        private static IList<FilterCriteria> GetCardPredefinedFilters(Card.Card card, Relation relation, CardItemValueType cardItemValueType, bool isForCreation)
        {
            List<FilterCriteria> criterion = new List<FilterCriteria>();

            if (relation == null)
            {
                return criterion;
            }
            // Read once per call and shared by every flow filter source field in the loop.
            IList<FlowFilterItem> flowFilters = SessionManager.Instance.DatabaseManager.GetFlowFilters(card.Page.Name);
            foreach (Model.Configuration.Filter filter in relation.Filters)
            {
                IFieldValue value = null;
                if (filter.Type == FilterType.Field)
                {
                    // The source field is resolved on the card's own page, so its Class reflects
                    // that page's configuration.
                    var srcField = card.Page.GetFieldByName(filter.SourceField.Name);
                    if (srcField.Class == FieldClass.FlowFilter)
                    {
                        FlowFilterItem flowFilterItem = flowFilters.FirstOrDefault((ff) => ff.FieldName == srcField.Name);
                        bool filterIsRealValue = new Version("4.6") <= SessionManager.Instance.DatabaseManager.AddonVersion;
                        // A flow filter with nothing stored in the form required by the add-on
                        // version adds no criterion, so an unset flow filter does not narrow the
                        // related list.
                        if (flowFilterItem == null || (filterIsRealValue && string.IsNullOrEmpty(flowFilterItem.RealValue)) || (!filterIsRealValue && string.IsNullOrEmpty(flowFilterItem.VisibleValue)))
                        {
                            // Filter value not set, continue to next filter value
                            continue;
                        }
                        if (filterIsRealValue)
                        {
                            value = Factories.CreateWithServerFilterValue(srcField, flowFilterItem.RealValue);
                        }
                        else
                        {
                            value = Factories.CreateWithEditableValue(srcField, flowFilterItem.VisibleValue, true);
                        }
                    }
                    else
                    {
                        // A non-flow source field takes the card item's value in the requested
                        // CardItemValueType. If the card has no such item, value stays null and
                        // the entry is skipped.
                        CardItem item = card.Items.FirstOrDefault((it) => it.Field.Name == filter.SourceField.Name);
                        if (item != null)
                        {
                            value = item.GetValue(cardItemValueType);
                        }
                    }
                }
                else
                {
                    // Every type other than Field reaches this branch; only Filter entries are
                    // dropped, and only when creating.
                    if (filter.Type == FilterType.Filter)
                    {
                        if (isForCreation)
                        {
                            continue;
                        }
                    }

                    // Entries flagged for the current time get DateTime.Now on the destination
                    // field, evaluated on every call.
                    if (filter.IsCurrentTimeSetNeeded)
                    {
                        value = Factories.CreateWithDate(
                            filter.DestField,
                            DateTime.Now);
                    }
                    else
                    {
                        // Without a constant, the criterion carries the destination field's empty
                        // value rather than being skipped.
                        value = Factories.Create(filter.DestField);
                        if (filter.Value != null)
                        {
                            value.SetReal(filter.Value, true);
                        }
                    }
                }

                if (value != null)
                {
                    // The relation's FilterType is passed on, so callers can still tell
                    // field-derived criteria from constant or Filter ones.
                    FilterCriteria filterCriteria = new FilterCriteria(
                        filter.DestField,
                        value,
                        ConvertComparisonTypeToSearchType(filter.ComparisonType),
                        false,
                        filter.Type);
                    criterion.Add(filterCriteria);
                }
            }

            return criterion;
        }

        /// <summary>
        /// Restores the search type of each item from the saved filter, except for fields listed as
        /// configured. Only saved entries not marked IsOwn are used. A null savedFilter leaves the
        /// items unchanged.
        /// </summary>
        public static void ApplyLastUsedSearchType(SavedFilter savedFilter, List<FilterItem> filters, List<string> configuredFilterNames)
        {
            if (savedFilter != null)
            {
                foreach (FilterItem fi in filters)
                {
                    if (!configuredFilterNames.Contains(fi.Filter.Field.Name))
                    {
                        ListFilterCriteria predefinedFilter = savedFilter.ConfiguredFilters.Where((cf) => cf.Field.Name == fi.Filter.Field.Name && !cf.IsOwn).FirstOrDefault();
                        if (predefinedFilter != null)
                        {
                            // Only the search type is copied; the item's value is kept.
                            fi.Filter.SearchType = predefinedFilter.SearchType;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends a single apostrophes to enable as searching for exact match
        /// </summary>
        /// <param name="barcode">The barcode string to change</param>
        /// <returns>Changed barcode string</returns>
        public static string AppendApostrophesToBarcode(string barcode, Field field)
        {
            // Flow filter values are stored as raw text, so they are returned without quotes.
            if (field.Class == FieldClass.FlowFilter) 
            {
                return barcode;
            }
            // Code and text fields get quotes for an exact match, for example 12345 becomes
            // '12345'; other field kinds, such as numbers, are returned unchanged.
            return field.IsCode || field.IsText ? string.Format("'{0}'", barcode) : barcode;
        }

        /// <summary>
        /// Collects the related list's predefined filters based on the relation between the 2 pages.
        /// </summary>
        /// <param name="listPredefinedFilters">List predefined filters from which we'll create the new list of predefined filters</param>
        /// <param name="relation">The relation between the page and the list</param>
        /// <returns>The list of predefined filters which are valid for the subpage.</returns>
        public static List<FilterCriteria> CollectListPredefinedFilters(List<FilterCriteria> listPredefinedFilters, Relation relation)
        {
            // Returns a new list and never changes listPredefinedFilters. A null relation gives an
            // empty list.
            List<FilterCriteria> predefinedFilters = new List<FilterCriteria>();

            if (relation == null)
            {
                return predefinedFilters;
            }
            foreach (Model.Configuration.Filter filter in relation.Filters)
            {
                // Entries without a destination field are skipped, because a criterion must target
                // a field of the related list.
                if (filter.DestField == null) continue;
                if (filter.SourceField != null)
                {
                    if (listPredefinedFilters != null)
                    {
                        // The type check sits inside the predicate, so a source-based entry that
                        // is not FilterType.Field never finds a match and adds nothing.
                        FilterCriteria criteria = listPredefinedFilters.Where(
                            (pf) =>
                                pf.Field.Name == filter.SourceField.Name
                                && filter.Type == FilterType.Field)
                                .FirstOrDefault();
                        if (criteria != null)
                        {
                            // The source criterion's real value is moved onto the destination
                            // field, with the comparison type taken from the relation, not from
                            // the source criterion.
                            predefinedFilters.Add(
                                new FilterCriteria(
                                    filter.DestField,
                                    Factories.CreateWithRealValue(filter.DestField, criteria.FieldValue.GetReal(), true),
                                    FilterHelper.ConvertComparisonTypeToSearchType(filter.ComparisonType)));
                        }
                    }
                }
                else
                {
                    // Entries without a source field are constants and are added with the
                    // relation's own value, even when listPredefinedFilters is null.
                    predefinedFilters.Add(
                        new FilterCriteria(
                            filter.DestField,
                            Factories.CreateWithRealValue(filter.DestField, filter.Value, true),
                            FilterHelper.ConvertComparisonTypeToSearchType(filter.ComparisonType)));
                }
            }
            return predefinedFilters;
        }

        /// <summary>
        /// Gives the display pattern for the three text match types, with "a" standing for the
        /// typed text. Any other type, such as Greater, throws ArgumentException.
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
    }
}
