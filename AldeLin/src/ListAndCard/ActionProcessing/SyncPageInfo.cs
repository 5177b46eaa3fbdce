using AldeLin.Synchronization;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AldeLin.ListAndCard.ActionProcessing
{
    /// <summary>
    /// Special type of page info for synchronizations
    /// Holds more information on what to display
    /// </summary>
    internal class SyncPageInfo : PageInfo
    {
        public IList<VisibleChangeLogItem> ChangeLogItems { get; private set; }

        /// <summary>
        /// True if the page contains only pending changes (if tap into listitem could be pushed to error state)
        /// </summary>
        public bool IsPendingOnlySet { get; private set; }

        /// <summary>
        /// Leaves ChangeLogItems null and IsPendingOnlySet false until CloneParams fills them.
        /// </summary>
        public SyncPageInfo(int index) : base(new PageInfoConstructorParam(index) { ModificationType = PageModificationType.NotModified }) { }

        public SyncPageInfo(int index, PageModificationType modificationType,
            IList<VisibleChangeLogItem> changeLogItems, bool isPendingOnlySet) :
            base(new PageInfoConstructorParam(index) { ModificationType = modificationType })
        {
            ChangeLogItems = changeLogItems;
            IsPendingOnlySet = isPendingOnlySet;
        }

        public override PageInfo Clone()
        {
            // Starts from the short constructor so the copy gets this index; CloneParams then
            // copies the remaining fields.
            SyncPageInfo clone = new SyncPageInfo(Index);
            CloneParams(clone);
            return clone;
        }

        /// <summary>
        /// Calls the base copy first, then sets the sync fields on top.
        /// </summary>
        protected void CloneParams(SyncPageInfo clone)
        {
            base.CloneParams(clone);
            // The list reference is shared, not copied, so changing the items through the clone
            // also changes this page.
            clone.ChangeLogItems = this.ChangeLogItems;
            clone.IsPendingOnlySet = this.IsPendingOnlySet;
        }
    }
}
