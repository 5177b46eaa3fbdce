/*
 * Turns the app's FontSize scale into point sizes for Xamarin.Forms, either through the static
 * Convert or from bindings through the IValueConverter Convert, which casts and delegates. Sizes
 * run 9, 11, 13, 15, 20, 22 and 25 from ExtraSmall to ExtraLarge, and bindings cannot convert
 * back.
 */
using System;
using System.Globalization;
using AldeLin.Style;
using Xamarin.Forms;

namespace AldeLin.Converters
{
    public class FontSizeConverter : IValueConverter
    {
        public static double Convert(FontSize fontSize)
        {
            // Every size is scaled by this; at 1, Small yields 13.
            const double factor = 1;

            switch (fontSize)
            {
                // Steps are 2 points up to Normal, then 5 from Normal to Large, then 2 or 3 after
                // that.
                case FontSize.ExtraSmall:
                    return 9 * factor;
                case FontSize.VerySmall:
                    return 11 * factor;
                case FontSize.Small:
                    return 13 * factor;
                case FontSize.Normal:
                    return 15 * factor;
                case FontSize.Large:
                    return 20 * factor;
                case FontSize.VeryLarge:
                    return 22 * factor;
                case FontSize.ExtraLarge:
                    return 25 * factor;
            }

            // Unlisted values fall back to 15, the same as Normal.
            return 15 * factor;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed FontSize; null or another type makes this cast throw.
            return Convert((FontSize)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Two-way bindings that try to write a size back fail here.
            throw new NotSupportedException();
        }

        #endregion
    }
}
