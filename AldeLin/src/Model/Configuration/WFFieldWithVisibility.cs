/*
 * Pairs a field with a visibility value and compares pairs by field name and visibility. Two
 * instances wrapping different Field objects with the same name are equal.
 */
namespace AldeLin.Model.Configuration
{
    public class WFFieldWithVisibility
    {
        public Field Field { get; private set; }
        public WFFieldVisibility Visibility { get; private set; }

        public WFFieldWithVisibility(Field field, WFFieldVisibility visibility)
        {
            Field = field;
            Visibility = visibility;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            if (!(obj is WFFieldWithVisibility))
            {
                return false;
            }

            // Delegates to the == operator so Equals and == always agree.
            return this == (WFFieldWithVisibility)obj;
        }

        public override int GetHashCode()
        {
            // Uses the same inputs as equality, name and visibility, so equal pairs always hash
            // the same.
            return Field.Name.GetHashCode() + (int)Visibility;
        }

        public static bool operator ==(WFFieldWithVisibility x, WFFieldWithVisibility y)
        {
            // Casting to object avoids calling this operator again; two nulls are equal, and one
            // null never is.
            if ((object)x == null || (object)y == null)
            {
                return (object)x == null && (object)y == null;
            }

            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x.Field.Name != y.Field.Name || x.Visibility != y.Visibility)
            {
                return false;
            }

            return true;
        }

        public static bool operator !=(WFFieldWithVisibility x, WFFieldWithVisibility y)
        {
            return !(x == y);
        }
    }

}
