/*
 * A vehicle as a list row: the Vehicle fields needed to show it, plus an image, without axles or
 * odometer.
 */
using System;

namespace GarroVia.Core.Models.Vehicle
{
    public class VehicleOverview
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Registration { get; set; }
        public string FleetNumber { get; set; }
        public int? FleetId { get; set; }
        public bool IsActive { get; set; }
        public DateTime? O_LastInspection { get; set; }
        public string Image { get; set; }
        public Guid? VehicleCategoryId { get; set; }
    }
}
