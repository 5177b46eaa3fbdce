/*
 * Turns a lookup field's stored code into the related description value by reading the related
 * page, online or offline.
 */
using System;
using AldeLin.Card.FieldValues;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;

namespace AldeLin.Utils.ValueFormatter
{
    public static class VisibleValueFormatter
    {
        /// <summary>
        /// Returns a code-field value directly when the relation lacks a code or description field,
        /// or when both fields are the same. Otherwise it loads the related data and returns the
        /// matching row's description.
        /// </summary>
        public static IFieldValue GetLookupValue(IFieldValue value, Relation relation, IList<FilterCriteria> filters)
        {
            if (relation.RelatedPgCodeField == null || relation.RelatedPgDescField == null ||
                relation.RelatedPgCodeField.Name == relation.RelatedPgDescField.Name)
            {
                // No need for the extra DataRead
                var codeValue = FieldValueFactory.Create(relation.RelatedPgCodeField);
                codeValue.SetReal(value.GetReal(), value.ContainsOperator);
                return codeValue;
            }
            try
            {
                Page page = relation.RelatedPage;
                List<FilterCriteria> newFilters;
                // Given filters are copied as they are, without adding a filter on the code value.
                if (filters == null)
                {
                    newFilters = new List<FilterCriteria> { new FilterCriteria(relation.RelatedPgCodeField, value) };
                }
                else
                {
                    newFilters = new List<FilterCriteria>(filters);
                }
                Model.Data data;
                // Offline pages read local data; others are downloaded.
                if (page.IsOffline)
                {
                    data = new List.DataDownloader().LoadData(page, newFilters, null, true, null, null);
                }
                else
                {
                    data = new List.DataDownloader().DownloadData(page, newFilters, null);
                }
                // Looks the row up by the code value in the code field's column. When no row
                // matches, the original value comes back unchanged.
                var dataItem = data.GetDataItemByKey(value.GetReal(), relation.RelatedPgCodeField.Index);
                if (dataItem == null)
                {
                    return value;
                }
                else
                {
                    var visibleValue = FieldValueFactory.Create(relation.RelatedPgDescField);
                    visibleValue.SetReal(dataItem.Values[relation.RelatedPgDescField.Index], false);
                    return visibleValue;
                }
            }
            catch (Exception exc)
            {
                Trace.LogError(exc);
                return value;
            }
        }
    }
}
