/*
 * Defines the filter screen's view contract, along with enums that classify a filter and choose
 * between list and map display. The presenter passes filter items, current filter names, flags and
 * a set of callbacks to Init. The view reports popup, barcode, filter-type, text-field, selection
 * and validation events through those delegates, often with the MNRect of the tapped control. The
 * presenter then steers single fields by Field, setting focus, barcode text, search type or a
 * reset, and collects the user's choices through GetResult.
 */
using System.Collections.Generic;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.State;
using AldeLin.ViewModelController;
using System;

namespace AldeLin.List.Filter
{
    public enum ListFilterType
    {
        Predefined,
        PredefinedFromConfigured,
        ConfiguredSingle,
        ConfiguredGrouped
    }
    public enum ListViewType
    {
        List,
        Map
    }

    public interface IFilterView : IProgressView, IViewBase
    {
        void Init(List<FilterItem> fields,
            List<string>  currentFilterNames,
            bool isReportFilter,
            bool onRelatedPage,
            Action<Field, int?, MNRect, ModalDialogState> popUpClicked,
            Func<FilterItem, MNRect, bool> barcodeClicked,
            Action<Field, MNRect> filterTypeClicked,
            Action<FilterItem> textFieldClicked,
            Action<FilterItem, bool> filterSelected,
            Field focusedField,
            string popupImagePath,
            string barcodeImageId,
            Action<FilterItem, string, bool> validateFilter,
            Action onLoaded);

        List<FilterResultItem> GetResult();
        /// <summary>
        /// Variant that also returns, through the out flag, whether the list has to be refreshed
        /// for the chosen filters.
        /// </summary>
        List<FilterResultItem> GetResult(out bool isListRefreshNeeded);
        bool IsAnyFilterInErrorState { get; }
        FilterSearchType GetFirstSearchType();
        string GetFirstCriteria();
        void SetBarcode(Field field, string barcode, bool replace);
        void RemoveFilterText(Field field, string value);
        void SetRelatedValue(Field field, string value); 
        void SetFocusAndSelectionBack(Field field);
        void SetSearchType(Field field, FilterSearchType searchType);
        void OnBeforeSetFocusByField();
        void SetFocus(Field field);
        void RemoveFocus(Field field);
        string GetCriteria(Field field);
        void LoadDelayedFields();
        void SetBarcodeImage(Field field, string imageId);
        /// <summary>
        /// These rectangles of a field's buttons use the same MNRect form the Init callbacks carry,
        /// so menus opened from code can be anchored to them.
        /// </summary>
        MNRect GetBarcodeButtonRect(Field field);
        MNRect GetPopUpButtonRect(Field field);
        MNRect GetTextFilterTypeButtonRect(Field field);
        void DisableAndReset(Field field);
    }
}
