using System;
using System.Globalization;
using AldeLin.Utils;
using Xamarin.Forms;

namespace AldeLin.Converter
{
    /// <summary>
    /// An image by name or path: the parameter names a fixed image (e.g. "offline"); without one
    /// the bound value is the name or path. No name gives no image.
    /// </summary>
    public class PageImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = parameter != null ? parameter.ToString() : value as string;
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            return UIHelper.LoadResourceImageForConverter(name);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
