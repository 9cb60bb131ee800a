/*
 * Shows a pressure with at most two decimals, followed by the pressure unit from settings; null
 * stays null.
 */
using GarroVia.Core.Helpers;
using GarroVia.Core.Services.Settings;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarroVia.Core.Converters
{
    public class LocalPressureConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            var unit = SettingsService.Instance.Settings.Pressure;
            // For example, 2.456 gives 2.46 and 8.0 gives 8. The unit is read on each call, and
            // the number is labelled, not converted.
            return $"{System.Convert.ToDouble(value):0.##} {LocalizationHelper.GetPressureAbbr(unit)}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
