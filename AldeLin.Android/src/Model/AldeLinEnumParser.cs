/*
 * Converts a name to enum T ignoring case and underscores; null or empty names return the default.
 */
using System;

namespace AldeLin.Model {
    public class AldeLinEnumParser<T> where T : struct {
        
        public T Parse(string name, T defaultValue) {
            if (String.IsNullOrEmpty(name)) {
                return defaultValue;
            }
            return (T)Enum.Parse(typeof(T), name.Replace("_", ""), true);
        }
    }
}
