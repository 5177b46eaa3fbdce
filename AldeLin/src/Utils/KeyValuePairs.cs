/*
 * Mutable pair of a key and a value; the parameterless constructor leaves both at their type
 * defaults.
 */
namespace AldeLin.Utils
{
    public class KeyValuePairs<K, T>
    {
        public K Key { get; set; }
        public T Value { get; set; }

        public KeyValuePairs(K key, T value)
        {
            Key = key;
            Value = value;
        }

        public KeyValuePairs()
        {
        }
    }
}
