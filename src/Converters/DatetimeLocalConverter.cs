/*
 * Converts DateTime values to local time for display and back to UTC on edit; any other value
 * passes through unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarroVia.Core.Converters
{
    /// <summary>
    /// The server's UTC times shown in the phone's time zone.
    /// </summary>
    public class DatetimeLocalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ToLocalTime treats a value of Unspecified kind as UTC and returns a value of Local
            // kind unchanged.
            if (value is DateTime date)
                return date.ToLocalTime();
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime date)
                return date.ToUniversalTime();
            return value;
        }
    }
}
