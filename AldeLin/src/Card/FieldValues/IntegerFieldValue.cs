/*
 * Holds a nullable int. Real, server-filter and editable strings are parsed with int.Parse, and
 * values are formatted with ToString, except the visible form, which adds digit grouping. Filters
 * may use every operator kind the base class supports. Editable input is stricter than real input:
 * outside filters an empty string throws, and any parse failure becomes a FormatException before
 * the number is checked against the validation parameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AldeLin.Database;

namespace AldeLin.Card.FieldValues
{
    /// <summary>
    /// Integer field value
    /// </summary>
    public class IntegerFieldValue : FieldValueBase<int?>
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
            get
            {
                return true;
            }
        }

        protected override bool EqualsComparisonOperatorParsingNeeded
        {
            get
            {
                return true;
            }
        }

        protected override bool BeetwenOperatorParsingNeeded
        {
            get
            {
                return true;
            }
        }

        protected override bool OrOperatorParsingNeeded
        {
            get
            {
                return true;
            }
        }

        public override bool IsMinValue
        {
            get
            {
                // Null counts as minimum as well as 0, so HasValue is false for both.
                if (RealObject.HasValue)
                {
                    return RealObject.Value == 0;
                }

                return true;
            }
        }

        public IntegerFieldValue()
        {
        }

        public IntegerFieldValue(int? realObject)
        {
            RealObject = realObject;
        }

        public IntegerFieldValue(IList<IExpressionPart> expressionOriginal, IList<IExpressionPart> expressionProcessed)
            : base(expressionOriginal, expressionProcessed)
        {
        }

        protected override FieldValueBase<int?> CloneWithExpression(IList<IExpressionPart> expressionOriginalCloned, IList<IExpressionPart> expressionProcessedCloned)
        {
            return new IntegerFieldValue(expressionOriginalCloned, expressionProcessedCloned);
        }

        protected override FieldValueBase<int?> CloneWithRealObject()
        {
            return new IntegerFieldValue(RealObject);
        }

        public override int? RealToObject(string realValue)
        {
            // Null or empty becomes null; other text goes to int.Parse, whose format and overflow
            // exceptions propagate.
            if (string.IsNullOrEmpty(realValue))
            {
                return null;
            }

            return int.Parse(realValue);
        }

        protected override int? EditableToObject(string editableValue, bool isFilter, ValidationParameterBase validationParam)
        {
            if (string.IsNullOrEmpty(editableValue))
            {
                // An empty filter operand means no value, but an empty plain editable entry is an
                // error.
                if (isFilter)
                {
                    return null;
                }
                throw new FormatException("\"" + editableValue + "\" is not an integer editable value");
            }
            int num;
            try
            {
                num = int.Parse(editableValue);
            }
            catch (Exception)
            {
                throw new FormatException("\"" + editableValue + "\" is not an integer editable value");
            }
            // Range checks are shared with DecimalFieldValue by widening the number to double.
            DecimalFieldValue.Validate((double)num, validationParam);
            return num;
        }

        protected override int? ServerFilterToObject(string serverFilterValue)
        {
            // Server filters follow the same rules as real values.
            return RealToObject(serverFilterValue);
        }

        protected override string ObjectToRealValue(int? realObject, bool returnNull)
        {
            if (realObject.HasValue)
            {
                return realObject.Value.ToString();
            }
            // GetRealNullable asks for null here; GetReal gets an empty string.
            if (returnNull)
            {
                return null;
            }

            return string.Empty;
        }

        protected override string ObjectToEditable(int? realObject)
        {
            if (realObject.HasValue)
            {
                return realObject.Value.ToString();
            }

            return string.Empty;
        }

        protected override string ObjectToVisible(int? realObject, bool withoutNewLines)
        {
            if (realObject.HasValue)
            {
                // N0 with the current culture, so 1234567 shows as "1,234,567" under en-US.
                return GetValueWithGroups(realObject.Value);
            }

            // GetVisible handles a null object itself, so this branch is reached only when an
            // invalid raw string accompanies a null object.
            return string.Empty;
        }

        protected override string ObjectToServerFilter(int? realObject, bool isReport, bool isFilter, bool isOData)
        {
            if (realObject.HasValue)
            {
                return realObject.Value.ToString();
            }

            return string.Empty;
        }

        public override void SetToMinValue()
        {
            // 0 is the minimum; IsNull becomes false while HasValue stays false.
            RealObject = 0;
        }

        protected override FieldValueBase<int?> CreateByEditable(string editableValue, ValidationParameterBase validationParam)
        {
            // Each operand is parsed as a plain value, so an empty operand inside a filter throws
            // FormatException.
            IntegerFieldValue integerFieldValue = new IntegerFieldValue();
            integerFieldValue.SetEditable(editableValue, false, validationParam);
            return integerFieldValue;
        }

        protected override FieldValueBase<int?> CreateByReal(string realValue)
        {
            IntegerFieldValue integerFieldValue = new IntegerFieldValue();
            integerFieldValue.SetReal(realValue, false);
            return integerFieldValue;
        }

        protected override FieldValueBase<int?> CreateByServerFilter(string serverFilterValue, bool isOData)
        {
            IntegerFieldValue integerFieldValue = new IntegerFieldValue();
            integerFieldValue.SetServerFilter(serverFilterValue, isOData);
            return integerFieldValue;
        }

        public static string IntegerToRealValue(int? integerValue)
        {
            // Null gives an empty string, since GetReal does not ask for null.
            return new IntegerFieldValue(integerValue).GetReal();
        }

        public static int? RealValueToInteger(string realValue)
        {
            IntegerFieldValue integerFieldValue = new IntegerFieldValue();
            // Null or empty input gives null; non-numeric text throws from int.Parse.
            integerFieldValue.SetReal(realValue, false);
            return integerFieldValue.RealObject;
        }

        public static string GetValueWithGroups(IFormattable value)
        {
            // Takes any IFormattable, so other numeric types can share the same grouping.
            return value.ToString("N0", CultureInfo.CurrentCulture.NumberFormat);
        }

        public override void Validate(ValidationParameterBase validationParameter)
        {
            // Only a DecimalValidationParameter triggers checks; other parameters and a null value
            // are ignored.
            if (RealObject.HasValue && validationParameter != null && validationParameter is DecimalValidationParameter)
            {
                DecimalFieldValue.Validate((double)RealObject.Value, (DecimalValidationParameter)validationParameter);
            }
        }
    }
}
