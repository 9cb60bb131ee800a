/*
 * Hands a vehicle search two callbacks, one that receives the chosen VehicleOverview and one for
 * cancelling.
 */
using GarroVia.Core.Models.Vehicle;
using System;

namespace GarroVia.Core.Models.Navigation
{
    public class VehicleSearchParameter
    {
        public Action<VehicleOverview> OnSelect { get; set; }
        public Action OnCancel { get; set; }
    }
}
