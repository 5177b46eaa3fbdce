/*
 * Walks a change log item's parent hierarchy from the topmost ancestor down to the item itself,
 * one level per MoveToNext call, and exposes the page and card id of the current step. The current
 * position is either a hierarchy item or the change log item, held in one object field and told
 * apart by type. PreviousHierarchyItem holds the step just left, and IsFirst is true only before
 * the first move.
 */
using AldeLin.Card;
using AldeLin.Offline;

namespace AldeLin.Synchronization
{
    public class ChangeLogOpenInfo
    {
        private object _CurrentItem;
        private bool _First;
        private ChangeLogHierarchyItem _PreviousHierarchyItem;
        public VisibleChangeLogItem ChangeLogItem { get; private set; }

        public ChangeLogOpenInfo(VisibleChangeLogItem changeLogItem)
        {
            ChangeLogItem = changeLogItem;
            // With no parent hierarchy the walk has a single step, the item itself; otherwise it
            // starts at the node reached by following ParentHierarchy links to the end.
            if (ChangeLogItem.ParentHierarchy == null)
                _CurrentItem = ChangeLogItem;
            else
            {
                ChangeLogHierarchyItem root = ChangeLogItem.ParentHierarchy;
                while (root.ParentHierarchy != null)
                    root = root.ParentHierarchy;
                _CurrentItem = root;
            }
            _First = true;
        }

        public bool IsCurrentItemChangeLog
        {
            get { return _CurrentItem is ChangeLogItem; }
        }

        public VisibleChangeLogItem CurrentChangLogItem
        {
            get { return IsCurrentItemChangeLog ? (VisibleChangeLogItem)_CurrentItem : null; }
        }

        public ChangeLogHierarchyItem CurrentHierarchyItem
        {
            get { return IsCurrentItemChangeLog ? null : (ChangeLogHierarchyItem)_CurrentItem; }
        }

        public string CurrentPageName
        {
            get
            {
                return IsCurrentItemChangeLog ? CurrentChangLogItem.PageName
                    : CurrentHierarchyItem.PageName;
            }
        }

        public UnifiedCardId CurrentUnifiedCardId
        {
            get
            {
                return IsCurrentItemChangeLog ? new UnifiedCardId(CurrentChangLogItem)
                    : CurrentHierarchyItem.UnifiedCardId;
            }
        }

        public bool IsFirst
        {
            get { return _First; }
        }

        public void MoveToNext()
        {
            _First = false;
            _PreviousHierarchyItem = (ChangeLogHierarchyItem)_CurrentItem;
            // From the direct parent, the next step is the item itself. Example: for the chain A
            // <- B <- item, where B is the direct parent and A the root, the steps are A, B, item.
            if (_CurrentItem == ChangeLogItem.ParentHierarchy)
            {
                _CurrentItem = ChangeLogItem;
                return;
            }

            ChangeLogHierarchyItem root = ChangeLogItem.ParentHierarchy;
            // Otherwise moves one level down by finding the node whose parent is the current node.
            while (root.ParentHierarchy != null)
            {
                if (root.ParentHierarchy == _CurrentItem)
                {
                    _CurrentItem = root;
                    return;
                }
                root = root.ParentHierarchy;
            }
        }

        public ChangeLogHierarchyItem PreviousHierarchyItem
        {
            get { return _PreviousHierarchyItem; }
        }
    }
}
