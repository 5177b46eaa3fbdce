/*
 * Holds one field's editable filter state for a filter screen: the criterion being edited, its
 * caption, barcode settings and an error flag. Validate sets the error flag by running a value
 * check and then a search-type check, and it stops at the first failure. IsError therefore
 * reflects the most recent value passed in. Which editor and search-type selector apply is read
 * straight from the underlying Field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Barcode;
using AldeLin.Card.FieldValues;
using AldeLin.Model.Configuration;
using AldeLin.Model;
using AldeLin.ViewModelController;
using AldeLin.Resources.Strings;

namespace AldeLin.List.Filter
{
    public class FilterItem
    {
        private string _Caption;
        public Page Page { get; private set; }
        public Field Field { get; private set; }

        public string Caption
        {
            // A null override falls back to the field's localized name, while an empty string is
            // kept as set.
            get { return _Caption == null ? Field.LocalizedName : _Caption; }
            set { _Caption = value; }
        }
        
        public FilterCriteria Filter { get; set; }
        public IList<BarcodeFieldInfo> BarcodeFieldInfos { get; private set; }
        public IList<FilterCriteria> RelPagePredefinedFilters { get; set; }


        public bool FilterTypeVisible
        {
            get { return Field.HasSearchType && !Field.IsFlowFilter; }
        }
        
        /// <summary>
        /// An editor exists for option, boolean, date, datetime and time fields, and for any field
        /// with at least one valid relation.
        /// </summary>
        public bool HasEditor
        {
            get { return Field.IsOption || Field.IsBoolean || Field.GetValidRelations().Count > 0 || Field.IsDate || Field.IsDateTime || Field.IsTime; }
        }

        public bool IsBarcodingEnabled { get; private set; }


        public bool IsError { get; set; }

        public IList<MNMenuItem> LookupMenuItems { get; set; }

        public FilterItem(Page page, Field field, FilterCriteria filter, bool isBarcodingEnabled, IList<BarcodeFieldInfo> barcodeFieldInfos, IList<FilterCriteria> relPagePredefinedFilters = null)
        {
            Page = page;
            Field = field;
            Filter = filter;
            BarcodeFieldInfos = barcodeFieldInfos;
            // Barcoding is on only when it is requested and at least one barcode field info
            // exists; barcodeFieldInfos must be non-null because its Count is read.
            IsBarcodingEnabled = isBarcodingEnabled && barcodeFieldInfos.Count > 0;

            RelPagePredefinedFilters = relPagePredefinedFilters;
        }

        public void Validate(string value)
        {
            if (!ValidateValue(value))
            {
                IsError = true;
                return;
            }

            if (!ValidateSearchType())
            {
                IsError = true;
                return;
            }
            IsError = false;
        }

        private bool ValidateValue(string value)
        {
            // A null value counts as valid and leaves the criterion untouched; only a
            // FormatException from SetEditable marks the value invalid, and other exceptions reach
            // the caller.
            if (value == null)
                return true;
            try
            {
                Filter.FieldValue.SetEditable(value, true);
            }
            catch (FormatException)
            {
                return false;
            }
            return true;
        }

        private bool ValidateSearchType()
        {
            if (!FilterTypeVisible ||
                Filter.SearchType == FilterSearchType.Equal ||
                Filter.FieldValue == null)
                return true;

            if (!Filter.FieldValue.ContainsOperator)
                return true;

            // Under a non-Equal search type, the expression may join values only with Equal, And
            // or Or; a single operator part of any other kind fails validation.
            if (Filter.FieldValue.ExpressionProcessed.Any(part => part.Type == ExpressionPartType.Operator &&
                                                                  part.OperatorType != OperatorType.Equal &&
                                                                  part.OperatorType != OperatorType.And &&
                                                                  part.OperatorType != OperatorType.Or))
                return false;

            return true;
        }
    }
}
