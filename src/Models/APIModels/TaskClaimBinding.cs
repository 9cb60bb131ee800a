/*
 * The body for claiming a task, carrying only a note.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class TaskClaimBinding
    {
        public string Note { get; set; }
    }
}
