/*
 * Drives a check-list view in one of three modes: single selection, multiple selection, or a sort
 * list built from plain names. The constructor prepares every item, hands them to the view with an
 * item-selected callback and then sets the initial row focus. OnItemSelected checks the item in
 * the view and runs an optional one-shot callback. OnKeyUp maps the global Up, Down and Cancel
 * shortcuts to moving the focused row and selecting it. _FocusedRowIndex and _IsOnlySelect carry
 * state from a selection to the next key press.
 */
using AldeLin.Offline;
using AldeLin.Shortcut;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Controls.CheckList
{
    public class CheckListController : ControllerBase, IEditorContoller
    {
        private bool _IsMultipleSelection;
        private Action<string> _ItemSelectedAction; //Action should be executed only one time! - that is why _ItemSelectedAction will be null after each execute

        private int? _FocusedRowIndex;
        /// <summary>
        /// Set by OnItemSelected. It is false only after re-selecting the checked item in single
        /// selection without a callback, which tells the Cancel shortcut to close the dialog.
        /// </summary>
        private bool _IsOnlySelect;

        private bool _IsSort;
        private IList<ICheckListItem> _Items;

        private bool _HandleKeys;

        /// <summary>
        /// In sort mode the list is not reported as an editor.
        /// </summary>
        bool IEditorContoller.IsEditor
        {
            get
            {
                return !_IsSort;
            }
        }

        public ICheckListView CheckListView
        {
            get { return (ICheckListView)View; }
        }

        /// <summary>
        /// Single-selection, non-sort list. The callback is stored after the chained constructor
        /// has run, so it is not yet set while the view is initialised.
        /// </summary>
        public CheckListController(ICheckListView view, IList<ICheckListItem> items, bool handleKeys, Action<string> onItemSelectedAction)
            : this(view, false, items, handleKeys, false)
        {
            _ItemSelectedAction = onItemSelectedAction;
        }

        public CheckListController(ICheckListView view, bool isMultipleSelection, IList<ICheckListItem> items, bool handleKeys, bool isSort)
            : base(view)
        {
            _IsMultipleSelection = isMultipleSelection;
            _Items = items;
            _HandleKeys = handleKeys;
            _IsSort = isSort;

            // Focus starts on the first checked item. If nothing is checked, _FocusedRowIndex
            // stays null, and Up or Down in OnKeyUp then start from the first row.
            if (_HandleKeys && items.Count > 0)
            {
                var checkedItem = items.FirstOrDefault(i => i.Checked);
                if (checkedItem != null)
                {
                    _FocusedRowIndex = items.IndexOf(checkedItem);
                }
            }

            // Every item gets the same selected-state image before the view sees the items.
            var resourceImagePath = IconFactory.Instance.GetAppImagePath(AppImageType.selected, IconViewType.DialogContent);
            foreach (var item in items)
            {
                item.SelectedImagePath = resourceImagePath;
            }

            // SetInitialFocus must follow Init so the view has rows to focus.
            this.CheckListView.Init(OnItemSelected, items, _FocusedRowIndex, _HandleKeys, _IsSort, ShortcutHelper.IsShortcutEnabled);
            SetInitialFocus();
        }

        /// <summary>
        /// Sort-mode list whose items use each name as both id and text.
        /// </summary>
        public CheckListController(ICheckListView view, Action<string> onItemSelectedAction, List<string> names, bool handleKeys)
            : this(view, false, names.Select(s => new CheckListItem() { Id = s, Text = s }).Cast<ICheckListItem>().ToList(), handleKeys, true)
        {
            _ItemSelectedAction = onItemSelectedAction;
        }


        /// <summary>
        /// Without a checked item the first row is focused, matching OnKeyUp, which treats a null
        /// index as row 0.
        /// </summary>
        private void SetInitialFocus()
        {
            if (!_IsSort && ShortcutHelper.IsShortcutEnabled)
            {
                if (_FocusedRowIndex.HasValue)
                {
                    CheckListView.SetRowFocus((int)_FocusedRowIndex);
                }
                else
                {
                    CheckListView.SetRowFocus(0);
                }
            }
        }

        /// <summary>
        /// First throws when no item has the id. In single selection without a callback,
        /// re-selecting the checked item only records that fact. Any other selection checks the
        /// item, exclusively in single selection, and runs the callback once before clearing it.
        /// </summary>
        private void OnItemSelected(string id)
		{
			var item = _Items.First(i => i.Id == id);
			_FocusedRowIndex = _Items.IndexOf(item);

            if (!_IsSort && ShortcutHelper.IsShortcutEnabled)
            {
                CheckListView.SetRowFocus((int) _FocusedRowIndex);
            }

			if (!_IsMultipleSelection && _ItemSelectedAction == null && item.Checked)
			{
				_IsOnlySelect = false;
			}
			else
			{
				_IsOnlySelect = true;
				CheckListView.CheckItem(id, !_IsMultipleSelection);
				if (_ItemSelectedAction != null)
				{
					_ItemSelectedAction(id);
					_ItemSelectedAction = null;
				}
			}
		}

        public IList<ICheckListItem> AllItems
        {
            get { return CheckListView.AllItems; }
        }

        public IList<ICheckListItem> CheckedItems
        {
            get
            {
                // Reads from the view's items, which may differ from the list the controller was
                // given.
                return AllItems.Where(item => item.Checked).ToList();
            }
        }

        /// <summary>
        /// Keys go to the base controller when the list was built without key handling or when
        /// shortcuts are off.
        /// </summary>
        private bool DoNotHandleKeys
        {
            get
            {
                return !_HandleKeys || !ShortcutHelper.IsShortcutEnabled;
            }
        }

        public override bool OnKeyUp(int key)
        {
            if (DoNotHandleKeys)
            {
                return base.OnKeyUp(key);
            }

            var globalShortcutToExecute = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);

            if (globalShortcutToExecute.HasValue)
            {
                switch (globalShortcutToExecute.Value)
                {
                    case GlobalShortcut.Cancel:
                        // With no row to select, Cancel is reported as handled only while a
                        // callback is still pending.
                        bool canClose = _ItemSelectedAction != null;
                        if (_Items.Count == 0 || !_FocusedRowIndex.HasValue)
                        {
                            return canClose;
                        }
                        else
                        {
                            OnItemSelected(_Items[_FocusedRowIndex.Value].Id);

                            if (!_IsOnlySelect)
                            {
                                // In single selection the dialog closes only when the focused item
                                // was already checked, so a first press checks it and a second
                                // press confirms.
                                MNPlatform.Inst.ModalDialogHandler.CloseTopMostDialog(this, true);
                            }

                            return true;
                        }
                    case GlobalShortcut.Up:
                    case GlobalShortcut.Down:
                        {
                            int newIndex;
                            if (globalShortcutToExecute.Value == GlobalShortcut.Up)
                            {
                                // Movement stops at the ends without wrapping, and a null index
                                // counts as 0, so Down from no focus moves to row 1. With five
                                // items and focus on row 4, Down stays on row 4 and still reports
                                // the key as handled.
                                if (_Items.Count == 0 || _FocusedRowIndex.GetValueOrDefault() == 0)
                                {
                                    return true;
                                }
                                newIndex = _FocusedRowIndex.GetValueOrDefault() - 1;
                            }
                            else
                            {
                                if (_Items.Count == 0 || _FocusedRowIndex.GetValueOrDefault() == _Items.Count - 1)
                                {
                                    return true;
                                }
                                newIndex = _FocusedRowIndex.GetValueOrDefault() + 1;
                            }
                            _FocusedRowIndex = newIndex;
                            CheckListView.SetRowFocus(_FocusedRowIndex.Value);
                            return true;
                        }
                    default:
                        break;
                }
            }
            return base.OnKeyUp(key);
        }

        public override void Destroy()
        {
            base.Destroy();
            // Clears the callback so a late selection cannot run it after the controller is
            // destroyed.
            _ItemSelectedAction = null;
        }
    }

    /// <summary>
    /// Plain data holder used by the constructor that takes only names.
    /// </summary>
    public class CheckListItem : ICheckListItem
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public bool Checked { get; set; }
        public int Index { get; set; }
        public string SelectedImagePath { get; set; }
    }
}
