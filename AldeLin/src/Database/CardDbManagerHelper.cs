/*
 * Helpers that turn list filters, deletion keys and change-log modifications into field-and-value
 * pairs for database statements, and that build statement ids. CollectFilterValues looks up each
 * filter's field on the page by name. It emits one BindableValue per filter, or, through
 * AddExpressionValues, one per value part when the filter's value holds an operator expression. A
 * statement id is made by putting the page name into a format template and then appending a suffix
 * for each key field.
 */
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AldeLin.Resources.Strings;

namespace AldeLin.Database
{
    public class CardDbManagerHelper
    {
        /// <summary>
        /// returns a list of values that is filled in for some members of FilterCriteria
        /// "PageCaption" members and some filters have null FieldValues, which should be thrown away
        /// </summary>
        public void CollectFilterValues(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, out List<BindableValue> values)
        {
            // The output list is created before any check, so callers get an empty list rather
            // than null when there are no filters.
            values = new List<BindableValue>();

            if (predefinedFilters == null && configuredFilters == null)
            {
                return;
            }

            // Predefined filters are placed before configured ones, so their values come first in
            // the output list; the bool records which source each filter came from.
            var allFilters = new List<KeyValuePair<FilterCriteria, bool>>();
            if (predefinedFilters != null)
            {
                allFilters.AddRange(predefinedFilters.Select(f => new KeyValuePair<FilterCriteria, bool>(f, true)));
            }
            if (configuredFilters != null)
            {
                allFilters.AddRange(configuredFilters.Select(f => new KeyValuePair<FilterCriteria, bool>(f, false)));
            }
            foreach (var filterAndPredefinedFlag in allFilters)
            {
                var filter = filterAndPredefinedFlag.Key;
                if (filter.FieldValue.IsNull)
                {
                    continue;
                }

                // The page's own field definition decides how the filter's value is bound, so its
                // type is tested below rather than the filter's field.
                var field = page.GetFieldByName(filter.Field.Name);

                if (field.IsOption)
                {
                    if (!AddExpressionValues(filter, field, values))
                    {
                        values.Add(new BindableValue(field, filter));
                    }
                }
                else if (field.IsDate || field.IsDateTime || field.IsTime)
                {
                    if (!AddExpressionValues(filter, field, values))
                    {
                        values.Add(new BindableValue(field, filter));
                    }
                }
                else if (field.IsText || field.IsCode)
                {
                    if (!AddExpressionValues(filter, field, values))
                    {
                        values.Add(new BindableValue(field, filter));
                    }
                }
                else if (field.IsInteger || field.IsDecimal)
                {
                    if (!AddExpressionValues(filter, field, values))
                    {
                        values.Add(new BindableValue(field, filter));
                    }
                }
                else if (field.IsBoolean)
                {
                    // Boolean filters are never split into expression parts; fields of any type
                    // not tested here add no value at all.
                    values.Add(new BindableValue(field, filter));
                }
            }
        }

        /// <summary>
        /// Escapes the LIKE wildcards _ and % with a backslash, then adds doubled % around the
        /// criteria. For BeginMatch, "a_b" becomes "a\_b%%".
        /// </summary>
        public static string AddTextFilterPrefixesToCriteria(string criteria, FilterSearchType searchType)
        {
            if (searchType == FilterSearchType.BeginMatch)
            {
                return string.Format("{0}%%", criteria.Replace("_", "\\_").Replace("%", "\\%"));
            } 
            if (searchType == FilterSearchType.AnyMatch)
            {
                // For AnyMatch, "5%" becomes "%%5\%%%": the literal percent is escaped before the
                // wildcards are added on both sides.
                return string.Format("%%{0}%%", criteria.Replace("_", "\\_").Replace("%", "\\%"));
            }
            // Any other search type, such as Equal, returns the criteria unchanged and without
            // escaping.
            return criteria;
        }


        /// <summary>
        /// Returns false without touching the list when the filter's value has no operator, so the
        /// caller binds the whole value instead. Otherwise it adds one BindableValue per value part
        /// of the processed expression, in order, each with the filter's search type, and skips the
        /// operator parts. An expression of two values joined by an operator adds two values.
        /// </summary>
        private static bool AddExpressionValues(FilterCriteria filter, Field field, List<BindableValue> values)
        {
            if (!filter.FieldValue.ContainsOperator)
            {
                return false;
            }
            var containsOr = filter.FieldValue.ExpressionProcessed.Any(exp => exp.Type == ExpressionPartType.Operator && exp.OperatorType == OperatorType.Or);
            foreach (var expressionPart in filter.FieldValue.ExpressionProcessed)
            {
                if (expressionPart.Type == ExpressionPartType.Value)
                {
                    values.Add(new BindableValue(field, expressionPart.FieldValue, filter.SearchType));
                }
            }
            return true;
        }

        /// <summary>
        /// Binds one value per key filter, in the given order, using the page's field found by
        /// name; unlike CollectFilterValues it skips no filter and does not split expressions.
        /// </summary>
        public static void CollectDeletionKeysForBinding(Page page, IList<FilterCriteria> keyFilters, out List<BindableValue> values)
        {
            values = new List<BindableValue>();
            foreach (var filter in keyFilters)
            {
                var field = page.GetFieldByName(filter.Field.Name);
                values.Add(new BindableValue(field, filter));
            }
        }

        public static IList<FieldAndValue> ConvertModificationsToFieldAndValue(Page page, IEnumerable<ChangeLogModifiedValue> modifications)
        {
            // Maps each change-log entry to the page field of the same name and the entry's new
            // value, keeping the entries' order.
            return modifications.Select(m => new FieldAndValue(page.GetFieldByName(m.FieldName), m.NewValue)).ToList();
        }


        public static string GetStatementIdByPage(string statementIdTemplate, Page page)
        {
            // The template takes the page name as its {0} placeholder; a template "Select_{0}" and
            // page "Customer" give "Select_Customer".
            return string.Format(statementIdTemplate, page.Name);
        }

        public static string GetStatementIdByPageAndDataItem(string statementIdTemplate, Page page, DataItem dataItem)
        {
            var statementIdPrefix = GetStatementIdByPage(statementIdTemplate, page);
            return GetStatementIdByDataItem(statementIdPrefix, page, dataItem);
        }

        /// <summary>
        /// Appends "_&lt;FieldName&gt;_Value" for every key field among the first page fields, up
        /// to the number of values in the data item; the values themselves are not part of the id.
        /// With fields No (key) and Name and two values, "Select_Customer" becomes
        /// "Select_Customer_No_Value".
        /// </summary>
        public static string GetStatementIdByDataItem(string statementIdPrefix, Page page, DataItem dataItem)
        {
            var stringOfValues = new StringBuilder(statementIdPrefix);
            
            for (int i = 0 ; i < Math.Min(dataItem.Values.Length, page.Fields.Count) ; i++ )
            {
                var field = page.Fields[i];
                if (field.IsKeyField)
                {
                    stringOfValues.AppendFormat("_{0}_Value", field.Name);
                }
            }
            return stringOfValues.ToString();
        }
    }
}
