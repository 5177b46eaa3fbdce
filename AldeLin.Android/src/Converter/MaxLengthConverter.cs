using System;
using System.Globalization;
using Xamarin.Forms;

namespace AldeLin.Converter
{
    /// <summary>
    /// A field's data length as an entry's MaxLength; 0 or less means no limit.
    /// </summary>
    public class MaxLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int length && length > 0 ? length : int.MaxValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
