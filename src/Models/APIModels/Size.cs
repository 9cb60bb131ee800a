/*
 * A tyre size by id and name, which Tyre.SizeId refers to.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class Size
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
