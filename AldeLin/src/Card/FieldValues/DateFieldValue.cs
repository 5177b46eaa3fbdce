/*
 * Holds a date as a DateOrTimeRealObjectInfo, which is either a concrete date or the symbolic
 * "NOW". The RealObject setter drops the time of day from any stored date. The real form is
 * invariant yyyy-MM-dd, and editable/visible text uses the current culture's short date pattern.
 * Server filters use the shared UP_FILTER_FORMAT, or MM-dd-yyyy when that is unset; OData uses the
 * real format instead. "NOW" is kept symbolic in stored and displayed forms and turned into
 * today's date only when a concrete value or filter is produced. The minimum date 0001-01-01 is
 * stored but displayed as empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AldeLin.Database;
using AldeLin.Utils;

namespace AldeLin.Card.FieldValues
{
    public class DateFieldValue : FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>>
    {
        private const string NAV_FORMAT = "yyyy-MM-dd";
        public const string NAV_MIN_VALUE = "0001-01-01";

        private const string FILTER_FORMAT = "MM-dd-yyyy";
        /// <summary>
        /// Static and shared by all instances; a null or empty value falls back to MM-dd-yyyy
        /// through GetServerFilterFormat.
        /// </summary>
        public static string UP_FILTER_FORMAT { get; set; }

        public override SpaceRemovingType SpaceRemovingNeededDuringOperationParsing
        {
            // Only leading and trailing spaces are removed, and all four operator kinds are
            // parsed, so date filters can hold comparisons, ranges and or-lists.
            get { return SpaceRemovingType.Trim; }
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
                // "NOW" or a missing wrapper never counts as the minimum, even when today would
                // be.
                if (RealObject == null || RealObject.Type != DateOrTimeRealObjectType.Value) return false;
                return RealObject.RealObject != null && IsMinValueReal(RealObject.RealObject.Value);
            }
        }

        public override bool IsNull
        {
            // Besides the base check, a value is null when there is no expression and either there
            // is no wrapper or the wrapper is of Value type with no date; a "NOW" wrapper is not
            // null.
            get { return base.IsNull || (ExpressionOriginal == null && (RealObject == null || (RealObject.Type == DateOrTimeRealObjectType.Value && !RealObject.RealObject.HasValue))); }
        }

        public DateTime? CalculatedValue
        {
            get
            {
                if (RealObject == null) return null;
                // "NOW" is re-evaluated on every read as today's date at midnight, so the result
                // changes when the day changes.
                if (RealObject.Type == DateOrTimeRealObjectType.Now) return DateToRealObjectDate(DateTime.Now);
                if (!RealObject.RealObject.HasValue) return null;
                return RealObject.RealObject.Value;
            }
        }

        public string GetCalculatedReal()
        {
            // Resolves "NOW" to today's date before formatting, so the text is yyyy-MM-dd rather
            // than "NOW"; RealObject must be non-null here.
            if (RealObject.Type == DateOrTimeRealObjectType.Now)
                return new DateFieldValue(DateToRealObjectDate(DateTime.Now)).GetReal();
            return GetReal();
        }

        private static bool IsMinValueReal(DateTime realObject)
        {
            return realObject == DateTime.MinValue;
        }

        public DateFieldValue()
        {
        }

        public DateFieldValue(DateTime? date)
        {
            RealObject = new DateOrTimeRealObjectInfo<DateTime?>(date);
        }

        public DateFieldValue(DateOrTimeRealObjectInfo<DateTime?> realObject)
        {
            RealObject = realObject;
        }

        public DateFieldValue(IList<IExpressionPart> expressionOriginal, IList<IExpressionPart> expressionProcessed) : base(expressionOriginal, expressionProcessed)
        {
        }

        protected override FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>> CloneWithExpression(IList<IExpressionPart> expressionOriginalCloned, IList<IExpressionPart> expressionProcessedCloned)
        {
            return new DateFieldValue(expressionOriginalCloned, expressionProcessedCloned);
        }

        protected override FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>> CloneWithRealObject()
        {
            // Clones the wrapper so that the copy holds its own wrapper object.
            return new DateFieldValue(RealObject == null ? RealObject : RealObject.Clone());
        }

        public override DateOrTimeRealObjectInfo<DateTime?> RealObject
        {
            get { return base.RealObject; }
            // Every stored date passes through here. A wrapper holding a date is rebuilt with the
            // time dropped, so 13:45 on a given day is stored as 00:00 that day. Null and wrappers
            // without a date, including "NOW", are stored as given.
            set
            {
                if (value == null || value.RealObject == null)
                {
                    base.RealObject = value;
                }
                else
                {
                    base.RealObject = new DateOrTimeRealObjectInfo<DateTime?>(DateToRealObjectDate(value.RealObject.Value));
                }
            }
        }

        public override DateOrTimeRealObjectInfo<DateTime?> RealToObject(string realValue)
        {
            if (string.IsNullOrEmpty(realValue)) return new DateOrTimeRealObjectInfo<DateTime?>(null);
            // Checked in order: empty gives a Value wrapper with no date, "NOW" in any case gives
            // the symbolic wrapper, the minimum literal gives DateTime.MinValue, and anything else
            // must match yyyy-MM-dd exactly or ParseExact throws FormatException.
            if (DateOrTimeRealObjectHelper.IsValueType(realValue, DateOrTimeRealObjectType.Now)) return new DateOrTimeRealObjectInfo<DateTime?>(DateOrTimeRealObjectType.Now);
            if (realValue == NAV_MIN_VALUE) return new DateOrTimeRealObjectInfo<DateTime?>(DateTime.MinValue);
            return new DateOrTimeRealObjectInfo<DateTime?>(DateTime.ParseExact(realValue, NAV_FORMAT, CultureInfo.InvariantCulture));
        }
        protected override DateOrTimeRealObjectInfo<DateTime?> EditableToObject(string editableValue, bool isFilter, ValidationParameterBase validationParam)
        {
            if (string.IsNullOrEmpty(editableValue)) return new DateOrTimeRealObjectInfo<DateTime?>(null);
            if (DateOrTimeRealObjectHelper.IsValueType(editableValue, DateOrTimeRealObjectType.Now)) return new DateOrTimeRealObjectInfo<DateTime?>(DateOrTimeRealObjectType.Now);
            if (editableValue == NAV_MIN_VALUE) return new DateOrTimeRealObjectInfo<DateTime?>(DateTime.MinValue);
            // Editable text must match the current culture's short date pattern exactly, parsed
            // with that culture's separators.
            return new DateOrTimeRealObjectInfo<DateTime?>(DateTime.ParseExact(editableValue, DateOrTimeRealObjectHelper.ShortDatePattern, CultureInfo.CurrentCulture));
        }
        protected override DateOrTimeRealObjectInfo<DateTime?> ServerFilterToObject(string serverFilterValue)
        {
            if (string.IsNullOrEmpty(serverFilterValue)) return new DateOrTimeRealObjectInfo<DateTime?>(null);
            if (DateOrTimeRealObjectHelper.IsValueType(serverFilterValue, DateOrTimeRealObjectType.Now)) return new DateOrTimeRealObjectInfo<DateTime?>(DateOrTimeRealObjectType.Now);
            // There is no minimum-literal shortcut here; the text must match the active filter
            // format.
            var filterFormat = GetServerFilterFormat();
            return new DateOrTimeRealObjectInfo<DateTime?>(DateTime.ParseExact(serverFilterValue, filterFormat, CultureInfo.InvariantCulture));
        }
        protected override string ObjectToRealValue(DateOrTimeRealObjectInfo<DateTime?> realObject, bool returnNull)
        {
            if (realObject != null)
            {
                // Writes the literal "NOW", which RealToObject and IsValueType read back as the
                // symbolic value.
                if (realObject.Type == DateOrTimeRealObjectType.Now) return "NOW";
                if (realObject.RealObject != null) return realObject.RealObject.Value.ToString(NAV_FORMAT, CultureInfo.InvariantCulture);
            }
            if (returnNull) return null;
            return string.Empty;
        }
        protected override string ObjectToEditable(DateOrTimeRealObjectInfo<DateTime?> realObject)
        {
            if (realObject != null)
            {
                if (realObject.Type == DateOrTimeRealObjectType.Now) return "NOW";
                if (realObject.RealObject != null)
                {
                    // The minimum date shows as empty, while its real form keeps "0001-01-01".
                    if (IsMinValueReal(realObject.RealObject.Value)) return string.Empty;
                    return DateTimeToShortDateString((DateTime)realObject.RealObject);
                }
            }
            return string.Empty;
        }

        protected override string ObjectToVisible(DateOrTimeRealObjectInfo<DateTime?> realObject, bool withoutNewLines)
        {
            if (realObject != null)
            {
                if (realObject.Type == DateOrTimeRealObjectType.Now) return "NOW";
                if (realObject.RealObject != null)
                {
                    if (IsMinValueReal(realObject.RealObject.Value)) return string.Empty;
                    return DateTimeToShortDateString((DateTime)realObject.RealObject);
                }
            }
            return string.Empty;
        }

        protected override string ObjectToServerFilter(DateOrTimeRealObjectInfo<DateTime?> realObject, bool isReport, bool isFilter, bool isOData)
        {
            // Report values that are not filters use the real format. "NOW" is resolved to today
            // first, and a missing date gives "" because returnNull is false.
            if (isReport && !isFilter)
            {
                if (realObject != null && realObject.Type == DateOrTimeRealObjectType.Now) return ObjectToRealValue(new DateOrTimeRealObjectInfo<DateTime?>(DateToRealObjectDate(DateTime.Now)), false);
                return ObjectToRealValue(realObject, false);
            }
            // && binds tighter than ||, so this returns "" for no wrapper, or for a Value wrapper
            // without a date.
            if (realObject == null ||
                realObject.Type == DateOrTimeRealObjectType.Value && realObject.RealObject == null) return string.Empty;
            DateTime realObjInner;
            if (realObject.Type == DateOrTimeRealObjectType.Now) realObjInner = DateToRealObjectDate(DateTime.Now);
            else realObjInner = realObject.RealObject.Value;

            string format;
            // OData filters use yyyy-MM-dd; other filters use the configurable filter format,
            // always with the invariant culture.
            if (isOData) format = NAV_FORMAT;
            else format = GetServerFilterFormat();
            return realObjInner.ToString(format, CultureInfo.InvariantCulture);
        }
        public override void SetToMinValue()
        {
            // Goes through SetReal, so the value ends up as a Value wrapper holding
            // DateTime.MinValue.
            SetReal(NAV_MIN_VALUE, false);
        }
        protected override FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>> CreateByEditable(string editableValue, ValidationParameterBase validationParam)
        {
            var result = new DateFieldValue();
            result.SetEditable(editableValue, false, validationParam);
            return result;
        }
        protected override FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>> CreateByReal(string realValue)
        {
            var result = new DateFieldValue();
            result.SetReal(realValue, false);
            return result;
        }
        protected override FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>> CreateByServerFilter(string serverFilterValue, bool isOData)
        {
            var result = new DateFieldValue();
            result.SetServerFilter(serverFilterValue, isOData);
            return result;
        }

        /// <summary>
        /// Takes the pattern from the current culture but formats with the invariant culture.
        /// </summary>
        public static string DateTimeToShortDateString(DateTime d)
        {
            return d.ToString(DateOrTimeRealObjectHelper.ShortDatePattern, CultureInfo.InvariantCulture);
        }

        static string GetServerFilterFormat()
        {
            if (!string.IsNullOrEmpty(UP_FILTER_FORMAT)) return UP_FILTER_FORMAT;
            return FILTER_FORMAT;
        }

        /// <summary>
        /// Keeps only year, month and day; the time becomes midnight.
        /// </summary>
        private DateTime DateToRealObjectDate(DateTime date)
        {
            var realObjectDate = new DateTime(date.Year, date.Month, date.Day);
            DateTime.SpecifyKind(realObjectDate, DateTimeKind.Utc);
            return realObjectDate;
        }
    }
}
