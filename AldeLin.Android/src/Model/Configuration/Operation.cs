using AldeLin.Model.AldeLinConfiguration;

namespace AldeLin.Model.Configuration
{
    /// <summary>
    /// AldeLin operation
    /// </summary>
    public class Operation
    {
        public OperationType Type { get; set; }

        /// <summary>
        /// Which filed is "Set" or "Lookup", null for "Use" when the source value
        /// is not actually part of the card. In this case, "Value" fields should be used
        /// instead
        /// </summary>
        public Field DestField { get; set; }

        public Field SourceField { get; set; }

        /// <summary>
        /// If the field is string, then this value is the raw value such as "Blank", "Today", "Now", 
        /// "20101127"
        /// </summary>
        public string Value { get; set; }

        public FilterType FilterType { get; set; }

        /// <summary>
        /// Matches only upper-case "NOW"; other casings such as "Now" return false.
        /// </summary>
        internal bool IsCurrentTimeSetNeeded()
        {
            return Value == "NOW";
        }
    }
}
