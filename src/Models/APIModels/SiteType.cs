/*
 * A site type by id and name, which Site.SiteTypeId refers to.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class SiteType
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
