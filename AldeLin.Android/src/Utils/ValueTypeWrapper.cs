/*
 * Wraps one value of type T in a class instance with a settable Value property.
 */
namespace AldeLin.Utils
{
    public class ValueTypeWrapper<T>
    {
        public ValueTypeWrapper()
        {

        }

        public ValueTypeWrapper(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
