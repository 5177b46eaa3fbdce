/*
 * Plain record of a page name, its last-modified time, an optional record count that may be null,
 * and a page-level sync flag.
 */
using System;

namespace AldeLin.Model.Configuration
{
    public class OfflinePageInfo
    {
        public string PageName { get; set; }
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Query page record count.
        /// </summary>
        public int? RecordCount { get; set; }

        public bool IsPageLevelSync { get; set; }
    }
}
