/*
 * Bundles a TaskBundle and a TaskOutcome so they can be passed as one parameter.
 */
using GarroVia.Core.Models.APIModels;

namespace GarroVia.Core.Models.Tasks
{
    public class EditTaskParameter
    {
        public TaskBundle TaskBundle { get; set; }
        public TaskOutcome TaskOutcome { get; set; }
    }
}
