using System;
using System.Collections.Generic;

namespace GarroVia.Core.Models.Vehicle
{
    /// <summary>
    /// A vehicle with its axles front to back; O_Odometer is in km, or minutes for WorkHours.
    /// </summary>
    public class Vehicle
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Registration { get; set; }
        public string FleetNumber { get; set; }
        public int? FleetId { get; set; }
        public string FleetText { get; set; }
        public bool IsActive { get; set; }
        public int? O_Odometer { get; set; }
        public DateTime? O_LastInspection { get; set; }
        public OdometerMetric? OdometerMetric { get; set; }
        public Guid? VehicleCategoryId { get; set; }
        public List<Axle> Axles { get; set; }
    }
}
