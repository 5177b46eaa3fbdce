/*
 * Wraps one filter row of a list screen for data binding: it holds the row's criteria text, search
 * type, enabled state and caret selection, and passes button taps to callbacks the owner supplies.
 * Each change to the text, search type or enabled state (and assigning FilterItem) runs the
 * owner's validation callback and then notifies IsError. Inserting text and setting a barcode go
 * through SetRelatedValue, which splices at the current selection. Destroy drops every callback
 * and command, raises OnDestroy once and calls the base Cleanup.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.State;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;

namespace AldeLin.List.Filter
{
    public class FilterItemViewModel : ViewModelBase
    {
        public event Action OnDestroy;

        private IProgressView _ProgressView;
        private bool _IsEnabled;
        private bool _FilterCriteriaIsFocused;
        private bool _IsReportFilter;
        private bool _OnRelatedPage;
        private int _SelectionStart;
        private int _SelectionLength;

        /// <summary>
        /// Hooks that return the on-screen rectangle of each button; this class only clears them in
        /// Destroy.
        /// </summary>
        public Func<MNRect> GetBarcodeButtonRectFunc;
        public Func<MNRect> GetPopUpButtonRectFunc;
        public Func<MNRect> GetTextFilterTypeButtonRectFunc;

        private FilterItem _FilterItem;
        public FilterItem FilterItem
        {
            get
            {
                return _FilterItem;
            }
            set
            {
                _FilterItem = value;
                // Writes the backing field directly, so no FilterCriteria change is raised here;
                // the text is the editable form of the field's current value.
                _FilterCriteria = _FilterItem.Filter.FieldValue.GetEditable();
                RaiseValidationEvent();
            }
        }

        public FilterSearchType FilterSearchType
        {
            get
            {
                return this.FilterItem.Filter.SearchType;
            }
            set
            {
                // Only a real change revalidates and notifies, so setting the same search type
                // again is silent.
                if (this.FilterItem.Filter.SearchType != value)
                {
                    this.FilterItem.Filter.SearchType = value;
                    RaiseValidationEvent();
                    base.RaisePropertyChanged("FilterSearchType");
                    base.RaisePropertyChanged("IsError");
                }
            }
        }

        private string _FilterCriteria;

        /// <summary>
        /// Filter criteria string
        /// </summary>
        public string FilterCriteria
        {
            get
            {
                return _FilterCriteria;
            }
            set
            {
                // Unlike the selection properties, this setter raises nothing when the text is
                // unchanged, and SetFocusAndSelectionBack relies on that.
                if (_FilterCriteria != value)
                {
                    _FilterCriteria = value;
                    base.RaisePropertyChanged("FilterCriteria");
                    RaiseValidationEvent();
                }
            }
        }


        private void RaiseValidationEvent()
        {
            // The finally block makes sure IsError is re-announced even if the validation callback
            // throws. During construction the callback is still null, because FilterItem is
            // assigned before _ValidateFilter, so that first pass only raises IsError.
            try
            {
                if (_ValidateFilter != null)
                    _ValidateFilter(_FilterItem, _FilterCriteria, _IsEnabled);
            }
            finally
            {
                base.RaisePropertyChanged("IsError");
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                if (_IsEnabled != value)
                {
                    _IsEnabled = value;
                    base.RaisePropertyChanged("IsEnabled");
                    // Enabling the row also flags the criteria text as focused, and disabling
                    // clears it. Validation runs after that, with the new enabled state.
                    FilterCriteriaIsFocused = value;
                    RaiseValidationEvent();
                }
            }
        }

        private MNColor _BackgroundColor;
        public MNColor BackgroundColor
        {
            get
            {
                // The colour comes from IsFocused alone, which is why the IsFocused setter raises
                // BackgroundColor rather than its own name.
                if (IsFocused)
                    return new MNColor(MNColorType.HighlightBackground);
                else
                    return new MNColor(MNColorType.White);
            }
            set
            {
                _BackgroundColor = value;
            }
        }

        private bool _IsFocused;
        public bool IsFocused
        {
            get
            {
                return _IsFocused;
            }
            set
            {
                _IsFocused = value;
                base.RaisePropertyChanged("BackgroundColor");
            }
        }

        public bool IsError
        {
            get
            {
                // Read live from the item, so the view sees whatever the validation callback left
                // on it each time IsError is raised.
                return _FilterItem.IsError;
            }
        }

        public bool ShowPopUpIcon
        {
            get
            {
                return this.FilterItem.HasEditor;
            }
        }

        public bool ShowBarcodeIcon
        {
            get
            {
                return this.FilterItem.IsBarcodingEnabled;
            }
        }

        public bool FilterCriteriaIsFocused
        {
            get
            {
                return _FilterCriteriaIsFocused;
            }
            set
            {
                if (_FilterCriteriaIsFocused != value)
                {
                    _FilterCriteriaIsFocused = value;
                    base.RaisePropertyChanged("FilterCriteriaIsFocused");
                }
            }
        }

        public bool ShowEnabledCheckbox
        {
            get
            {
                // Report filters hide the checkbox; all other filters show it.
                return (_IsReportFilter == false);
            }
        }

        public int SelectionStart
        {
            get
            {
                return _SelectionStart;
            }
            set
            {
                // Raises on every assignment, even with the same value, so assigning 0 and then
                // the old value forces the view to re-read it.
                _SelectionStart = value;
                base.RaisePropertyChanged("SelectionStart");
            }
        }

        public int SelectionLength
        {
            get
            {
                return _SelectionLength;
            }
            set
            {
                _SelectionLength = value;
                base.RaisePropertyChanged("SelectionLength");
            }
        }

        private Action<Field, int?, MNRect, ModalDialogState> _PopUpClicked;
        private Func<FilterItem, MNRect, bool> _BarcodeClicked;
        private Action<FilterItem> _TextFieldClicked;
        private Action<Field, MNRect> _FilterTypeClicked;
        private Action<FilterItem, string, bool> _ValidateFilter;

        public RelayCommand SelectSearchTypeCommand { get; set; }
        public RelayCommand PopUpCommand { get; set; }
        public RelayCommand BarcodeCommand { get; set; }
        public RelayCommand CheckBoxCommand { get; set; }

        private string _BarcodeIcon;

        public string BarcodeIcon
        {
            get
            {
                return _BarcodeIcon;
            }
            set
            {
                _BarcodeIcon = value;
                base.RaisePropertyChanged("BarcodeIcon");
            }
        }

        public FilterItemViewModel(FilterItem filterItem, IProgressView progressView, bool isEnabled,
         bool isReportfilter, bool onRelatedPage,
         Action<Field, int?, MNRect, ModalDialogState> popUpClicked,
         Func<FilterItem, MNRect, bool> barcodeClicked,
         Action<Field, MNRect> filterTypeClicked,
         Action<FilterItem> textFieldClicked,
         string barcodeImageId,
         string popupImagePath, Action<FilterItem, string, bool> validateFilter)
        {

            _ProgressView = progressView;
            this.FilterItem = filterItem;
            this.SelectSearchTypeCommand = new RelayCommand(OnSelectSearchTypeCommand, false);
            this.PopUpCommand = new RelayCommand(OnPopUpCommand, false);
            this.BarcodeCommand = new RelayCommand(OnBarcodeCommand, false);
            this.CheckBoxCommand = new RelayCommand(OnCheckBoxCommand, false);
            _IsEnabled = isEnabled;
            _IsReportFilter = isReportfilter;
            _OnRelatedPage = onRelatedPage;
            _FilterCriteriaIsFocused = false;
            _PopUpClicked = popUpClicked;
            _BarcodeClicked = barcodeClicked;
            _FilterTypeClicked = filterTypeClicked;
            _TextFieldClicked = textFieldClicked;
            _BarcodeIcon = barcodeImageId;
            PopupImagePath = popupImagePath;
            _ValidateFilter = validateFilter;
        }

        private void OnCheckBoxCommand()
        {
            // The parameterless handlers are the ones bound to the RelayCommands, and each
            // forwards a null rectangle to the public overload that takes one.
            OnCheckBoxCommand(null);
        }

        public void OnCheckBoxCommand(MNRect rect)
        {
            _TextFieldClicked(this.FilterItem);
        }

        private void OnSelectSearchTypeCommand()
        {
            OnSelectSearchTypeCommand(null);
        }
        public void OnSelectSearchTypeCommand(MNRect rect)
        {
            _FilterTypeClicked(FilterItem.Field, rect);
        }

        public void OnPopUpCommand(MNRect rect)
        {
            // Only the field and rectangle are passed; the index and dialog state go as null.
            _PopUpClicked(FilterItem.Field, null, rect, null);
        }
        private void OnPopUpCommand()
        {
            OnPopUpCommand(null);
        }

        public void SetSearchType(FilterSearchType searchType)
        {
            // The order matters: enabling first focuses the text and validates, the search type
            // change validates again, and the refresh pushes text and caret back to the view.
            IsEnabled = true;

            this.FilterSearchType = searchType;
            SetFocusAndSelectionBack();
        }

        public void OnBarcodeCommand(MNRect rect)
        {
            // The row is enabled only when the barcode callback returns true; otherwise its state
            // is left as it was.
            if (_BarcodeClicked(FilterItem, rect))
            {
                IsEnabled = true;
            }
        }

        private void OnBarcodeCommand()
        {
            OnBarcodeCommand(null);
        }

        public void SetBarcode(string barcode, bool replace)
        {
            SetRelatedValue(barcode, replace);
        }

        public void OnTextFieldCommand()
        {
            _TextFieldClicked(this.FilterItem);
        }

        /// <summary>
        /// Remove text from filter text field
        /// </summary>
        /// <param name="text"></param>
        public void RemoveFilterText(string text)
        {
            // Replace removes every occurrence, but the caret is moved back by a single length.
            // This happens only when the caret lies past the first occurrence: for "ab12cd", text
            // "12" and caret 5, pos is 2 and the caret becomes 3.
            if (FilterCriteria != null && FilterCriteria.Contains(text))
            {
                // Remove from filter critaria
                int pos = FilterCriteria.IndexOf(text);
                FilterCriteria = FilterCriteria.Replace(text, "");

                // If selection is after the removed text, then move the selection
                if (SelectionStart > pos)
                {
                    SelectionStart -= text.Length;
                }
            }
        }

        /// <summary>
        /// Insert the value in the existin string
        /// </summary>
        /// <param name="value"></param>
        public void SetRelatedValue(string value)
        {
            SetRelatedValue(value, false);
        }

        /// <summary>
        /// Replace the filter critaria or insert the value in the existin string
        /// </summary>
        /// <param name="value"></param>
        /// <param name="replace">True if the filter critaria should be replaces instead of inserted</param>
        public void SetRelatedValue(string value, bool replace)
        {
            // Each branch assigns FilterCriteria through the property, so validation and IsError
            // follow. The caret then ends up just after the inserted value. With replace set, the
            // start is reset to 0 first, so the caret ends at the end of the new text.
            if (replace)
            {
                // Replace filter critaria
                this.FilterCriteria = value;
                // Place cursor in the start of the text field
                SelectionStart = 0;
            }
            else if (this.FilterCriteria == null)
            {
                // Insert the value in an empty field
                this.FilterCriteria = value;
            }
            else
            {
                // Ensure that selectionStart isn't outside filtercriteria lenght
                if (SelectionStart > this.FilterCriteria.Length)
                    SelectionStart = this.FilterCriteria.Length;
                // The selection is clamped to the text before splicing. For "abc" with start 5 and
                // length 2, start becomes 3 and length 0, and the value is appended.
                if (SelectionStart + SelectionLength > this.FilterCriteria.Length)
                    SelectionLength = this.FilterCriteria.Length - SelectionStart;
                // Insert the value at cursor position
                this.FilterCriteria = this.FilterCriteria.Substring(0, SelectionStart) + value
                    + this.FilterCriteria.Substring(SelectionStart + SelectionLength);
            }

            // Move caret after inserted text
            SelectionStart += value.Length;
            // For example, "abcdef" with start 2, length 3 and value "XY" gives "ab" + "XY" + "f"
            // = "abXYf", with the caret at 4 and nothing selected.
            SelectionLength = 0;
        }

        public void SetFocus()
        {
            this.IsEnabled = true;
            // IsEnabled goes first, which also sets FilterCriteriaIsFocused and validates;
            // IsFocused then switches the background highlight.
            this.IsFocused = true;
        }

        public string PopupImagePath { get; private set; }

        /// <summary>
        /// Gier et hack til at opdater feltet i view
        /// </summary>
        public void SetFocusAndSelectionBack()
        {
            // Save selection and caret
            string save = FilterCriteria;
            // Both selection values are copied before the text changes, because the view may move
            // the caret when the text is re-set.
            int selStart = SelectionStart;
            int selLength = SelectionLength;
            // Shake text
            FilterCriteria += " ";
            FilterCriteria = save;
            // Set caret
            SelectionStart = 0;
            // Going through 0 first raises a change for each value, so the view re-applies the
            // caret even when start and length are what they were.
            SelectionStart = selStart;
            SelectionLength = 0;
            SelectionLength = selLength;
        }

        public void Destroy()
        {
            SelectSearchTypeCommand = null;
            PopUpCommand = null;
            BarcodeCommand = null;
            CheckBoxCommand = null;
            _PopUpClicked = null;
            _BarcodeClicked = null;
            _FilterTypeClicked = null;
            _TextFieldClicked = null;
            GetBarcodeButtonRectFunc = null;
            GetPopUpButtonRectFunc = null;
            GetTextFilterTypeButtonRectFunc = null;
            _ValidateFilter = null;

            // Subscribers are notified once, after the callbacks are gone, and the event is then
            // cleared so a second Destroy raises nothing.
            if (OnDestroy != null)
                OnDestroy();
            OnDestroy = null;

            // The base MvvmLight ViewModelBase cleanup runs last, after all of this class's own
            // references have been released.
            Cleanup();
        }
    }
}
