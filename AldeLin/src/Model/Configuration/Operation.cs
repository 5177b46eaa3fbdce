using System;

namespace AldeLin.Model.Configuration
{
    /// <summary>
    /// Represnts operation in field level.
    /// </summary>
    public class Operation
    {
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public OperationType Type { get; set; }

        /// <summary>
        /// Gets or sets the destination field.
        /// </summary>
        /// <value>
        /// The destination field.
        /// </value>
        public Field DestField { get; set; }

        /// <summary>
        /// Gets or sets the source field.
        /// </summary>
        /// <value>
        /// The source field.
        /// </value>
        public Field SourceField { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the type of the filter.
        /// </summary>
        /// <value>
        /// The type of the filter.
        /// </value>
        public FilterType FilterType { get; set; }

        /// <summary>
        /// Determines whether is current time set needed.
        /// </summary>
        /// <returns><c>true</c> if is current time set needed; otherwise, <c>false</c>.</returns>
        internal bool IsCurrentTimeSetNeeded()
        {
            // Exact, case-sensitive match on "NOW", with no trimming. A null Value gives false.
            return Value == "NOW";
        }
    }
}
