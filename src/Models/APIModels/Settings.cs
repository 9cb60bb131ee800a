/*
 * The user's currency code and units; LocalizationHelper labels the currency, distance, pressure
 * and tread units.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class Settings
    {
        public string Currency { get; set; }
        public DistanceUnitOfMeasure Distance { get; set; }
        public PressureUnitOfMeasure Pressure { get; set; }
        public TreadDepthUnitOfMeasure TreadDepth { get; set; }
        public WeightUnitOfMeasure Weight { get; set; }
    }
}
