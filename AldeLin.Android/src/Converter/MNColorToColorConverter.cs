using System;
using System.Globalization;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using Xamarin.Forms;

namespace AldeLin.Converter
{
    /// <summary>
    /// Maps a model colour to a Xamarin.Forms colour: theme kinds through the current theme, custom
    /// colours by their own channels.
    /// </summary>
    public class MNColorToColorConverter : IValueConverter
    {
        public static Color GetColorFromMNColor(MNColor mnColor)
        {
            return ColorHelper.GetXColor(mnColor);
        }

        /// <summary>
        /// A colour of the server theme: its channels as they are.
        /// </summary>
        public static Color GetColorFromMNThemeColor(MNColor mnColor)
        {
            return Color.FromRgba(mnColor.R, mnColor.G, mnColor.B, mnColor.A);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is MNColor mnColor)
            {
                return GetColorFromMNColor(mnColor);
            }

            return Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
