/*
 * Holds a numeric field value as a nullable double and converts it between stored, editable,
 * display and server filter text. Stored and filter text use a fixed English culture with a point
 * as the decimal separator, while editable and display text follow the current culture. Two
 * optional digit counts, -1 when unset, limit how many fraction digits may be typed and shape how
 * many are displayed. Typed input is checked against an optional DecimalValidationParameter, and a
 * breached limit surfaces as NumberLimitReachedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AldeLin.Database;
using AldeLin.Resources.Strings;

namespace AldeLin.Card.FieldValues
{
    public class DecimalFieldValue : FieldValueBase<double?>
    {
        /// <summary>
        /// -1 means unset: EditableToObject checks the second count only when it is zero or more,
        /// and ObjectToVisible uses the counts only when one is above zero; both are carried over
        /// by CloneWithRealObject and CreateByEditable.
        /// </summary>
        private int _FirstDecimalPlacesNumber = -1;
        private int _SecondDecimalPlaceNumber = -1;
        public static CultureInfo EnglishCulture { get; private set; }
        /// <summary>
        /// en-US with the decimal and group separators set explicitly, so stored and filter text do
        /// not depend on the user's culture.
        /// </summary>
        static DecimalFieldValue()
        {
            EnglishCulture = new CultureInfo("en-US");
            EnglishCulture.NumberFormat.NumberDecimalSeparator = ".";
            EnglishCulture.NumberFormat.NumberGroupSeparator = ",";
        }

        /// <summary>
        /// "0." followed by optional digits formats without exponent or trailing zeros: 2.0 gives 2
        /// and 0.00001 gives 0.00001.
        /// </summary>
        public const string DoubleFixedPoint = "0.###################################################################################################################################################################################################################################################################################################################################################";

        /// <summary>
        /// When set, replaces the English decimal point in filter text written by
        /// ObjectToServerFilter; static, so it is shared by all instances.
        /// </summary>
        public static string UP_FILTER_SEPARATOR { get; set; }
        
        public override SpaceRemovingType SpaceRemovingNeededDuringOperationParsing { get { return SpaceRemovingType.ReplaceAll; } }
        protected override bool ComparisonOperatorParsingNeeded { get { return true; } }
        protected override bool EqualsComparisonOperatorParsingNeeded { get { return true; } }
        protected override bool BeetwenOperatorParsingNeeded { get { return true; } }
        protected override bool OrOperatorParsingNeeded { get { return true; } }
        /// <summary>
        /// A missing value and zero both count as minimum, matching SetToMinValue, which stores 0.
        /// </summary>
        public override bool IsMinValue { get { return !RealObject.HasValue || RealObject.Value == 0; } }

        public DecimalFieldValue() { }
        public DecimalFieldValue(double? realObject) { RealObject = realObject; }
        public DecimalFieldValue(int firstDecimalPlaceNumber, int secondDecimalPlaceNumber) : this(firstDecimalPlaceNumber, secondDecimalPlaceNumber, null) { }
        public DecimalFieldValue(int firstDecimalPlaceNumber, int secondDecimalPlaceNumber, double? realObject) : this(realObject)
        {
            _FirstDecimalPlacesNumber = firstDecimalPlaceNumber;
            _SecondDecimalPlaceNumber = secondDecimalPlaceNumber;
        }

        public DecimalFieldValue(IList<IExpressionPart> expressionOriginal, IList<IExpressionPart> expressionProcessed) : base(expressionOriginal, expressionProcessed) { }

        protected override FieldValueBase<double?> CloneWithExpression(IList<IExpressionPart> expressionOriginalCloned, IList<IExpressionPart> expressionProcessedCloned)
        {
            return new DecimalFieldValue(expressionOriginalCloned, expressionProcessedCloned);
        }

        protected override FieldValueBase<double?> CloneWithRealObject()
        {
            return new DecimalFieldValue(_FirstDecimalPlacesNumber, _SecondDecimalPlaceNumber, RealObject);
        }
        
        public override double? RealToObject(string realValue)
        {
            if (string.IsNullOrEmpty(realValue)) return null;
            // double.Parse with only a provider allows thousands separators and exponents, so
            // 1,234.5 reads as 1234.5; invalid text throws FormatException.
            return double.Parse(realValue, EnglishCulture);
        }

        protected override double? EditableToObject(string editableValue, bool isFilter, ValidationParameterBase validationParam)
        {
            if (string.IsNullOrEmpty(editableValue))
            {
                // Empty input means no value only in a filter; as a field value it is rejected.
                if (isFilter) return null;
                throw new FormatException("\"" + editableValue + "\" is not a decimal editable value");
            }

            if (_SecondDecimalPlaceNumber >= 0)
            {
                // Fraction digits are counted on the raw text: with a limit of 2 and a point as
                // separator, 1.234 splits into 1 and 234, and three digits exceed the limit. Text
                // without a separator, or with more than one, passes this check.
                var splittedValue = editableValue.Split(Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
                if (splittedValue.Length == 2 && splittedValue[1].Length > _SecondDecimalPlaceNumber)
                {
                    throw new FormatException();
                }
            }

            double retVal;
            // Only a decimal point and a leading sign are allowed, so group separators, exponents
            // and surrounding spaces make the input invalid.
            if (!double.TryParse(editableValue,
                                NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign,
                                CultureInfo.CurrentCulture,
                                out retVal))
                throw new FormatException("\"" + editableValue + "\" is not a decimal editable value");
            // Limits are checked on the parsed number, so a value equal to MinValue or MaxValue
            // passes.
            Validate(retVal, validationParam);
            return retVal;
        }

        public static void Validate(double value, ValidationParameterBase validationParam)
        {
            // A null parameter, or one of another type, means no limits apply.
            if (validationParam == null)
                return;
            var decValidParam = validationParam as DecimalValidationParameter;
            if (decValidParam == null)
                return;
            Validate(value, decValidParam);
        }
        public static void Validate(double value, DecimalValidationParameter validationParameter)
        {
            // Only a value strictly below MinValue or strictly above MaxValue throws, and the
            // exception reports the bound that was crossed; a null bound leaves that side open.
            if (validationParameter.MinValue.HasValue && value < validationParameter.MinValue && validationParameter.MinValue.HasValue)
                throw new NumberLimitReachedException(validationParameter.MinValue.Value);
            if (validationParameter.MaxValue.HasValue && value  > validationParameter.MaxValue  && validationParameter.MaxValue.HasValue)
                throw new NumberLimitReachedException(validationParameter.MaxValue.Value);
        }
        /// <summary>
        /// Filter text is read with the same English rules as stored text.
        /// </summary>
        protected override double? ServerFilterToObject(string serverFilterValue) { return RealToObject(serverFilterValue); }
        protected override string ObjectToRealValue(double? realObject, bool returnNull)
        {
            if (realObject != null)
                return realObject.Value.ToString(DoubleFixedPoint, EnglishCulture);
            if (returnNull)
                return null;
            return string.Empty;
        }

        protected override string ObjectToEditable(double? realObject)
        {
            // No provider is passed, so the current culture's separator is used, the same culture
            // EditableToObject parses with.
            return realObject != null ? realObject.Value.ToString(DoubleFixedPoint) : string.Empty;
        }

        protected override string ObjectToVisible(double? realObject, bool withoutNewLines)
        {

            if (realObject != null)
            {

                if (_FirstDecimalPlacesNumber > 0 || _SecondDecimalPlaceNumber > 0)
                {
                    // Formatting specific decimal places
                    string[] splittedNumber = realObject.Value.ToString("N9").Split(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.ToCharArray());
                    // N9 adds group separators and nine decimals; the integer part keeps its
                    // grouping, and the fraction is read back as a number below 1.
                    string firstDecimalPlaces = splittedNumber[0];
                    double secondDecimalPlaces = double.Parse("0" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + splittedNumber[1]);

                    string firstFormatText = new string('0', Math.Max(0, _FirstDecimalPlacesNumber));
                    string secondFormatText = new string('#', Math.Max(0, _SecondDecimalPlaceNumber));
                    // With a first count of 2 and a second of 4, formatText is 0.00##, meaning two
                    // to four fraction digits. Under en-US, 1234.5 gives 1,234.500000000, and the
                    // fraction 0.5 formats as 0.50, so the result is 1,234.50.
                    string formatText = "0." + firstFormatText + secondFormatText.Remove(0, Math.Min(firstFormatText.Length, secondFormatText.Length));
                    string newFormattedNumber = secondDecimalPlaces.ToString(formatText);
                    // Rounding the fraction can reach 1. With both counts 2, 2.9999999 has
                    // fraction 0.9999999, which formats as 1.00, so the integer part is rebuilt
                    // from 2 plus 1 as 3, giving 3.00. Negative values step down instead, to
                    // -3.00.
                    if (newFormattedNumber.StartsWith("1"))
                    {
                        // Addind it before rounding problem
                        int originalValue = (int)realObject.Value;
                        firstDecimalPlaces = (originalValue + (realObject.Value >= 0 ? 1 : -1)).ToString("N0");
                    }
                    // Substring(1) drops the leading 0 or 1 and keeps the separator and digits;
                    // with first 0 and second 3, a zero fraction formats as 0, so only the integer
                    // part remains.
                    return firstDecimalPlaces + newFormattedNumber.Substring(1);
                }

                // Not specific decimal place, trimming ending 0 numbers
                string retVal = realObject.Value.ToString("N2");
                // At most two decimals: trailing zeros and then a bare separator are removed, so
                // under en-US 1200 goes from 1,200.00 through 1,200. to 1,200.
                while (retVal.EndsWith("0"))
                    retVal = retVal.Substring(0, retVal.Length - 1);

                // Trimming last undefined separator if there is any
                if (retVal.EndsWith(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                    retVal = retVal.Substring(0, retVal.Length - 1);

                return retVal;
            }
            return string.Empty;
        }

        protected override string ObjectToServerFilter(double? realObject, bool isReport, bool isFilter, bool isOData)
        {

            if (isReport && !isFilter)
            {
                // Report values outside a filter use the stored form.
                return ObjectToRealValue(realObject, false);
            }
            if (!realObject.HasValue)
                return string.Empty;

            // "G" may switch to an exponent for very large or small values, unlike the stored
            // form; with UP_FILTER_SEPARATOR set to a comma, 2.5 becomes 2,5.
            string retVal = realObject.Value.ToString("G", EnglishCulture);
            if (string.IsNullOrEmpty(UP_FILTER_SEPARATOR)) return retVal;
            return retVal.Replace(EnglishCulture.NumberFormat.NumberDecimalSeparator, UP_FILTER_SEPARATOR);
        }
        public override void SetToMinValue() { RealObject = 0; }

        protected override FieldValueBase<double?> CreateByEditable(string editableValue, ValidationParameterBase validationParam)
        {
            // Keeps the digit counts so the fraction-digit check in EditableToObject still applies
            // to the new value.
            var retVal = new DecimalFieldValue(_FirstDecimalPlacesNumber, _SecondDecimalPlaceNumber, null);
            retVal.SetEditable(editableValue, false, validationParam);
            return retVal;
        }
        protected override FieldValueBase<double?> CreateByReal(string realValue)
        {
            var retVal = new DecimalFieldValue();
            retVal.SetReal(realValue, false);
            return retVal;
        }
        protected override FieldValueBase<double?> CreateByServerFilter(string serverFilterValue, bool isOData)
        {
            var retVal = new DecimalFieldValue();
            retVal.SetServerFilter(serverFilterValue, isOData);
            return retVal;
        }
        
        public static string DoubleToRealValue(double? decimalValue)
        {
            // Both helpers round-trip through a throwaway instance with no digit counts.
            return new DecimalFieldValue(decimalValue).GetReal();
        }
        public static double? RealValueToDouble(string realValue)
        {
            var dtf = new DecimalFieldValue();
            dtf.SetReal(realValue, false);
            return dtf.RealObject;
        }

        public override void Validate(ValidationParameterBase validationParameter)
        {
            // Unlike the static overloads, this does nothing when there is no value, and it skips
            // a parameter of another type.
            if (!RealObject.HasValue) return;
            if (validationParameter == null || !(validationParameter is DecimalValidationParameter)) return;
            Validate(RealObject.Value, (DecimalValidationParameter)validationParameter);
        }
    }
    
    public class DecimalValidationParameter : ValidationParameterBase
    {
        /// <summary>
        /// A null MinValue or MaxValue leaves that side unbounded.
        /// </summary>
        public double? MinValue { get; set; }
        public double? MaxValue { get; set; }
        public DecimalValidationParameter() { }
    }


    public class NumberLimitReachedException : FormatException
    {
        /// <summary>
        /// Derives from FormatException, so code that catches badly formatted input also catches
        /// limit breaches; the message is the resource text followed by the bound in parentheses.
        /// </summary>
        public NumberLimitReachedException(double limit) : base(string.Format("{0} ({1})",
                                                                               Strings.INC_DEC_LIMIT_REACHED, limit)) { }
    }
}
