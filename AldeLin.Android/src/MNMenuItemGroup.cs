/*
 * Holds a list of child menu items and lets the group act as a single direct action when it wraps
 * exactly one child that is itself directly executable.
 */
using System.Collections.Generic;

namespace AldeLin
{
    public class MNMenuItemGroup : MNMenuItem
    {
        public List<MNMenuItem> Items { get; set; }

        public override bool ExecuteDirectlyIfStandalone
        {
            get { return GetDirectlyExecuteableMenuItem(Items) != null; }
        }

        public MNMenuItem DirectlyExecuteableMenuItem
        {
            get { return GetDirectlyExecuteableMenuItem(Items); }
        }

        public MNMenuItemGroup(string id, string title, string imageNameOrPath)
            : base(id, title, imageNameOrPath)
        {
            Items = new List<MNMenuItem>();
        }
        public MNMenuItemGroup(string title, string imageNameOrPath)
            : this(title, title, imageNameOrPath)
        {

        }
        public MNMenuItemGroup(string title)
            : this(title, null)
        {

        }

        public static MNMenuItem GetDirectlyExecuteableMenuItem(IList<MNMenuItem> items)
        {
            // Returns null for a null list, an empty list, two or more items, or a single child
            // that is not directly executable.
            if ((null != items) && (items.Count == 1) && items[0].ExecuteDirectlyIfStandalone)
            {
                return items[0];
            }
            return null;
        }
    }
}
