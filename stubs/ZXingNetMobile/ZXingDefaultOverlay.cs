// Stand-in for ZXing.Net.Mobile.Forms' ZXingDefaultOverlay: the dimmed frame with a red aiming line drawn
// over the scanner view.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// Unlike this stub, the library's overlay also shows top and bottom text and a flash button.
    /// </summary>
    public class ZXingDefaultOverlay : Grid
    {
        public ZXingDefaultOverlay()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            RowSpacing = 0;
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Children.Add(new BoxView { Color = Color.Black, Opacity = 0.7 }, 0, 0);
            Children.Add(new BoxView { Color = Color.Red, Opacity = 0.6, HeightRequest = 3, VerticalOptions = LayoutOptions.Center }, 0, 1);
            Children.Add(new BoxView { Color = Color.Black, Opacity = 0.7 }, 0, 2);
        }
    }
}
