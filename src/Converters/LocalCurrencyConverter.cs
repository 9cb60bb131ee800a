/*
 * Formats an amount as the symbol of the currency chosen in settings, then the number with two
 * decimals. The setting is read again on each conversion, and null stays null.
 */
using GarroVia.Core.Helpers;
using GarroVia.Core.Services.Settings;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarroVia.Core.Converters
{
    public class LocalCurrencyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            return $"{LocalizationHelper.GetCurrencySymbol(SettingsService.Instance.Settings.Currency)} {System.Convert.ToDouble(value):0.00}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
