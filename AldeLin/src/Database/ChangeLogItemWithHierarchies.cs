/*
 * Groups one change log item with a parent and a child hierarchy item so the three travel together
 * as one object.
 */
using AldeLin.Card;
using AldeLin.Offline;

namespace AldeLin.Database
{
    // \cond SELFIMPLEMENTED
    public class ChangeLogItemWithHierarchies
    {
        public ChangeLogItem ChangeLogItem { get; set; }
        public ChangeLogHierarchyItem ParentHierachyItem { get; set; }
        public ChangeLogHierarchyItem ChildHierachyItem { get; set; }
    }
    // \endcond
}
