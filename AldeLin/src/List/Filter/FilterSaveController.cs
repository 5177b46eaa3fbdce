/*
 * Sets up the filter-save view with an initial name, default flag and description text, and keeps
 * no state besides the view.
 */
using System.Collections.Generic;
using AldeLin.Card.FieldValues;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.Utils.UI;

using AldeLin.ViewModelController;

namespace AldeLin.List.Filter
{
    public class FilterSaveController : ControllerBase
    {
        private readonly IFilterSaveView _View;

        /// <summary>
        /// Starts with no name and not default, so only the plain saving description is shown.
        /// </summary>
        public FilterSaveController(IFilterSaveView view) : this(view, null, false) {}

        /// <summary>
        /// With a name, the description also tells the user the existing filter can be kept.
        /// </summary>
        public FilterSaveController(IFilterSaveView view, string name, bool isDefault) : base(view)
        {
            _View = view;
            // An empty name is treated like null, so it also gets only the plain description.
            _View.Init(name, isDefault, string.IsNullOrEmpty(name) ? Strings.FILTER_SAVING_DESCRIPTION : Strings.FILTER_SAVING_DESCRIPTION + " " + Strings.FILTER_SAVE_KEEP_EXISTING);
        }

    }
}
