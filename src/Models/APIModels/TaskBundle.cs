/*
 * A task returned together with its process, tyre and vehicle.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class TaskBundle
    {
        public TaskItem Task { get; set; }
        public Process Process { get; set; }
        public Tyre Tyre { get; set; }
        public Vehicle.Vehicle Vehicle { get; set; }
    }
}
