using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace AldeLin.Converter
{
    /// <summary>
    /// Visible when the barcode configuration step is one of the comma-separated step names of the
    /// parameter.
    /// </summary>
    public class BarcodeConfigStepToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && parameter.ToString().Split(',').Contains(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
