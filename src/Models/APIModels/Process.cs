/*
 * A process, keyed by Guid, that task items and logs share.
 */
using System;

namespace GarroVia.Core.Models.APIModels
{
    public class Process
    {
        public Guid Id { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
