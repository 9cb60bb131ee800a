/*
 * An observation type by id and name, which narrows TyreObservation's choices.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class ObservationType
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
