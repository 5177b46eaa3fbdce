/*
 * Pairs a value and its caption with an index position.
 */
using System;
using System.Xml.Serialization;

namespace AldeLin.Model.Configuration
{
    public class Option
    {
        public int Index { get; set; }
        public string Value { get; set; }
        public string Caption { get; set; }
    }
}
