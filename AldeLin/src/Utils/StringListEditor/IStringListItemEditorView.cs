/*
 * Edits one item's value and group. Init supplies captions, the current value, group index and
 * choices, plus a group-click callback with an MNRect; Value and GroupIndex read the results back.
 */
using System.Collections.Generic;
using System;
using AldeLin.ViewModelController;

namespace AldeLin.Utils.StringListEditor
{
    public interface IStringListItemEditorView : IViewBase
    {
        void Init(string description, string valueCaption, string groupCaption, string value, int groupIndex, IList<string> groups, Action<MNRect> groupClicked);
        string Value { get; }
        int GroupIndex { get;  }
        void SetGroupIndex(int groupIndex);
    }
}
