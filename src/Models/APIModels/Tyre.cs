/*
 * A tyre by serial and size with its first and current lives, each a TyreLife holding pattern,
 * cost and location.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class Tyre
    {
        public int Id { get; set; }
        public string Serial { get; set; }
        public bool IsActive { get; set; }
        public int SizeId { get; set; }
        public Size Size { get; set; }
        public TyreLife CurrentLife { get; set; }
        public TyreLife FirstLife { get; set; }
        public string CurrentLifeName { get; set; }
        public string Note { get; set; }
    }
}
