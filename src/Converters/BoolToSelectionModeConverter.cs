/*
 * Maps true to single selection and anything else, including null or a non-bool value, to no
 * selection. Converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarroVia.Core.Converters
{
    public class BoolToSelectionModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? ListViewSelectionMode.Single : ListViewSelectionMode.None;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
