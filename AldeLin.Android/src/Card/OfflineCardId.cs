/*
 * Wraps an integer card number in a reference type that compares by value: Equals, == and != all
 * reduce to comparing Value, and GetHashCode returns it, so equal numbers act as equal keys.
 */
namespace AldeLin.Card
{
    public class OfflineCardId
    {
        public int Value { get; private set; }

        public OfflineCardId() { }

        public OfflineCardId(int value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return string.Format("CardId = {0}", Value);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }
            if (!(obj is OfflineCardId))
            {
                return false;
            }
            // Delegates to the == operator so that Equals and == always agree.
            return (this == (OfflineCardId)obj);
        }

        public override int GetHashCode()
        {
            return Value;
        }

        public static bool operator ==(OfflineCardId x, OfflineCardId y)
        {
            // Casting to object makes these null checks use reference comparison instead of
            // calling this operator again.
            if (((object)x == null) || ((object)y == null))
            {
                // Two nulls count as equal; exactly one null counts as unequal.
                return ((object)x == null) && ((object)y == null);
            }
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }
            return x.Value == y.Value;
        }

        public static bool operator !=(OfflineCardId x, OfflineCardId y)
        {
            return !(x == y);
        }
    }
}
