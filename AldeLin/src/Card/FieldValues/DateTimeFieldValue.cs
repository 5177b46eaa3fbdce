/*
 * Holds a date-time field value as a DateOrTimeRealObjectInfo and converts it between four text
 * forms. The info is either a DateTime (turned into UTC when it arrives with Local kind), a null
 * date, or the NOW marker. The four forms are the stored real text in NAV_FORMAT, editable and
 * visible text in local time, and server filter text. Each text-to-object method checks empty text
 * first, then NOW, then the minimum-value spellings, and only then parses. Server filter text is
 * written and read in the zone named by the static TIME_ZONE, using UP_FILTER_FORMAT when it is
 * set. The static helpers round-trip values through a throwaway instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AldeLin.Database;
using AldeLin.Utils;

namespace AldeLin.Card.FieldValues
{
    public class DateTimeFieldValue : FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>>
    {
        /// <summary>
        /// Three spellings of the minimum date that RealToObject maps to DateTime.MinValue;
        /// EditableToObject accepts only the first two, and NAV_MIN_VALUE is exactly what
        /// ObjectToRealValue writes for DateTime.MinValue, so the stored form reads back as the
        /// minimum.
        /// </summary>
        public const string NAV_MIN_VALUE_SHORT = "0001-01-01T00:00:00";
        public const string NAV_MIN_VALUE = "0001-01-01T00:00:00.000Z";
        public const string NAV_MIN_VALUE_ODATA = "0001-01-01T00:00:00Z";

        /// <summary>
        /// The quoted 'Z' is a literal, not a zone specifier, so ParseExact with this format yields
        /// an Unspecified kind and formatting writes Z whatever the value's kind.
        /// </summary>
        private const string NAV_FORMAT = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'";
        /// <summary>
        /// FILTER_MIN_VALUE has no seconds and is matched as exact text before any parse, so it
        /// never has to fit this format.
        /// </summary>
        private const string FILTER_FORMAT = "MM-dd-yyyy HH:mm:ss.fff";
        private const string FILTER_MIN_VALUE = "01-01-0001 00:00";

        /// <summary>
        /// Static and settable, so both settings apply to every instance in the process; a
        /// non-empty UP_FILTER_FORMAT replaces FILTER_FORMAT, and TIME_ZONE is handed to
        /// MNPlatform.Inst.ConvertDateTime for server filter text.
        /// </summary>
        public static string UP_FILTER_FORMAT { get; set; }
        public static string TIME_ZONE { get; set; }
        public override DateOrTimeRealObjectInfo<DateTime?> RealObject
        {
            get
            {
                return base.RealObject;
            }

            set
            {
                // Only a Local kind is converted; Utc and Unspecified values are stored unchanged,
                // and a converted value goes into a new info object rather than into the caller's
                // one.
                if (value != null && value.RealObject != null && value.RealObject.Value.Kind == DateTimeKind.Local)
                {
                    base.RealObject = new DateOrTimeRealObjectInfo<DateTime?>(value.RealObject.Value.ToUniversalTime());
                }
                else
                {
                    base.RealObject = value;
                }
            }
        }

        /// <summary>
        /// Only a Date entry holding exactly DateTime.MinValue counts; a NOW entry or a null date
        /// is not a minimum value.
        /// </summary>
        public override bool IsMinValue => RealObject != null && RealObject.Type == DateOrTimeRealObjectType.Date &&
                                           RealObject.RealObject != null &&
                                           IsMinValueReal(RealObject.RealObject.Value);
        private static bool IsMinValueReal(DateTime realObject) { return realObject == DateTime.MinValue; }

        public override bool IsNull
        {
            get
            {
                if (base.IsNull)
                    return true;
                // Beyond the base check, the value is null when no original expression was parsed
                // and there is either no info at all or a Date entry with no DateTime; a NOW entry
                // is never null here.
                return ExpressionOriginal == null &&
                       (RealObject == null || (RealObject.Type == DateOrTimeRealObjectType.Date &&
                                               RealObject.RealObject == null));
            }
        }

        public DateTime? CalculatedValue
        {
            get
            {
                if (RealObject == null)
                    return null;
                // NOW is resolved at each read, so two reads give different times; a null date
                // yields null.
                return RealObject.Type == DateOrTimeRealObjectType.Now ? DateTime.UtcNow : (DateTime?)RealObject.RealObject;
            }
        }

        /// <summary>
        /// For NOW a temporary instance is built from the current UTC time so the real text is a
        /// concrete timestamp instead of the keyword; RealObject must be non-null here because its
        /// Type is read directly.
        /// </summary>
        public string GetCalculatedReal() { return RealObject.Type == DateOrTimeRealObjectType.Now ? new DateTimeFieldValue(DateTime.UtcNow).GetReal() : GetReal(); }

        /// <summary>
        /// Trimming, rather than removing every space, keeps the space that separates the date and
        /// time parts in both the editable and filter formats.
        /// </summary>
        public override SpaceRemovingType SpaceRemovingNeededDuringOperationParsing { get { return SpaceRemovingType.Trim; } }
        protected override bool ComparisonOperatorParsingNeeded { get { return true; } }
        protected override bool EqualsComparisonOperatorParsingNeeded { get { return true; } }
        protected override bool BeetwenOperatorParsingNeeded { get { return true; } }
        protected override bool OrOperatorParsingNeeded { get { return true; } }

        public DateTimeFieldValue() { }
        public DateTimeFieldValue(DateTime? date) { RealObject = new DateOrTimeRealObjectInfo<DateTime?>(date); }
        public DateTimeFieldValue(DateOrTimeRealObjectInfo<DateTime?> realObject) { RealObject = realObject; }
        public DateTimeFieldValue(IList<IExpressionPart> expressionOriginal, IList<IExpressionPart> expressionProcessed) : base(expressionOriginal, expressionProcessed) { }

        protected override FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>> CloneWithExpression(IList<IExpressionPart> expressionOriginalCloned, IList<IExpressionPart> expressionProcessedCloned)
        {
            return new DateTimeFieldValue(expressionOriginalCloned, expressionProcessedCloned);
        }

        protected override FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>> CloneWithRealObject()
        {
            return new DateTimeFieldValue(RealObject == null ? RealObject : RealObject.Clone());
        }
       
        public override DateOrTimeRealObjectInfo<DateTime?> RealToObject(string realValue)
        {
            if (string.IsNullOrEmpty(realValue))
                return new DateOrTimeRealObjectInfo<DateTime?>(null);
            if (DateOrTimeRealObjectHelper.IsValueType(realValue, DateOrTimeRealObjectType.Now))
                return new DateOrTimeRealObjectInfo<DateTime?>(DateOrTimeRealObjectType.Now);
            if (realValue == NAV_MIN_VALUE_SHORT || realValue == NAV_MIN_VALUE || realValue == NAV_MIN_VALUE_ODATA)
                return new DateOrTimeRealObjectInfo<DateTime?>(DateTime.MinValue);

            // ExtendRealValue pads shortened forms, such as ones missing seconds, milliseconds or
            // the trailing Z, to the full shape ParseExact demands; text that still does not match
            // makes ParseExact throw FormatException.
            realValue = ExtendRealValue(realValue);
            var dt = DateTime.ParseExact(realValue, NAV_FORMAT, CultureInfo.InvariantCulture);
            // Because NAV_FORMAT's Z is literal, the kind comes back Unspecified and is marked Utc
            // without shifting the clock value.
            if (dt.Kind == DateTimeKind.Unspecified)
                dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);

            return new DateOrTimeRealObjectInfo<DateTime?>(dt);
        }
        
        protected override DateOrTimeRealObjectInfo<DateTime?> EditableToObject(string editableValue, bool isFilter, ValidationParameterBase validationParameter)
        {
            if (string.IsNullOrEmpty(editableValue))
                return new DateOrTimeRealObjectInfo<DateTime?>(null);
            if (DateOrTimeRealObjectHelper.IsValueType(editableValue, DateOrTimeRealObjectType.Now))
                return new DateOrTimeRealObjectInfo<DateTime?>(DateOrTimeRealObjectType.Now);
            if (editableValue == NAV_MIN_VALUE_SHORT || editableValue == NAV_MIN_VALUE)
                return new DateOrTimeRealObjectInfo<DateTime?>(DateTime.MinValue);
            // The text is read in the current culture as the helper's short date pattern plus
            // HH:mm, with no seconds; the parsed value has Unspecified kind, which ToUniversalTime
            // treats as local time, so the stored value is UTC.
            return new DateOrTimeRealObjectInfo<DateTime?>(DateTime.ParseExact(editableValue, DateOrTimeRealObjectHelper.ShortDatePattern + " HH:mm", CultureInfo.CurrentCulture).ToUniversalTime());
        }

        protected override DateOrTimeRealObjectInfo<DateTime?> ServerFilterToObject(string serverFilterValue)
        {
            if (string.IsNullOrEmpty(serverFilterValue))
                return new DateOrTimeRealObjectInfo<DateTime?>(null);
            if (DateOrTimeRealObjectHelper.IsValueType(serverFilterValue, DateOrTimeRealObjectType.Now))
                return new DateOrTimeRealObjectInfo<DateTime?>(DateOrTimeRealObjectType.Now);
            if (serverFilterValue == FILTER_MIN_VALUE)
                return new DateOrTimeRealObjectInfo<DateTime?>(DateTime.MinValue);

            // ObjectToServerFilter writes with the same format getter, so filter text reads back
            // only while UP_FILTER_FORMAT is unchanged.
            string format = GetServerFilterFormat();
            var dt = DateTime.ParseExact(serverFilterValue, format, CultureInfo.InvariantCulture);
            // Filter text carries no zone: ObjectToServerFilter wrote it in TIME_ZONE, so the
            // zone's offset is taken off again to give UTC.
            if (dt.Kind == DateTimeKind.Unspecified)
            {
                dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                // Example: if ConvertDateTime moves a 10:00 value to 12:00, the 2-hour difference
                // is subtracted, giving 08:00 UTC.
                dt -= MNPlatform.Inst.ConvertDateTime(dt, TIME_ZONE) - dt;
            }

            return new DateOrTimeRealObjectInfo<DateTime?>(dt);
        }

        protected override string ObjectToRealValue(DateOrTimeRealObjectInfo<DateTime?> realObject, bool returnNull)
        {
            if (realObject != null)
            {
                if (realObject.Type == DateOrTimeRealObjectType.Now)
                    return "NOW";
                if (realObject.RealObject != null)
                    return realObject.RealObject.Value.ToString(NAV_FORMAT, CultureInfo.InvariantCulture);
            }
            // returnNull chooses between null and an empty string for a missing info or null date;
            // DateTime.MinValue gets no special case here and is written as NAV_MIN_VALUE.
            if (returnNull)
                return null;
            return string.Empty;
        }

        protected override string ObjectToEditable(DateOrTimeRealObjectInfo<DateTime?> realObject)
        {
            if (realObject != null)
            {
                if (realObject.Type == DateOrTimeRealObjectType.Now)
                    return "NOW";
                if (realObject.RealObject != null)
                {
                    // DateTime.MinValue is shown as an empty string; other values are shifted from
                    // UTC to the local zone before formatting.
                    if (IsMinValueReal(realObject.RealObject.Value)) return string.Empty;
                    var d = realObject.RealObject.Value.ToLocalTime();
                    // Short date pattern, a space and HH:mm is the shape EditableToObject parses
                    // back; seconds and milliseconds are dropped.
                    return DateTimeToShortDateString(d) + " " + d.ToString("HH:mm", CultureInfo.InvariantCulture);
                }
            }
            return string.Empty;
        }

        protected override string ObjectToVisible(DateOrTimeRealObjectInfo<DateTime?> realObject, bool withoutNewLines)
        {
            if (realObject != null)
            {
                if (realObject.Type == DateOrTimeRealObjectType.Now)
                    return "NOW";
                if (realObject.RealObject != null)
                {
                    if (IsMinValueReal(realObject.RealObject.Value))
                        return string.Empty;
                    var d = realObject.RealObject.Value.ToLocalTime();
                    // Produces the same text as ObjectToEditable: short date, a space, then hours
                    // and minutes.
                    return DateTimeToShortDateString(d) + " " + DateTimeToShortTimeString(d);
                }
            }
            return string.Empty;
        }

        protected override string ObjectToServerFilter(DateOrTimeRealObjectInfo<DateTime?> realObject, bool isReport, bool isFilter, bool isOData)
        {
            // Report values outside a filter, and OData, use the stored NAV_FORMAT text instead of
            // the filter format and zone; NOW is turned into the current UTC time first, so the
            // output is a timestamp or empty.
            if ((isReport && !isFilter) || isOData)
            {
                if (realObject != null && realObject.Type == DateOrTimeRealObjectType.Now)
                    return ObjectToRealValue(new DateOrTimeRealObjectInfo<DateTime?>(DateTime.UtcNow), false);
                return ObjectToRealValue(realObject, false);
            }

            if (realObject == null)
                return string.Empty;
            if (realObject.Type == DateOrTimeRealObjectType.Date)
            {
                if (realObject.RealObject == null)
                    return string.Empty;
                // A minimum date becomes empty in a report filter and FILTER_MIN_VALUE in any
                // other filter, which ServerFilterToObject maps back to DateTime.MinValue.
                if (IsMinValueReal(realObject.RealObject.Value))
                {
                    if (isReport && isFilter)
                        return string.Empty;
                    return FILTER_MIN_VALUE;
                }
            }

            // NOW takes the current UTC time without the TIME_ZONE conversion, while a stored date
            // is converted into TIME_ZONE, the step ServerFilterToObject undoes by removing the
            // offset.
            DateTime dateVal = realObject.Type == DateOrTimeRealObjectType.Now ? DateTime.UtcNow :
                    MNPlatform.Inst.ConvertDateTime(realObject.RealObject.Value, TIME_ZONE);

            string format = GetServerFilterFormat();
            return dateVal.ToString(format, CultureInfo.InvariantCulture);
        }

        protected override FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>> CreateByEditable(string editableValue, ValidationParameterBase validationParameter)
        {
            // Each Create method builds an empty instance and fills it through the base setter for
            // that text form.
            var retVal = new DateTimeFieldValue();
            retVal.SetEditable(editableValue, false, validationParameter);
            return retVal;
        }

        protected override FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>> CreateByReal(string realValue)
        {
            var retVal = new DateTimeFieldValue();
            retVal.SetReal(realValue, false);
            return retVal;
        }
        protected override FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>> CreateByServerFilter(string serverFilterValue, bool isOData)
        {
            var retVal = new DateTimeFieldValue();
            retVal.SetServerFilter(serverFilterValue, isOData);
            return retVal;
        }
        
        /// <summary>
        /// Uses the short minimum spelling, which RealToObject maps to DateTime.MinValue.
        /// </summary>
        public override void SetToMinValue() { SetReal(NAV_MIN_VALUE_SHORT, false); }

        private static string DateTimeToShortDateString(DateTime d)
        {
            // Invariant culture keeps the separators and month names of the helper's pattern fixed
            // whatever the current culture is.
            return d.ToString(DateOrTimeRealObjectHelper.ShortDatePattern, CultureInfo.InvariantCulture);
        }

        private static string DateTimeToShortTimeString(DateTime d)
        {
            return d.ToString("HH:mm", CultureInfo.InvariantCulture);
        }
        //- Parsing helper

        public static string ExtendRealValue(string value)
        {
            // Null or empty text is returned as is. Otherwise a 10-character date part is assumed,
            // and the character at index 10 is replaced by T when it is not one already. Example:
            // text of the form yyyy-MM-dd hh:mm with a space gains T, then :00, then Z, and
            // finally .000 before the Z.
            if (value == null || value.Length == 0) return value;
            string retVal = value;

            if (retVal.IndexOf("T") != 10)
            {
                retVal = retVal.Remove(10, 1);
                retVal = retVal.Insert(10, "T");
            }

            // A missing Z marks a short form: exactly one colon (two split parts) means hh:mm, so
            // seconds are added, and Z is appended in either case.
            if (retVal[retVal.Length - 1] != 'Z')
            {
                // Extending it with 00
                if (StringHelper.Split(retVal, ":", false).Count() == 2)
                    retVal = retVal = retVal + ":00";

                retVal = retVal = retVal + "Z";
            }

            if (retVal.IndexOf(".") == -1)
            {
                retVal = retVal.Replace("Z", ".000Z");
            }
            else
            {
                // The distance from the dot to Z is one more than the number of fraction digits:
                // .5Z gives 2 and becomes .500Z, and .50Z gives 3 and becomes .500Z; 4 is already
                // complete, and other distances are left unchanged.
                int dotLocation = retVal.IndexOf("Z") - retVal.IndexOf(".");
                if (dotLocation != 4)
                {
                    // Extending the MS part with 0 or 00
                    if (dotLocation == 2) retVal = retVal.Replace("Z", "00Z");
                    else if (dotLocation == 3) retVal = retVal.Replace("Z", "0Z");
                }
            }

            return retVal;
        }

        public static DateTime? RealValueToDate(string realValue)
        {
            var dtf = new DateTimeFieldValue();
            dtf.SetReal(realValue, false);
            // NOW comes back as the current UTC time, since CalculatedValue resolves it on read.
            return dtf.CalculatedValue;
        }
        public static string RealValueToServerFilter(string realValue, bool isOData)
        {
            var dtf = new DateTimeFieldValue();
            dtf.SetReal(realValue, false);
            // The first two arguments are false, the same non-report, non-filter flags
            // DateToServerFilter passes.
            return dtf.GetServerFilter(false, false, isOData);
        }

        public static string DateToRealValue(DateTime? date)
        {
            return new DateTimeFieldValue(date).GetReal();
        }
        public static string DateToServerFilter(DateTime? date, bool isOData)
        {
            return new DateTimeFieldValue(date).GetServerFilter(false, false, isOData);
        }

        private static string GetServerFilterFormat()
        {
            return !string.IsNullOrEmpty(UP_FILTER_FORMAT) ? UP_FILTER_FORMAT : FILTER_FORMAT;
        }
    }
}
