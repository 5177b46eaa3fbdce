/*
 * Pairs two flags saying whether a list item field's name and its value are shown; the field
 * counts as visible when at least one of them is.
 */
namespace AldeLin.List
{
    public class ListItemFieldVisibility
    {
        public bool IsNameVisible { get; private set; }
        public bool IsValueVisible { get; private set; }

        public bool IsVisible
        {
            get
            {
                return this.IsNameVisible || this.IsValueVisible;
            }
        }

        public ListItemFieldVisibility(bool isNameVisible, bool isValueVisible)
        {
            this.IsNameVisible = isNameVisible;
            this.IsValueVisible = isValueVisible;
        }
    }
}
