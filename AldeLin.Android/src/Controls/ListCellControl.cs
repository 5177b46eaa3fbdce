using Xamarin.Forms;

namespace AldeLin.Controls
{
    /// <summary>
    /// A list row; IsCacheableImageCapable tells whether the list shows the rows' pictures.
    /// </summary>
    public class ListCellControl : ViewCell
    {
        public static readonly BindableProperty IsCacheableImageCapableProperty =
            BindableProperty.Create(nameof(IsCacheableImageCapable), typeof(bool), typeof(ListCellControl), false);

        public bool IsCacheableImageCapable
        {
            get => (bool)GetValue(IsCacheableImageCapableProperty);
            set => SetValue(IsCacheableImageCapableProperty, value);
        }
    }
}
