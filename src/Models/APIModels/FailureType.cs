/*
 * A failure type by id and name, which Failure.FailureTypeId refers to.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class FailureType
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
