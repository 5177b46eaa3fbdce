/*
 * Wraps a check list item for binding: the texts and Checked read through to the item, Checked
 * also writes to it, and focus is kept only here.
 */
using GalaSoft.MvvmLight;

namespace AldeLin.Controls.CheckList
{
    /// <summary>
    /// One row of a check list: the item with its checked and focused state.
    /// </summary>
    public class CheckListItemViewModel : ViewModelBase
    {
        private bool _IsFocused;

        public ICheckListItem Item { get; private set; }

        public CheckListItemViewModel(ICheckListItem item)
        {
            Item = item;
        }

        public string Id => Item.Id;
        public string Text => Item.Text;
        public string SelectedImagePath => Item.SelectedImagePath;

        public bool Checked
        {
            get => Item.Checked;
            set
            {
                // Written to the item itself, and the change is raised even when the value is the
                // same.
                Item.Checked = value;
                RaisePropertyChanged(nameof(Checked));
            }
        }

        public bool IsFocused
        {
            get => _IsFocused;
            set
            {
                _IsFocused = value;
                RaisePropertyChanged(nameof(IsFocused));
            }
        }
    }
}
