/*
 * The user's profile, keyed by a Guid: names, job title, company id, email and phone.
 */
using System;

namespace GarroVia.Core.Models.APIModels
{
    public class ProfileSettings
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string JobTitle { get; set; }
        public string FullName { get; set; }
        public int CompanyId { get; set; }
        public string Email { get; set; }
        public string phone { get; set; }
    }
}
