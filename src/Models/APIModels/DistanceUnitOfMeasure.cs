/*
 * Distance units; Kilometers is 0, so an unset value reads as Kilometers.
 */
namespace GarroVia.Core.Models.APIModels
{
    public enum DistanceUnitOfMeasure
    {
        Kilometers,
        Miles
    }
}
