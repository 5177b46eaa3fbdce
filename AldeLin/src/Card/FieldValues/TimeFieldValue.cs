/*
 * Holds a time of day for a card field as a DateOrTimeRealObjectInfo that carries either a tick
 * count (100-nanosecond units from midnight, null meaning no value) or a Now marker that is
 * resolved to the current time when needed. Incoming text of every kind is padded by
 * ExtendTimeString to hours, minutes, seconds and seven fraction digits, then read with
 * TimeSpan.Parse. Outgoing text turns the ticks into a DateTime and formats its time of day with
 * one of the format constants: real text keeps seven fraction digits, editable and visible text
 * show hours and minutes, and filter text adds seconds. Now is written as "NOW" in real, editable
 * and visible text, but server filters receive the actual current time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AldeLin.Database;
using AldeLin.Resources.Strings;

namespace AldeLin.Card.FieldValues
{
    public class TimeFieldValue : FieldValueBase<DateOrTimeRealObjectInfo<long?>>
    {
        /// <summary>
        /// Midnight in the real format; input equal to it is short-circuited to 0 ticks, and output
        /// for 0 ticks returns it directly.
        /// </summary>
        private const string NAV_MIN_VALUE = "00:00:00.0000000";
        public const string NAV_FORMAT = "HH:mm:ss.fffffff";
        public const string EDITABLE_FORMAT = "HH:mm";
        public const string FILTER_FORMAT = "HH:mm:ss";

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
            get 
            { 
                // True only for a stored tick count of exactly 0 (midnight); null, missing ticks
                // and Now are not minimal.
                return this.RealObject != null 
                    && this.RealObject.Type == DateOrTimeRealObjectType.Value
                    && this.RealObject.RealObject.HasValue
                    && this.RealObject.RealObject.Value == 0;
            }
        }

        public override bool IsNull
        {
            get
            {
                // Now is never null here. A value with no tick count counts as null only when
                // there is no original expression; with an expression present, only the base check
                // decides.
                return base.IsNull
                    || (this.ExpressionOriginal == null
                    && (this.RealObject == null
                    || (this.RealObject.Type == DateOrTimeRealObjectType.Value && !(this.RealObject.RealObject.HasValue))));
            }
        }

        public DateTime? CalculatedDateTimeValue
        {
            get
            {
                if (this.RealObject == null)
                {
                    return null;
                }
                // Now is resolved through a temporary instance filled by SetTimeValue, which keeps
                // only the time of day, so the result carries the current time on DateTime's
                // minimum date rather than today's date.
                if (this.RealObject.Type == DateOrTimeRealObjectType.Now)
                {
                    TimeFieldValue calcValue = new TimeFieldValue();
                    calcValue.SetTimeValue((DateTime?)DateTime.Now);
                    return calcValue.CalculatedDateTimeValue;
                }
                // The ticks go straight into a DateTime; for example, 495000000000 ticks gives
                // 13:45:00.
                return (this.RealObject.RealObject.HasValue) ? (DateTime?)new DateTime(this.RealObject.RealObject.Value) : null;
            }
        }

        public long? CalculatedValue
        {
            get
            {
                if (this.RealObject == null)
                {
                    return null;
                }
                // Now is resolved the same way as in CalculatedDateTimeValue, giving the tick
                // count of the current time of day.
                if (this.RealObject.Type == DateOrTimeRealObjectType.Now)
                {
                    TimeFieldValue calcValue = new TimeFieldValue();
                    calcValue.SetTimeValue((DateTime?)DateTime.Now);
                    return calcValue.RealObject.RealObject;
                }
                else
                {
                    // A missing tick count with type None gives null here, like
                    // CalculatedDateTimeValue, which returns null.
                    return this.RealObject.RealObject;
                }
            }
        }

        public string GetCalculatedReal()
        {
            // Expects RealObject to be non-null, because Type is read without a check.
            if (this.RealObject.Type == DateOrTimeRealObjectType.Now)
            {
                TimeFieldValue calcValue = new TimeFieldValue();
                calcValue.SetTimeValue((DateTime?)DateTime.Now);
                return calcValue.GetReal();
            }
            else
            {
                return this.GetReal();
            }
        }

        public TimeFieldValue()
        { }

        public TimeFieldValue(long? value)
        {
            this.RealObject = new DateOrTimeRealObjectInfo<long?>(value);
        }

        public TimeFieldValue(DateOrTimeRealObjectInfo<long?> realObject)
        {
            this.RealObject = realObject;
        }

        public TimeFieldValue(IList<IExpressionPart> expressionOriginal, IList<IExpressionPart> expressionProcessed)
            : base(expressionOriginal, expressionProcessed)
        { }

        protected override FieldValueBase<DateOrTimeRealObjectInfo<long?>> CloneWithExpression(IList<IExpressionPart> expressionOriginalCloned, IList<IExpressionPart> expressionProcessedCloned)
        {
            return new TimeFieldValue(expressionOriginalCloned, expressionProcessedCloned);
        }

        protected override FieldValueBase<DateOrTimeRealObjectInfo<long?>> CloneWithRealObject()
        {
            return new TimeFieldValue(this.RealObject == null ? this.RealObject : this.RealObject.Clone());
        }

        public override DateOrTimeRealObjectInfo<long?> RealToObject(string realValue)
        {
            if (string.IsNullOrEmpty(realValue))
            {
                // Empty text yields an info with null ticks rather than a null info; IsNull still
                // treats it as null.
                return new DateOrTimeRealObjectInfo<long?>(null);
            }

            // Checked before parsing so that text DateOrTimeRealObjectHelper recognises as Now
            // never reaches TimeSpan.Parse.
            if (DateOrTimeRealObjectHelper.IsValueType(realValue, DateOrTimeRealObjectType.Now))
            {
                return new DateOrTimeRealObjectInfo<long?>(DateOrTimeRealObjectType.Now);
            }
            if (realValue == NAV_MIN_VALUE)
            {
                return new DateOrTimeRealObjectInfo<long?>((long?)0);
            }

            realValue = ExtendTimeString(realValue);

            // Example: "13:45" is extended to "13:45:00.0000000" and parses to 495000000000 ticks.
            // Malformed text lets TimeSpan.Parse's FormatException or OverflowException escape.
            return new DateOrTimeRealObjectInfo<long?>(TimeSpan.Parse(realValue).Ticks);
        }

        protected override DateOrTimeRealObjectInfo<long?> EditableToObject(string editableValue, bool isFilter, ValidationParameterBase validationParam)
        {
            if (string.IsNullOrEmpty(editableValue))
            {
                return new DateOrTimeRealObjectInfo<long?>(null);
            }

            if (DateOrTimeRealObjectHelper.IsValueType(editableValue, DateOrTimeRealObjectType.Now))
            {
                return new DateOrTimeRealObjectInfo<long?>(DateOrTimeRealObjectType.Now);
            }
            if (editableValue == NAV_MIN_VALUE)
            {
                return new DateOrTimeRealObjectInfo<long?>((long?)0);
            }

            editableValue = ExtendTimeString(editableValue);
            try
            {
                TimeSpan timeSpan = TimeSpan.Parse(editableValue);
                return new DateOrTimeRealObjectInfo<long?>(timeSpan.Ticks);
            }
            catch (OverflowException ex)
            {
                // Out-of-range components make TimeSpan.Parse throw OverflowException, which is
                // rewrapped as FormatException so bad editable input fails with one exception
                // type; a FormatException from Parse passes through unchanged.
                throw new FormatException("OverflowException", ex);
            }
        }

        protected override DateOrTimeRealObjectInfo<long?> ServerFilterToObject(string serverFilterValue)
        {
            if (string.IsNullOrEmpty(serverFilterValue))
            {
                return new DateOrTimeRealObjectInfo<long?>(null);
            }

            if (DateOrTimeRealObjectHelper.IsValueType(serverFilterValue, DateOrTimeRealObjectType.Now))
            {
                return new DateOrTimeRealObjectInfo<long?>(DateOrTimeRealObjectType.Now);
            }

            // There is no NAV_MIN_VALUE shortcut here, but that string is already complete and
            // parses to 0 ticks anyway.
            serverFilterValue = ExtendTimeString(serverFilterValue);
            return new DateOrTimeRealObjectInfo<long?>(TimeSpan.Parse(serverFilterValue).Ticks);
        }

        protected override string ObjectToRealValue(DateOrTimeRealObjectInfo<long?> realObject, bool returnNull)
        {
            if (realObject == null || (realObject.Type == DateOrTimeRealObjectType.Value && !realObject.RealObject.HasValue))
            {
                return returnNull ? null : string.Empty;
            }
            if (realObject.Type == DateOrTimeRealObjectType.Now)
            {
                return "NOW";
            }
            if (realObject.RealObject.Value == 0)
            {
                return NAV_MIN_VALUE;
            }
            // Example: 495000000000 ticks gives "13:45:00.0000000". Only the DateTime's time of
            // day is formatted, so ticks of a full day or more wrap around.
            return new DateTime(realObject.RealObject.Value).ToString(NAV_FORMAT, CultureInfo.InvariantCulture);
        }

        protected override string ObjectToEditable(DateOrTimeRealObjectInfo<long?> realObject)
        {
            if (realObject == null || (realObject.Type == DateOrTimeRealObjectType.Value && !realObject.RealObject.HasValue))
            {
                return string.Empty;
            }
            if (realObject.Type == DateOrTimeRealObjectType.Now)
            {
                return "NOW";
            }
            // Seconds and fractions are dropped, so 13:45:30 edits as "13:45", and reading that
            // text back gives 13:45:00.
            return new DateTime(realObject.RealObject.Value).ToString(EDITABLE_FORMAT, CultureInfo.InvariantCulture);
        }

        protected override string ObjectToVisible(DateOrTimeRealObjectInfo<long?> realObject, bool withoutNewLines)
        {
            if (realObject == null || (realObject.Type == DateOrTimeRealObjectType.Value && !realObject.RealObject.HasValue))
            {
                return string.Empty;
            }
            if (realObject.Type == DateOrTimeRealObjectType.Now)
            {
                return "NOW";
            }
            return DateTimeToShortTimeString(realObject.RealObject.Value);
        }

        protected override string ObjectToServerFilter(DateOrTimeRealObjectInfo<long?> realObject, bool isReport, bool isFilter, bool isOData)
        {
            long ticks;
            if (realObject == null || (realObject.Type == DateOrTimeRealObjectType.Value && !realObject.RealObject.HasValue))
            {
                // For OData a missing time is sent as midnight, "00:00:00"; otherwise it is sent
                // as empty text.
                if (isOData)
                {
                    ticks = 0;
                }
                else
                {
                    return string.Empty;
                }
            }
            else if (realObject.Type == DateOrTimeRealObjectType.Now)
            {
                // Now is sent as the actual current time of day rather than a keyword, and
                // FILTER_FORMAT truncates it to whole seconds.
                TimeFieldValue calcValue = new TimeFieldValue();
                calcValue.SetTimeValue((DateTime?)DateTime.Now);
                ticks = calcValue.RealObject.RealObject.Value;
            }
            else
            {
                ticks = realObject.RealObject.Value;
            }
            return new DateTime(ticks).ToString(FILTER_FORMAT, CultureInfo.InvariantCulture);
        }

        public void SetTimeValue(DateTime? date)
        {
            // Null sets midnight (0 ticks) through SetToMinValue, not an empty value.
            if (date == null)
            {
                this.SetToMinValue();
            }
            else
            {
                // Only the time of day survives the NAV_FORMAT round trip, at full seven-digit
                // precision; the date part is dropped.
                this.SetReal(date.Value.ToString(NAV_FORMAT, CultureInfo.InvariantCulture));
            }
        }

        public override void SetToMinValue()
        {
            // Goes through SetReal so the value is stored by the same path as any real text and
            // ends as 0 ticks.
            this.SetReal(NAV_MIN_VALUE);
        }

        protected override FieldValueBase<DateOrTimeRealObjectInfo<long?>> CreateByEditable(string editableValue, ValidationParameterBase validationParam)
        {
            var fieldValue = new TimeFieldValue();
            fieldValue.SetEditable(editableValue, false, validationParam);
            return fieldValue;
        }

        protected override FieldValueBase<DateOrTimeRealObjectInfo<long?>> CreateByReal(string realValue)
        {
            var fieldValue = new TimeFieldValue();
            fieldValue.SetReal(realValue);
            return fieldValue;
        }

        protected override FieldValueBase<DateOrTimeRealObjectInfo<long?>> CreateByServerFilter(string serverFilterValue, bool isOData)
        {
            var fieldValue = new TimeFieldValue();
            fieldValue.SetServerFilter(serverFilterValue, isOData);
            return fieldValue;
        }

        /// <summary>
        /// Pads the input so that TimeSpan.Parse always sees hours, minutes, seconds and seven
        /// fraction digits.
        /// </summary>
        private static string ExtendTimeString(string realValue)
        {
            //Extend from hh:mm to hh:mm:00
            if (realValue.IndexOf(":") == realValue.LastIndexOf(":"))
            {
                // A single colon means hours and minutes only; text with no colon also takes this
                // branch, since both lookups return -1.
                realValue += ":00";
            }
            //Extend from hh:mm:ss to hh:mm:ss.0000000
            if (!realValue.Contains("."))
            {
                realValue += ".0000000";
            }
            // Pads the fraction to seven digits: "10:15:30.5" has its dot at position 8 and grows
            // until its length is 16, giving "10:15:30.5000000".
            while (realValue.IndexOf(".") > realValue.Length - 8)
            {
                realValue += "0";
            }
            return realValue;
        }

        private static string DateTimeToShortTimeString(long ticks)
        {
            // Visible text uses the same hours-and-minutes format as editable text, so 13:45:30
            // shows as "13:45".
            return new DateTime(ticks).ToString(EDITABLE_FORMAT, CultureInfo.InvariantCulture);
        }

    }
}
