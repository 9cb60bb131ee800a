/*
 * Is built either by the full constructor from the values entered or empty for deserializers and
 * initializers. Nothing is checked along the way, so nulls in any reading, in the observation list
 * or in the destination ids pass through as given, and the destination fields that do not apply to
 * the MountType can simply stay null.
 */
using GarroVia.Core.Models.APIModels;
using System;
using System.Collections.Generic;

namespace GarroVia.Core.Models.Vehicle
{
    /// <summary>
    /// One inspection or move of a tyre life: the readings, the observations and, by MountType, the
    /// position, site or vehicle it goes to.
    /// </summary>
    public class TyreCard
    {
        /// <summary>
        /// Used by JSON deserialization and object initializers; every property then stays at its
        /// default.
        /// </summary>
        public TyreCard() { }

        /// <summary>
        /// Arguments follow the property order below. Readings left null stay null, and the
        /// observation list is stored as the same reference, not copied, so later changes by the
        /// caller show here.
        /// </summary>
        public TyreCard(int tyreLifeId, MountType mountType, DateTime date, int? odometer, double? treadInner, double? treadCenter, double? treadOuter,
            double? pressure, List<TyreObservation> tyreObservations, int? tyrePositionId, int? siteId, int? vehicleId, string note)
        {
            TyreLifeId = tyreLifeId;
            MountType = mountType;
            Date = date;
            Odometer = odometer;
            TreadInner = treadInner;
            TreadCenter = treadCenter;
            TreadOuter = treadOuter;
            Pressure = pressure;
            TyreObservations = tyreObservations;
            TyrePositionId = tyrePositionId;
            SiteId = siteId;
            VehicleId = vehicleId;
            Note = note;
        }

        public int TyreLifeId { get; set; }
        public MountType MountType { get; set; }
        public DateTime Date { get; set; }
        public int? Odometer { get; set; }
        public double? TreadInner { get; set; }
        public double? TreadCenter { get; set; }
        public double? TreadOuter { get; set; }
        public double? Pressure { get; set; }
        /// <summary>
        /// TyreObservation rows; each one identifies its chosen action through ObservationActionId.
        /// </summary>
        public List<TyreObservation> TyreObservations { get; set; }
        public int? TyrePositionId { get; set; }
        public int? SiteId { get; set; }
        public int? VehicleId { get; set; }
        public string Note { get; set; }
    }
}
