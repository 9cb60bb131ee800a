/*
 * Filter form of LocationType with SiteAndNoneAndSpares added at 3, which shifts Spare to 4; an
 * integer cast from LocationType.Spare (3) therefore lands on SiteAndNoneAndSpares.
 */
namespace GarroVia.Core.Models.Vehicle
{
    public enum LocationTypeFilter
    {
        TyrePosition,
        Site,
        None,
        SiteAndNoneAndSpares,
        Spare
    }
}
