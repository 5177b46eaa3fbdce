/*
 * Extends PageInfo with a list of visible change-log items and a pending-only flag, which the
 * four-argument constructor sets after chaining to the base index and modification-type
 * constructor.
 */
using System.Collections.Generic;
using AldeLin.Synchronization;

namespace AldeLin.ListAndCard.ActionProcessing {
    internal class SyncPageInfo : PageInfo {
        public IList<VisibleChangeLogItem> ChangeLogItems { get; private set; }
        public bool IsPendingOnlySet { get; private set; }
        /// <summary>
        /// With this constructor, ChangeLogItems stays null and IsPendingOnlySet stays false.
        /// </summary>
        public SyncPageInfo(int index, PageModificationType modificationType) : base(index, modificationType) {
        }
        public SyncPageInfo(int index, PageModificationType modificationType, IList<VisibleChangeLogItem> changeLogItems, bool isPendingOnlySet) : this(index, modificationType) {
            ChangeLogItems = changeLogItems;
            IsPendingOnlySet = isPendingOnlySet;
        }
    }
}
