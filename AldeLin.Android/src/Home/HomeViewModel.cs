/*
 * Holds the home page's groups of items and forwards user actions to callbacks supplied by Init.
 * SetItems replaces the whole group collection from rows. ShowRowChanges applies incremental
 * property updates and moves focus. Focus is applied through the SelectedItem and SelectedHomeItem
 * setters, which ask the view to scroll to the newly selected entry. Init must run before commands
 * or icon sizes are used, because the item delegate and PageStyle are only set there. Destroy
 * tears down the groups and drops every callback and command.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AldeLin.Pages;
using AldeLin.Style;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AldeLin.Home
{
    public class HomeViewModel : PageViewModelBase, IHomeView
    {
        public Action OnDestroy;
        /// <summary>
        /// Invoked by the SelectedHomeItem setter with the newly selected item, so the view can
        /// scroll it into sight.
        /// </summary>
        public Action<HomeItemViewModel> ScrollToHomeItemAction;
        /// <summary>
        /// Invoked by the SelectedItem setter with the newly selected group.
        /// </summary>
        public Action<HomeGroupItemViewModel> ScrollToGroupItemAction;

        private HomeGroupItemViewModel _SelectedItem;
        private HomeItemViewModel _SelectedHomeItem;
        /// <summary>
        /// Set by Init; OnItemButtonCommand calls it without a null check, so Init must come first.
        /// </summary>
        private System.Action<HomeItemRow, bool> _ItemClickedDelegate;
        /// <summary>
        /// Takes (open, row): true asks to open, false to close; the opened and closing commands
        /// pass a null row.
        /// </summary>
        private System.Action<bool, HomeGroupItemRow> _GroupViewShowHideDelegate;

        /// <summary>
        /// A non-null value raises the change and then asks the view to scroll to it; null only
        /// raises the change.
        /// </summary>
        public HomeGroupItemViewModel SelectedItem
        {
            get => _SelectedItem;
            set
            {
                _SelectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));

                if (_SelectedItem != null)
                {
                    ActionHelper.Call(ScrollToGroupItemAction, _SelectedItem);
                }
            }
        }

        public HomeItemViewModel SelectedHomeItem
        {
            get => _SelectedHomeItem;
            set
            {
                _SelectedHomeItem = value;
                RaisePropertyChanged(nameof(SelectedHomeItem));

                if (_SelectedHomeItem != null)
                {
                    ActionHelper.Call(ScrollToHomeItemAction, _SelectedHomeItem);
                }
            }
        }

        public ObservableCollection<HomeGroupItemViewModel> Groups { get; set; }
        public RelayCommand<HomeItemViewModel> ItemButtonCommand
        {
            get;
            set;
        }
        public RelayCommand<HomeGroupItemViewModel> GroupButtonCommand
        {
            get;
            set;
        }
        public double CurrentScrollPosition { get; set; }
        public HomePageStyle PageStyle { get; set; }
        /// <summary>
        /// Reads PageStyle, which only Init sets, so this depends on Init having run.
        /// </summary>
        public int GroupIconSize => PageStyle.GroupIconSize;
        public int HomePageIconSize => PageStyle.IconSize;
        public HomeGroupItemRow LastHomeGroupItem { get; private set; }
        public HomeViewModel()
        {
            this.ItemButtonCommand = new RelayCommand<HomeItemViewModel>(OnItemButtonCommand);
            this.GroupViewClosingCommand = new RelayCommand(OnGroupViewClosingCommand);
            this.GroupViewOpenedCommand = new RelayCommand(OnGroupViewOpenedCommand);
            this.GroupButtonCommand = new RelayCommand<HomeGroupItemViewModel>(OnGroupItemCommand);
        }

        /// <summary>
        /// Passes the opposite of the group's expanded state, so a collapsed group is asked to open
        /// and an expanded one to close.
        /// </summary>
        private void OnGroupItemCommand(HomeGroupItemViewModel obj)
        {
            this._GroupViewShowHideDelegate(!obj.IsExpanded, obj.Item);
        }

        public void Init(Action<HomeItemRow, bool> onItemClicked, Action<bool, HomeGroupItemRow> onGroupViewOpenedClosed, Action onLoaded, HomePageStyle homeStyle)
        {
            this._ItemClickedDelegate = onItemClicked;
            this._GroupViewShowHideDelegate = onGroupViewOpenedClosed;
            SetOnLoadedDelegate(onLoaded);
            this.PageStyle = homeStyle;
        }
        public RelayCommand GroupViewOpenedCommand { get; set; }
        private void OnGroupViewOpenedCommand()
        {
            if (_GroupViewShowHideDelegate != null)
            {
                this._GroupViewShowHideDelegate(true, null);
            }
        }
        public RelayCommand GroupViewClosingCommand { get; set; }
        private void OnGroupViewClosingCommand()
        {
            if (_GroupViewShowHideDelegate != null)
            {
                this._GroupViewShowHideDelegate(false, null);
            }
        }
        /// <summary>
        /// BeforeGroupsChanged runs before the old collection is replaced. Last needs at least one
        /// row and throws on an empty list. The collection is rebuilt through the overridable
        /// factory, so bindings learn of it only through the raised change.
        /// </summary>
        public void SetItems(List<HomeGroupItemRow> items)
        {
            if (BeforeGroupsChanged != null)
            {
                this.BeforeGroupsChanged();
            }
            this.LastHomeGroupItem = items.Last();
            this.Groups = new ObservableCollection<HomeGroupItemViewModel>(items.Select(i => this.CreateHomeGroupItemViewModel(i)));

            RaisePropertyChanged(nameof(Groups));
        }

        /// <summary>
        /// Derived view models can override this to wrap rows in their own group view model type.
        /// </summary>
        public virtual HomeGroupItemViewModel CreateHomeGroupItemViewModel(HomeGroupItemRow row)
        {
            return new HomeGroupItemViewModel(row);
        }
        /// <summary>
        /// The index is a position in Groups; like the group command, it asks to toggle that
        /// group's expanded state.
        /// </summary>
        public void GroupItemClicked(int index)
        {
            if (this._GroupViewShowHideDelegate != null)
            {

                this._GroupViewShowHideDelegate(!Groups[index].IsExpanded, Groups[index].Item);
            }
        }
        public Action BeforeGroupsChanged;
        public Action FocusChanged;
        /// <summary>
        /// Applies group updates first, then item updates. Each changed property is forwarded to
        /// the matching view model. With a SetRowFocus action, focus moves to the focused row, and
        /// the other kind of selection is cleared so that only one of group and item stays
        /// selected.
        /// </summary>
        public void ShowRowChanges(HomeGroupItemRowAction? groupAction, Dictionary<HomeRowId, List<HomeGroupItemRowProperty>> groupRowChanges,
            HomeItemRowAction?  itemAction, Dictionary<HomeRowId, List<HomeItemRowProperty>> rowChanges)
        {
            if (groupRowChanges != null)
            {
                foreach (var groupChanges in groupRowChanges)
                {
                    // Groups are matched by RowId, not position, unlike item rows below.
                    var row = Groups.FirstOrDefault(x => x.Item.RowId == groupChanges.Key);
                    var item = row.Item;
                    foreach (var property in groupChanges.Value)
                    {
                        row.OnPropertyChanged(property);

                    }

                    if (groupAction != null  
                        && groupAction == HomeGroupItemRowAction.SetRowFocus
                        && item.IsFocused)
                    {
                        // Selection only changes when a different group gains focus, so repeating
                        // focus on the same group neither scrolls again nor fires FocusChanged.
                        if (this.SelectedItem == null || this.SelectedItem.Item.RowId != item.RowId)
                        {
                            this.SelectedItem = Groups.FirstOrDefault(x => x.Item.RowId == item.RowId);
                            this.SelectedHomeItem = null;
                            if (FocusChanged != null)
                            {
                                this.FocusChanged();
                            }
                        }

                    }

               }
            }

            // A focus action only needs the selection refreshed; any other action signals the
            // whole Groups collection.
            if (groupAction != null && groupAction == HomeGroupItemRowAction.SetRowFocus)
            {
                RaisePropertyChanged(nameof(SelectedItem));
            }
            else
            {
                RaisePropertyChanged(nameof(Groups));
            }

            if (rowChanges == null) { return; }
            
            foreach (var rowChange in rowChanges)
            {
                // Item rows are reached by position: GroupId indexes Groups and ItemIndex, which
                // must have a value, indexes Items, so GroupId 2 and ItemIndex 3 reach
                // Groups[2].Items[3].
                var row = Groups[rowChange.Key.GroupId].Items[rowChange.Key.ItemIndex.Value];
                foreach (var property in rowChange.Value)
                {
                    row.OnPropertyChanged(property);
                }
                if (itemAction != null && itemAction == HomeItemRowAction.SetRowFocus)
                {
                    if (row.IsFocused)
                    {
                        if (this.SelectedHomeItem == null || this.SelectedHomeItem.HomeItem.RowId != row.HomeItem.RowId)
                        {
                            // The item is selected before the group is cleared, so the item's
                            // scroll request runs first.
                            this.SelectedHomeItem = this.Groups[row.HomeItem.RowId.GroupId].Items[row.HomeItem.RowId.ItemIndex.Value];
                            this.SelectedItem = null;
                            if (FocusChanged != null)
                            {
                                this.FocusChanged();
                            }
                        }

                    }
                }

            }
        }

        public void OnItemButtonCommand(HomeItemViewModel item)
        {
            _ItemClickedDelegate(item.HomeItem, true);
        }

        public override void OnToolBarCommand(PageToolbarItemViewModel selectedItem, MNRect rect)
        {

        }

        /// <summary>
        /// The base and the OnDestroy callback run first. Each group is then torn down and the
        /// collection cleared. Finally, every delegate and command is set to null so none of the
        /// view's callbacks is still held.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            if (this.OnDestroy != null)
            {
                this.OnDestroy();
            }
            if (this.Groups != null)
            {
                foreach (var group in this.Groups)
                {
                    group.Destory();
                }
                this.Groups.Clear();
            }
            this.OnDestroy = null;
            this.ScrollToHomeItemAction = null;
            this.ScrollToGroupItemAction = null;
            this.ItemButtonCommand = null;
            this._ItemClickedDelegate = null;
            this._GroupViewShowHideDelegate = null;
            this.GroupViewClosingCommand = null;
            this.GroupViewOpenedCommand = null;
            this.FocusChanged = null;
            this.BeforeGroupsChanged = null;
        }
    }
}
