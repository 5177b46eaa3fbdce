/*
 * Models menus as a class tree in which a group is itself a menu entry that holds a list of child
 * entries, so menus nest to any depth. Each entry carries an id, a title and an optional image,
 * and reports colours chosen by focus state. A group can stand in for its only child when that
 * child is directly executable, decided level by level through an overridden property. The static
 * helper walks these trees depth first to find an entry by id or title, or to tell whether a tree
 * holds field entries or belongs to a given field.
 */
using System;
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.Model.Configuration;
using AldeLin.ViewModelController;

namespace AldeLin
{
    public class MNMenuItem
    {
        public string Title { get; set; }
        public string Id { get; set; }
        public string ImageNameOrPath { get; set; }

        public MNColor TextColor { get { return GetTextColor(false); } }

        /// <summary>
        /// Focus swaps PrimaryText for MainText; the TextColor property above is the unfocused
        /// case.
        /// </summary>
        public MNColor GetTextColor(bool isFocused)
        {
            return new MNColor(isFocused ? MNColorType.MainText : MNColorType.PrimaryText);
        }

        public MNColor BackgroundColor { get { return GetBackgroundColor(false); } }

        /// <summary>
        /// Focus swaps Primary for PrimaryDark; the BackgroundColor property above is the unfocused
        /// case.
        /// </summary>
        public MNColor GetBackgroundColor(bool isFocused)
        {
            return new MNColor(isFocused ? MNColorType.PrimaryDark : MNColorType.Primary);
        }

        public virtual bool ExecuteDirectlyIfStandalone { get { return false; } }

        public virtual bool IsGroup { get { return false; } }

        public MNMenuItem(string id, string title, string imageNameOrPath)
        {
            ImageNameOrPath = imageNameOrPath;
            Title = title;
            Id = id;
        }

        /// <summary>
        /// Leaves ImageNameOrPath null.
        /// </summary>
        public MNMenuItem(string id, string title)
        {
            Title = title;
            Id = id;
        }

        /// <summary>
        /// Builds a plain MNMenuItem from the three values whatever the runtime type, so a copied
        /// group reports IsGroup false and has no Items, and subclass state such as IsOpened is not
        /// carried over.
        /// </summary>
        public MNMenuItem Copy()
        {
            return new MNMenuItem(Id, Title, ImageNameOrPath);
        }

        public override string ToString()
        {
            return String.Format("{0}, {1}", Id, Title);
        }
    }

    public class MNViewSettingMenuItem : MNMenuItem
    {
        public MNViewSettingMenuItem(string id, string title, string imageNameOrPath) : base(id, title, imageNameOrPath) { }
    }

    public class MNMoreToolbarMenuItem : MNMenuItem
    {
        public bool IsOpened { get; set; }

        public MNMoreToolbarMenuItem(string id, string title, string imageNameOrPath) : base(id, title, imageNameOrPath) { }
    }

    public class MNMenuItemGroup : MNMenuItem
    {
        public List<MNMenuItem> Items { get; set; }

        /// <summary>
        /// True only when the group holds exactly one child that is itself directly executable.
        /// Plain items answer false, so a chain of single-child groups counts only if it ends in a
        /// type that overrides this to true.
        /// </summary>
        public override bool ExecuteDirectlyIfStandalone
        {
            get { return GetDirectlyExecuteableMenuItem(Items) != null; }
        }

        public MNMenuItem DirectlyExecuteableMenuItem
        {
            get { return GetDirectlyExecuteableMenuItem(Items); }
        }

        public override bool IsGroup { get { return true; } }

        /// <summary>
        /// Starts with a new empty list, so Items is not null after this constructor.
        /// </summary>
        public MNMenuItemGroup(string id, string title, string imageNameOrPath) : this(id, title, imageNameOrPath, new List<MNMenuItem>()) { }

        /// <summary>
        /// The title is used as the id too.
        /// </summary>
        public MNMenuItemGroup(string title, string imageNameOrPath) : this(title, title, imageNameOrPath) { }

        public MNMenuItemGroup(string id, string title, string imageNameOrPath, List<MNMenuItem> menuItems)
            : base(id, title, imageNameOrPath)
        {
            // Stores the caller's list reference, so later changes to that list show up in the
            // group, and a null list leaves Items null.
            Items = menuItems;
        }
        
        public MNMenuItemGroup(string title, string imageNameOrPath, List<MNMenuItem> menuItems) : this(title, title, imageNameOrPath, menuItems) { }

        public MNMenuItemGroup(string title) : this(title, null) { }

        public static MNMenuItem GetDirectlyExecuteableMenuItem(IList<MNMenuItem> items)
        {
            // A null list, an empty list, or two or more items all give null.
            if (items != null && items.Count == 1 && items[0].ExecuteDirectlyIfStandalone)
            {
                return items[0];
            }

            return null;
        }
    }

    public class MNSettingMenuItemGroup : MNMenuItemGroup
    {
        public MNSettingMenuItemGroup(string title) : base(title) { }
    }

    public static class MNMenuItemHelper
    {
        public static MNMenuItem FindMenuItem(string id, IList<MNMenuItem> menuItems)
        {
            return FindMenuItem(id, true, menuItems);
        }

        /// <summary>
        /// Searches depth first in list order, testing each entry before its group's children; the
        /// first match wins, so duplicate ids resolve to the earliest one. For [A, G{B, C}],
        /// searching "C" tests A, G and B, then returns C. Matching is ordinal and case-sensitive,
        /// and a null list or a group with null Items throws NullReferenceException.
        /// </summary>
        public static MNMenuItem FindMenuItem(string idOrTitle, bool isId, IList<MNMenuItem> menuItems)
        {
            foreach (var menuItem in menuItems)
            {
                if (isId ? menuItem.Id == idOrTitle : menuItem.Title == idOrTitle)
                {
                    return menuItem;
                }

                if (menuItem is MNMenuItemGroup menuItemGroup)
                {
                    var found = FindMenuItem(idOrTitle, isId, menuItemGroup.Items);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True if the item or any descendant at any depth is an MNFieldMenuItem; the walk stops at
        /// the first one found.
        /// </summary>
        public static bool IsFieldMenuItem(MNMenuItem menuItem)
        {
            if (menuItem is MNFieldMenuItem)
            {
                return true;
            }

            if (menuItem is MNMenuItemGroup group)
            {
                foreach (var item in group.Items)
                {
                    if (IsFieldMenuItem(item))
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Compares Field.Name with ordinal, case-sensitive equality at each field entry in the
        /// tree and returns true on the first match. The field argument is read only when a field
        /// entry is reached, so a null field throws only then.
        /// </summary>
        public static bool DoesBelongToField(MNMenuItem menuItem, Field field)
        {
            if (menuItem is MNFieldMenuItem)
            {
                return ((MNFieldMenuItem)menuItem).Field.Name == field.Name;
            }

            if (menuItem is MNMenuItemGroup group)
            {
                foreach (var item in group.Items)
                {
                    if (DoesBelongToField(item, field))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
