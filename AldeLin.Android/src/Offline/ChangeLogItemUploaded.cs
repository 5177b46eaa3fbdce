using System;
using System.Collections.Generic;

namespace AldeLin.Offline
{
    /// <summary>
    /// A ChangeLogItemUploaded object holds all of the Uploaded information of a changelog record.
    /// </summary>
    public class ChangeLogItemUploaded : ChangeLogItem
    {
        /// <summary>
        /// The list starts empty rather than null, so callers can add modified values to a fresh
        /// item without a null check.
        /// </summary>
        public ChangeLogItemUploaded()
        {
            ModifiedValues = new List<ChangeLogModifiedValueUploaded>();
        }

        #region ++++++++++ Properties ++++++++++
        /// <summary>
        /// The key of the object.
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Stores the last modified timestamp of the object.
        /// </summary>
        public DateTime? LastModifiedTime { get; set; }
        /// <summary>
        /// Collection that contains the modified field values.
        /// </summary>
        public IList<ChangeLogModifiedValueUploaded> ModifiedValues { get; set; }
        #endregion
    }
}
