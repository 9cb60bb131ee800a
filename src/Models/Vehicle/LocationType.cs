/*
 * Where an item sits; TyrePosition is 0 and the default, while None is 2.
 */
namespace GarroVia.Core.Models.Vehicle
{
    public enum LocationType
    {
        TyrePosition,
        Site,
        None,
        Spare
    }
}
