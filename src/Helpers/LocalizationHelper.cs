using GarroVia.Core.Models.APIModels;
using System.Globalization;
using System.Linq;

namespace GarroVia.Core.Helpers
{
    /// <summary>
    /// Unit labels and conversions from the metric values the server keeps to the user's units.
    /// </summary>
    public static class LocalizationHelper
    {
        public static string GetDepthUnitOfMeassure(TreadDepthUnitOfMeasure unit) => unit == TreadDepthUnitOfMeasure.Inch32 ? "/32\"" : "mm";

        public static string GetDistanceAbbr(DistanceUnitOfMeasure unit) => unit == DistanceUnitOfMeasure.Miles ? "mi" : "km";

        public static string GetPressureAbbr(PressureUnitOfMeasure unit) => unit == PressureUnitOfMeasure.Bar ? "bar" : unit.ToString();

        public static string GetCurrencySymbol(string currency)
        {
            var region = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(c => new RegionInfo(c.Name))
                .FirstOrDefault(r => r.ISOCurrencySymbol == currency);
            return region?.CurrencySymbol ?? currency;
        }

        public static double ToLocalDepth(double millimeters, TreadDepthUnitOfMeasure unit) => unit == TreadDepthUnitOfMeasure.Inch32 ? millimeters / 25.4 * 32 : millimeters;

        public static double ToLocalDistance(double kilometers, DistanceUnitOfMeasure unit) => unit == DistanceUnitOfMeasure.Miles ? kilometers / 1.609344 : kilometers;

        public static double ToLocalPressure(double bar, PressureUnitOfMeasure unit)
        {
            switch (unit)
            {
                case PressureUnitOfMeasure.Psi: return bar * 14.5038;
                case PressureUnitOfMeasure.kPa: return bar * 100;
                default: return bar;
            }
        }
    }
}
