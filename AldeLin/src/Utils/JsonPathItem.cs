/*
 * One search path step: a key name and how to descend into its value.
 */
using System;

namespace AldeLin.Utils
{
    public class JsonPathItem
    {
        public string Name { get; set; }
        public JsonPathItemType Type { get; set; }
    }
}
