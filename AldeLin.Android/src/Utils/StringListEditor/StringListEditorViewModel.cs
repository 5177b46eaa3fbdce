/*
 * Shows an editable list of strings as bindable rows, each with an optional group label, and
 * reports row taps, delete taps and new-item taps back to the caller through callbacks that take
 * the row's index. Init must run first: it stores the callbacks and group names and builds the
 * rows. AddItem, UpdateItem and RemoveItem then keep the rows matched to the caller's list by
 * position. Destroy releases the callbacks.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AldeLin.Common.ViewModelController;

namespace AldeLin.Utils.StringListEditor
{
    public class StringListEditorViewModel : MNViewModelBase, IStringListEditorView
    {
        private Action<int> _ItemSelected;

        private Action<int> _ItemDeleteClicked;
        public RelayCommand<StringListEditorItemViewModel> ItemSelectedCommand {get; set;}
        public RelayCommand<StringListEditorItemViewModel> ItemDeleteCommand { get; set; }
        public RelayCommand NewItemCommand { get; set; }

        public class StringListEditorItemViewModel : ViewModelBase
        {
            public string Value { get; set; }
            public string Group { get; set; }
            public bool IsGroupVisible { get; private set; }

            public StringListEditorItemViewModel(string value, string group, bool isGrouped)
            {
                Value      = value;
                Group      = group;
                IsGroupVisible = isGrouped;
            }
            /// <summary>
            /// Value always raises a change notification, while Group is replaced and raised only
            /// when grouping is on; IsGroupVisible keeps the value it got in the constructor.
            /// </summary>
            public void Update(string value, string group, bool isGrouped)
            {
                Value = value;
                RaisePropertyChanged(nameof(Value));
                if (isGrouped)
                {
                    Group = group;
                    RaisePropertyChanged(nameof(Group));
                }
            }
        }

        private ObservableCollection<StringListEditorItemViewModel> _Items;
        public ObservableCollection<StringListEditorItemViewModel> Items
        {
            get { return _Items; }
            set
            {
                _Items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        private Action _NewItemClicked;

        public StringListEditorViewModel()
        {
            this.ItemSelectedCommand      = new RelayCommand<StringListEditorItemViewModel>(OnItemSelectedCommand);
            this.ItemDeleteCommand        = new RelayCommand<StringListEditorItemViewModel>(OnItemDeletedCommand);
            this.NewItemCommand           = new RelayCommand(OnNewItemCommand);
        }

        private IList<string> _Groups;
        /// <summary>
        /// True whenever Init received a non-null groups list, even an empty one.
        /// </summary>
        public bool IsGroupVisible { get { return _Groups != null; } }

        public string DeleteImagePath { get; private set; }

        public void Init(IList<StringListEditorItem> items, Action<int> itemSelected, Action<int> itemDeleteClicked, Action newItemClicked, 
                             IList<string> groups,
                             string deleteImagePath)
        {
            _ItemSelected      = itemSelected;
            _ItemDeleteClicked = itemDeleteClicked;
            _NewItemClicked    = newItemClicked;
            _Groups            = groups;

            ObservableCollection<StringListEditorItemViewModel> items1 = new ObservableCollection<StringListEditorItemViewModel>();
            for (int i = 0; i < items.Count; i++)
                items1.Add(CreateItemVm(items[i]));

            // The rows are built in a local collection and assigned once, so the view gets a
            // single Items change rather than one notification per row.
            Items = items1;

            DeleteImagePath = deleteImagePath;
        }

        public void AddItem(StringListEditorItem item, int index)
        {
            // The index is a position in Items; passing Items.Count appends the row at the end.
            Items.Insert(index, CreateItemVm(item));
        }

        private StringListEditorItemViewModel CreateItemVm(StringListEditorItem item)
        {
            // The label is found by position in the groups list, so GroupIndex 1 with groups ["A",
            // "B"] gives "B"; without groups the label is null.
            return new StringListEditorItemViewModel(item.Value, IsGroupVisible ? _Groups[item.GroupIndex] : null, IsGroupVisible);
        }

        public void UpdateItem(StringListEditorItem item, int index)
        {
            // Changes the existing row in place rather than replacing it, so the row keeps its
            // place and identity in the collection.
            _Items[index].Update(item.Value, IsGroupVisible ? _Groups[item.GroupIndex] : null, IsGroupVisible);
        }

        public void RemoveItem(int index)
        {
            Items.RemoveAt(index);
        }

        public void OnItemDeletedCommand(StringListEditorItemViewModel itemVM)
        {
            // IndexOf gives the row's current position, so indexes stay correct after earlier
            // inserts or removals; a row not in Items gives -1, which is passed on unchanged.
            _ItemDeleteClicked(Items.IndexOf(itemVM));
        }

        public void OnItemSelectedCommand(StringListEditorItemViewModel itemVM)
        {
            _ItemSelected(Items.IndexOf(itemVM));
        }

        private void OnNewItemCommand()
        {
            _NewItemClicked();
        }

        public override void Destroy()
        {
            // Clears the stored callbacks so this view model no longer holds references to the
            // caller's handlers.
            this._ItemSelected      = null;
            this._ItemDeleteClicked = null;
            this._NewItemClicked    = null;
            base.Destroy();
        }


    }
}
