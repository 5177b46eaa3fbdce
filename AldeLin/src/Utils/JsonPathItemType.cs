using System;

namespace AldeLin.Utils
{
    /// <summary>
    /// Classifies a JSON path item as array, object or value.
    /// </summary>
    public enum JsonPathItemType
    {
        Array,
        Object,
        Value
    }
}
