/*
 * True when the bound value is null and false otherwise. Converting back throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarroVia.Core.Converters
{
    public class IsNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value == null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
