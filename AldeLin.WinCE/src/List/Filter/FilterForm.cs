/*
 * Builds the filter page from a list of filter fields and routes every per-field request from the
 * controller to that field's FilterItemControl. Init creates one control per field and keeps two
 * parallel lists, the controls in _Items and the fields in _FilterItems, with the same index for
 * the same field; Find, GetResult and IsAnyFilterInErrorState depend on that pairing. Init must
 * run before any other call, since the lookups read both lists. The loaded callback runs on the
 * panel's first paint, and Destroy tears the controls down.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.State;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.ViewModelController;

namespace AldeLin.List.Filter
{
    /// <summary>
    /// The filter page: one FilterItemControl per filter field, stacked in a scrolling panel.
    /// Every per-field call is handed to the control of that field.
    /// </summary>
    public class FilterForm : UserControlWithProgressBase, IFilterView
    {
        private Panel _Panel;
        /// <summary>
        /// One input panel is shared by every field control created in Init.
        /// </summary>
        private InputPanel _InputPanel;
        /// <summary>
        /// Kept in the same order as _FilterItems: _Items[i] is the control for _FilterItems[i].
        /// </summary>
        private List<FilterItemControl> _Items = new List<FilterItemControl>();
        private List<FilterItem> _FilterItems;
        private bool _FirstPaint = true;

        public FilterForm()
        {
            _InputPanel = new InputPanel();
            // AutoScroll lets fields past the bottom be reached, and SetFocus relies on it to
            // scroll a focused field into view.
            _Panel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            _Panel.Paint += OnPanelPaint;
            Controls.Add(_Panel);
        }

        /// <summary>
        /// A field is switched on when the list is currently filtered by it.
        /// </summary>
        public void Init(List<FilterItem> fields, List<string> currentFilterNames, bool isReportFilter, bool onRelatedPage,
            Action<Field, int?, MNRect, ModalDialogState> popUpClicked, Func<FilterItem, MNRect, bool> barcodeClicked,
            Action<Field, MNRect> filterTypeClicked, Action<FilterItem> textFieldClicked, Action<FilterItem, bool> filterSelected,
            Field focusedField, string popupImagePath, string barcodeImageId, Action<FilterItem, string, bool> validateFilter, Action onLoaded)
        {
            _FilterItems = fields;
            SetOnLoadedDelegate(onLoaded);
            // Layout is suspended so the panel arranges all the new controls once, at
            // ResumeLayout.
            _Panel.SuspendLayout();
            // Docked to the top in reverse order, so the first field ends up on top.
            for (int i = fields.Count - 1; i >= 0; i--)
            {
                var item = new FilterItemControl(onRelatedPage, true, popUpClicked, filterTypeClicked, barcodeClicked, textFieldClicked, filterSelected, _InputPanel);
                // A field starts switched on only if its name is in currentFilterNames; a null
                // list switches every field off.
                item.Init(fields[i], currentFilterNames != null && currentFilterNames.Contains(fields[i].Field.Name));
                item.Dock = DockStyle.Top;
                _Panel.Controls.Add(item);
                // Inserting at 0 undoes the reversed loop: with fields A, B, C the list goes [C],
                // [B, C], [A, B, C], matching the field order.
                _Items.Insert(0, item);
            }
            _Panel.ResumeLayout();
            if (focusedField != null)
            {
                SetFocus(focusedField);
            }
        }

        private FilterItemControl Find(Field field)
        {
            // Fields are compared with ==, and the index found in _FilterItems picks the control;
            // a field not passed to Init gives -1, which makes the indexer throw
            // ArgumentOutOfRangeException.
            return _Items[_FilterItems.FindIndex(f => f.Field == field)];
        }

        public List<FilterResultItem> GetResult()
        {
            bool isListRefreshNeeded;
            return GetResult(out isListRefreshNeeded);
        }

        public List<FilterResultItem> GetResult(out bool isListRefreshNeeded)
        {
            // Always reported as true.
            isListRefreshNeeded = true;
            var result = new List<FilterResultItem>();
            for (int i = 0; i < _Items.Count; i++)
            {
                // Value, search type and on/off state come from the control; the field and its
                // error flag come from the model item.
                result.Add(new FilterResultItem(_FilterItems[i].Field, _Items[i].Value, _Items[i].SearchType, _Items[i].IsEnabled, _FilterItems[i].IsError));
            }
            return result;
        }

        /// <summary>
        /// Only switched-on fields count.
        /// </summary>
        public bool IsAnyFilterInErrorState
        {
            get
            {
                for (int i = 0; i < _Items.Count; i++)
                {
                    // The error flag is read from the FilterItem, not from the control.
                    if (_Items[i].IsEnabled && _FilterItems[i].IsError)
                        return true;
                }
                return false;
            }
        }

        public FilterSearchType GetFirstSearchType()
        {
            // Reads the first field in Init order; with no fields the indexer throws.
            return _Items[0].SearchType;
        }

        public string GetFirstCriteria()
        {
            return _Items[0].Value;
        }

        public void SetBarcode(Field field, string barcode, bool replace)
        {
            Find(field).SetBarcode(barcode, replace);
        }

        public void RemoveFilterText(Field field, string value)
        {
            Find(field).RemoveFilterText(value);
        }

        public void SetRelatedValue(Field field, string value)
        {
            Find(field).SetRelatedValue(value);
        }

        public void SetFocusAndSelectionBack(Field field)
        {
            Find(field).SetFocusAndSelectionBack();
        }

        public void SetSearchType(Field field, FilterSearchType searchType)
        {
            Find(field).SetSearchType(searchType);
        }

        public void OnBeforeSetFocusByField()
        {
        }

        public void SetFocus(Field field)
        {
            var item = Find(field);
            item.SetFocus();
            _Panel.ScrollControlIntoView(item);
        }

        public void RemoveFocus(Field field)
        {
            Find(field).RemoveFocus();
        }

        public string GetCriteria(Field field)
        {
            return Find(field).Value;
        }

        /// <summary>
        /// The fields are created in Init already.
        /// </summary>
        public void LoadDelayedFields()
        {
        }

        public void SetBarcodeImage(Field field, string imageId)
        {
            Find(field).SetBarcodeImage(imageId);
        }

        public MNRect GetBarcodeButtonRect(Field field)
        {
            return Find(field).GetBarcodeButtonRect();
        }

        public MNRect GetPopUpButtonRect(Field field)
        {
            return Find(field).GetPopUpButtonRect();
        }

        public MNRect GetTextFilterTypeButtonRect(Field field)
        {
            return Find(field).GetTextFilterTypeButtonRect();
        }

        public void DisableAndReset(Field field)
        {
            Find(field).DisableAndReset();
        }

        private void OnPanelPaint(object sender, PaintEventArgs e)
        {
            if (_FirstPaint)
            {
                _FirstPaint = false;
                OnLoaded();
            }
        }

        public override void Destroy()
        {
            // Each control is destroyed and the list emptied while _FilterItems is kept, so a Find
            // after this has no control to return and throws.
            foreach (var item in _Items)
            {
                item.Destroy();
            }
            _Items.Clear();
            base.Destroy();
        }
    }
}
