/*
 * Weight units: Kilogram (0, the default) or Pound.
 */
namespace GarroVia.Core.Models.APIModels
{
    public enum WeightUnitOfMeasure
    {
        Kilogram,
        Pound
    }
}
