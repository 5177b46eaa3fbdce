using System;
using System.Globalization;
using Xamarin.Forms;

namespace AldeLin.Converter
{
    /// <summary>
    /// A whole number as an even margin on all four sides.
    /// </summary>
    public class IntToMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new Thickness(value is int margin ? margin : 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
