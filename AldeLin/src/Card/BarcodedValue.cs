/*
 * Pairs a Field with a string value and a Changed flag, and gives the pair value equality. Equals
 * defers to ==, which treats two instances as equal when field name, value and Changed flag all
 * match. The hash combines only field name and value, so equal instances hash alike.
 */
using AldeLin.Model.Configuration;

namespace AldeLin.Card
{
    public class BarcodedValue
    {
        public Field Field { get; set; }
        public string Value { get; set; }
        public bool Changed { get; set; }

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

            if (!(obj is BarcodedValue))
            {
                return false;
            }

            return this == (BarcodedValue)obj;
        }

        public override int GetHashCode()
        {
            return Field.Name.GetHashCode() + Value.GetHashCode();
        }

        public static bool operator ==(BarcodedValue x, BarcodedValue y)
        { 
            // Casting to object makes these null checks compare references instead of calling this
            // operator again.
            if ((object)x == null || (object)y == null)
            {
                return (object)x == null && (object)y == null;
            }

            if ((object)x == (object)y)
            {
                return true;
            }

            if (x.Value != y.Value || x.Field.Name != y.Field.Name || x.Changed != y.Changed)
            {
                return false;
            }

            return true;
        }

        public static bool operator !=(BarcodedValue x, BarcodedValue y)
        {
            return !(x == y);
        }
    }
}
