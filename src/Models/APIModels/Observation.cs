/*
 * An observation within its type, with its flags and the actions it offers; TyreObservation
 * filters these by ObservationTypeId to fill its list.
 */
using System.Collections.Generic;

namespace GarroVia.Core.Models.APIModels
{
    public class Observation
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public bool Notifyable { get; set; }
        public int ObservationTypeId { get; set; }
        public ObservationType Type { get; set; }
        public List<ObservationAction> AvailableActions { get; set; }
    }
}
