/*
 * Shows the error text of a change log item; any other value or null gives null, and converting
 * back throws NotSupportedException.
 */
using System;
using System.Globalization;
using AldeLin.Offline;
using Xamarin.Forms;

namespace AldeLin.Converter
{
    /// <summary>
    /// The error text of a change log item.
    /// </summary>
    public class ChangeLogItemToErrorTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as ChangeLogItem)?.ErrorText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
