using System;
using System.Globalization;
using Xamarin.Forms;

namespace AldeLin.Converter
{
    /// <summary>
    /// Picks one of two colours given as "whenTrue|whenFalse"; each is a hex colour ("#FF0000")
    /// or a theme area name ("ButtonTitleBackground").
    /// </summary>
    public class EnabledBoolToBackgroundBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var colors = parameter.ToString().Split('|');
            var color = value is bool b && b ? colors[0] : colors[1];
            return color.StartsWith("#") ? Color.FromHex(color) : ColorConverter.GetColor(color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
