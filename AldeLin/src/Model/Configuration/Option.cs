using System;

namespace AldeLin.Model.Configuration
{ 
    /// <summary>
    /// One entry of an option field. Index, Value, Caption and String are stored separately, and
    /// nothing here ties Index to the entry's position in Field.Options.
    /// </summary>
    public class Option
    {
        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        /// <value>
        /// The caption.
        /// </value>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the string.
        /// </summary>
        /// <value>
        /// The string.
        /// </value>
        public string String { get; set; }
    }
}
