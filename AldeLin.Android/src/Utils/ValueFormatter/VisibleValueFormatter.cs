/*
 * Turns a stored lookup code into the text shown to the user. If the relation lacks a separate
 * description field, the code is copied into a value of the code field's type. Otherwise the
 * related page's data is loaded, from local storage when the page is offline or from the server
 * when it is not, and then filtered to that code. The matching row's description is returned. A
 * missing row or any exception falls back to the original value.
 */
using System;
using System.Collections.Generic;

using AldeLin.Card.FieldValues;
using AldeLin.Card.Formatters;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.List;
using AldeLin.Card;

namespace AldeLin.Utils.ValueFormatter
{
    public static class VisibleValueFormatter
    {
        public static IFieldValue GetLookupValue(IFieldValue value,
            Relation relation,
            IList<FilterCriteria> filters)
        {
            // Ha a kod es leirasi mezo azonos (vagy hianyzik), akkor azt hasznaljuk fel
            if ((relation.RelatedPgCodeField == null) ||
                (relation.RelatedPgDescField == null) ||
                (relation.RelatedPgCodeField.Name == relation.RelatedPgDescField.Name))
            {
                IFieldValue fieldValue = FieldValueFactory.Create(relation.RelatedPgCodeField);
                // Keeps the operator flag of the incoming value, unlike the description branch
                // below.
                fieldValue.SetReal(value.GetReal(), value.ContainsOperator);
                return fieldValue;
            }

            try
            {
                Page relatedPage = relation.RelatedPage;
                var filter = new List<FilterCriteria>();
                // This filter is passed next to the caller's filters and narrows the load to rows
                // whose code field equals the value.
                filter.Add(new FilterCriteria(relation.RelatedPgCodeField, value));
                Model.Data data;
                if (relatedPage.IsOffline)
                {
                    data = (new DataDownloader()).LoadData(relatedPage, filters, filter, true, null, null);
                }
                else
                {
                    data = (new DataDownloader()).DownloadData(relatedPage, filters, filter);
                }
                // Finds the row by key in the code field's column of the loaded data.
                DataItem item = data.GetDataItemByKey(value.GetReal(), relation.RelatedPgCodeField.Index);
                if (item == null)
                {
                    return value;
                }

                string desc = item.Values[relation.RelatedPgDescField.Index];

                IFieldValue fieldValue = FieldValueFactory.Create(relation.RelatedPgDescField);
                // The description is set with the operator flag cleared.
                fieldValue.SetReal(desc, false);
                return fieldValue;
            }
            catch (Exception e)
            {
                // The error is logged and swallowed so the caller still gets a displayable value,
                // the raw code.
                Trace.LogError(e);
                return value;
            }
        }
    }
}
