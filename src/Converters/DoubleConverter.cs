using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarroVia.Core.Converters
{
    /// <summary>
    /// A number shown in an entry: an empty or unreadable text gives no value.
    /// </summary>
    public class DoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value == null ? string.Empty : System.Convert.ToString(value, culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (double.TryParse(value as string, NumberStyles.Float, culture, out var result))
                return result;
            return null;
        }
    }
}
