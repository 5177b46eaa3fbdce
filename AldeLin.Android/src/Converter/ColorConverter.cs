using System;
using System.Globalization;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using Xamarin.Forms;

namespace AldeLin.Converter
{
    /// <summary>
    /// Theme colours for bindings: the parameter names a theme area (NewColorArea), and the bound
    /// value is then ignored; without a parameter the bound value is an MNColor.
    /// </summary>
    public class ColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null)
            {
                return GetColor(parameter.ToString());
            }

            if (value is MNColor mnColor)
            {
                return MNColorToColorConverter.GetColorFromMNColor(mnColor);
            }

            return Color.Default;
        }

        /// <summary>
        /// A theme area's colour; Color.Default until the theme colours are set.
        /// </summary>
        public static Color GetColor(string areaName)
        {
            var area = (NewColorArea)Enum.Parse(typeof(NewColorArea), areaName);
            var colors = ColorHelper.Instance.XamarinColors;
            if (colors == null || !colors.TryGetValue(area, out var color))
            {
                return Color.Default;
            }

            return color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
