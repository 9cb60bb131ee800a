/*
 * Carries the eight text fields of a contact form, all set at once by the constructor or one by
 * one through the properties.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class ContactFormModel
    {
        /// <summary>
        /// Arguments follow the property order below; none is checked, so null or empty values pass
        /// straight through.
        /// </summary>
        public ContactFormModel(string firstName, string surname, string email, string contact, string company, string website, string address, string vehicles)
        {
            FirstName = firstName;
            Surname = surname;
            Email = email;
            Contact = contact;
            Company = company;
            Website = website;
            Address = address;
            Vehicles = vehicles;
        }

        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string Email { get; set; }
        public string Contact { get; set; }
        public string Company { get; set; }
        public string Website { get; set; }
        public string Address { get; set; }
        public string Vehicles { get; set; }
    }
}
