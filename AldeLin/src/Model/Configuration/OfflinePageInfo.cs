using System;

namespace AldeLin.Model.Configuration
{
    /// <summary>
    /// This class holds offline data information
    /// </summary>
    public class OfflinePageInfo
    {
        /// <summary>
        /// Gets or sets the name of the page.
        /// </summary>
        /// <value>The name of the page.</value>
        public string PageName
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets date and time when offline data was Uploaded.
        /// </summary>
        /// <value>The last modified.</value>
        public DateTime LastModified
        {
            // Defaults to DateTime.MinValue when never set. The Kind is whatever the assigner
            // supplies.
            get;set;
        }

        /// <summary>
        /// Gets or sets record count.
        /// </summary>
        public int? RecordCount
        {
            // Null means the count is unknown, which is distinct from zero records.
            get; set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether it is Page Level Sync mode
        /// </summary>
        public bool IsPageLevelSync
        {
            get; set;
        }
    }
}
