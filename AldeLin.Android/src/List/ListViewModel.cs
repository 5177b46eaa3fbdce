/*
 * Keeps a list page's row view models in step with the row data it is given, and passes row
 * clicks, long clicks, quick actions and RSSI changes on to callbacks supplied by the caller. The
 * constructor builds the commands, the RSSI slider and the RFID visibility view model. The long
 * Init overload must run before any click arrives, and ReInit later refreshes flags and styles
 * without replacing callbacks. UpdateList and ShowRowChanges then drive the Items collection, the
 * selection and the map view. Destroy tears down the child view models, sets Items to null and
 * drops every stored callback, so the object should not be reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AldeLin.Card;
using AldeLin.Controls.RFIDVisibilityBar;
using AldeLin.Controls.RSSI;


using AldeLin.Pages;
using AldeLin.RFID;
using AldeLin.Style;
using AldeLin.Map;
using AldeLin.ViewModelController;
using AldeLin.Utils;

namespace AldeLin.List
{
    public class ListViewModel : PageViewModelBase, IListView
    {
        private bool _ReadOnly;
        private Action<int> _ItemClickedDel;
        private Action<int> _ItemLongClickedDel;

        /// <summary>
        /// Subclasses can return true to make UpdateList raise the Items notification and
        /// ItemsChanged even when the number of rows did not change.
        /// </summary>
        public virtual bool ForceItemsUpdate => false;

        /// <summary>
        /// Set only by Init and ReInit. When true, a new SelectedItem scrolls into view, UpdateList
        /// shows the toolbar in a pop-up and ShowSelectedIcon is forced on. When false, OnLoaded
        /// widens MaxWidth.
        /// </summary>
        public bool Selectable { get; private set; }

        public bool MultiSelectMode { get; set; }

        public bool IsRFIDPage { get; private set; }

        public ListPageStyle PageStyle { get; set; }

        public bool DisplayImage { get; private set; }

        public double ListHeight { get; set; }

        private Action<MNRect, int> _QuickActionClicked;
        private Func<int, bool, bool> _QuickEditBoolChanged;

        /// <summary>
        /// Callbacks that the view assigns directly. Destroy sets all of them to null, which is why
        /// every call to them uses the null-conditional form.
        /// </summary>
        public Action<ListItemRowViewModel> ScrollToSelectedItem;
        public Func<int, MNRect> GetToolbarBarcodeButtonRectFunc;
        public Func<int, MNRect> GetQuickActionButtonRectFunc;
        public Action OnDestroy;

        public Action FocusChanged;
        public Action ItemsChanged;
        public Action<bool> MapModeChanged;

        private Controls.RSSI.RSSISliderViewModel _RSSISliderViewModel;
        private int _GridLineCount;
        private Action<int> _RSSIValueChanged;
        private ListItemType _ListItemType;
        private ListItemRowViewModel _SelectedItem;
        private RFIDVisibilityViewModel _RFIDVisibilityViewModel;

        public bool _InitialSearchTextVisible;

        public bool _EmptyListTextVisible;
        private bool _MapMode;
        private MapViewModel _MapViewModel;

        public ObservableCollection<ListItemRowViewModel> Items { get; private set; }

        public int IconSize => PageStyle.IconSize;

        /// <summary>
        /// Phones get the screen height minus a fixed 110. Every other device gets 0.
        /// </summary>
        public double GridHeight => IsPhone ? MNPlatform.Inst.PlatformBehavior.ScreenHeight - 110 : 0;

        public RSSISliderViewModel RSSISliderViewModel
        {
            get => _RSSISliderViewModel;
            set
            {
                _RSSISliderViewModel = value;
                RaisePropertyChanged("RSSISliderViewModel");                
            }
        }

        public RFIDVisibilityViewModel RFIDVisibilityViewModel
        {
            get => _RFIDVisibilityViewModel;
            set
            {
                _RFIDVisibilityViewModel = value;
                RaisePropertyChanged("RFIDVisibilityViewModel");
            }
        }

        public int GridLineCount
        {
            get => _GridLineCount;
            set
            {
                _GridLineCount = value;
                RaisePropertyChanged("GridLineCount");
            }
        }
        

        /// <summary>
        /// Depends on _ShowRowIcon, which only UpdateList writes, and UpdateList raises this
        /// property's notification right after writing it.
        /// </summary>
        public bool IsPlaceNeededForRowIcon =>
            _ShowRowIcon == ShowIconType.ShowIconOrPlace;

        private MNThickness _ToolbarMargin = new MNThickness(0, 0, 0, 0);

        public MNThickness ToolbarMargin
        {
            get => _ToolbarMargin;
            set
            {
                _ToolbarMargin = value;
                RaisePropertyChanged("ToolbarMargin");
            }
        }

        /// <summary>
        /// The starting width limit until Init(MNThickness, int) sets one, or until OnLoaded raises
        /// it for pages that are not selectable.
        /// </summary>
        private int _MaxWidth = 1000;

        public int MaxWidth
        {
            get => _MaxWidth;
            set
            {
                _MaxWidth = value;
                RaisePropertyChanged("MaxWidth");
            }
        }

        public ListViewModel()
        {
            // Stays NaN until Init(double) supplies a height.
            ListHeight = double.NaN;

            // Both commands pass the tapped row's view model, and the handlers forward only its
            // Index to the delegates stored by Init.
            ListItemButtonCommand = new RelayCommand<ListItemRowViewModel>(OnListItemButtonCommand);
            ListItemButtonLongCommand = new RelayCommand<ListItemRowViewModel>(OnListItemButtonLongCommand);
            // The slider reports through OnRSSIValueChanged, which reads _RSSIValueChanged at call
            // time. Values that change before Init stores that delegate are therefore dropped.
            _RSSISliderViewModel = new RSSISliderViewModel(OnRSSIValueChanged);
            _RFIDVisibilityViewModel = new RFIDVisibilityViewModel();
        }

        public void Init(double listHeight)
        {
            ListHeight = listHeight;
        }

        public void Init(MNThickness toolbarMargin, int maxWidth)
        {
            ToolbarMargin = toolbarMargin;
            MaxWidth = maxWidth;
        }

        /// <summary>
        /// Stores the click, long-click, quick-action and quick-edit delegates that later handlers
        /// call, so this overload must run before any row is tapped. It also sets the page flags,
        /// style and slider value and works out the grid line count.
        /// </summary>
        public void Init(
            bool readOnly, bool displayImage, bool selectable, Action<int> itemClicked,
            Action<OfflineCardId> itemClickedCardId, Action<int> itemLongClicked,
            Action<MNRect, int> quickActionClicked, Func<int, bool, bool> quickEditBoolChanged,
            Action onLoaded, Action refreshClicked, 
            bool isRFIDPage, Action<int> rssiValueChanged, int rssiValue,
            Action<RFIDItemStatus> rfidVisibilityClicked, List<RFIDVisibilityMenuItem> rfidVisibility,
            ListPageStyle pageStyle, string[,] gridTextFormats)
        {
            _ReadOnly = readOnly;
            DisplayImage = displayImage;

            Selectable = selectable;

            _ItemClickedDel = itemClicked;
            _ItemLongClickedDel = itemLongClicked;

            _QuickActionClicked = quickActionClicked;
            _QuickEditBoolChanged = quickEditBoolChanged;

            SetOnLoadedDelegate(onLoaded);

            IsRFIDPage = isRFIDPage;            

            _RSSIValueChanged = rssiValueChanged;
            _RSSISliderViewModel.Value = rssiValue;

            // With a null list, the RFID visibility view model keeps the state it was constructed
            // with and never receives the click callback.
            if (rfidVisibility != null)
            {
                RFIDVisibilityViewModel.Init(rfidVisibilityClicked, rfidVisibility);
            }

            PageStyle = pageStyle;

            // Writes the field directly, so no GridLineCount notification is raised here.
            _GridLineCount = CalculateGridLineCount(gridTextFormats);            
        }

        /// <summary>
        /// Finds the last row of the format grid whose first or second column holds a non-null
        /// string, then maps that row count to a line count. For example, a three-row grid whose
        /// second row has a value and whose third row is all null gives 2, which returns 8.
        /// </summary>
        private int CalculateGridLineCount(string[,] gridTextFormats)
        {
            int lineCount = 0;
            // A page without grid texts has none (the core's TextFormats leaves the grid null).
            if (gridTextFormats == null)
                return 0;
            // Walks from the bottom up, so null rows in the middle do not lower the count. Only
            // columns 0 and 1 are checked.
            for (int i = gridTextFormats.GetLength(0) - 1; i >= 0; i--)
            {
                if (gridTextFormats[i, 0] != null || gridTextFormats[i, 1] != null)
                {
                    lineCount = i + 1;
                    break;
                }
            }
            // Grids whose last filled row is beyond the third, and grids with no filled row at
            // all, both return 0.
            switch (lineCount)
            {
                case 1: return 16;
                case 2: return 8;
                case 3: return 6;
                default: return 0;
            }
        }        

        /// <summary>
        /// Refreshes flags, slider value, RFID items and style for a page that has already been
        /// through Init. The delegates from Init stay as they are.
        /// </summary>
        public void ReInit(
            bool readOnly, bool displayImage, bool selectable,
            bool isRFIDPage, int rssiValue, List<RFIDVisibilityMenuItem> rfidVisibilities,
            ListPageStyle pageStyle, string[,] gridTextFormats)
        {
            _ReadOnly = readOnly;
            DisplayImage = displayImage;

            Selectable = selectable;

            IsRFIDPage = isRFIDPage;            
            // IsRFIDPage has a private setter that does not notify, so the notification is raised
            // here. Init does not raise it.
            RaisePropertyChanged("IsRFIDPage");
            
            _RSSISliderViewModel.Value = rssiValue;
            if (rfidVisibilities != null)
            {
                RFIDVisibilityViewModel.UpdateItems(rfidVisibilities);
            }

            PageStyle = pageStyle;
            _GridLineCount = CalculateGridLineCount(gridTextFormats);
        }

        /// <summary>
        /// Asks the view to scroll to the current selection, which may still be null at this point.
        /// </summary>
        public override void OnLoaded()
        {
            base.OnLoaded();
            ScrollToSelectedItem?.Invoke(SelectedItem);

            if (!Selectable)
            {
                // Completely disable stretching column size
                _MaxWidth = 9999;
            }
        }

        public void SetRFIDVisibilityItem(RFIDVisibilityMenuItem item)
        {
            RFIDVisibilityViewModel.UpdateItem(item);
        }

        public void ShowHideRFIDVisibility(bool show)
        {
            RFIDVisibilityViewModel.IsShown = show;
        }

        /// <summary>
        /// Shows at most one of the two filter panels. Each case reads the other panel's IsShown
        /// before hiding that panel, so the second argument reflects whether the other panel was
        /// visible.
        /// </summary>
        public void ShowHideRFIDVisibilitySettingPanel(RFIDFilteringPanelVisibility visibility)
        {
            switch (visibility)
            {
                case RFIDFilteringPanelVisibility.None:
                    RFIDVisibilityViewModel.ChangeVisibility(false, RFIDVisibilityViewModel.IsShown);
                    RSSISliderViewModel.ChangeVisibility(false, RSSISliderViewModel.IsShown);
                    break;
                case RFIDFilteringPanelVisibility.RSSI:
                    // This call must come before the statuses panel is hidden on the next line.
                    // Otherwise it would always see that panel as not shown.
                    RSSISliderViewModel.ChangeVisibility(true, !RFIDVisibilityViewModel.IsShown);
                    RFIDVisibilityViewModel.ChangeVisibility(false, false);
                    break;
                case RFIDFilteringPanelVisibility.Statuses:
                    RFIDVisibilityViewModel.ChangeVisibility(true, !RSSISliderViewModel.IsShown);
                    RSSISliderViewModel.ChangeVisibility(false, false);
                    break;
            }
        }

        public RelayCommand<ListItemRowViewModel> ListItemButtonCommand { get; set; }

        public void OnListItemButtonCommand(ListItemRowViewModel listItem)
        {
            // Requires the long Init overload to have run first, because _ItemClickedDel is called
            // without a null check.
            _ItemClickedDel(listItem.Index);
        }

        public void SetListItemClicked(Action<OfflineCardId> itemClicked) { }

        public RelayCommand<ListItemRowViewModel> ListItemButtonLongCommand { get; set; }

        public void OnListItemButtonLongCommand(ListItemRowViewModel listItem)
        {
            _ItemLongClickedDel?.Invoke(listItem.Index);
        }

        private ShowIconType _ShowRowIcon;

        /// <summary>
        /// The order of steps is: store the icon mode and notify, switch map mode, then reconcile
        /// Items. Item notifications fire only when the row count changed or ForceItemsUpdate is
        /// true.
        /// </summary>
        public void UpdateList(IList<ListItemRow> rows, bool isRowFocusPossible, List<MapPoint> mapPoints, bool isMapMode, ShowIconType showRowIconType)
        {
            _ShowRowIcon = showRowIconType;
            RaisePropertyChanged("IsPlaceNeededForRowIcon");
            ChangeMapMode(mapPoints, isMapMode);

            if (UpdateItemRowViewModels(rows) || ForceItemsUpdate)
            {
                RaisePropertyChanged("Items");
                ItemsChanged?.Invoke();
            }

            // Selectable pages show their toolbar as a pop-up after every list update.
            if (Selectable)
            {
                ToolbarViewModel.ShowInPopUp();
            }
        }

        public ListItemType ListItemType
        {
            get => _ListItemType;
            set
            {
                // Skips the notification when the type is unchanged. UpdateItemRowViewModels sets
                // this property once per row.
                if (value == _ListItemType)
                    return;

                _ListItemType = value;
                RaisePropertyChanged("ListItemType");
            }
        }

        /// <summary>
        /// Reuses existing row view models by position and gives each one the new row, creates view
        /// models only for extra rows, and destroys and removes any left over. Items is created
        /// here on first use, and again after Destroy has set it to null.
        /// </summary>
        protected virtual bool UpdateItemRowViewModels(IList<ListItemRow> rows)
        {
            if (Items == null)
                Items = new ObservableCollection<ListItemRowViewModel>();

            var prevItemCount = Items.Count;

            // A null or empty row list destroys every item view model before clearing the
            // collection, so none of them is left undisposed.
            if (rows == null || rows.Count == 0)
            {
                DestroyItems();
                Items.Clear();
            }
            else
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    var rowData = rows[i];
                    ListItemRowViewModel itemVM;

                    // Reuse matches by position, not by the row's Index. Slot i therefore receives
                    // whatever row now sits at i.
                    if (Items.Count > i)
                    {
                        itemVM = Items[i];
                        itemVM.ReplaceRow(rowData);
                    }
                    else
                    {
                        itemVM = CreateListItemRowViewModel(rowData);
                        // The separator is applied only to newly created view models. Reused ones
                        // keep the separator they were given when created.
                        itemVM.CellSeparator = PageStyle.CellStyle.Separator;
                        Items.Add(itemVM);
                    }
   
                    // The list type only ever moves up in enum order. For example, if one row
                    // needs an icon with a quick action and the rest need only labels, the list
                    // keeps the richer type, and it stays there after later updates and after
                    // clearing.
                    ListItemType = CalculateNewListItemType(_ListItemType, CalculateListItemType(rowData));

                    // New and reused items get the current column number only while in full-screen
                    // mode. FullScreenChanged handles switches later on.
                    if (IsFullScreenMode)
                    {
                        itemVM.ColumnNumber = ColumnNumber;
                    }
                }

                // Remove extra items
                for (int i = Items.Count - 1; i >= rows.Count; i--)
                {
                    Items[i].Destroy();
                    Items.RemoveAt(i);
                }
            }
     
            // Reports a change only when the count differs. Replacing 5 rows with 5 different rows
            // returns false, while going from 5 rows to 3 destroys items 4 and 3 and returns true.
            return Items.Count != prevItemCount;
        }

        /// <summary>
        /// Compares the enum's underlying values and keeps the larger one.
        /// </summary>
        private ListItemType CalculateNewListItemType(ListItemType oldType, ListItemType newType)
        {
            if (oldType > newType)
                return oldType;

            return newType;
        }

        protected virtual ListItemRowViewModel CreateListItemRowViewModel(ListItemRow itemRow)
        {
            return new ListItemRowViewModel(itemRow);
        }

        /// <summary>
        /// The quick-action test is true when any one of three checks holds: a reserved
        /// quick-action place, an existing quick action, or a control type other than None.
        /// </summary>
        private ListItemType CalculateListItemType(ListItemRow row)
        {
            // RFID pages use one type regardless of icons or quick actions.
            if (IsRFIDPage)
                return ListItemType.RFID;

            // When images are displayed, the Cacheable variants are used. Icon together with quick
            // action wins first, then icon alone, then quick action alone.
            if (DisplayImage)
            {
                if (row.HasIcon)
                {
                    if (row.ShowQuickActionPlace ||
                        row.HasQuickAction ||
                        row.QuickActionControlType != QuickActionControlType.None)
                    {
                        return ListItemType.CacheableIconQuickAction;
                    }
                }

                if (row.HasIcon)
                    return ListItemType.CacheableIcon;

                if (row.ShowQuickActionPlace ||
                    row.HasQuickAction ||
                    row.QuickActionControlType != QuickActionControlType.None)
                {
                    return ListItemType.CacheableQuickAction;
                }

                return ListItemType.Cacheable;
            }
            else
            {
                // Without images, a quick action decides first and the icon then picks between the
                // two quick-action variants.
                if (row.ShowQuickActionPlace ||
                    row.HasQuickAction ||
                    row.QuickActionControlType != QuickActionControlType.None)
                {
                    if (row.HasIcon)
                        return ListItemType.IconQuickAction;

                    return ListItemType.QuickAction;
                }

                if (row.HasIcon)
                    return ListItemType.IconLabels;

                return ListItemType.JustLabels;
            }
        }

        /// <summary>
        /// Each dictionary key is a row Index, not a position in Items. Keys with no matching view
        /// model are skipped. The NotifyDataSet notification is raised at the end in every case,
        /// even for an empty dictionary.
        /// </summary>
        public void ShowRowChanges(ListItemRowAction action, Dictionary<int, List<ListItemRowProperty>> rowChanges)
        {
            foreach (var rowChangesOfRow in rowChanges)
            {
                // Looks each key up by Index because Items is ordered by position, which need not
                // equal the row Index.
                var itemVM = Items.FirstOrDefault(x => x.Index == rowChangesOfRow.Key);
                if (itemVM != null)
                {
                    var row = itemVM.Row;

                    foreach (var prop in rowChangesOfRow.Value)
                    {
                        itemVM.OnPropertyChanged(prop);

                        // In map mode, an IsOpen change is copied to the map point that has the
                        // same index, and the map scrolls to that point when it opens.
                        if (MapMode && _MapViewModel != null && _MapViewModel.Points != null && prop == ListItemRowProperty.IsOpen)
                        {
                            var point = _MapViewModel.Points.Where(p => p.Index == rowChangesOfRow.Key).FirstOrDefault();
                            if (point != null)
                            {
                                point.IsOpened = itemVM.IsOpen;
                                if (point.IsOpened == true)
                                {
                                    MapViewModel.ScrollToPoint(point);
                                }
                            }
                        }
                    }

                    // Because && binds tighter than ||, this reads as a focus action on a focused
                    // row or an opened-focus action on an open row. The selection is replaced only
                    // when it is empty or points at a different row.
                    if (action == ListItemRowAction.SetRowFocus && row.IsFocused ||
                        action == ListItemRowAction.SetOpenedFocus && row.IsOpen)
                    {
                        if (SelectedItem == null || SelectedItem.Row == null || SelectedItem.Index != row.Index)
                        {
                            SelectedItem = itemVM;
                        }
                    }
                    else if (action == ListItemRowAction.SetSelected && 
                        row.Selected && rowChangesOfRow.Value.Contains(ListItemRowProperty.Selected))
                    {
                        // Writes the field directly, so a multi-select change neither scrolls nor
                        // raises SelectedItem notifications.
                        _SelectedItem = itemVM;
                    }
                }
            }

            // ShowSelectedIcon depends on MultiSelectMode, so it is notified along with it.
            if (action == ListItemRowAction.MultiSelectModeOn || action == ListItemRowAction.MultiSelectModeOff)
            {
                MultiSelectMode = action == ListItemRowAction.MultiSelectModeOn;
                RaisePropertyChanged("MultiSelectMode");
                RaisePropertyChanged("ShowSelectedIcon");
            }

            RaisePropertyChanged("NotifyDataSet");
        }

        public void SetInitialSearchLabelVisible(bool showInitial, bool showEmptyList)
        {
            InitialSearchTextVisible = showInitial;
            EmptyListTextVisible = showEmptyList;
        }

        /// <summary>
        /// Passes the item's Id and rect to the toolbar delegate from the base class, with null as
        /// the third argument. Destroy sets that delegate to null.
        /// </summary>
        public override void OnToolBarCommand(PageToolbarItemViewModel toolbarItem, MNRect rect)
        {
            _DelToolBarClicked?.Invoke(toolbarItem.Id, rect, null);
        }

        public void SetToolbarItemText(string id, string text)
        {
            // First throws InvalidOperationException when no toolbar item has this id.
            ToolbarViewModel.Items.Where(x => x.Id == id).First().SetTitle(text);
            RaiseToolbarChanged();
        }

        /// <summary>
        /// Checks top-level toolbar items and one level of children inside MNMenuItemGroup items. A
        /// match on a child returns the rect of its parent group's button at position i.
        /// </summary>
        public MNRect GetToolbarItemRect(string id)
        {
            for (int i = 0; i < ToolbarViewModel.Items.Count; i++)
            {
                if (ToolbarViewModel.Items[i].Id == id)
                {
                    return GetToolbarBarcodeButtonRectFunc(i);
                }
                else if (ToolbarViewModel.Items[i].Item is MNMenuItemGroup)
                {
                    foreach (var item in ((MNMenuItemGroup)ToolbarViewModel.Items[i].Item).Items)
                    {
                        if (item.Id == id)
                        {
                            return GetToolbarBarcodeButtonRectFunc(i);
                        }
                    }
                }
            }
            // Reached only when no item or group child has the id.
            throw new Exception("Invalid toolbar button: " + id);
        }

        public ListItemRowViewModel SelectedItem
        {
            get => _SelectedItem;
            set
            {
                // Null is ignored, so the selection cannot be cleared through this setter.
                if (value == null)
                    return;

                _SelectedItem = value;

                // Only selectable pages scroll on assignment. ScrollToItem triggers the scroll
                // itself for the other pages.
                if (Selectable) ScrollToSelectedItem?.Invoke(SelectedItem);

                RaisePropertyChanged("SelectedItem");
                RaisePropertyChanged("EmptyFocusedColor");
            }
        }

        public override void SetPageFocus()
        {
            base.SetPageFocus();
            FocusChanged?.Invoke();
        }

        public bool IsListItemEnabled => !_ReadOnly;

        public bool InitialSearchTextVisible
        {
            get => _InitialSearchTextVisible;
            set
            {
                _InitialSearchTextVisible = value;
                RaisePropertyChanged("InitialSearchTextVisible");
            }
        }

        public bool EmptyListTextVisible
        {
            get => _EmptyListTextVisible;
            set
            {
                _EmptyListTextVisible = value;
                RaisePropertyChanged("EmptyListTextVisible");
            }
        }

        public void ShowQuestionWithCheckbox2(string title, string question, 
            string checkBoxText, string rememberId, Action<bool, bool> resultAction)
        {
        }

        public void SetSelectionInfo(bool selectable, List<int> selectedValueFieldIndexes, 
            int? selectedVisibleValueFieldIndex, List<string> sourceFieldNames)
        {
        }

        /// <summary>
        /// When a row has been deleted and the selection was that row, the selection moves to a
        /// neighbour before scrolling. For example, with 5 items and the last one (index 4)
        /// deleted, the selection moves to index 3. Deleting index 2 keeps index 2.
        /// </summary>
        public void ScrollToItem(int index, bool isCardDeleted)
        {
            if (isCardDeleted)
            {
                if (Items.Count < 2)
                    return;

                int newIndex = -1;
                // A deleted last row falls back to the one before it. Any other index is kept as
                // it is.
                if (index >= Items.Count - 1)
                {
                    newIndex = Items.Count - 2;
                }
                else
                {
                    newIndex = index;
                }
                // The selection moves only if it is the row being deleted. Otherwise the original
                // index is scrolled to.
                if (SelectedItem == Items[index])
                {
                    
                    SelectedItem = Items[newIndex];
                    index = newIndex;
                }
            }

            // Covers the case where the delete branch was not taken and the list is empty.
            if (Items.Count == 0)
                return;

            // Selecting through the setter may already scroll on selectable pages, and the
            // explicit invoke then scrolls for every page.
            this.SelectedItem = Items[index];
            ScrollToSelectedItem?.Invoke(SelectedItem);
        }

        public void OnQuickActionClicked(MNRect rect, int index)
        {
            _QuickActionClicked?.Invoke(rect, index);
        }

        #region Multi select

        /// <summary>
        /// True in multi-select mode, on selectable pages and on RFID pages. ShowRowChanges raises
        /// its notification when multi-select mode is switched.
        /// </summary>
        public bool ShowSelectedIcon => MultiSelectMode || Selectable || IsRFIDPage;

        public MNRect GetQuickActionButtonRect(int index)
        {
            return GetQuickActionButtonRectFunc(index);
        }

        public bool OnQuickEditBoolChanged(int index, bool value)
        {
            // With no delegate stored, the change is accepted by returning true.
            return _QuickEditBoolChanged == null ? true : _QuickEditBoolChanged(index, value);
        }

        public bool MapMode
        {
            get => _MapMode;
            set
            {
                _MapMode = value;
                RaisePropertyChanged("MapMode");
            }
        }

        public MapViewModel MapViewModel
        {
            get => _MapViewModel;
            set
            {
                _MapViewModel = value;
                RaisePropertyChanged("MapViewModel");
                // MapMode is notified too, so bindings that read both properties refresh when the
                // map view model is replaced.
                RaisePropertyChanged("MapMode");
            }
        }

        /// <summary>
        /// Sets MapMode and, only when it is on, creates the map view model on first use or pushes
        /// the new points into the existing one. Turning map mode off keeps the existing map view
        /// model and its old points.
        /// </summary>
        public void ChangeMapMode(List<MapPoint> mapPoints, bool isMapMode)
        {
            MapMode = isMapMode;
            if (MapMode)
            {
                if (MapViewModel == null)
                {
                    // A map tap forwards a non-negative index to the item-click delegate and
                    // ignores negative ones.
                    MapViewModel = new MapViewModel(mapPoints, (index) =>
                    {
                        if (index >= 0)
                        {
                            _ItemClickedDel(index);
                        }
                    });
                }
                else
                {
                    // Points is set on the existing instance, so the MapViewModel notification is
                    // raised by hand.
                    MapViewModel.Points = mapPoints;
                    RaisePropertyChanged("MapViewModel");
                }
            }

            // Raised on every call, whether or not the mode changed.
            MapModeChanged?.Invoke(_MapMode);
        }

        #endregion

        #region RSSI Slider

        public void ShowHideRSSISlider(bool show)
        {
            // Leaves IsShown untouched when the value is already the requested one.
            if (RSSISliderViewModel.IsShown == show)
                return;

            RSSISliderViewModel.IsShown = show;
        }

        private void OnRSSIValueChanged(int value)
        {
            _RSSIValueChanged?.Invoke(value);
        }

        #endregion

        #region Full screen mode

        /// <summary>
        /// Full screen gives every item the column number, and leaving it sets every item's number
        /// to null, before the base class records the change. Items can be null after Destroy.
        /// </summary>
        public override void FullScreenChanged(bool isFullScreen, int columnNumber)
        {
            if (Items != null)
            {
                foreach (var itemVM in Items)
                {
                    if (isFullScreen)
                        itemVM.ColumnNumber = columnNumber;
                    else
                        itemVM.ColumnNumber = null;
                }
            }

            base.FullScreenChanged(isFullScreen, columnNumber);
        }

        #endregion

        private void DestroyItems()
        {
            if (Items == null)
                return;

            foreach (var item in Items)
            {
                item.Destroy();
            }
        }

        /// <summary>
        /// The order is: base teardown, then the OnDestroy callback while items still exist, then
        /// item, map, slider and RFID view model teardown, and finally every stored callback is set
        /// to null.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            // Runs before Items is set to null, so the callback can still reach the items.
            OnDestroy?.Invoke();

            if (Items != null)
            {
                DestroyItems();
                Items = null;
            }

            if (_MapViewModel != null)
            {
                _MapViewModel.Destroy();
            }

            if (RSSISliderViewModel != null)
            {
                RSSISliderViewModel.Destroy();
            }

            if (RFIDVisibilityViewModel != null)
            {
                RFIDVisibilityViewModel.Destroy();
            }

            // Clearing the delegates stops later clicks or updates from reaching the page that
            // created this view model.
            _ItemClickedDel = null;
            _ItemLongClickedDel = null;
            _DelToolBarClicked = null;
            _QuickActionClicked = null;            
            ListItemButtonCommand = null;
            ItemsChanged = null;
            FocusChanged = null;
            OnDestroy = null;

            GetToolbarBarcodeButtonRectFunc = null;
            GetQuickActionButtonRectFunc = null;
            _QuickEditBoolChanged = null;
            ScrollToSelectedItem = null;
            _RSSIValueChanged = null;

            MapModeChanged = null;
        }
    }
}
