/*
 * Tread depth units: Millimeter (0, the default) or Inch32.
 */
namespace GarroVia.Core.Models.APIModels
{
    public enum TreadDepthUnitOfMeasure
    {
        Millimeter,
        Inch32
    }
}
