/*
 * Backs the filter list. Init builds one FilterItemViewModel per FilterItem, but holds them
 * privately until LoadDelayedFields publishes them as the bound Fields collection. Callers then
 * reach items by Field, matched on name, to set barcodes, related values, search types, focus and
 * criteria. RelatedValueSetAction and ScrollNeeded notify listeners. GetResult snapshots all
 * items, and Destroy tears every item down before raising OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Resources;
using AldeLin.State;
using AldeLin.ViewModelController;
using Xamarin.Forms;

namespace AldeLin.List.Filter
{
    public class FilterViewModel : ProgressViewModelBase, IFilterView
    {
        private const string CONTEXT_MENU_ID = "FilterContextMenuId";

        private ObservableCollection<FilterItemViewModel> _Fields;
        private List<FilterItemViewModel> _LoadedFields;
        private FilterItemViewModel _SelectedItem;

        public event Action OnDestroy;
        public event Action ScrollNeeded;

        public ObservableCollection<FilterItemViewModel> Fields
        {
            get
            {
                return _Fields;
            }
            set
            {
                _Fields = value;
                RaisePropertyChanged("Fields");
            }
        }

        public FilterItemViewModel SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                // A null assignment, such as a list deselect pushed through binding, is ignored,
                // so the previous item stays selected.
                if (value == null)
                {
                    return;
                }
                _SelectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        public FilterViewModel()
        {
        }

        public void Init(
            List<FilterItem> fields,
            List<string> currentFilterNames,
            bool isReportFilter,
            bool onRelatedPage,
            Action<Field, int?, MNRect, ModalDialogState> popUpClicked,
            Func<FilterItem, MNRect, bool> barcodeClicked,
            Action<Field, MNRect> filterTypeClicked,
            Action<FilterItem> textFieldClicked,
            Action<FilterItem,bool> filterSelected,
            Field focusedField,
            string barcodeImageId,
            string popupImagePath,
            Action<FilterItem,string,bool> validateFilter, 
            Action onLoaded)
        {
            // Each call replaces the held items, but Fields keeps the old ones until
            // LoadDelayedFields runs again.
            _LoadedFields = new List<FilterItemViewModel>();

            foreach (FilterItem field in fields)
            {
                // The third argument is true only when currentFilterNames is non-null and contains
                // this field's name; with names {"City"}, it is true for the City field and false
                // for every other field.
                _LoadedFields.Add(new FilterItemViewModel(
                    field,
                    this,
                    currentFilterNames != null && currentFilterNames.Contains(field.Field.Name),
                    isReportFilter,
                    onRelatedPage,
                    popUpClicked,
                    barcodeClicked,
                    filterTypeClicked,                    
                    textFieldClicked,                    
                    barcodeImageId,
                    popupImagePath,
                    validateFilter));
            }

            SetOnLoadedDelegate(onLoaded);
        }

        public event Action<FilterItemViewModel> RelatedValueSetAction;

	    /// <summary>
	    /// Reads the item at index 0, so Fields must be loaded and non-empty; otherwise the access
	    /// throws.
	    /// </summary>
	    public FilterSearchType GetFirstSearchType()
        {
            return _Fields[0].FilterSearchType;
        }

        public string GetFirstCriteria()
        {
            return _Fields[0].FilterCriteria;
        }

        public List<FilterResultItem> GetResult()
        {
            bool isListRefreshNeeded;
            return GetResult(out isListRefreshNeeded);
        }

        public List<FilterResultItem> GetResult(out bool isListRefreshNeeded)
        {
            // Set to true on every call, whatever the criteria are.
            isListRefreshNeeded = true;

            List<FilterResultItem> result = new List<FilterResultItem>();

            // Produces one result per item in list order, including disabled items, which carry
            // IsEnabled false.
            foreach (FilterItemViewModel vm in _Fields)
            {
                result.Add(new FilterResultItem(vm.FilterItem.Field, vm.FilterCriteria, vm.FilterSearchType, vm.IsEnabled, vm.IsError));
            }

            return result;
        }

        public bool IsAnyFilterInErrorState
        {
            // Only enabled items count; a disabled item whose IsError is true does not put the
            // list in an error state.
            get { return _Fields.Where(w=>w.IsEnabled).Any(a => a.IsError); }
        }

        /// <summary>
        /// Must run before any method that reads _Fields, since _Fields stays null until this or
        /// the Fields setter assigns it.
        /// </summary>
        public void LoadDelayedFields()
        {
            Fields = new ObservableCollection<FilterItemViewModel>(_LoadedFields);
        }

        public void SetBarcode(Field field, string barcode, bool replace)
        {
            FindItemViewModel(field).SetBarcode(barcode, replace);
        }

        public void RemoveFilterText(Field field, string text)
        {
            FilterItemViewModel vm = FindItemViewModel(field);

            vm.RemoveFilterText(text);

            // Listeners are notified after the text is removed, so they see the updated criteria.
            if (RelatedValueSetAction != null)
            {
                RelatedValueSetAction(vm);
            }
        }

        public void SetRelatedValue(Field field, string value)
        {
            FilterItemViewModel vm = FindItemViewModel(field);

            // The value is applied first, then the item is selected and enabled, and only then are
            // listeners notified, so they see a selected, enabled item.
            vm.SetRelatedValue(value);
            SelectedItem = vm;
            vm.IsEnabled = true;

            if (RelatedValueSetAction != null)
            {
                RelatedValueSetAction(vm);
            }
        }

        public void SetFocusAndSelectionBack(Field field)
        {
            FilterItemViewModel vm = FindItemViewModel(field);

            // Restoring focus is skipped for disabled items.
            if (vm.IsEnabled)
            {
                vm.SetFocusAndSelectionBack();
            }
        }

        public void SetSearchType(Field field, FilterSearchType searchType)
        {
            // Selecting the item first lets the view scroll it into view before its search type
            // changes.
            SelectedItem = FindItemViewModel(field);

            FindItemViewModel(field).SetSearchType(searchType);
        }

        public void OnBeforeSetFocusByField()
        {
        }

        public void SetFocus(Field field)
        {
            FilterItemViewModel vm = FindItemViewModel(field);
            // The item takes focus before it becomes SelectedItem; ScrollNeeded then asks the view
            // to bring it on screen.
            FindItemViewModel(field).SetFocus();
            SelectedItem = vm;

            if (ScrollNeeded != null)
            {
                ScrollNeeded();
            }
        }

        public void RemoveFocus(Field field)
        {
            // Clears focus on every focused item, not only the one for the given field, and
            // disables each one left with empty or null criteria, so an untouched filter does not
            // stay active.
            foreach (FilterItemViewModel itemVM in _Fields)
            {
                if (!itemVM.IsFocused)
                {
                    continue;
                }

                itemVM.IsFocused = false;

                if (String.IsNullOrEmpty(GetCriteria(itemVM.FilterItem.Field)))
                {
                    itemVM.IsEnabled = false;
                }
            }
        }

        public string GetCriteria(Field field)
        {
            return FindItemViewModel(field).FilterCriteria;
        }

        public void SetBarcodeImage(Field field, string imageId)
        {
            FindItemViewModel(field).BarcodeIcon = imageId;
        }

        public MNRect GetBarcodeButtonRect(Field field)
        {
            return FindItemViewModel(field).GetBarcodeButtonRectFunc();
        }

        public MNRect GetPopUpButtonRect(Field field)
        {
            return FindItemViewModel(field).GetPopUpButtonRectFunc();
        }

        public MNRect GetTextFilterTypeButtonRect(Field field)
        {
            return FindItemViewModel(field).GetTextFilterTypeButtonRectFunc();
        }

        public void DisableAndReset(Field field)
        {
            FilterItemViewModel vm = FindItemViewModel(field);

            // Clearing criteria and disabling together makes GetResult report the field as empty
            // and inactive.
            vm.FilterCriteria = String.Empty;
            vm.IsEnabled = false;
        }

        private FilterItemViewModel FindItemViewModel(Field field)
        {
            // Matches on Field.Name rather than on the instance; First throws
            // InvalidOperationException when no item has that name.
            return _Fields.First(f => f.FilterItem.Field.Name == field.Name);
        }

        public override void Destroy()
        {
            // Runs base cleanup first, then drops RelatedValueSetAction before destroying items so
            // no further related-value notices go out.
            base.Destroy();

            RelatedValueSetAction = null;

            // This check covers a Destroy before LoadDelayedFields, when _Fields is still null.
            if (_Fields != null)
            {
                foreach (FilterItemViewModel itemVM in _Fields)
                {
                    itemVM.Destroy();
                }
            }

            if (OnDestroy != null)
            {
                // FilterView reacts by unsubscribing and clearing its binding context, so this
                // event must fire before it is cleared.
                OnDestroy();
            }

            ScrollNeeded = null;
            OnDestroy = null;
        }
    }
}
