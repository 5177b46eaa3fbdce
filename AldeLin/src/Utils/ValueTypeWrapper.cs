/*
 * Holds a value inside a mutable reference object, so several holders share and update one Value.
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
