/*
 * Holds an optional 64-bit integer for a card field and converts it between the text forms the
 * FieldValueBase<long?> base works with: stored real text, typed editable text, grouped visible
 * text and server filter text. The base drives these conversions through the overridden *ToObject
 * and ObjectTo* methods, and the boolean flags tell it which filter operators to parse, here
 * comparison, equals, between and or. Null stands for no value, and every non-visible form uses
 * default long parsing and formatting without digit grouping.
 */
using AldeLin.Database;
using AldeLin.Resources.Strings;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace AldeLin.Card.FieldValues
{
    internal class LongFieldValue : FieldValueBase<long?>
    {
        public override SpaceRemovingType SpaceRemovingNeededDuringOperationParsing
        {
            get
            {
                return SpaceRemovingType.ReplaceAll;
            }
        }
        protected override bool ComparisonOperatorParsingNeeded
        {
            get { return true; }
        }

        protected override bool EqualsComparisonOperatorParsingNeeded
        {
            get { return true; }
        }

        protected override bool BeetwenOperatorParsingNeeded
        {
            get { return true; }
        }

        protected override bool OrOperatorParsingNeeded
        {
            get { return true; }
        }

        public override bool IsMinValue
        {
            // Null and zero both count as the minimum, so a value never set and one set by
            // SetToMinValue look alike here; OptionFieldValue, by contrast, does not treat null as
            // minimal.
            get { return !this.RealObject.HasValue || this.RealObject.Value == 0; }
        }

        public LongFieldValue()
        {
        }

        public LongFieldValue(long? realObject)
        {
            this.RealObject = realObject;
        }

        public LongFieldValue(IList<IExpressionPart> expressionOriginal, IList<IExpressionPart> expressionProcessed)
            : base(expressionOriginal, expressionProcessed)
        { }

        protected override FieldValueBase<long?> CloneWithExpression(IList<IExpressionPart> expressionOriginalCloned, IList<IExpressionPart> expressionProcessedCloned)
        {
            return new LongFieldValue(expressionOriginalCloned, expressionProcessedCloned);
        }

        protected override FieldValueBase<long?> CloneWithRealObject()
        {
            return new LongFieldValue(this.RealObject);
        }

        public override long? RealToObject(string realValue)
        {
            // Empty or null real text means no value; anything else goes to long.Parse, which
            // throws FormatException for text such as "12a" and OverflowException beyond the long
            // range, and neither is caught here.
            if (string.IsNullOrEmpty(realValue))
            {
                return null;
            }
            return long.Parse(realValue);
        }

        protected override long? EditableToObject(string editableValue, bool isFilter, ValidationParameterBase validationParam)
        {
            // Empty input is accepted as null only in a filter; in a card it is rejected with the
            // same FormatException that unparsable text gets.
            if (string.IsNullOrEmpty(editableValue))
            {
                if (isFilter)
                {
                    return null;
                }
                throw new FormatException("\"" + editableValue + "\" is not a long editable value");
            }
            long value;
            // Any parse failure, including overflow from "99999999999999999999", is rethrown as a
            // FormatException naming the input, so callers see one exception type for bad editable
            // text.
            try
            {
                value = long.Parse(editableValue);
            }
            catch (Exception)
            {
                throw new FormatException("\"" + editableValue + "\" is not a long editable value");
            }

            // Range checking is handed to DecimalFieldValue.Validate with the parsed value, and
            // the value is returned only if that call does not throw.
            DecimalFieldValue.Validate(value, validationParam);

            return value;
        }

        protected override long? ServerFilterToObject(string serverFilterValue)
        {
            return RealToObject(serverFilterValue);
        }

        /// <summary>
        /// The returnNull flag decides what a missing value becomes: null when true, an empty
        /// string when false.
        /// </summary>
        protected override string ObjectToRealValue(long? realObject, bool returnNull)
        {
            if (realObject.HasValue)
            {
                return realObject.Value.ToString();
            }
            if (returnNull)
            {
                return null;
            }
            return string.Empty;
        }

        protected override string ObjectToEditable(long? realObject)
        {
            if (realObject.HasValue)
            {
                return realObject.Value.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Only the visible form uses culture-specific digit grouping; the real, editable and
        /// filter forms stay ungrouped so they can be parsed back with long.Parse.
        /// </summary>
        protected override string ObjectToVisible(long? realObject, bool withoutNewLines)
        {
            if (realObject.HasValue)
            {
                return GetValueWithGroups(realObject.Value);
            }
            return string.Empty;
        }

        protected override string ObjectToServerFilter(long? realObject, bool isReport, bool isFilter, bool isOData)
        {
            if (realObject.HasValue)
            {
                return realObject.Value.ToString();
            }
            return string.Empty;
        }

        public override void SetToMinValue()
        {
            this.RealObject = 0;
        }

        protected override FieldValueBase<long?> CreateByEditable(string editableValue, ValidationParameterBase validationParam)
        {
            var fieldValue = new LongFieldValue();
            fieldValue.SetEditable(editableValue, false, validationParam);
            return fieldValue;
        }

        protected override FieldValueBase<long?> CreateByReal(string realValue)
        {
            var fieldValue = new LongFieldValue();
            fieldValue.SetReal(realValue);
            return fieldValue;
        }

        protected override FieldValueBase<long?> CreateByServerFilter(string serverFilterValue, bool isOData)
        {
            var fieldValue = new LongFieldValue();
            fieldValue.SetServerFilter(serverFilterValue, isOData);
            return fieldValue;
        }

        /// <summary>
        /// Converts a nullable long to real text through a temporary instance, so the result
        /// matches what GetReal produces for a stored value.
        /// </summary>
        public static string LongToRealValue(long? integerValue)
        {
            LongFieldValue longFieldValue = new LongFieldValue(integerValue);
            return longFieldValue.GetReal();
        }

        public static long? RealValueToLong(string realValue)
        {
            LongFieldValue longFieldValue = new LongFieldValue();
            longFieldValue.SetReal(realValue);
            return longFieldValue.RealObject;
        }

        /// <summary>
        /// Example: 1234567 formats as 1,234,567 under en-US; N0 also rounds any fractional input
        /// to zero decimals.
        /// </summary>
        public static string GetValueWithGroups(IFormattable value)
        {
            return value.ToString("N0", CultureInfo.CurrentCulture.NumberFormat); //En-us=",0", De-de=".0"
        }

        /// <summary>
        /// Validation runs only when a value is present and the parameter is a
        /// DecimalValidationParameter; a null value or any other parameter type passes without a
        /// check.
        /// </summary>
        public override void Validate(ValidationParameterBase validationParameter)
        {
            if (!this.RealObject.HasValue)
            {
                return;
            }
            if (validationParameter == null || !(validationParameter is DecimalValidationParameter))
            {
                return;
            }
            LongFieldValue.Validate(this.RealObject.Value, (DecimalValidationParameter)validationParameter);
        }

        /// <summary>
        /// Throws NumberLimitReachedException carrying the violated bound converted to double. For
        /// example, with MinValue 10, the value 5 reports 10. Null limits are skipped, and a value
        /// equal to a limit passes.
        /// </summary>
        public static void Validate(long value, DecimalValidationParameter validationParameter)
        {
            if (validationParameter.MinValue != null && value < validationParameter.MinValue
                && validationParameter.MinValue != null)
            {
                throw new NumberLimitReachedException((double)validationParameter.MinValue);
            }
            if (validationParameter.MaxValue != null && value > validationParameter.MaxValue
                && validationParameter.MaxValue != null)
            {
                throw new NumberLimitReachedException((double)validationParameter.MaxValue);
            }
        }
    }
}
