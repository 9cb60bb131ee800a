/*
 * The body for creating a task on a vehicle, a tyre or a tyre observation, with attachments as a
 * JSON string. DueDate and StartDate are not nullable, so unset ones go as DateTime.MinValue.
 */
using System;

namespace GarroVia.Core.Models.APIModels
{
    public class TaskAddBinding
    {
        public int? VehicleId { get; set; }
        public int? TyreId { get; set; }
        public Guid SuggestedProcessId { get; set; }
        public string AssignedToId { get; set; }
        public DateTime DueDate { get; set; }
        public string Notes { get; set; }
        public Priority Priority { get; set; }
        public DateTime StartDate { get; set; }
        public string Title { get; set; }
        public int? TyreObservationId { get; set; }
        public string AttachmentsJSON { get; set; }
    }
}
