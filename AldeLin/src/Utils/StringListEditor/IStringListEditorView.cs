/*
 * View for editing a list of strings. Init supplies items, groups, a delete icon path and
 * callbacks for selecting, deleting and adding; afterwards rows are added, updated or removed by
 * index.
 */
using System.Collections.Generic;
using System;

namespace AldeLin.Utils.StringListEditor
{
    public interface IStringListEditorView : IViewBase
    {
        void Init(IList<StringListEditorItem> items, Action<int> itemSelected, Action<int> itemDeleteClicked, Action newItemClicked, IList<string> groups, string deleteImagePath);
        void AddItem(StringListEditorItem item, int index);
        void UpdateItem(StringListEditorItem item, int index);
        void RemoveItem(int index);
    }
}
