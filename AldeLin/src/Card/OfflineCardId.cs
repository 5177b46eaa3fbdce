/*
 * Wraps an integer id with value equality: == and Equals compare Value, two nulls are equal, and
 * GetHashCode returns Value, so equal ids hash alike. The parameterless constructor leaves Value
 * at 0.
 */
using System;

namespace AldeLin.Card
{
    public class OfflineCardId
    {
        public Int32 Value { get; private set; }

        public OfflineCardId()
        {
        }

        public OfflineCardId(Int32 value)
        {
            this.Value = value;
        }

        public override String ToString()
        {
            return String.Format("CardId = {0}", Value);
        }

        public override Boolean Equals(object obj)
        {
            if (obj == null)
                return false;
            if ((object)this == obj)
                return true;
            if (!(obj is OfflineCardId))
                return false;
            return this == (OfflineCardId)obj;
        }

        public override Int32 GetHashCode()
        {
            return Value;
        }

        /// <summary>
        /// The casts to object keep these null checks from calling this operator again.
        /// </summary>
        public static Boolean operator ==(OfflineCardId x, OfflineCardId y)
        {
            if ((object)x == null || (object)y == null)
                return (object)x == null && (object)y == null;
            if ((object)x == (object)y)
                return true;
            return x.Value == y.Value;
        }

        public static Boolean operator !=(OfflineCardId x, OfflineCardId y)
        {
            return !(x == y);
        }
    }
}
