/*
 * Wraps a date or time value that may instead stand for "NOW", and provides helpers to recognize
 * the "NOW" keyword and get the current culture's short date pattern. A wrapper of Value type
 * carries a RealObject, while a "NOW" wrapper leaves RealObject at its default and is never null.
 */
using System;
using System.Globalization;

namespace AldeLin.Card.FieldValues
{
    public class DateOrTimeRealObjectInfo<T> : IRealObjectWrapper
    {
        public T RealObject { get; private set; }
        public DateOrTimeRealObjectType Type { get; private set; }
        public DateOrTimeRealObjectInfo(T realObject)
        {
            RealObject = realObject;
            Type = DateOrTimeRealObjectType.Value;
        }
        /// <summary>
        /// RealObject is left at default(T), which is null for DateTime?.
        /// </summary>
        public DateOrTimeRealObjectInfo(DateOrTimeRealObjectType type)
        {
            Type = type;
        }

        public DateOrTimeRealObjectInfo<T> Clone()
        {
            // Copies both Type and RealObject, so a Value wrapper built this way keeps its value.
            return new DateOrTimeRealObjectInfo<T>(Type) { RealObject = RealObject };
        }

        public bool IsNull
        {
            // A "NOW" wrapper is never null, even though it carries no value.
            get { return RealObject == null && Type != DateOrTimeRealObjectType.Now; }
        }
    }

    public static class DateOrTimeRealObjectHelper
    {
        public static bool IsValueType(string value, DateOrTimeRealObjectType type)
        {
            // Value type matches any string. Now type requires value to be non-null, since ToUpper
            // is called on it; callers check for empty input first.
            switch (type)
            {
                case DateOrTimeRealObjectType.Value:
                    return true;
                case DateOrTimeRealObjectType.Now:
                    return value.ToUpper() == "NOW";
                default:
                    return false;
            }
        }

        public static string ShortDatePattern { get { return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern; } }
    }
}
