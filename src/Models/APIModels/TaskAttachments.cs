/*
 * Image and attachment strings for a task; both lists start empty, not null.
 */
using System.Collections.Generic;

namespace GarroVia.Core.Models.APIModels
{
    public class TaskAttachments
    {
        public List<string> Images { get; set; } = new List<string>();
        public List<string> Attachments { get; set; } = new List<string>();
    }
}
