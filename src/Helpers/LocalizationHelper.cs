/*
 * Turns the user's unit settings into short display labels, and an ISO currency code into its
 * symbol.
 */
using GarroVia.Core.Models.APIModels;
using System.Globalization;
using System.Linq;

namespace GarroVia.Core.Helpers
{
    /// <summary>
    /// Labels of the user's units (the server sends and takes measures in them) and currency symbols.
    /// </summary>
    public static class LocalizationHelper
    {
        /// <summary>
        /// Inch32 shows as /32"; every other tread unit falls back to mm.
        /// </summary>
        public static string GetDepthUnitOfMeassure(TreadDepthUnitOfMeasure unit) => unit == TreadDepthUnitOfMeasure.Inch32 ? "/32\"" : "mm";

        /// <summary>
        /// Only Miles gives mi; any other distance unit shows km.
        /// </summary>
        public static string GetDistanceAbbr(DistanceUnitOfMeasure unit) => unit == DistanceUnitOfMeasure.Miles ? "mi" : "km";

        /// <summary>
        /// Units other than Bar show their enum name unchanged.
        /// </summary>
        public static string GetPressureAbbr(PressureUnitOfMeasure unit) => unit == PressureUnitOfMeasure.Bar ? "bar" : unit.ToString();

        public static string GetCurrencySymbol(string currency)
        {
            // Takes the first specific culture whose region uses this code; the match is
            // case-sensitive.
            var region = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(c => new RegionInfo(c.Name))
                .FirstOrDefault(r => r.ISOCurrencySymbol == currency);
            // With no match the code itself is shown, so an unknown code stays as given.
            return region?.CurrencySymbol ?? currency;
        }
    }
}
