/*
 * Manages an editable list of string items, optionally sorted into named groups, shown in a list
 * view with a modal editor for each item. The main controller keeps its own copy of the items and
 * mirrors each change into its view at the same index, so the two lists must stay aligned.
 * Selecting an item or asking for a new one opens a StringListItemEditorController in a modal
 * dialog. Only an OK close with a non-empty value writes the result back, at a position chosen by
 * FindPlaceOfItem.
 */
using AldeLin.Resources.Strings;
using AldeLin.Utils.Modal;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Utils.StringListEditor
{
    public class StringListEditorItem
    {
        public string Value { get; set; }
        /// <summary>
        /// Zero-based index into the controller's groups list; it affects placement only when
        /// groups are given.
        /// </summary>
        public int GroupIndex { get; set; }
    }

    internal class StringListEditorController : ControllerWithViewBase
    {
        private List<StringListEditorItem> _Items;
        private List<string> _Groups;
        private string _ItemEditorTitle;
        private string _ItemEditorDescription;
        private string _ItemEditorValueCaption;
        /// <summary>
        /// Optional mapping from a stored value to the text shown in the view; when null, the view
        /// receives the stored items themselves.
        /// </summary>
        private Func<string, string> _ValueToVisibleValueFunc;

        /// <summary>
        /// Group given to the blank item of the next new entry. It is updated after each confirmed
        /// edit, so consecutive additions land in the same group.
        /// </summary>
        private int _LastGroupIndex = 0;

        private bool IsGrouped => _Groups != null;
        private IStringListEditorView RealView => (IStringListEditorView)View;

        public StringListEditorController(IList<StringListEditorItem> items, string itemEditorTitle, string itemEditorDescription, string itemEditorValueCaption, List<string> groups, 
                                          Func<string, string> valueToVisibleValueFunc, IStringListEditorView view) : base(view)
        {
            _ItemEditorTitle = itemEditorTitle;
            _ItemEditorDescription = itemEditorDescription;
            _ItemEditorValueCaption = itemEditorValueCaption;
            // Copied into a new list so that insertions and removals here do not touch the
            // caller's collection; callers read the result back through GetItems.
            _Items = items.ToList();
            _Groups = groups;
            _ValueToVisibleValueFunc = valueToVisibleValueFunc;

            // When a mapping exists, the view gets converted copies, so its entries are separate
            // objects from _Items and are matched only by index.
            RealView.Init((valueToVisibleValueFunc == null ? _Items : _Items.Select(i => ConvertItemToVisible(i)).ToList()), OnItemSelectClicked, OnItemDeleteClicked, OnNewItemClicked,
                          groups, IconFactory.Instance.GetAppImagePath(AppImageType.delete, IconViewType.DialogContent));
        }

        private StringListEditorItem ConvertItemToVisible(StringListEditorItem item)
        {
            return new StringListEditorItem() { Value = _ValueToVisibleValueFunc(item.Value), GroupIndex = item.GroupIndex };
        }

        private void OnNewItemClicked()
        {
            EditItemOrCreatItem(null);
        }

        /// <summary>
        /// Removes at the same index from both lists, which relies on _Items and the view being in
        /// the same order.
        /// </summary>
        private void OnItemDeleteClicked(int index)
        {
            _Items.RemoveAt(index);
            RealView.RemoveItem(index);
        }

        private void OnItemSelectClicked(int index)
        {
            EditItemOrCreatItem(_Items[index]);
        }

        private void EditItemOrCreatItem(StringListEditorItem oriItem)
        {
            IStringListItemEditorView editorView = MNPlatform.Inst.ViewFactory.CreateStringListItemEditorView();
            // Edits either a new item carrying the last used group or the selected item itself.
            // The editor reads its initial values from it, and GetItem later returns a fresh
            // object.
            StringListItemEditorController controller = new StringListItemEditorController(_ItemEditorDescription, _ItemEditorValueCaption, oriItem == null ? new StringListEditorItem() { GroupIndex = _LastGroupIndex } : oriItem, _Groups, editorView);
            // Set only by the OK handler after validation, so a Cancel close leaves the list
            // unchanged.
            bool isClosedByOk = false;
            List<ModalDialogButton> buttons = new List<ModalDialogButton>
            {
                new ModalDialogButtonRound(ModalDialogButtonType.OK, null, rect =>
                {
                    // An empty value is refused with an error message, and the handler returns
                    // false without setting isClosedByOk.
                    if (string.IsNullOrEmpty(controller.GetItem().Value))
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.FORMAT_ERROR);
                        return false;
                    }
                    isClosedByOk = true;
                    return true;
                }
                ),
                new ModalDialogButtonRound(ModalDialogButtonType.Cancel)
            };
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this, _ItemEditorTitle, controller, buttons, ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, byButton =>
            {
                if (isClosedByOk)
                {
                    StringListEditorItem item = controller.GetItem();
                    StringListEditorItem visibleItem;
                    if (_ValueToVisibleValueFunc == null)
                    {
                        visibleItem = item;
                    }
                    else
                    {
                        visibleItem = ConvertItemToVisible(item);
                    }
                    _LastGroupIndex = item.GroupIndex;
                    // Positions are computed while oriItem is still in _Items. IndexOf finds it by
                    // reference, since StringListEditorItem does not override Equals.
                    FindPlaceOfItem(oriItem, item, out var oriIndex, out var newIndex);
                    if (oriItem != null)
                    {
                        _Items.RemoveAt(oriIndex.Value);
                        // Removing the old entry shifts later items down by one, so a target after
                        // it moves back by one. Example: with groups [0,0,1,2], moving the item at
                        // index 1 to group 1 gives 3 from FindPlaceOfItem; after removal the
                        // insert goes to 2, giving [0,1,1,2].
                        if (oriIndex.Value < newIndex)
                        {
                            newIndex = newIndex - 1;
                        }
                    }
                    _Items.Insert(newIndex, item);

                    if (oriItem == null) //new
                    {
                        RealView.AddItem(visibleItem, newIndex);
                    }
                    else
                    {
                        // An unchanged position updates the row in place; otherwise the view
                        // repeats the remove-then-insert just done on _Items.
                        if (oriIndex.Value == newIndex)
                        {
                            RealView.UpdateItem(visibleItem, newIndex);
                        }
                        else
                        {
                            RealView.RemoveItem(oriIndex.Value);
                            RealView.AddItem(visibleItem, newIndex);
                        }
                    }
                }
            }); 
        }

        /// <summary>
        /// Returns the old index of oriItem (null for a new item) and the index at which the edited
        /// item should be inserted, counted in _Items before oriItem is removed.
        /// </summary>
        private void FindPlaceOfItem(StringListEditorItem oriItem, StringListEditorItem newItem, out int? oriIndex, out int newIndex)
        {
            if (oriItem == null)
            {
                oriIndex = null;
            }
            else
            {
                oriIndex = _Items.IndexOf(oriItem);
            }
            if (IsGrouped)
            {
                // A new item, or one moved to another group, goes right after the last item whose
                // group is not greater than its own, scanning from the end; if none qualifies it
                // goes first. If _Items is ordered by GroupIndex, this keeps it ordered.
                if (oriItem == null || oriItem.GroupIndex != newItem.GroupIndex)
                {
                    int? index = null;
                    for (int i = _Items.Count - 1; i >= 0 ; i--)
                    {
                        if (_Items[i].GroupIndex <= newItem.GroupIndex)
                        {
                            index = i + 1;
                            break;
                        }
                    }
                    if (index == null)
                    {
                        newIndex = 0;
                    }
                    else
                    {
                        newIndex = index.Value;
                    }
                }
                else
                {
                    newIndex = oriIndex.Value;
                }
            }
            else
            {
                // Without groups, a new item is appended and an edited one keeps its place.
                if (oriItem == null)
                {
                    newIndex = _Items.Count;
                }
                else
                {
                    newIndex = oriIndex.Value;
                }
            }
        }

        /// <summary>
        /// Returns the controller's own list, not a copy, reflecting every confirmed edit and
        /// deletion.
        /// </summary>
        public List<StringListEditorItem> GetItems()
        {
            return _Items;
        }

        public override void Destroy()
        {
            _ValueToVisibleValueFunc = null;

            base.Destroy();
        }
    }

    /// <summary>
    /// Backs the modal editor of a single item. The view holds the value and group being edited,
    /// and this controller turns them back into an item and offers the group picker.
    /// </summary>
    internal class StringListItemEditorController : ControllerWithViewBase
    {
        private List<string> _Groups;
        
        private IStringListItemEditorView RealView => (IStringListItemEditorView)View;

        public StringListItemEditorController(string description, string valueCaption, StringListEditorItem item, List<string> groups, IStringListItemEditorView view) : base(view)
        {
            view.Init(description, valueCaption, Strings.RFID_EMULATION_ADD_GROUP_LABEL, item.Value, item.GroupIndex, groups, OnGroupClicked);
            _Groups = groups;
        }

        /// <summary>
        /// Builds a new item from the view's current value and group on every call.
        /// </summary>
        public StringListEditorItem GetItem()
        {
            return new StringListEditorItem() { Value = RealView.Value, GroupIndex = RealView.GroupIndex };
        }

        public void OnGroupClicked(MNRect rect)
        {
            List<MNMenuItem> menuItems = new List<MNMenuItem>();
            for (int i = 0; i < _Groups.Count; i++)
            {
                // Menu ids are the group indexes as strings, parsed back when a group is picked.
                menuItems.Add(new MNMenuItem(i.ToString(), _Groups[i]));
            }
            MNPlatform.Inst.ModalMenuHandler.Show(menuItems, menuId =>
            {
                RealView.SetGroupIndex(int.Parse(menuId));
            }, this, rect);
        }
    }
}
