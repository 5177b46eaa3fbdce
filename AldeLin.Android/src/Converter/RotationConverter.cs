/*
 * Turns a bound image value into the rotation that shows it upright: the value is resolved to a
 * file path, the file's EXIF orientation tag is read, and the three rotated orientations map to
 * degrees as a double.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace AldeLin.Converter
{
    /// <summary>
    /// The rotation in degrees that shows a stored picture upright, from its EXIF orientation.
    /// </summary>
    public class RotationConverter : IValueConverter
    {
        private const int ORIENTATION_ROTATE_90 = 6;
        private const int ORIENTATION_ROTATE_180 = 3;
        private const int ORIENTATION_ROTATE_270 = 8;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var path = CacheableImageConverter.GetCacheableImagePath(value, null);
            if (string.IsNullOrEmpty(path))
            {
                // No path means no file to read, so no rotation.
                return 0d;
            }

            var exif = new Android.Media.ExifInterface(path);
            // A missing or unreadable tag leaves orientation at 0, which falls to the default of
            // no rotation.
            int.TryParse(exif.GetAttribute(Android.Media.ExifInterface.TagOrientation), out var orientation);
            switch (orientation)
            {
                case ORIENTATION_ROTATE_90:
                    return 90d;
                case ORIENTATION_ROTATE_180:
                    return 180d;
                case ORIENTATION_ROTATE_270:
                    return 270d;
                default:
                    return 0d;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
