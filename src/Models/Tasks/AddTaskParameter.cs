/*
 * Carries a tyre observation id together with a TyreOverview as one parameter.
 */
using GarroVia.Core.Models.APIModels;

namespace GarroVia.Core.Models.Tasks
{
    public class AddTaskParameter
    {
        public int TyreObservationId { get; set; }
        public TyreOverview Tyre { get; set; }
    }
}
