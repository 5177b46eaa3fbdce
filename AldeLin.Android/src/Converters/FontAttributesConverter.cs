/*
 * Maps the app's FontFormat values to Xamarin.Forms FontAttributes. Code can call the static
 * Convert directly, while bindings go through the IValueConverter Convert, which unboxes the value
 * and delegates to the static method. Conversion runs one way only.
 */
using System;
using System.Globalization;
using AldeLin.Style;
using Xamarin.Forms;

namespace AldeLin.Converters
{
    public class FontAttributesConverter : IValueConverter
    {
        public static FontAttributes Convert(FontFormat fontFormat)
        {
            switch (fontFormat)
            {
                case FontFormat.Normal:
                    return FontAttributes.None;

                case FontFormat.Bold:
                    return FontAttributes.Bold;

                case FontFormat.Italic:
                    return FontAttributes.Italic;

                case FontFormat.BoldItalic:
                    // Both flags are combined, so the text is bold and italic at once.
                    return FontAttributes.Bold | FontAttributes.Italic;

                // Any other value, such as a number cast to FontFormat outside the listed members,
                // is shown bold rather than plain.
                default:
                    return FontAttributes.Bold;
            }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed FontFormat; null or any other type makes this cast throw.
            return Convert((FontFormat)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
