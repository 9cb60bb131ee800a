/*
 * Versioning contract built on IAuditableEntity, so every implementer also carries creator,
 * updater and timestamp fields.
 */
namespace GarroVia.Core.Models.APIModels.Interfaces
{
    public interface IVersionEntity : IAuditableEntity
    {
        int Minor { get; set; }
        int Major { get; set; }
        /// <summary>
        /// IsMajor and Version are read-only through this interface, so callers cannot assign them
        /// here; ParentMajorId may be null.
        /// </summary>
        bool IsMajor { get; }
        bool Published { get; set; }
        bool Latest { get; set; }
        int? ParentMajorId { get; set; }
        string Version { get; }
    }
}
