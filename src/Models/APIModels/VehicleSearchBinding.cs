/*
 * Filters and paging for a vehicle search. Every field is nullable and can be left unset, and
 * Exclude lists ids to leave out.
 */
using System;
using System.Collections.Generic;

namespace GarroVia.Core.Models.APIModels
{
    public class VehicleSearchBinding
    {
        public int? Page { get; set; }
        public int? PageSize { get; set; }
        public string Search { get; set; }
        public int? FleetId { get; set; }
        public bool? Active { get; set; }
        public bool? Inspected { get; set; }
        public Guid? VehicleCategoryId { get; set; }
        public List<int> Exclude { get; set; }
    }
}
