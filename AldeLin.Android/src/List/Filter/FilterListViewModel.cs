/*
 * Shows a bindable list of filter items and sends each tap on one of its three commands to a
 * callback supplied by Init. Init must run before any command fires, because each handler calls
 * its stored delegate directly. SetFilters replaces the whole list, and the property-change
 * notification makes bindings pick up the new collection. Destroy raises OnDestroy and then drops
 * every callback, so no command should be invoked after it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AldeLin.Common.ViewModelController;
using GalaSoft.MvvmLight.Command;
using AldeLin.ViewModelController;

namespace AldeLin.List.Filter {
    public class FilterListViewModel : MNViewModelBase, IFilterListView {
        public event Action OnDestroy;
        private Action<string> _OnFilterSelectedAction;
        private Action<string, object> _OnFilterDeletedAction;
        private Action<FilterListItem> _OnFilterDefaultAction;
        public RelayCommand<FilterListItem> FilterSelectedCommand { get; set; }
        public RelayCommand<FilterListItem> FilterDefaultCommand { get; set; }
        public RelayCommand<FilterListItem> FilterDeletedCommand { get; set; }
        private ObservableCollection<FilterListItem> _Items;
        public ObservableCollection<FilterListItem> Items {
            get {
                return _Items;
            }
            set {
                // The collection is replaced rather than edited, so this notification is what
                // tells bindings to re-read Items.
                _Items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }
        public string SelectedImagePath {
            get;
            private set;
        }
        public string DeleteImagePath {
            get;
            private set;
        }
        public MNColor SelectedImageBorderColor {
            get;
            private set;
        }
        
        public FilterListViewModel() {
            FilterSelectedCommand = new RelayCommand<FilterListItem>(OnFilterSelectedCommand);
            FilterDeletedCommand = new RelayCommand<FilterListItem>(OnFilterDeletedCommand);
            FilterDefaultCommand = new RelayCommand<FilterListItem>(OnFilterDefaultSelectedCommand);
        }

        /// <summary>
        /// Calling Init again overwrites all three callbacks and the three image or colour values.
        /// </summary>
        public void Init(Action<string> filterSelectedAction, Action<string, object> filterDeletedAction, Action<FilterListItem> filterDefaultSelectedAction, string selectedImagePath, string deleteImagePath, MNColor selectedImageBorderColor) {
            _OnFilterSelectedAction = filterSelectedAction;
            _OnFilterDeletedAction = filterDeletedAction;
            _OnFilterDefaultAction = filterDefaultSelectedAction;
            SelectedImagePath = selectedImagePath;
            DeleteImagePath = deleteImagePath;
            SelectedImageBorderColor = selectedImageBorderColor;
        }

        public void SetFilters(List<FilterListItem> filters) {
            // The ObservableCollection constructor copies the list, so later changes to the
            // caller's list do not appear in Items; a null list throws ArgumentNullException.
            Items = new ObservableCollection<FilterListItem>(filters);
        }


        public void OnFilterSelectedCommand(FilterListItem filterItem) {
            // Only the item's Name is passed on; the delete and default commands pass more.
            _OnFilterSelectedAction(filterItem.Name);
        }

        public void OnFilterDeletedCommand(FilterListItem filterItem) {
            // Passes this view model as the second argument along with the name.
            _OnFilterDeletedAction(filterItem.Name, this);
        }

        public void OnFilterDefaultSelectedCommand(FilterListItem item) {
            _OnFilterDefaultAction(item);
        }

        public override void Destroy() {
            base.Destroy();
            // OnDestroy is raised after base cleanup and before it and the callbacks are cleared,
            // so subscribers run exactly once per Destroy.
            if (OnDestroy != null)
                OnDestroy();
            OnDestroy = null;
            _OnFilterDeletedAction = null;
            _OnFilterSelectedAction = null;
            _OnFilterDefaultAction = null;
        }
    }
}
