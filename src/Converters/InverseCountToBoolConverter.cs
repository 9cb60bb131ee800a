/*
 * True when the value is not a positive int, so zero, negatives, null and non-int values all give
 * true. Converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarroVia.Core.Converters
{
    public class InverseCountToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is int count && count > 0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
