/*
 * Check list view. Init takes the items, an optional focused index and a string selection
 * callback, and later calls check items by id or move focus by index.
 */
using System;
using System.Collections.Generic;

namespace AldeLin.Controls.CheckList
{
    public interface ICheckListView : IViewBase
    {
        void Init(Action<string> onItemSelectedAction, IList<ICheckListItem> items, int? focusedIndex, bool useSelectionTemplate, bool isSort, bool isShortcutEnabled);

        IList<ICheckListItem> AllItems { get; }

        void CheckItem(string id, bool deselectOthers);

        void SetRowFocus(int index);
    }
}
