/*
 * Wraps a value of type T with a tag marking it as a concrete value or a Now marker, plus helpers
 * that match the tag against text and read the culture's short date pattern.
 */
using System;
using System.Globalization;

namespace AldeLin.Card.FieldValues
{
    public class DateOrTimeRealObjectInfo<T> : IRealObjectWrapper
    {
        public T RealObject { get; private set; }
        public DateOrTimeRealObjectType Type { get; private set; }

        /// <summary>
        /// Chains to the tag constructor first, so a wrapped value is always tagged Value.
        /// </summary>
        public DateOrTimeRealObjectInfo(T realObject)
            : this(DateOrTimeRealObjectType.Value)
        {
            RealObject = realObject;
        }

        public DateOrTimeRealObjectInfo(DateOrTimeRealObjectType type)
        {
            Type = type;
        }

        /// <summary>
        /// The copy shares the same RealObject, so for a reference-type T both wrappers point to
        /// one object.
        /// </summary>
        public DateOrTimeRealObjectInfo<T> Clone()
        {
            return new DateOrTimeRealObjectInfo<T>(Type) { RealObject = RealObject };
        }

        /// <summary>
        /// For a non-nullable value type T this is always false.
        /// </summary>
        public bool IsNull
        {
            get
            {
                return RealObject == null;
            }
        }
    }

    public static class DateOrTimeRealObjectHelper
    {
        public static bool IsValueType(string value, DateOrTimeRealObjectType type)
        {
            switch (type)
            {
                case DateOrTimeRealObjectType.Value:
                    // Value accepts any text, even null, because the string is not read.
                    return true;
                case DateOrTimeRealObjectType.Now:
                    // The match ignores case through ToUpper, so "now" or "Now" both match; value
                    // must not be null on this path.
                    return value.ToUpper() == "NOW";
                default:
                    return false;
            }
        }

        /// <summary>
        /// Short date pattern of the current culture (without user overrides)
        /// </summary>
        public static string ShortDatePattern
        {
            get
            {
                var culture = new CultureInfo(CultureInfo.CurrentCulture.Name, false);

                var dtfi = culture.DateTimeFormat;

                return dtfi.ShortDatePattern;
            }
        }
    }
}
