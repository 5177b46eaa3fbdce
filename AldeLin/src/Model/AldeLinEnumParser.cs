/*
 * Turns a name into enum T, ignoring case and underscores; null or empty input gives defaultValue,
 * and unknown names throw.
 */
using System;

namespace AldeLin.Model {
    public class AldeLinEnumParser<T> where T : struct {
        public T Parse(string name, T defaultValue) {
            if (!string.IsNullOrEmpty(name)) {
                return (T)Enum.Parse(typeof(T), name.Replace("_", ""), true);
            }

            return defaultValue;
        }
    }
}
