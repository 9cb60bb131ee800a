using GarroVia.Core.Helpers;
using GarroVia.Core.Models.Vehicle;
using GarroVia.Core.Services.Settings;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GarroVia.Core.Converters
{
    /// <summary>
    /// An odometer reading with its metric: a distance, in the user's unit as the server sends it, or work hours (kept in minutes).
    /// </summary>
    public class LocalDistanceConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2 || !(values[0] is IConvertible))
                return null;
            var reading = System.Convert.ToDouble(values[0]);
            if (values[1] is OdometerMetric metric && metric == OdometerMetric.WorkHours)
                return $"{reading / 60:0.#} h";
            var unit = SettingsService.Instance.Settings.Distance;
            return $"{reading:0.#} {LocalizationHelper.GetDistanceAbbr(unit)}";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
