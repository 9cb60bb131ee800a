/*
 * A vehicle category with its image and whether manual device input is allowed.
 */
using System;

namespace GarroVia.Core.Models.APIModels
{
    public class VehicleCategory
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public bool AllowManualDeviceInput { get; set; }
    }
}
