/*
 * The body for editing a task by Id: TaskAddBinding's fields plus an outcome, with
 * SuggestedProcessId made optional here.
 */
using System;

namespace GarroVia.Core.Models.APIModels
{
    public class TaskUpdateBinding
    {
        public int Id { get; set; }
        public string AssignedToId { get; set; }
        public DateTime DueDate { get; set; }
        public string Notes { get; set; }
        public Priority Priority { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Not nullable, unlike ProcessLog's, so every update sends an outcome; ProcessLog shows a
        /// null outcome as Created.
        /// </summary>
        public TaskOutcome TaskOutcome { get; set; }
        public string Title { get; set; }
        public Guid? SuggestedProcessId { get; set; }
        public int? TyreId { get; set; }
        public int? TyreObservationId { get; set; }
        public int? VehicleId { get; set; }
        public string AttachmentsJSON { get; set; }
    }
}
