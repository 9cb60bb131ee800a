/*
 * A pattern by id and name, belonging to the make given by MakeId.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class Pattern
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int MakeId { get; set; }
        public Make Make { get; set; }
    }
}
