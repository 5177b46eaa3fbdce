/*
 * Wraps check-list items in item view models and tracks which rows are checked, focused and
 * selected, reporting button taps through the callback given to Init. Init must run before the
 * other members, because it builds the command and the item collection they read. Moving focus
 * sets SelectedItem, which asks the view to scroll to that row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using AldeLin.Common;
using AldeLin.Common.ViewModelController;

namespace AldeLin.Controls.CheckList
{
	public class CheckListViewModel : MNViewModelBase, ICheckListView
	{
		private Action<string> _OnItemSelectedAction;
		public Action<CheckListItemViewModel> ScrollToSelectedItem;
		private ObservableCollection<CheckListItemViewModel> _Items;
		private CheckListItemViewModel _SelectedItem;

		public virtual bool IsListItemEnabled => true;
		public void Init(Action<string> onItemSelectedAction, IList<ICheckListItem> items, int? focusedIndex, bool useSelectionTemplate, bool isSort, bool isShortcutEnabled)
		{
            ListItemButtonCommand = new RelayCommand<CheckListItemViewModel>(OnListItemButtonCommand);
            // Each source item gets its own view model, so Items keeps the order of the list
            // passed in.
            _Items = new ObservableCollection<CheckListItemViewModel>(items.Select(i => new CheckListItemViewModel(i)));
			_OnItemSelectedAction = onItemSelectedAction;
		}
	
		public RelayCommand<CheckListItemViewModel> ListItemButtonCommand { get; set; }
		public void OnListItemButtonCommand(CheckListItemViewModel listItem)
		{
			_OnItemSelectedAction(listItem.Id);
		}

		public new ObservableCollection<CheckListItemViewModel> Items
		{
			get { return _Items; }
			set
			{
				_Items = value;
				RaisePropertyChanged(() => Items);
			}
		}

		public new CheckListItemViewModel SelectedItem
		{
			get { return _SelectedItem; }
			set
			{
				// A null value is ignored, so this setter can't clear the selection and scrolling
				// happens only for a real row.
				if (value == null)
					return;
				_SelectedItem = value;
				ScrollToSelectedItem?.Invoke(SelectedItem);
				RaisePropertyChanged(() => SelectedItem);
			}
		}

		/// <summary>
		/// Rows whose item Index is -1 are left out.
		/// </summary>
		public IList<ICheckListItem> AllItems => _Items.Where(i => i.Item.Index != -1).Select(i => i.Item).ToList();
		
        public void CheckItem(string id, bool deselectOthers)
        {
            // First throws if no row has this id.
            var item = _Items.Where(i => i.Id == id).First();
            // The old state is read before any clearing, so checking B while A is checked leaves
            // only B checked.
            var itemChecked = item.Checked;
            if (deselectOthers)
                foreach (var i in _Items)
		            i.Checked = false;
            item.Checked = !itemChecked;
            RaisePropertyChanged(() => Items);
        }
        public void SetRowFocus(int index)
        {
            if (Items == null)
                return;
            for (int i = 0; i < Items.Count; i++)
            {
                var item = Items[i];
                // An index outside the list just clears focus from every row.
                if (item.IsFocused && i != index)
                    item.IsFocused = false;
                if (!item.IsFocused && i == index)
                {
                    item.IsFocused = true;
                    SelectedItem = item;
                }
            }
        }



        public override void Destroy()
		{
			base.Destroy();
			OnDestroy?.Invoke();
			// Clearing the event after raising it means its handlers run at most once and are
			// released.
			OnDestroy = null;
            _OnItemSelectedAction = null;
            ScrollToSelectedItem = null;
		}
		public event Action OnDestroy;
    }
}
