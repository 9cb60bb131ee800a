/*
 * Sort keys for list queries, each in Asc and Desc form; Asc members take even values and Desc
 * members odd ones, from NameAsc 0 to SizeDesc 19.
 */
namespace GarroVia.Core.Models.APIModels
{
    public enum SortOrders
    {
        NameAsc,
        NameDesc,
        RegistrationAsc,
        RegistrationDesc,
        FleetAsc,
        FleetDesc,
        LastInspectedAsc,
        LastInspectedDesc,
        TypeAsc,
        TypeDesc,
        SerialAsc,
        SerialDesc,
        LifeAsc,
        LifeDesc,
        CasingAsc,
        CasingDesc,
        PatternAsc,
        PatternDesc,
        SizeAsc,
        SizeDesc
    }
}
