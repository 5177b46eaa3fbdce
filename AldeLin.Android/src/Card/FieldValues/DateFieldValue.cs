/*
 * Holds a date-only field value and converts it between four string forms: the stored real form
 * (yyyy-MM-dd), the editable and visible forms (the helper's short date pattern), and the server
 * filter form (MM-dd-yyyy unless UP_FILTER_FORMAT overrides it). The wrapped info holds either a
 * concrete nullable date or the NOW marker. NOW stays symbolic in real, editable and visible text
 * and is turned into today's date only for a calculated value or a server filter. Every date
 * assigned through RealObject is cut to its day part. The 0001-01-01 real value maps to
 * DateTime.MinValue, which shows as empty text. The base class drives parsing through the
 * overridden conversion hooks and the operator flags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AldeLin.Database;

namespace AldeLin.Card.FieldValues {
    public class DateFieldValue : FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>> {
        /// <summary>
        /// Real values are written with this pattern through ToString and read with ParseExact
        /// under a null provider, which means the current culture.
        /// </summary>
        private const string NAV_FORMAT = "yyyy-MM-dd";

        /// <summary>
        /// Real value that stands for DateTime.MinValue; SetToMinValue stores it, and RealToObject
        /// and EditableToObject map it straight to MinValue before any pattern parsing.
        /// </summary>
        public const string NAV_MIN_VALUE = "0001-01-01";
        private const string FILTER_FORMAT = "MM-dd-yyyy";

        /// <summary>
        /// Shared by all instances; when non-empty, GetServerFilterFormat returns it instead of
        /// FILTER_FORMAT for both reading and writing server filters, so changing it affects every
        /// date field at once.
        /// </summary>
        public static string UP_FILTER_FORMAT { get; set; } 

        /// <summary>
        /// Operation text for dates is trimmed before operators are parsed.
        /// </summary>
        public override SpaceRemovingType SpaceRemovingNeededDuringOperationParsing {
            get {
                return SpaceRemovingType.Trim;
            }
        }

        /// <summary>
        /// Together with the next three flags, this switches on comparison, equality, between and
        /// OR operator parsing in the base class for date expressions.
        /// </summary>
        protected override bool ComparisonOperatorParsingNeeded {
            get { return true;}
        }

        protected override bool EqualsComparisonOperatorParsingNeeded {
            get { return true;}
        }

        protected override bool BeetwenOperatorParsingNeeded {
            get { return true;}
        }

        protected override bool OrOperatorParsingNeeded {
            get { return true;}
        }

        /// <summary>
        /// True only for a concrete date equal to DateTime.MinValue; a NOW value or an empty date
        /// never counts as the minimum.
        /// </summary>
        public override bool IsMinValue {
            get {
                return RealObject != null && RealObject.Type == DateOrTimeRealObjectType.Real && RealObject.RealObject != null && IsMinValueReal(RealObject.RealObject.Value);
            }
        }

        /// <summary>
        /// Null when the base says so, or when there is no original expression and either no info
        /// is set or a concrete date is empty; a NOW value, or any value with an original
        /// expression, is not null.
        /// </summary>
        public override bool IsNull {
            get {
                if (base.IsNull) {
                    return true;
                }
                if (ExpressionOriginal == null) {
                    if (RealObject != null) {
                        if (RealObject.Type == DateOrTimeRealObjectType.Real) {
                            return RealObject.RealObject == null;
                        }
                    } else {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Resolves NOW to today's date at midnight through DateToRealObjectDate; a concrete date
        /// is returned as stored and missing info gives null.
        /// </summary>
        public DateTime? CalculatedValue {
            get {
                if (RealObject == null)
                    return null;

                if (RealObject.Type == DateOrTimeRealObjectType.Now)
                    return DateToRealObjectDate(DateTime.Now);

                return RealObject.RealObject != null ? RealObject.RealObject : null;
            }
        }

        /// <summary>
        /// For NOW, builds a temporary value from today's date so the result is a yyyy-MM-dd string
        /// rather than the NOW marker; otherwise returns the ordinary real text.
        /// </summary>
        public string GetCalculatedReal()
        {
            if (RealObject.Type == DateOrTimeRealObjectType.Now)
                return new DateFieldValue(DateToRealObjectDate(DateTime.Now)).GetReal();

            return GetReal();
        }

        private static bool IsMinValueReal(DateTime realObject) {
            return realObject == DateTime.MinValue;
        }

        public DateFieldValue() { 
        
        } 
        /// <summary>
        /// The date goes through the RealObject setter, so any time part is dropped here too.
        /// </summary>
        public DateFieldValue(DateTime? date) 
            : base() { 
            RealObject = new DateOrTimeRealObjectInfo<DateTime?>(date); 
        } 
        public DateFieldValue(DateOrTimeRealObjectInfo<DateTime?> realObject) 
            : base() { 
            RealObject = realObject; 
        } 
        public DateFieldValue(IList<IExpressionPart> expressionOriginal, IList<IExpressionPart> expressionProcessed)
            : base(expressionOriginal, expressionProcessed) {
        }
        protected override FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>> CloneWithExpression(IList<IExpressionPart> expressionOriginalCloned, IList<IExpressionPart> expressionProcessedCloned) {
            return new DateFieldValue(expressionOriginalCloned, expressionProcessedCloned);
        }
        /// <summary>
        /// Clones the info so the copy and the original do not share it; the new instance passes it
        /// through the setter again.
        /// </summary>
        protected override FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>> CloneWithRealObject() {
            return new DateFieldValue(RealObject != null ? RealObject.Clone() : RealObject);
        }

        public override DateOrTimeRealObjectInfo<DateTime?> RealObject {
            get {
                return base.RealObject;
            }
            set {
                // When a concrete date is present, a new info is built from its day part only,
                // e.g. a value at 14:30 becomes midnight of the same day; null info or info
                // without a date is stored unchanged.
                if (value != null && value.RealObject != null) {
                    base.RealObject = new DateOrTimeRealObjectInfo<DateTime?>(DateToRealObjectDate(value.RealObject.Value));
                } else {
                    base.RealObject = value;
                }
            }
        }

        /// <summary>
        /// Parses stored text in this order: empty gives an info with a null date, the NOW marker
        /// gives the NOW type, the min string gives MinValue, and anything else must match
        /// yyyy-MM-dd exactly or ParseExact throws FormatException.
        /// </summary>
        public override DateOrTimeRealObjectInfo<DateTime?> RealToObject(string realValue) {
            if (String.IsNullOrEmpty(realValue))
                return new DateOrTimeRealObjectInfo<DateTime?>(object.Equals(null, null) ? (DateTime?)null : null);
            if (DateOrTimeRealObjectHelper.IsValueType(realValue, DateOrTimeRealObjectType.Now))
                return new DateOrTimeRealObjectInfo<DateTime?>(DateOrTimeRealObjectType.Now);

            if (realValue == NAV_MIN_VALUE)
                return new DateOrTimeRealObjectInfo<DateTime?>(DateTime.MinValue);

            return new DateOrTimeRealObjectInfo<DateTime?>(DateTime.ParseExact(realValue, NAV_FORMAT, null));
        }

        /// <summary>
        /// Same order as RealToObject, but user text must match the helper's short date pattern in
        /// the current culture; isFilter does not change the result.
        /// </summary>
        protected override DateOrTimeRealObjectInfo<DateTime?> EditableToObject(string editableValue, bool isFilter) {
            if (String.IsNullOrEmpty(editableValue))
                return new DateOrTimeRealObjectInfo<DateTime?>(object.Equals(null, null) ? (DateTime?)null : null);
            if (DateOrTimeRealObjectHelper.IsValueType(editableValue, DateOrTimeRealObjectType.Now))
                return new DateOrTimeRealObjectInfo<DateTime?>(DateOrTimeRealObjectType.Now);

            if (editableValue == NAV_MIN_VALUE)
                return new DateOrTimeRealObjectInfo<DateTime?>(DateTime.MinValue);

            return new DateOrTimeRealObjectInfo<DateTime?>(DateTime.ParseExact(editableValue, DateOrTimeRealObjectHelper.ShortDatePattern, CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Server filter text is read with the configured filter format in the invariant culture;
        /// unlike the other parsers, the min string gets no special case here.
        /// </summary>
        protected override DateOrTimeRealObjectInfo<DateTime?> ServerFilterToObject(string serverFilterValue) {
            if (String.IsNullOrEmpty(serverFilterValue))
                return new DateOrTimeRealObjectInfo<DateTime?>(object.Equals(null, null) ? (DateTime?)null : null);
            if (DateOrTimeRealObjectHelper.IsValueType(serverFilterValue, DateOrTimeRealObjectType.Now))
                return new DateOrTimeRealObjectInfo<DateTime?>(DateOrTimeRealObjectType.Now);

            string serverFilterFormat = GetServerFilterFormat();
            return new DateOrTimeRealObjectInfo<DateTime?>(DateTime.ParseExact(serverFilterValue, serverFilterFormat, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// NOW is written as the marker text and a concrete date as yyyy-MM-dd; when there is no
        /// date, returnNull chooses between null and an empty string.
        /// </summary>
        protected override string ObjectToRealValue(DateOrTimeRealObjectInfo<DateTime?> realObject, bool returnNull) {
            if (realObject != null) {
                if (realObject.Type == DateOrTimeRealObjectType.Now)
                    return "NOW";
                if (realObject.RealObject != null)
                    return realObject.RealObject.Value.ToString(DateFieldValue.NAV_FORMAT);
            }
            return returnNull ? null : string.Empty;
        }

        protected override string ObjectToEditable(DateOrTimeRealObjectInfo<DateTime?> realObject) {
            if (realObject != null) {
                if (realObject.Type == DateOrTimeRealObjectType.Now)
                    return "NOW";
                if (realObject.RealObject != null)
                   return IsMinValueReal(realObject.RealObject.Value) ? string.Empty : DateTimeToShortDateString(realObject.RealObject.Value);
            }
            return string.Empty;
        }

        /// <summary>
        /// Produces the same text as ObjectToEditable; withoutNewLines has no effect on a
        /// single-line date.
        /// </summary>
        protected override string ObjectToVisible(DateOrTimeRealObjectInfo<DateTime?> realObject, bool withoutNewLines) {
            if (realObject != null) {
                if (realObject.Type == DateOrTimeRealObjectType.Now)
                    return "NOW";
                if (realObject.RealObject != null)
                    return IsMinValueReal(realObject.RealObject.Value) ? string.Empty : DateTimeToShortDateString(realObject.RealObject.Value); 
            }
            return string.Empty;
        }

        protected override string ObjectToServerFilter(DateOrTimeRealObjectInfo<DateTime?> realObject, bool isReport, bool isFilter) {
            // Report values outside a filter use the real yyyy-MM-dd form with NOW replaced by
            // today's date; every other case uses the server filter format below.
            if (isReport && !isFilter) {
                if (realObject != null && realObject.Type == DateOrTimeRealObjectType.Now) {
                    return ObjectToRealValue(new DateOrTimeRealObjectInfo<DateTime?>(DateToRealObjectDate(DateTime.Now)), false);
                }
                return ObjectToRealValue(realObject, false);
            }

            // An absent info or an empty concrete date yields an empty filter, while NOW resolves
            // to today's date.
            if (realObject == null || (realObject.Type == DateOrTimeRealObjectType.Real && realObject.RealObject == null))
                return string.Empty;

            DateTime date;
            if (realObject.Type == DateOrTimeRealObjectType.Now) {
                date = DateToRealObjectDate(DateTime.Now);
            } else {
                date = realObject.RealObject.Value;
            }
            string serverFilterFormat = GetServerFilterFormat();
            
            // The invariant culture keeps the output independent of the device locale.
            return date.ToString(serverFilterFormat, CultureInfo.InvariantCulture);
        }
        
        public override void SetToMinValue() {
            // Goes through SetReal so RealToObject maps the min string to DateTime.MinValue.
            SetReal(DateFieldValue.NAV_MIN_VALUE, false);
        }

        /// <summary>
        /// Each factory creates an empty instance and lets the matching setter parse the text, so
        /// the parsing rules live only in the conversion hooks above.
        /// </summary>
        protected override FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>> CreateByEditable(string editableValue) {
            DateFieldValue res = new DateFieldValue();
            res.SetEditable(editableValue, false);
            return res;
        }

        protected override FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>> CreateByReal(string realValue) {
            DateFieldValue res = new DateFieldValue();
            res.SetReal(realValue, false);
            return res;
        }

        protected override FieldValueBase<DateOrTimeRealObjectInfo<DateTime?>> CreateByServerFilter(string serverFilterValue) {
            DateFieldValue res = new DateFieldValue();
            res.SetServerFilter(serverFilterValue);
            return res;
        }

        /// <summary>
        /// Formats with the invariant culture, while EditableToObject parses the same pattern in
        /// the current culture.
        /// </summary>
        public static string DateTimeToShortDateString(DateTime d) {
            return d.ToString(DateOrTimeRealObjectHelper.ShortDatePattern, CultureInfo.InvariantCulture);
        }

        private static string GetServerFilterFormat() {
            // A null or empty override falls back to MM-dd-yyyy.
            if (!String.IsNullOrEmpty(DateFieldValue.UP_FILTER_FORMAT))
                return DateFieldValue.UP_FILTER_FORMAT;

            return FILTER_FORMAT;
        }

        /// <summary>
        /// Keeps only year, month and day, so stored and calculated dates always sit at midnight.
        /// </summary>
        private DateTime DateToRealObjectDate(DateTime date) {
            DateTime res = new DateTime(date.Year, date.Month, date.Day);
            DateTime.SpecifyKind(res, DateTimeKind.Utc);
            return res;
        }
    }
}
