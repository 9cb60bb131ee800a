using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace GarroVia.Core.Models.APIModels
{
    /// <summary>
    /// One step of a task's process. The Value and Color members are worked out here for display;
    /// CreatedByUser and AssignedToUser are filled in by the app from its user list.
    /// </summary>
    public class TaskItem
    {
        public int Id { get; set; }
        public Guid ProcessId { get; set; }
        public string Title { get; set; }
        public string Notes { get; set; }
        public Priority Priority { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        public bool IsActive { get; set; }
        public TaskStatus TaskStatus { get; set; }
        public string AssignedToId { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public int? TyreId { get; set; }
        public int? VehicleId { get; set; }
        public int? TyreObservationId { get; set; }
        public string AttachmentsJSON { get; set; }
        public TaskAttachments TaskAttachments { get; set; } = new TaskAttachments();
        public User CreatedByUser { get; set; }
        public User AssignedToUser { get; set; }

        public string StatusValue => Words(TaskStatus);
        public Color StatusColor => TaskStatus switch
        {
            TaskStatus.InProgress => Color.Orange,
            TaskStatus.Reassigned => Color.SteelBlue,
            TaskStatus.Completed => Color.Green,
            TaskStatus.Cancelled => Color.Red,
            _ => Color.Gray
        };
        public Color DateColor => IsActive && DueDate?.ToUniversalTime() < DateTime.UtcNow ? Color.Red : Color.Default;
        public string AssignedToValue => AssignedToUser?.DisplayName ?? "Unassigned";
        public string CreatedByValue => CreatedByUser?.DisplayName;

        /// <summary>
        /// An enum name as words: InProgress gives "In Progress".
        /// </summary>
        internal static string Words(Enum value) => Regex.Replace(value.ToString(), "\\B([A-Z])", " $1");
    }
}
