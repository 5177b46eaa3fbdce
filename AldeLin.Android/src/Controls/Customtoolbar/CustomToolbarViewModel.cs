using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AldeLin.Pages;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using GalaSoft.MvvmLight;

namespace AldeLin.Controls.Customtoolbar
{
    /// <summary>
    /// A page's toolbar: its buttons, with a "more" button where they do not fit in one row; the
    /// toolbar control sets the index the "more" button goes to and opens or closes the rows.
    /// </summary>
    public class CustomToolbarViewModel : ViewModelBase
    {
        private IList<MNMenuItem> _MenuItems;
        private int _ShowMoreButtonIndex = -1;
        private int _IconSize;
        private bool _DisplayLongerCaption;

        public ObservableCollection<PageToolbarItemViewModel> Items { get; private set; } = new ObservableCollection<PageToolbarItemViewModel>();

        public Action ToolbarClosingNeeded;
        public Action<IList<MNMenuItem>> ItemsChanged;
        public Action<MNOrientation> OrientationChanged;
        public Action<bool> ShowOrHideMoreToolbar;
        public Func<MNRect, uint, Task> AnimateToolbarSizeChange;

        public int IconSize
        {
            get => _IconSize;
            set
            {
                _IconSize = value;
                RaisePropertyChanged(nameof(IconSize));
            }
        }

        public bool DisplayLongerCaption
        {
            get => _DisplayLongerCaption;
            set
            {
                _DisplayLongerCaption = value;
                RaisePropertyChanged(nameof(DisplayLongerCaption));
            }
        }

        /// <summary>
        /// Where the "more" button goes, -1 when every button fits; a new index lays the buttons
        /// out again.
        /// </summary>
        public int ShowMoreButtonIndex
        {
            get => _ShowMoreButtonIndex;
            set
            {
                if (_ShowMoreButtonIndex == value)
                    return;

                _ShowMoreButtonIndex = value;
                if (_MenuItems != null)
                {
                    ApplyItems();
                }
            }
        }

        private MNMoreToolbarMenuItem MoreItem => Items.Select(i => i.Item).OfType<MNMoreToolbarMenuItem>().FirstOrDefault();

        public void UpdateItems(IList<MNMenuItem> items)
        {
            _MenuItems = items;
            ApplyItems();
            ItemsChanged?.Invoke(items);
        }

        private void ApplyItems()
        {
            var changes = ToolbarHelper.Update(Items.Select(i => i.Item).ToList(), _MenuItems, _ShowMoreButtonIndex);
            ToolbarHelper.UpdateButtons(Items, changes);
        }

        /// <summary>
        /// The "more" button was pressed (or the rows must close): flips the button's state and
        /// lets the toolbar control open or close the rows.
        /// </summary>
        public void HandleShowMoreOrLess(bool closeToolbar)
        {
            var moreItem = MoreItem;
            if (moreItem != null)
            {
                moreItem.IsOpened = !moreItem.IsOpened;
            }

            ShowOrHideMoreToolbar?.Invoke(closeToolbar);
        }

        /// <summary>
        /// Shows all buttons, opening the rows when they are closed.
        /// </summary>
        public void ShowInPopUp()
        {
            var moreItem = MoreItem;
            if (moreItem != null && !moreItem.IsOpened)
            {
                HandleShowMoreOrLess(false);
            }
        }

        public void CloseToolbarIfOpened()
        {
            var moreItem = MoreItem;
            if (moreItem != null && moreItem.IsOpened)
            {
                moreItem.IsOpened = false;
                ToolbarClosingNeeded?.Invoke();
            }
        }

        /// <summary>
        /// True when no rows are open any more (the buttons were laid out again without an open
        /// "more" button), so the control only has to forget its opened state.
        /// </summary>
        public bool OnResetToolbarView()
        {
            var moreItem = MoreItem;
            return moreItem == null || !moreItem.IsOpened;
        }

        public void OnOrientationChanged(MNOrientation orientation)
        {
            OrientationChanged?.Invoke(orientation);
        }

        public void Destroy()
        {
            foreach (var item in Items)
            {
                item.Destroy();
            }

            ToolbarClosingNeeded = null;
            ItemsChanged = null;
            OrientationChanged = null;
            ShowOrHideMoreToolbar = null;
            AnimateToolbarSizeChange = null;
            _MenuItems = null;
            Cleanup();
        }
    }
}
