/*
 * A failure by id and name, grouped under its FailureTypeId.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class Failure
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int FailureTypeId { get; set; }
    }
}
