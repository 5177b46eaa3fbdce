using System;
using AldeLin.List.Filter;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace AldeLin.Controls
{
    /// <summary>
    /// The value box of a filter row (layout criteriafilteritem): it knows the row's filter item, reports a tap
    /// on it through OnClicked and keeps the item's selection in step with its own.
    /// </summary>
    public class FilterValueEditText : EditText
    {
        private FilterItemViewModel _Item;

        public event Action<FilterItemViewModel> OnClicked;

        public FilterValueEditText(Context context) : base(context)
        {
        }

        public FilterValueEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetFilterItem(FilterItemViewModel item)
        {
            _Item = item;
        }

        public override bool PerformClick()
        {
            if (_Item != null)
            {
                OnClicked?.Invoke(_Item);
            }
            return base.PerformClick();
        }

        protected override void OnSelectionChanged(int selStart, int selEnd)
        {
            base.OnSelectionChanged(selStart, selEnd);
            if (_Item != null)
            {
                _Item.SelectionStart = selStart;
                _Item.SelectionLength = selEnd - selStart;
            }
        }
    }
}
