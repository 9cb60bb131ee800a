/*
 * Task states from NotStarted (0) to Cancelled (4); the name matches
 * System.Threading.Tasks.TaskStatus, so a file that imports both namespaces must qualify it.
 */
namespace GarroVia.Core.Models.APIModels
{
    public enum TaskStatus
    {
        NotStarted,
        InProgress,
        Reassigned,
        Completed,
        Cancelled
    }
}
