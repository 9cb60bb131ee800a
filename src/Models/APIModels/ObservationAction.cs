/*
 * Links an observation to one action; its Id becomes TyreObservation's ObservationActionId.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class ObservationAction
    {
        public int Id { get; set; }
        public int ObservationId { get; set; }
        public Action Action { get; set; }
        public Observation Observation { get; set; }
    }
}
