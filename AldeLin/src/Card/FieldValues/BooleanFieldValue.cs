/*
 * Converts a nullable boolean between three text forms. The real form is "true"/"false", and
 * "Yes"/"No" are also accepted on input. The editable and visible forms use the localized Strings
 * pair. The server-filter form is "1"/"0", or another form for OData and reports. Operator parsing
 * is off, so a filter is always one value, and the minimum value is false. The Create helpers and
 * static converters build a throwaway instance and route the text through the base Set* methods,
 * so they share the same parsing path.
 */
using System;
using System.Collections.Generic;
using AldeLin.Database;
using AldeLin.Resources.Strings;

namespace AldeLin.Card.FieldValues
{
    public class BooleanFieldValue : FieldValueBase<bool?>
    {
        public const string NAV_TRUE = "true";
        public const string NAV_FALSE = "false";

        private const string FILTER_YES_ENG = "Yes";
        private const string FILTER_NO_ENG = "No";
        private const string SERVER_FILTER_YES = "1";
        private const string SERVER_FILTER_NO = "0";

        public override SpaceRemovingType SpaceRemovingNeededDuringOperationParsing
        {
            get { return SpaceRemovingType.ReplaceAll; }
        }
        protected override bool ComparisonOperatorParsingNeeded
        {
            get { return false; }
        }
        protected override bool EqualsComparisonOperatorParsingNeeded
        {
            get { return false; }
        }
        protected override bool BeetwenOperatorParsingNeeded
        {
            get { return false; }
        }
        protected override bool OrOperatorParsingNeeded
        {
            get { return false; }
        }
        /// <summary>
        /// A null value is not the minimum; only an explicit false is.
        /// </summary>
        public override bool IsMinValue
        {
            get { return RealObject == false; }
        }

        public BooleanFieldValue()
        {
        }

        public BooleanFieldValue(bool? realObject)
        {
            RealObject = realObject;
        }

        protected override FieldValueBase<bool?> CloneWithExpression(IList<IExpressionPart> expressionOriginalCloned, IList<IExpressionPart> expressionProcessedCloned)
        {
            return new BooleanFieldValue();
        }
        protected override FieldValueBase<bool?> CloneWithRealObject()
        {
            return new BooleanFieldValue(RealObject);
        }
        public override bool? RealToObject(string realValue)
        {
            if (string.IsNullOrEmpty(realValue)) return null;
            // Both spellings are accepted but only the NAV spelling is written back, so "Yes"
            // round-trips to "true".
            if (realValue == NAV_TRUE || realValue == FILTER_YES_ENG) return true;
            if (realValue == NAV_FALSE || realValue == FILTER_NO_ENG) return false;
            // Matching is exact and case-sensitive: "TRUE" or " true" throws.
            throw new FormatException("\"" + realValue + "\" is not a boolean real value");
        }
        protected override bool? EditableToObject(string editableValue, bool isFilter, ValidationParameterBase validationParam)
        {
            if (string.IsNullOrEmpty(editableValue)) return null;
            if (editableValue == Strings.BOOL_VISIBLE_TRUE) return true;
            if (editableValue == Strings.BOOL_VISIBLE_FALSE) return false;
            // Must match the localized strings exactly; case and culture variants throw.
            throw new FormatException("\"" + editableValue + "\" is not a boolean editable value");
        }
        protected override bool? ServerFilterToObject(string serverFilterValue)
        {
            // Unlike the other parsers, this one never throws: "" or any unknown text, such as
            // "2", yields null.
            if (serverFilterValue == SERVER_FILTER_YES) return true;
            if (serverFilterValue == SERVER_FILTER_NO) return false;
            return null;
        }
        protected override string ObjectToRealValue(bool? realObject, bool returnNull)
        {
            // When returnNull is true a missing value comes back as null; otherwise it comes back
            // as "".
            if (realObject != null) return realObject == true ? NAV_TRUE : NAV_FALSE;
            if (returnNull) return null;
            return string.Empty;
        }
        protected override string ObjectToEditable(bool? realObject)
        {
            // The editable text is the same localized text that is displayed, which is what
            // EditableToObject parses back.
            return ObjectToVisible(realObject, false);
        }
        protected override string ObjectToVisible(bool? realObject, bool withoutNewLines)
        {
            if (realObject == null) return string.Empty;
            return realObject == true ? Strings.BOOL_VISIBLE_TRUE : Strings.BOOL_VISIBLE_FALSE;
        }
        protected override string ObjectToServerFilter(bool? realObject, bool isReport, bool isFilter, bool isOData)
        {
            // Branch order matters. OData is checked before the report flag, so OData with
            // isReport true still gives "true"/"false". A report filter gives the localized text,
            // a non-filter report gives "true"/"false", and everything else gives "1"/"0".
            if (realObject == null) return string.Empty;
            if (isOData) return realObject == true ? NAV_TRUE : NAV_FALSE;
            if (isReport)
            {
                if (isFilter)
                {
                    return realObject == true ? Strings.BOOL_VISIBLE_TRUE : Strings.BOOL_VISIBLE_FALSE;
                }
                return realObject == true ? NAV_TRUE : NAV_FALSE;
            }
            return realObject == true ? SERVER_FILTER_YES : SERVER_FILTER_NO;
        }
        public override void SetToMinValue()
        {
            // Sets false directly, which is the state IsMinValue reports.
            RealObject = false;
        }
        protected override FieldValueBase<bool?> CreateByEditable(string editableValue, ValidationParameterBase validationParameter)
        {
            // Parsing goes through SetEditable on a new instance rather than EditableToObject, so
            // the base class's handling of editable text applies.
            var result = new BooleanFieldValue();
            result.SetEditable(editableValue, false, validationParameter);
            return result;
        }
        protected override FieldValueBase<bool?> CreateByReal(string realValue)
        {
            var result = new BooleanFieldValue();
            result.SetReal(realValue, false);
            return result;
        }
        protected override FieldValueBase<bool?> CreateByServerFilter(string serverFilterValue, bool isOData)
        {
            var result = new BooleanFieldValue();
            result.SetServerFilter(serverFilterValue, isOData);
            return result;
        }
        /// <summary>
        /// Static shortcut: the result is whatever SetReal leaves in RealObject for the given real
        /// text.
        /// </summary>
        public static bool? RealValueToBoolean(string realValue)
        {
            var result = new BooleanFieldValue();
            result.SetReal(realValue, false);
            return result.RealObject;
        }
        /// <summary>
        /// Parses visible (localized) text, which is the same form as editable text.
        /// </summary>
        public static bool? VisibleValueToBoolean(string visibleValue)
        {
            var result = new BooleanFieldValue();
            result.SetEditable(visibleValue, false);
            return result.RealObject;
        }
    }
}
