/*
 * Readings from one inspection of a tyre life; the odometer, tread and pressure values are each
 * nullable, so any of them can be left unrecorded.
 */
using System;

namespace GarroVia.Core.Models.APIModels
{
    public class TyreInspection
    {
        public int Id { get; set; }
        public int TyreLifeId { get; set; }
        public DateTime Date { get; set; }
        public int? Odometer { get; set; }
        public double? TreadInner { get; set; }
        public double? TreadCenter { get; set; }
        public double? TreadOuter { get; set; }
        public double? Preasure { get; set; }
    }
}
