namespace AldeLin.Model.Configuration
{
    /// <summary>
    /// This class holds information about no series.
    /// </summary>
    public class NoSeries
    {
        /// <summary>
        /// Gets or sets the name of the page.
        /// </summary>
        /// <value>
        /// The name of the page.
        /// </value>
        public string PageName { get; set; }

        /// <summary>
        /// Gets or sets the name of the field.
        /// </summary>
        /// <value>
        /// The name of the field.
        /// </value>
        public string FieldName { get; set; }

        /// <summary>
        /// Gets or sets the last number.
        /// </summary>
        /// <value>
        /// The last number.
        /// </value>
        public string Last { get; set; }

        /// <summary>
        /// Gets or sets the increment.
        /// </summary>
        /// <value>
        /// The increment.
        /// </value>
        public int Increment { get; set; }
    }
}
