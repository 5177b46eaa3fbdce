/*
 * Works out how a toolbar's buttons must change when its list of menu items changes, and applies
 * those changes to a list of buttons. Update compares the current items with the new ones, into
 * which a "show more" item may be inserted, position by position. It returns one change entry per
 * position. UpdateButtons then walks those entries to remove, add or re-bind buttons, so the
 * button list must line up index for index with the current items that Update was given.
 */
using AldeLin.ViewModelController;
using AldeLin.Utils.UI;
using System.Collections.Generic;
using System.Linq;
using System;

namespace AldeLin.Utils
{
    public class ToolbarItemChangeInfo
    {
        public MNMenuItem Item { get; set; }
        public ToolbarItemChangeType ChangeType { get; set; }
    }

    public class ToolbarHelper
    {
        public static MNMenuItem CreateMoreMenuItem()
        {
            return new MNMoreToolbarMenuItem("TOOLBAR_BUTTON_ID_SHOW_MORE", Resources.Strings.Strings.TOOLBAR_SHOW_MORE, IconFactory.Instance.GetAppImagePath(AppImageType.more, IconViewType.Toolbar));
        }

        public static bool IsMore(MNMenuItem item)
        {
            return item is MNMoreToolbarMenuItem;
        }

        /// <summary>
        /// An index of -1, or one at or past the end, inserts nothing, so the more item is never
        /// placed last; the result tells whether it was inserted.
        /// </summary>
        private static bool InsertShowMoreButton(IList<MNMenuItem> items, int showMoreButtonIndex)
        {
            if (showMoreButtonIndex == -1 ||
                showMoreButtonIndex >= items.Count)
            {
                return false;
            }

            items.Insert(showMoreButtonIndex, CreateMoreMenuItem());
            return true;
        }

        /// <summary>
        /// Leaves the list unchanged and only reports the first more item as Removed, or returns
        /// null when the list holds none.
        /// </summary>
        public static ToolbarItemChangeInfo RemoveMoreButton(IList<MNMenuItem> currentItems)
        {
            if (currentItems.FirstOrDefault(x => IsMore(x)) != null)
            {
                return new ToolbarItemChangeInfo()
                {
                    Item = currentItems.FirstOrDefault(x => IsMore(x)),
                    ChangeType = ToolbarItemChangeType.Removed
                };
            }

            return null;
        }

        /// <summary>
        /// On first fill every item is Added. Otherwise the change for the more button, if any,
        /// comes first, and then each position gets NotChanged, Changed, Added or Removed. Example:
        /// current [A, B, More, C], new [A, X] with index 1 gives new-with-more [A, More, X]. The
        /// result is A NotChanged, More Changed, X Changed, then C Removed.
        /// </summary>
        public static IList<ToolbarItemChangeInfo> Update(IList<MNMenuItem> currentItems, IList<MNMenuItem> newItems, int showMoreButtonIndex)
        {
            if (currentItems == null)
            {
                // First fill: all items count as Added, whether or not the more button was
                // inserted.
                currentItems = new List<MNMenuItem>(newItems);
                var changeType = ToolbarItemChangeType.Added;
                InsertShowMoreButton(currentItems, showMoreButtonIndex);
                return currentItems.Select(i =>
                {
                    return new ToolbarItemChangeInfo() { Item = i, ChangeType = changeType };
                }).ToList();
            }

            var changes = new List<ToolbarItemChangeInfo>();
            var newItemsWithMore = new List<MNMenuItem>(newItems);
            // When no more item was inserted, a more item already among the new items is reported
            // as Removed.
            if (!InsertShowMoreButton(newItemsWithMore, showMoreButtonIndex))
            {
                var changeInfo = RemoveMoreButton(newItemsWithMore);
                if (changeInfo != null)
                {
                    changes.Add(changeInfo);
                }
            }

            for (int i = 0; i < Math.Max(newItemsWithMore.Count, currentItems.Count); i++)
            {
                if (i >= newItemsWithMore.Count)
                {
                    // Remove the rest
                    changes.Add(new ToolbarItemChangeInfo() { Item = currentItems[i], ChangeType = ToolbarItemChangeType.Removed });
                    continue;
                }

                var newItem = newItemsWithMore[i];

                if (i >= currentItems.Count)
                {
                    // Add the rest
                    changes.Add(new ToolbarItemChangeInfo() { Item = newItem, ChangeType = ToolbarItemChangeType.Added });
                    continue;
                }

                var currentItem = currentItems[i];

                // More items are matched by type alone, so any two more items count as unchanged.
                if (IsMore(newItem))
                {
                    if (IsMore(currentItem))
                    {
                        changes.Add(new ToolbarItemChangeInfo() { Item = currentItem, ChangeType = ToolbarItemChangeType.NotChanged });
                    }
                    else
                    {
                        changes.Add(new ToolbarItemChangeInfo() { Item = newItem, ChangeType = ToolbarItemChangeType.Changed });
                    }
                }
                else if (IsMore(currentItem))
                {
                    changes.Add(new ToolbarItemChangeInfo() { Item = newItem, ChangeType = ToolbarItemChangeType.Changed });
                }
                else if (currentItem.ImageNameOrPath != newItem.ImageNameOrPath ||
                    currentItem.Title != newItem.Title ||
                    currentItem.Id != newItem.Id)
                {
                    changes.Add(new ToolbarItemChangeInfo() { Item = newItem, ChangeType = ToolbarItemChangeType.Changed });
                }
                else
                {
                    changes.Add(new ToolbarItemChangeInfo() { Item = currentItem, ChangeType = ToolbarItemChangeType.NotChanged });
                }
            }

            return changes;
        }

        /// <summary>
        /// Removes buttons from the end while the trailing entries are Removed, using each entry's
        /// index as the button index. It then walks forward, stopping at the first Removed entry,
        /// appending a new button for Added and re-binding the button at the same index for
        /// Changed.
        /// </summary>
        public static void UpdateButtons<T>(IList<T> buttons, IList<ToolbarItemChangeInfo> changeInfos) where T : IToolbarButton, new()
        {
            for (int i = changeInfos.Count - 1; i >= 0; i--)
            {
                if (changeInfos[i].ChangeType != ToolbarItemChangeType.Removed)
                    break;

                buttons.RemoveAt(i);
            }

            for (int i = 0; i < changeInfos.Count; i++)
            {
                var changeInfo = changeInfos[i];

                if (changeInfo.ChangeType == ToolbarItemChangeType.NotChanged)
                    continue;

                if (changeInfo.ChangeType == ToolbarItemChangeType.Removed)
                    break;

                if (changeInfo.ChangeType == ToolbarItemChangeType.Added)
                {
                    var newButton = new T();
                    newButton.InitItem(changeInfo.Item);
                    buttons.Add(newButton);
                }
                else
                {
                    buttons[i].SetItem(changeInfo.Item);
                }
            }
        }
    }
}
