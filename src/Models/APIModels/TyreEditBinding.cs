/*
 * The body for editing a tyre's serial, size and active flag by Id.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class TyreEditBinding
    {
        public int Id { get; set; }
        public bool IsActive { get; set; }
        public string Serial { get; set; }
        public int SizeId { get; set; }
    }
}
