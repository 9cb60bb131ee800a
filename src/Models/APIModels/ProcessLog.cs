using System;

namespace GarroVia.Core.Models.APIModels
{
    /// <summary>
    /// One change in a task's process. ActionedBy and AssignedToUser are filled in by the app.
    /// </summary>
    public class ProcessLog
    {
        public int Id { get; set; }
        public Guid ProcessId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public string AssignedToId { get; set; }
        public TaskOutcome? TaskOutcome { get; set; }
        public string Comment { get; set; }
        public User ActionedBy { get; set; }
        public User AssignedToUser { get; set; }

        // The log that creates a task has no outcome (null from the server).
        public string TaskOutcomeValue => TaskOutcome == null ? "Created" : TaskItem.Words(TaskOutcome.Value);
    }
}
