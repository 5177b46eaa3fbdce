/*
 * Keeps a card page's groups and rows as observable view models and routes user taps on them to
 * callbacks supplied by the page controller. Init (or ReInit) must run first, because SetRows
 * reads PageStyle when building rows and most command handlers call the stored callbacks directly.
 * SetRows either builds Items from scratch or reconciles the existing view models with a new
 * CardItemGroupRowsContainer. ShowRowChanges then pushes property-level notifications to the
 * existing view models. The view supplies geometry and scrolling through the public Func and
 * Action fields, and Destroy clears all of them along with Items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using AldeLin.Controls.NavigationBar;
using AldeLin.ListAndCard;
using AldeLin.Pages;
using AldeLin.State;
using AldeLin.Style;
using AldeLin.ViewModelController;

namespace AldeLin.Card
{
    /// <summary>
    /// Every button command resolves to one of the callbacks stored by Init, passing the wrapped
    /// model row rather than the view model.
    /// </summary>
    public class CardViewModel : PageViewModelBase, ICardView
    {
        /// <summary>
        /// One view model per group, in the order given by SetRows. It is null before the first
        /// SetRows, after SetRows with deleteRows, and after Destroy.
        /// </summary>
        public ObservableCollection<CardItemGroupRowViewModel> Items { get; private set; }
        /// <summary>
        /// Exposes only the first group's rows. It returns null when Items is null or has no
        /// groups, and its change notification is raised only from the reconcile path of SetRows.
        /// </summary>
        public ObservableCollection<CardItemRowViewModel> Rows
        {
            get
            {
                if (Items == null)
                {
                    return null;
                }
                var firstGroup = Items.FirstOrDefault();
                if (firstGroup == null)
                {
                    return null;
                }
                return firstGroup.Items;
            }
        }

        /// <summary>
        /// Callbacks stored by Init. Apart from _ItemClicked they are invoked without a check, so
        /// they must be set before the view can fire the matching command.
        /// </summary>
        private Action<CardItemRow, MNRect, ModalDialogState> _ItemClicked;
        private Action<CardItemRow, string, MNRect> _ExtraActionClicked;
        private Action<CardItemRow, bool> _IncDecClicked;
        private Action<CardItemRow, bool> _PrevNextImageClicked;
        private Action<CardItemGroupRow> _GroupHeaderClicked;
        private Func<CardItemRow, bool> _BooleanActionClicked;
        /// <summary>
        /// Set by the view. The second argument is the row index inside the group, or null to
        /// scroll to the group itself (see ScrollToGroup).
        /// </summary>
        public Action<int, int?> ScrollToItemAction;
        private Func<string, bool> _DelNavigationToolBarClicked;
        /// <summary>
        /// Geometry providers set by the view. The Get...Rect methods that check these for null
        /// return a null rect when they are unset.
        /// </summary>
        public Func<int, int, int, MNRect> GetBarcodeButtonRectFunc = null;
        public Func<MNRect> GetRowListRectFunc = null;
        public Func<MNRect> GetToolbarItemsRectFunc = null;
        public Func<int, int, MNRect> GetRowItemsRectFunc = null;
        public Func<string, MNRect> GetToolbarButtonRectFunc = null;
        private string _BarcodeImageId;
        private string _FocusedBarcodeImageId;
        /// <summary>
        /// ItemsChanged fires at the start of every SetRows, before Items is rebuilt or reconciled.
        /// FocusChanged fires only on an unfocused-to-focused transition in SetPageFocus.
        /// </summary>
        public event Action ItemsChanged;
        public event Action FocusChanged;

        private NavigationBarViewModel _NavigationBarViewModel;
        /// <summary>
        /// Both sizes come from PageStyle, so they need Init or ReInit to have run.
        /// </summary>
        public int ExtraActionIconSize => PageStyle.IconSize;
        public int GroupExtraActionIconSize => PageStyle.GroupIconSize;

        public NavigationBarViewModel NavigationBarViewModel
        {
            get
            {
                return _NavigationBarViewModel;
            }
            set
            {
                _NavigationBarViewModel = value;
                RaisePropertyChanged(nameof(NavigationBarViewModel));
            }
        }

        private CardItemGroupRowViewModel _SelectedGroupItem;
        private CardItemRowViewModel _SelectedItem;

        public event Action OnDestroy;
        
        /// <summary>
        /// The backing field is also read directly in SetPageFocus to detect the focus transition
        /// before this property is updated.
        /// </summary>
        public bool IsPageFocused
        {
            get
            {
                return _IsPageFocused;
            }
            set
            {
                _IsPageFocused = value;
                RaisePropertyChanged("IsPageFocused");
            }
        }

        /// <summary>
        /// Each RelayCommand is bound to a handler that takes the row view model. The barcode and
        /// item commands go through overloads that pass a null rect.
        /// </summary>
        public CardViewModel()
        {
            _NavigationBarViewModel = new NavigationBarViewModel(OnNavigationToolBarCommand);
            CardItemButtonCommand = new RelayCommand<CardItemRowViewModel>(OnCardItemButtonCommand);
            ExtraActionButtonCommand = new RelayCommand<CardItemRowViewModel>(OnExtraActionButtonCommand);
            BarcodeButtonCommand = new RelayCommand<CardItemRowViewModel>(OnBarcodeButtonCommand);
            IncreaseButtonCommand = new RelayCommand<CardItemRowViewModel>(OnIncreaseButtonCommand);
            DecreaseButtonCommand = new RelayCommand<CardItemRowViewModel>(OnDecreaseButtonCommand);
            NextImageButtonCommand = new RelayCommand<CardItemRowViewModel>(OnNextImageButtonCommand);
            PreviousImageButtonCommand = new RelayCommand<CardItemRowViewModel>(OnPreviousImageButtonCommand);
            GroupButtonCommand = new RelayCommand<CardItemGroupRowViewModel>(OnGroupButtonCommand);
            BooleanActionButtonCommand = new RelayCommand<CardItemRowViewModel>(OnBooleanActionButtonCommand);           
        }

        /// <summary>
        /// groupRowChanges is keyed by group definition Id, and rowChanges by the model row's
        /// Index. An expand or collapse action short-circuits: every group re-reads IsExpanded,
        /// only groups whose value changed are notified, separators are recomputed, and the
        /// remaining arguments are ignored.
        /// </summary>
        public void ShowRowChanges(CardItemGroupRowAction? groupAction, Dictionary<string, List<CardItemGroupRowProperty>> groupRowChanges, CardItemRowAction? rowAction, Dictionary<int, List<CardItemRowPropertyChangeInfo>> rowChanges)
        {
            if (groupAction == CardItemGroupRowAction.Collapse || groupAction == CardItemGroupRowAction.Expand)
            {
                foreach (var group in Items)
                {
                    if (group.UpdateIsExpandedFromDefinition())
                    {
                        group.OnPropertyChanged(change: CardItemGroupRowProperty.IsExpanded);
                    }
                }
                CalculateSeparatorPositions();
                RaisePropertyChanged("Items");
                return;
            }

            // Each key must match an existing group's Definition.Id, since First throws otherwise.
            // Only IsVisible and Highlighted are forwarded, and an IsVisible change also makes
            // that group the selected group.
            foreach (var groupChangesOfRow in groupRowChanges)
            {
                var group = Items.First(i => i.GroupRow.Definition.Id == groupChangesOfRow.Key);
                foreach (var property in groupChangesOfRow.Value)
                {
                    if (property == CardItemGroupRowProperty.IsVisible)
                    {
                        group.OnPropertyChanged(property);
                        SelectedGroupItem = group;
                    }
                    else if (property == CardItemGroupRowProperty.Highlighted)
                    {
                        group.OnPropertyChanged(property);
                    }
                }
            }

            // The lookup takes the first row in group order whose Index equals the key, so row
            // indexes are expected to be unique across groups.
            foreach (var rowChangesOfRow in rowChanges)
            {
                CardItemRowViewModel rowVM = null;
                var groupIndex = 0;
                foreach (var group in Items)
                {
                    var currentRow = group.Items.FirstOrDefault(r => r.Row.Index == rowChangesOfRow.Key);
                    if (currentRow != null)
                    {
                        rowVM = currentRow;
                        break;
                    }
                    groupIndex++;
                }
                var row = rowVM.Row;

                foreach (CardItemRowPropertyChangeInfo change in rowChangesOfRow.Value)
                {
                    // A collection change raises one notification per changed item index, carrying
                    // that item's own property.
                    if (change is CardItemRowCollectionPropertyChangeInfo)
                    {
                        foreach (KeyValuePair<int, CardItemRowCollectionItemProperty> itemProperty in ((CardItemRowCollectionPropertyChangeInfo)change).PropertiesByItemIndex)
                        {
                            rowVM.OnPropertyChanged(change.Property, itemProperty.Key, itemProperty.Value);
                        }
                    }
                    else
                    {
                        // The text is copied before the notification below, so handlers that react
                        // to VisibleValue already see the new value in Value.Text.
                        if (change.Property == CardItemRowProperty.VisibleValue)
                        {
                            // Hack for setting up UI field value
                            rowVM.Value.Text = row.VisibleValue;
                        }

                        rowVM.OnPropertyChanged(change.Property);
                    }
                }

                // Selection moves only when the changed row now reports focus and differs by Index
                // from the current selection. A null SelectedItem is replaced directly.
                if ((rowAction.Value == CardItemRowAction.ChangeRowFocus) && (row.IsFocused))
                {
                    if (SelectedItem == null || SelectedItem.Row.Index != row.Index)
                    {
                        SelectedItem = rowVM;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes each row's separator flags from the expanded and visible state of its own
        /// group and its neighbours, then notifies Separator on every row. IsFirstItemInOpenedGroup
        /// stays true for every row except row 0 of a group whose previous group is both expanded
        /// and visible. For example, the last of three rows in group 1 gets IsLastItemInOpenedGroup
        /// only if group 1 is expanded and not IsVisible and group 2 is not expanded.
        /// </summary>
        private void CalculateSeparatorPositions()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                var openedNextGroup = CalculateNextGroupOpened(i, Items);
                for (int j = 0; j < Items[i].Items.Count; j++)
                {
                    var currentGroup = Items[i];
                    var currentRow = Items[i].Items[j];
                    currentRow.IsLastItemInOpenedGroup = (j == currentGroup.Items.Count - 1 && currentGroup.IsExpanded && !currentGroup.IsVisible && !openedNextGroup);

                    bool isFirstRow = true;
                    if (j == 0 && (currentGroup.PreviousGroupVM != null))
                    {
                        isFirstRow = !currentGroup.PreviousGroupVM.IsExpanded || !currentGroup.PreviousGroupVM.IsVisible;
                    }
                    currentRow.IsFirstItemInOpenedGroup = isFirstRow;
                    currentRow.OnPropertyChanged(CardItemRowProperty.Separator);
                }
            }
        }

        /// <summary>
        /// Reports whether the group after index is expanded, and false for the last group. For
        /// example, with 3 groups and index 2, index becomes 3, Count 3 &lt;= 3, and it returns
        /// false.
        /// </summary>
        private bool CalculateNextGroupOpened(int index, ObservableCollection<CardItemGroupRowViewModel> items)
        {
            index += 1;
            if (items.Count <= index)
            {
                return false;
            }

            return items[index].IsExpanded;
        }

        /// <summary>
        /// Takes one of two paths. When Items is null (first call or deleteRows), all group and row
        /// view models are built fresh, linked, given separators, and Items is always notified.
        /// Otherwise the existing view models are reconciled, with groups matched by Definition.Id
        /// and rows by Field.Name, and Items and Rows are notified only if something was added,
        /// removed or moved.
        /// </summary>
        public virtual void SetRows(CardItemGroupRowsContainer groups, bool deleteRows, bool workFlowInProgress)
        {
            if (deleteRows)
            {
                Items = null;
            }
            if (ItemsChanged != null)
            {
                ItemsChanged();
            }
            if (Items == null)
            {
                Items = new ObservableCollection<CardItemGroupRowViewModel>();

                for (int i = 0; i < groups.Groups.Count; i++)
                {
                    // Separator flags are computed only after all groups are added and linked,
                    // because they look at neighbouring groups.
                    var groupVM = CreateGroupViewModel(groups.Groups[i], i, PageStyle.CellStyle.Separator);
                    if (i > 0)
                    {
                        groupVM.PreviousGroupVM = Items[i-1];
                    }
                    Items.Add(groupVM);
                }

                CalculateSeparatorPositions();
                RaisePropertyChanged("Items");
                return;
            }

            var update = false;
            // Groups whose Id no longer appears in the container are removed first, so the
            // insertion indexes below count only surviving groups.
            var groupsToDelete = Items.Where(r => !groups.Groups.Any(g => g.Definition.Id == r.GroupRow.Definition.Id)).ToList();
            while (groupsToDelete.Count > 0)
            {
                Items.Remove(groupsToDelete.First());
                groupsToDelete.RemoveAt(0);
                update = true;
            }

            // New groups are inserted at their container index. Matched groups are updated where
            // they already sit and are not reordered.
            for (int i = 0; i < groups.Groups.Count; i++)
            {
                var groupRow = groups.Groups[i];
                var groupVM = Items.FirstOrDefault(gr => gr.GroupRow.Definition.Id == groupRow.Definition.Id);
                if (groupVM == null)
                {
                    groupVM = CreateGroupViewModel(groupRow, i, PageStyle.CellStyle.Separator);
                    Items.Insert(i, groupVM);
                }
                else
                {
                    // After the model is swapped, rows whose field name no longer exists are
                    // removed before the positional pass, so that pass only sees rows that still
                    // have a model.
                    groupVM.ReplaceRow(groupRow);
                    // Delete all {CardItemRowViewModel}
                    var rowsToDelete = groupVM.Items.Where(r => !groupRow.Rows.Any(nr => nr.Field.Name == r.Row.Field.Name)).ToList();
                    while (rowsToDelete.Count > 0)
                    {
                        groupVM.Items.Remove(rowsToDelete.First());
                        rowsToDelete.RemoveAt(0);
                        update = true;
                    }

                    for (int j = 0; j < groupRow.Rows.Count; j++)
                    {
                        // Rows are matched by position and field name. On a mismatch an existing
                        // view model with that field name further down is moved to this position
                        // and refreshed; only when none exists is a new view model inserted.
                        if ((groupVM.Items.Count == 0) || (groupVM.Items.Count - 1 < j) || (groupVM.Items[j].Row.Field.Name != groupRow.Rows[j].Field.Name))
                        {
                            // The search starts after j because positions before j are already
                            // settled. For example, existing [A,B,C] and new [A,C,B]: at j=1, B≠C
                            // and C is found at k=2, so Move(2,1) gives [A,C,B]; at j=2, B matches
                            // and is updated in place.
                            var existingIndex = -1;
                            for (int k = j + 1; k < groupVM.Items.Count; k++)
                            {
                                if (groupVM.Items[k].Row.Field.Name == groupRow.Rows[j].Field.Name)
                                {
                                    existingIndex = k;
                                    break;
                                }
                            }
                            if (existingIndex >= 0)
                            {
                                groupVM.Items.Move(existingIndex, j);
                                groupVM.Items[j].Update(groupRow.Rows[j], i);
                            }
                            else
                            {
                                // A new row view model gets the current group index and PageStyle
                                // padding through the overridable factory.
                                var rowVM = GenerateItemViewModel(groupRow.Rows[j], i);
                                groupVM.Items.Insert(j, rowVM);
                            }
                            // Only moves and inserts set update. Rows refreshed in place by Update
                            // do not cause an Items or Rows notification.
                            update = true;
                        }
                        else
                        {
                            groupVM.Items[j].Update(groupRow.Rows[j], i);
                        }
                    }
                }
            }

            // Groups may have been inserted or removed, so every group after the first is relinked
            // to its current predecessor.
            for (int i = 0; i < Items.Count; i++)
            {
                if (i > 0)
                {
                    Items[i].PreviousGroupVM = Items[i - 1];
                }
            }
            
            if (update)
            {
                RaisePropertyChanged("Items");
                RaisePropertyChanged("Rows");
            }
        }

        /// <summary>
        /// Builds the group through the overridable factory, applies group and cell separators from
        /// PageStyle, and builds one row view model per model row, tagged with the group's index.
        /// </summary>
        private CardItemGroupRowViewModel CreateGroupViewModel(CardItemGroupRow groupRow, int groupIndex, int separator)
        {
            var groupModel = GenerateGroupViewModel(groupRow);
            groupModel.Separator = PageStyle.GroupSeparator;
            groupModel.CellSeparator = separator;
            groupModel.Items = new ObservableCollection<CardItemRowViewModel>(groupRow.Rows.Select(row => GenerateItemViewModel(row, groupIndex)));

            return groupModel;
        }

        /// <summary>
        /// Override hooks let derived pages supply their own group and row view model types. Both
        /// SetRows paths create view models only through these.
        /// </summary>
        protected virtual CardItemGroupRowViewModel GenerateGroupViewModel(CardItemGroupRow groupRow)
        {
            return new CardItemGroupRowViewModel(groupRow);
        }

        protected virtual CardItemRowViewModel GenerateItemViewModel(CardItemRow r, int groupIndex)
        {
            var rowVM = new CardItemRowViewModel(r, groupIndex);
            rowVM.Padding = PageStyle.CellStyle.Padding;
                    
            return rowVM;
        }

        /// <summary>
        /// Stores the callbacks and page style used by the command handlers and by SetRows, and
        /// hands onLoaded to the base class.
        /// </summary>
        public void Init(Action<CardItemRow, MNRect, ModalDialogState> itemClicked, Action<CardItemRow, string, MNRect> extraActionClicked,
            Action<CardItemRow, bool> incDecClicked,
            Action<CardItemRow, bool> prevNextImageClicked,
            Func<CardItemRow, bool> booleanActionClicked,
            Action onLoaded,
            Action<CardItemGroupRow> onGroupHeaderClicked,
            Action refreshClicked,
            string barcodeImageId,            
            string focusedBarcodeImageId,           
            bool isShortcutEnabled,
            CardPageStyle pageStyle)
        {
            _ItemClicked = itemClicked;
            _ExtraActionClicked = extraActionClicked;
            _IncDecClicked = incDecClicked;
            _PrevNextImageClicked = prevNextImageClicked;
            _BooleanActionClicked = booleanActionClicked;
            SetOnLoadedDelegate(onLoaded);
            _BarcodeImageId = barcodeImageId;
            _FocusedBarcodeImageId = focusedBarcodeImageId;
            this.PageStyle = pageStyle;
            _GroupHeaderClicked = onGroupHeaderClicked;            
        }

        /// <summary>
        /// Only the style is replaced, and row view models already built are not touched here. The
        /// new style applies to view models created afterwards and to the icon size properties.
        /// </summary>
        public void ReInit(CardPageStyle pageStyle)
        {
            this.PageStyle = pageStyle;
        }

        public RelayCommand<CardItemRowViewModel> CardItemButtonCommand { get; set; }
        /// <summary>
        /// The command path has no geometry, so it passes a null rect. The modal dialog state is
        /// always passed as null.
        /// </summary>
        private void OnCardItemButtonCommand(CardItemRowViewModel row)
        {
            OnCardItemButtonCommand(row, null);
        }
        public void OnCardItemButtonCommand(CardItemRowViewModel row, MNRect rect)
        {
            if (_ItemClicked != null)
            {
                _ItemClicked(row.Row, rect, null);
            }
        }
        /// <summary>
        /// Returns the callback's answer on whether the toggle was accepted.
        /// </summary>
        public bool OnBooleanActionButtonChanged(CardItemRowViewModel rowVm)
        {
            return _BooleanActionClicked(rowVm.Row);
        }

        /// <summary>
        /// When the callback rejects the change, the row's boolean display is refreshed.
        /// </summary>
        public void OnBooleanActionButtonCommand(CardItemRowViewModel rowVm)
        {
            if (!OnBooleanActionButtonChanged(rowVm))
            {
                rowVm.RefreshBoolean();
            }
        }

        /// <summary>
        /// Replaces the callback that the extra-action and barcode commands both use.
        /// </summary>
        public void SetExtraActionClicked(Action<CardItemRow, string, MNRect> del)
        {
            _ExtraActionClicked = del;
        }

        public RelayCommand<CardItemRowViewModel> ExtraActionButtonCommand { get; set; }
        public void OnExtraActionButtonCommand(CardItemRowViewModel row)
        {
            // The action id comes from the row model and no rect is passed.
            _ExtraActionClicked(row.Row, row.Row.ExtraActionId, null);
        }

        public RelayCommand<CardItemRowViewModel> BarcodeButtonCommand { get; set; }
        /// <summary>
        /// The barcode button reuses the extra-action callback, identified by the row's BarcodeId
        /// instead of its ExtraActionId.
        /// </summary>
        public void OnBarcodeButtonCommand(CardItemRowViewModel row, MNRect rect)
        {
            _ExtraActionClicked(row.Row, row.Row.BarcodeId, rect);
        }
        private void OnBarcodeButtonCommand(CardItemRowViewModel row)
        {
            OnBarcodeButtonCommand(row, null);
        }

        public RelayCommand<CardItemRowViewModel> IncreaseButtonCommand { get; set; }
        /// <summary>
        /// The boolean tells the callback the direction: true for increase, false for decrease.
        /// </summary>
        public void OnIncreaseButtonCommand(CardItemRowViewModel row)
        {
            _IncDecClicked(row.Row, true);
        }

        public RelayCommand<CardItemRowViewModel> DecreaseButtonCommand { get; set; }
        public void OnDecreaseButtonCommand(CardItemRowViewModel row)
        {
            _IncDecClicked(row.Row, false);
        }

        public RelayCommand<CardItemGroupRowViewModel> GroupButtonCommand { get; set; }
        public RelayCommand<CardItemRowViewModel> BooleanActionButtonCommand { get; set; }
        /// <summary>
        /// Forwards the model group, not its view model, to the group header callback.
        /// </summary>
        public void OnGroupButtonCommand(CardItemGroupRowViewModel group)
        {
            _GroupHeaderClicked(group.GroupRow);
        }

        /// <summary>
        /// Forwards the toolbar item id and rect to the base class's toolbar delegate, with a null
        /// third argument.
        /// </summary>
        public override void OnToolBarCommand(PageToolbarItemViewModel selectedItem, MNRect rect)
        {
            _DelToolBarClicked(selectedItem.Id, rect, null);
        }

        /// <summary>
        /// The navigation bar reaches this callback through OnNavigationToolBarCommand with the
        /// menu item Id, and the bool result is discarded there.
        /// </summary>
        public void SetNavigationToolBarClicked(Func<string, bool> del)
        {
            _DelNavigationToolBarClicked =  del;
        }

        public void SetNavigationBarItems(bool isShown, IList<MNMenuItem> items)
        {
            NavigationBarViewModel.IsShown = isShown;
            NavigationBarViewModel.Items = items;
        }

        /// <summary>
        /// Writes IsShown only when it differs from the requested state.
        /// </summary>
        public void ShowHideNavigationBar(bool show)
        {
            if (NavigationBarViewModel.IsShown == show)
            {
                return;
            }

            NavigationBarViewModel.IsShown = show;
        }
        private void OnNavigationToolBarCommand(MNMenuItem toolbarItem)
        {
            _DelNavigationToolBarClicked(toolbarItem.Id);
        }
        public void ResetNavigationBar()
        {
            NavigationBarViewModel.ResetNavigationBar();
        }

        /// <summary>
        /// groupIndex and rowIndex index Items directly, so they must be in range. The rect is
        /// requested for the position of the "EXAC_ID_BARCODE" action within the row's
        /// ExtraActions, and an exception is thrown when the row has no such action.
        /// </summary>
        public MNRect GetBarcodeButtonRect(int groupIndex, int rowIndex)
        {
            CardItemRowViewModel row = Items[groupIndex].Items[rowIndex];
            for (int i = 0; i < row.Row.ExtraActions.Count; i++)
            {
                if (row.Row.ExtraActions[i].Id == "EXAC_ID_BARCODE")
                {
                    return GetBarcodeButtonRectFunc(groupIndex, rowIndex, i);
                }
            }

            throw new Exception("Barcode toolbar button not found");
        }

        /// <summary>
        /// Returns the same rect as GetToolbarItemsRect, whatever id is passed.
        /// </summary>
        public MNRect GetToolbarItemRect(string id)
        {
            if (GetToolbarItemsRectFunc == null)
            {
                return null;
            }
            return GetToolbarItemsRectFunc();
        }
        public MNRect GetRowRect(int groupIndex, int rowIndex)
        {
            return GetRowItemsRectFunc(groupIndex, rowIndex);
        }

        /// <summary>
        /// Base focus handling runs first. The check reads the backing field before IsPageFocused
        /// is set, so FocusChanged fires once per transition rather than on every repeated focus
        /// call.
        /// </summary>
        public override void SetPageFocus()
        {
            base.SetPageFocus();
            if (FocusChanged != null
                && !_IsPageFocused)//Disable transition of every prepare for the page.
            {
                FocusChanged();
            }
            IsPageFocused = true;
        }

        /// <summary>
        /// Clearing the flag here lets the next SetPageFocus raise FocusChanged again.
        /// </summary>
        public override void RemovePageFocus()
        {
            base.RemovePageFocus();
            IsPageFocused = false;
        }

        public MNRect GetToolbarItemsRect()
        {
            if (GetToolbarItemsRectFunc == null)
            {
                return null;
            }

            return GetToolbarItemsRectFunc();
        }

        public MNRect GetRowListRect()
        {
            if (GetRowListRectFunc == null)
            {
                return null;
            }

            return GetRowListRectFunc();
        }

        public RelayCommand<CardItemRowViewModel> PreviousImageButtonCommand { get; set; }

        public void OnPreviousImageButtonCommand(CardItemRowViewModel row)
        {
            _PrevNextImageClicked(row.Row, false);
        }

        public RelayCommand<CardItemRowViewModel> NextImageButtonCommand { get; set; }
        public void OnNextImageButtonCommand(CardItemRowViewModel row)
        {
            _PrevNextImageClicked(row.Row, true);
        }

        /// <summary>
        /// Searches groups in order and returns the first row whose field name matches, or null
        /// when none does.
        /// </summary>
        private CardItemRowViewModel GetRow(string fieldName)
        {
            CardItemRowViewModel result = null;
            foreach (CardItemGroupRowViewModel itemVM in Items)
            {
                result = itemVM.Items.FirstOrDefault(y => y.Row.Field.Name == fieldName);
                if (result != null)
                {
                    break;
                }
            }
            return result;
        }

        public bool JustCreated 
        { 
            get; 
            set;
        }

        public bool IsEditable
        {
            get;
            set;
        }

        /// <summary>
        /// Forwards to the private overload with the item index. fieldName takes no part in the
        /// scroll.
        /// </summary>
        public void ScrollToItem(int groupIndex, int itemIndexInGroup, string fieldName)
        {
            ScrollToItem(groupIndex, (int?)itemIndexInGroup);
        }

        /// <summary>
        /// A null item index asks the view to scroll to the group itself.
        /// </summary>
        public void ScrollToGroup(int groupIndex)
        {
            ScrollToItem(groupIndex, null);
        }

        /// <summary>
        /// Does nothing when the view has not set ScrollToItemAction.
        /// </summary>
        private void ScrollToItem(int groupIndex, int? itemIndexInGroup)
        {
            if (ScrollToItemAction != null)
            {
                ScrollToItemAction(groupIndex, itemIndexInGroup);
            }
        }

        /// <summary>
        /// Base teardown runs first, then callbacks, commands and view-side providers are dropped
        /// so that the view model holds no references to the controller or the view. Items is
        /// cleared and notified before OnDestroy fires, so subscribers already see null Items.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            _ItemClicked = null;
            _ExtraActionClicked = null;
            _IncDecClicked = null;
            _PrevNextImageClicked = null;
            _BooleanActionClicked = null;
            _DelNavigationToolBarClicked = null;
            NavigationBarViewModel.Destroy();

            CardItemButtonCommand = null;
            ExtraActionButtonCommand = null;
            BarcodeButtonCommand = null;
            IncreaseButtonCommand = null;
            DecreaseButtonCommand = null;
            GroupButtonCommand = null;
            BooleanActionButtonCommand = null;

            if (Items != null)
            {
                Items = null;
                RaisePropertyChanged("Items");
            }
            if (OnDestroy != null)
            {
                OnDestroy();
            }

            this.OnDestroy = null;
            this.GetBarcodeButtonRectFunc = null;
            this.GetToolbarItemsRectFunc = null;
            this.GetRowItemsRectFunc = null;
            this.GetToolbarButtonRectFunc = null;
            this.ItemsChanged = null;
            this.FocusChanged = null;
            this._GroupHeaderClicked = null;

        }

        /// <summary>
        /// The setter ignores null, so the selection can be changed but never cleared through this
        /// property.
        /// </summary>
        public CardItemGroupRowViewModel SelectedGroupItem
        {
            get
            {
                return _SelectedGroupItem;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                _SelectedGroupItem = value;
                RaisePropertyChanged("SelectedGroupItem");
            }
        }

        /// <summary>
        /// Like SelectedGroupItem, a null assignment is ignored, which keeps the last selected row.
        /// </summary>
        public CardItemRowViewModel SelectedItem
        {
            get
            {
                return _SelectedItem;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                _SelectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }
        /// <summary>
        /// Set only through Init and ReInit, and read by SetRows, the view model factories and the
        /// icon size properties.
        /// </summary>
        public CardPageStyle PageStyle { get; private set; }
    }
}
