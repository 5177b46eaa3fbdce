using System;
using System.Globalization;
using Xamarin.Forms;

namespace AldeLin.Converters
{
    /// <summary>
    /// A toolbar caption takes two lines when the toolbar shows longer captions, else one.
    /// </summary>
    public class ToolbarButtonMultiLineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool displayLongerCaption && displayLongerCaption ? 2 : 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
