using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reflection;
using Xamarin.Forms;

namespace GarroVia.Core.Converters
{
    /// <summary>
    /// An enum value by its Display name, or its own name where it has none.
    /// </summary>
    public class EnumDisplayNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            var member = value.GetType().GetField(value.ToString());
            return member?.GetCustomAttribute<DisplayAttribute>()?.Name ?? value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
