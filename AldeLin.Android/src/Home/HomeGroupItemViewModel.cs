/*
 * Wraps a group row and its item rows in MVVM Light view models that bind to the UI, mostly by
 * reading row values straight through read-only properties. The group view model builds one child
 * view model for each item it enumerates from its group row. Rows do not raise notifications
 * themselves: callers push each change in through OnPropertyChanged, and the enum value's name is
 * raised as the property name, so enum member names must match property names for bindings to
 * refresh. Destory tears down the children before the group itself.
 */
using System.Collections.ObjectModel;
using System.Linq;

using GalaSoft.MvvmLight;
using AldeLin.ViewModelController;

namespace AldeLin.Home
{
    public class HomeGroupItemViewModel : ViewModelBase
    {
        ObservableCollection<HomeItemViewModel> _Items;
        public HomeGroupItemViewModel(HomeGroupItemRow homeGroup)
        {
            Item = homeGroup;
            // The virtual factory runs here, before the constructor body of any derived class, so
            // an override cannot rely on fields that the derived constructor sets.
            Items = new ObservableCollection<HomeItemViewModel>(Item.Select(x => CreateHomeItemViewModel(x)));
        }

        public ObservableCollection<HomeItemViewModel> Items
        {
            get
            {
                return _Items;
            }
            set
            {
                _Items = value;
                // The setter raises the change so that bindings switch to the new collection when
                // OnPropertyChanged replaces it wholesale.
                RaisePropertyChanged(nameof(Items));
            }
        }

        public bool IsGroupAndHeaderVisible
        {
            get
            {
                // IsGroup is constant true, so this reduces to a visible row that is not hidden on
                // purpose: for example, IsVisible true and IsHiddenOnPurpose false give true,
                // while either flag flipped gives false.
                return IsGroup && Item.IsVisible && !Item.IsHiddenOnPurpose;
            }
        }

        public bool IsExpanded
        {
            get
            {
                return Item.IsExpanded;
            }
        }

        public bool IsVisible
        {
            get
            {
                return Item.IsVisible;
            }
        }

        public bool IsItemIconVisible
        {
            get
            {
                return Item.IsItemIconVisible;
            }
        }

        public string ExpandedImagePath
        {
            get
            {
                return Item.ExpandedImagePath;
            }
        }

        public HomeGroupItemRow Item { get; private set; }

        public MNColor BackgroundColor
        {
            get
            {
                return Item.BackgroundColor;
            }
        }
        public MNColor NameColor
        {
            get
            {
                return Item.NameColor;
            }
        }

        public bool IsGroup
        {
            get
            {
                // Constant for groups, whereas HomeItemViewModel takes its IsGroup from the row,
                // so templates can tell the two kinds apart.
                return true;
            }
        }
        public bool IsFocused
        {
            get
            {
                return Item.IsFocused;
            }
        }

        public string Title
        {
            get
            {
                return Item.Title;
            }
        }

        public void OnPropertyChanged(HomeGroupItemRowProperty change)
        {
            // Title is refreshed on every change, including the IsExpanded case that returns early
            // below.
            RaisePropertyChanged(HomeGroupItemRowProperty.Title.ToString());

            if (change == HomeGroupItemRowProperty.IsExpanded)
            {
                RaisePropertyChanged(HomeGroupItemRowProperty.IsExpanded.ToString());
                RaisePropertyChanged(HomeGroupItemRowProperty.IsVisible.ToString());
                RaisePropertyChanged(HomeGroupItemRowProperty.ExpandedImagePath.ToString());
                // The return skips the generic raise at the end, which would repeat the IsExpanded
                // notification already sent.
                return;
            }
            else if (change == HomeGroupItemRowProperty.ItemChanged)
            {
                // Rebuilds the children with plain HomeItemViewModel instances instead of going
                // through CreateHomeItemViewModel, so an override of the factory only shapes the
                // list built in the constructor.
                Items = new ObservableCollection<HomeItemViewModel>(Item.Select(x => new HomeItemViewModel(x)));
                RaisePropertyChanged(HomeGroupItemRowProperty.BackgroundColor.ToString());
                // An item change can alter the row's visibility flags, so the derived header
                // visibility is refreshed too.
                RaisePropertyChanged(nameof(IsGroupAndHeaderVisible));
            }
            else if (change == HomeGroupItemRowProperty.IsHiddenOnPurpose)
            {
                RaisePropertyChanged(nameof(IsGroupAndHeaderVisible));
            }
            RaisePropertyChanged(change.ToString());
        }

        protected virtual HomeItemViewModel CreateHomeItemViewModel(HomeItemRow homeItemRow)
        {
            return new HomeItemViewModel(homeItemRow);
        }

        public void Destory()
        {
            // Each child is cleaned up before the list is emptied, because after Clear the
            // children can no longer be reached from here.
            foreach (var homeItem in Items)
            {
                homeItem.Destory();
            }
            Items.Clear();
            Cleanup();
        }
    }

    public class HomeItemViewModel : ViewModelBase
    {
        public HomeItemViewModel(HomeItemRow homeItem)
        {
            HomeItem = homeItem;
        }

        public string Title
        {
            get
            {
                return HomeItem.Title;
            }
        }

        public string PageName
        {
            get
            {
                return HomeItem.PageName;
            }
        }

        public Favorite.FavoriteId FavoriteId
        {
            get
            {
                return HomeItem.FavoriteId;
            }
        }

        public bool IsGroup
        {
            get
            {
                return HomeItem.IsGroup;
            }
        }

        /// <summary>
        /// Replacing the row raises no notification, so bindings keep the old values until
        /// OnPropertyChanged is called.
        /// </summary>
        public HomeItemRow HomeItem { get; set; }

        public MNColor BackgroundColor
        {
            get
            {
                return HomeItem.BackgroundColor;
            }
        }
        public MNColor NameColor
        {
            get
            {
                return HomeItem.NameColor;
            }
        }

        public string ImagePath
        {
            get
            {
                return HomeItem.ImagePath;
            }
        }
        public bool IsImageVisible
        {
            get
            {
                return HomeItem.IsImageVisible;
            }
        }
        public bool IsFocused
        {
            get
            {
                // Reads the row's IsRowFocused, but the notification is raised under the name
                // IsFocused, which matches this property.
                return HomeItem.IsRowFocused;
            }
        }
        public string UnreadCountText
        {
            get
            {
                return HomeItem.UnreadCountText;
            }
        }
        public bool IsUnreadCountVisible
        {
            get
            {
                return HomeItem.IsUnreadCountVisible;
            }
        }
        public void OnPropertyChanged(HomeItemRowProperty change)
        {
            if (change == HomeItemRowProperty.BackgroundColor)
            {
                // A background change also changes image visibility, focus and image path, so all
                // four are raised together and the method returns without the generic raise.
                RaisePropertyChanged(HomeItemRowProperty.BackgroundColor.ToString());
                RaisePropertyChanged(nameof(IsImageVisible));
                RaisePropertyChanged(HomeItemRowProperty.IsFocused.ToString());
                RaisePropertyChanged(nameof(ImagePath));
                return;
            }
            else if (change == HomeItemRowProperty.Title)
            {
                RaisePropertyChanged(nameof(Title));
                // The unread count text is refreshed alongside the title, and execution then falls
                // through to raise Title a second time.
                RaisePropertyChanged(nameof(UnreadCountText));
            }
            RaisePropertyChanged(change.ToString());
        }

        public void Destory()
        {
            Cleanup();
        }
    }
}
