/*
 * Mutable property bag with no logic, bundling a tyre, mount type, optional ids, axle, vehicle and
 * a callback into one object.
 */
using System;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Models.Vehicle;

namespace GarroVia.Core.ViewModels
{
    public class InspectionNavigation
    {
        public TyreOverview Tyre { get; set; }
        public MountType Type { get; set; }
        /// <summary>
        /// These three ids are nullable and default to null until assigned.
        /// </summary>
        public int? VehicleId { get; set; }
        public int? SiteId { get; set; }
        public int? TyrePositionId { get; set; }
        public Axle Axle { get; set; }
        public Vehicle Vehicle { get; set; }
        /// <summary>
        /// Only stored here; nothing in this class invokes it.
        /// </summary>
        public System.Action ChangesSavedCallback { get; set; }
    }
}
