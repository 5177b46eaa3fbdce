using System.Collections.Generic;
using AldeLin.ViewModelController;

namespace AldeLin.List.Filter
{
    /// <summary>
    /// Controller for Filter save view
    /// </summary>
    public class FilterSaveController : ControllerBase
    {
        private IFilterSaveView _View;

        /// <summary>
        /// Constructor called when creating new saved filter
        /// </summary>
        /// <param name="view"></param>
        public FilterSaveController(IFilterSaveView view)
            : this(view, null, false)
        {
        }

        /// <summary>
        /// Constructor called when renaming existing filter or changing default setting
        /// </summary>
        /// <param name="view"></param>
        /// <param name="name"></param>
        /// <param name="isDefault"></param>
        public FilterSaveController(IFilterSaveView view, string name, bool isDefault)
            : base(view)
        {
            _View = view;
            _View.Init(name, isDefault);
        }
    }
}
