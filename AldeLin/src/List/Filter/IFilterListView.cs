/*
 * Declares the saved-filter list view. Init wires select, delete and set-default callbacks plus
 * icon paths and the selection border color.
 */
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;

namespace AldeLin.List.Filter
{
    public interface IFilterListView : IViewBase
    {
        /// <summary>
        /// The delete callback gets a string together with an untyped object.
        /// </summary>
        void Init(Action<string> filterSelectedAction, Action<string, object> filterDeletedAction, Action<FilterListItem> filterDefaultSelectedAction, string selectedImagePath, string deleteImagePath, MNColor selectedImageBorderColor);
        void SetFilters(List<FilterListItem> filters);
    }
}
