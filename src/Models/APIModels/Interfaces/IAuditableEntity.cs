/*
 * Audit fields for API models: who created and who last updated an entity, and when, all settable.
 */
using System;

namespace GarroVia.Core.Models.APIModels.Interfaces
{
    public interface IAuditableEntity
    {
        string CreatedBy { get; set; }
        string UpdatedBy { get; set; }
        DateTime CreatedDate { get; set; }
        DateTime UpdatedDate { get; set; }
    }
}
