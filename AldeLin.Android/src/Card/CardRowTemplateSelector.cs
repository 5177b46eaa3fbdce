/*
 * Picks the row template from the wrapped row: CacheableImageTemplate when IsCacheableImage is
 * set, NormalTemplate otherwise. The item must be a CardItemRowViewModel with a non-null Row.
 */
using Xamarin.Forms;

namespace AldeLin.Card
{
    public class CardRowTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var row = (CardItemRowViewModel)item;
            if (row.Row.IsCacheableImage)
            {
                return CacheableImageTemplate;
            }

            return NormalTemplate;
        }

        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate CacheableImageTemplate { get; set; }
    }
}
