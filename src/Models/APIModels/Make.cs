/*
 * A make by id and name; each Pattern names one by MakeId.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class Make
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
