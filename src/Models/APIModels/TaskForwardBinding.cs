/*
 * A request body with no fields, so it serializes as an empty object.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class TaskForwardBinding
    {
    }
}
