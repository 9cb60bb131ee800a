/*
 * Backs a contact-request form made of eight string fields, each wrapped with its own validation
 * rules. The view can validate a single field through its command, or all fields at once on
 * submit. The constructor creates every wrapper before attaching rules. Submit validates
 * everything and, only when all fields pass, sends the values to the contact service with a
 * progress indicator shown during the call. On success it confirms and moves to the login page
 * with the back stack removed; on failure it shows the service's message and stays on the form.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.APIServices.Interfaces;
using GarroVia.Core.Validations;
using GarroVia.Core.ViewModels.Base;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels
{
    internal class ContactViewModel : ViewModelBase
    {
        /// <summary>
        /// Injected service, used only by Submit to send the completed form.
        /// </summary>
        private readonly IContactService contactService;

        /// <summary>
        /// Each wrapper holds a field's value together with its validation rules; the rules are
        /// attached once, in the constructor via AddValidations.
        /// </summary>
        private ValidatableObject<string> _firstName;
        private ValidatableObject<string> _surname;
        private ValidatableObject<string> _email;
        private ValidatableObject<string> _contact;
        private ValidatableObject<string> _company;
        private ValidatableObject<string> _website;
        private ValidatableObject<string> _address;
        private ValidatableObject<string> _vehicles;

        /// <summary>
        /// The setters replace the whole wrapper and raise change notification so bindings pick up
        /// the new instance; a replacement wrapper carries none of the rules added in
        /// AddValidations unless they are added to it again.
        /// </summary>
        public ValidatableObject<string> FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                _firstName = value;
                RaisePropertyChanged(() => FirstName);
            }
        }

        public ValidatableObject<string> Surname
        {
            get
            {
                return _surname;
            }
            set
            {
                _surname = value;
                RaisePropertyChanged(() => Surname);
            }
        }

        public ValidatableObject<string> Email
        {
            get { return _email; }
            set
            {
                _email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        public ValidatableObject<string> Contact
        {
            get { return _contact; }
            set
            {
                _contact = value;
                RaisePropertyChanged(() => Contact);
            }
        }

        public ValidatableObject<string> Company
        {
            get { return _company; }
            set
            {
                _company = value;
                RaisePropertyChanged(() => Company);
            }
        }

        public ValidatableObject<string> Website
        {
            get { return _website; }
            set
            {
                _website = value;
                RaisePropertyChanged(() => Website);
            }
        }

        public ValidatableObject<string> Address
        {
            get { return _address; }
            set
            {
                _address = value;
                RaisePropertyChanged(() => Address);
            }
        }

        public ValidatableObject<string> Vehicles
        {
            get { return _vehicles; }
            set
            {
                _vehicles = value;
                RaisePropertyChanged(() => Vehicles);
            }
        }
        
        /// <summary>
        /// These expression-bodied properties build a new Command on every read; the per-field
        /// commands run one field's validation so its result is available before Submit.
        /// </summary>
        public ICommand OnSubmitCommand => new Command(async () => await Submit());
        public ICommand ValidateFirstNameCommand => new Command(() => ValidateFirstName());
        public ICommand ValidateSurnameCommand => new Command(() => ValidateSurname());
        public ICommand ValidateEmailCommand => new Command(() => ValidateEmail());
        public ICommand ValidateContactCommand => new Command(() => ValidateContact());
        public ICommand ValidateCompanyCommand => new Command(() => ValidateCompany());
        public ICommand ValidateAddressCommand => new Command(() => ValidateAddress());
        public ICommand ValidateVehiclesCommand => new Command(() => ValidateVehicles());
        public ICommand ValidateWebsiteCommand => new Command(() => ValidateWebsite());
        
        /// <summary>
        /// The wrappers must be created before AddValidations runs, because it adds rules to each
        /// field; reversing the order would throw a NullReferenceException.
        /// </summary>
        public ContactViewModel(IContactService contactService)
        {
            this.contactService = contactService;

            _firstName = new ValidatableObject<string>();
            _surname = new ValidatableObject<string>();
            _email = new ValidatableObject<string>();
            _company = new ValidatableObject<string>();
            _contact = new ValidatableObject<string>();
            _website = new ValidatableObject<string>();
            _vehicles = new ValidatableObject<string>();
            _address = new ValidatableObject<string>();

            AddValidations();
        }
        
        /// <summary>
        /// Adds data validations.
        /// </summary>
        private void AddValidations()
        {
            // Email is the only field with two rules, presence and format; Website gets none here.
            _firstName.Validations.Add(new IsNotNullOrEmptyRule<string>
            { ValidationMessage = "A first name is required." });
            _surname.Validations.Add(new IsNotNullOrEmptyRule<string>
                {ValidationMessage = "A last name is required."});
            _email.Validations.Add(new IsNotNullOrEmptyRule<string>
                {ValidationMessage = "An email is required."});
            _email.Validations.Add(new IsValidEmailRule<string>
                {ValidationMessage = "Invalid email account."});
            _company.Validations.Add(new IsNotNullOrEmptyRule<string>
                {ValidationMessage = "A company name is required."});
            _vehicles.Validations.Add(new IsNotNullOrEmptyRule<string>
                {ValidationMessage = "A number of vehicles selection is required."});
            _address.Validations.Add(new IsNotNullOrEmptyRule<string>
                {ValidationMessage = "An address is required."});
            _contact.Validations.Add(new IsNotNullOrEmptyRule<string>
                {ValidationMessage = "A contact number is required."});
        }
        
        /// <summary>
        /// Validates input fields.
        /// </summary>
        private bool Validate()
        {
            // Each field is validated into its own variable before the results are combined, so
            // every field is checked even after one fails; chaining the calls directly with &&
            // would short-circuit and skip later fields. For example, with an empty first name,
            // the surname through address are still validated and the method returns false.
            bool isValidFirstName = ValidateFirstName();
            bool isValidSurname = ValidateSurname();
            bool isValidEmail = ValidateEmail();
            bool isValidCompany = ValidateCompany();
            bool isValidContact = ValidateContact();
            bool isValidWebsite = ValidateWebsite();
            bool isValidVehicles = ValidateVehicles();
            bool isValidAddress = ValidateAddress();

            return isValidFirstName
                   && isValidSurname
                   && isValidEmail
                   && isValidCompany
                   && isValidContact
                   && isValidWebsite
                   && isValidVehicles
                   && isValidAddress;
        }

        private bool ValidateFirstName()
        {
            return _firstName.Validate();
        }

        private bool ValidateSurname()
        {
            return _surname.Validate();
        }
        
        private bool ValidateEmail()
        {
            return _email.Validate();
        }
        
        private bool ValidateCompany()
        {
            return _company.Validate();
        }
        
        private bool ValidateContact()
        {
            return _contact.Validate();
        }
        
        /// <summary>
        /// Website has no rules attached, so its result comes from ValidatableObject.Validate over
        /// an empty rule list.
        /// </summary>
        private bool ValidateWebsite()
        {
            return _website.Validate();
        }
        
        private bool ValidateVehicles()
        {
            return _vehicles.Validate();
        }
        
        private bool ValidateAddress()
        {
            return _address.Validate();
        }
        
        /// <summary>
        /// Submits contact request.
        /// </summary>
        private async Task Submit()
        {
            // When any field fails, nothing is sent and no dialog is shown here; the failure
            // results remain on the individual wrappers.
            if (Validate())
            {
                ShowProgress("Submitting...");

                // The values are passed positionally as first name, surname, email, contact,
                // company, website, address, vehicles, so this order decides which value reaches
                // each ContactFormModel parameter.
                var response = await contactService.SendContactRequest(new ContactFormModel(
                    FirstName.Value, Surname.Value, Email.Value, Contact.Value, Company.Value,
                    Website.Value, Address.Value, Vehicles.Value));

                // Progress is hidden before either alert, so the indicator is gone by the time the
                // outcome dialog is awaited.
                HideProgress();

                if (response.IsSuccess)
                {
                    await DialogService.ShowAlertAsync("Your request has been submitted",
                        "Success", 
                        "Close");
                    
                    // The app navigates to login first and then removes the back stack, so the
                    // form is dropped from the history after a successful submission.
                    await NavigationService.NavigateToAsync<LoginViewModel>();
                    await NavigationService.RemoveBackStackAsync();
                }
                else
                {
                    // The service's own message becomes the alert body; the user stays on the form
                    // with the entered values intact.
                    await DialogService.ShowAlertAsync(response.Message,
                        "Failed to Submit", 
                        "Close");   
                }
            }
        }
    }
}
