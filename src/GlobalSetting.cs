/*
 * Holds the client credentials and the server base address, and derives every identity and API
 * address from that base. The shared Instance is created once, with the default server. Assigning
 * BaseEndpoint overwrites all derived addresses together, so anything that reads an endpoint
 * afterwards gets the new server.
 */
namespace GarroVia.Core
{
    /// <summary>
    /// The server's address and every endpoint built from it. Setting BaseEndpoint builds the
    /// endpoints again, so each call reads the server chosen last.
    /// </summary>
    public class GlobalSetting
    {
        public const string DefaultEndpoint = "https://portal.stockapp.example";

        /// <summary>
        /// A backing field so that the setter can rebuild the endpoints on every assignment.
        /// </summary>
        private string _baseEndpoint;

        public GlobalSetting()
        {
            AuthToken = "INSERT AUTHENTICATION TOKEN";
            ClientId = "garrovia.xamarin";
            ClientSecret = "secret";
            // Assigned through the property rather than the field, so the constructor also fills
            // every derived endpoint.
            BaseEndpoint = DefaultEndpoint;
        }

        public static GlobalSetting Instance { get; } = new GlobalSetting();

        public string BaseEndpoint
        {
            get { return _baseEndpoint; }
            set
            {
                _baseEndpoint = value;
                // Every derived property is overwritten, including any value assigned directly
                // since the last base change.
                UpdateEndpoint(_baseEndpoint);
            }
        }

        /// <summary>
        /// These credentials are plain properties; changing them does not affect the endpoints.
        /// </summary>
        public string AuthToken { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        /// <summary>
        /// The endpoint setters are public, but the next BaseEndpoint assignment replaces any value
        /// set directly.
        /// </summary>
        public string TokenEndpoint { get; set; }
        public string UserInfoEndpoint { get; set; }
        public string LogoutEndpoint { get; set; }
        public string LogoutCallback { get; set; }
        public string IdentityCallback { get; set; }
        public string RegisterWebsite { get; set; }

        public string AccountEndpoint { get; set; }
        public string ActionsEndpoint { get; set; }
        public string AttachmentsEndpoint { get; set; }
        public string AxleTypesEndpoint { get; set; }
        public string ContactEndpoint { get; set; }
        public string FailureTypesEndpoint { get; set; }
        public string FailuresEndpoint { get; set; }
        public string FleetsEndpoint { get; set; }
        public string LocationEndpoint { get; set; }
        public string LocationsEndpoint { get; set; }
        public string MakesEndpoint { get; set; }
        public string NotificationTokenEndpoint { get; set; }
        public string ObservationTypesEndpoint { get; set; }
        public string ObservationsEndpoint { get; set; }
        public string PatternsEndpoint { get; set; }
        public string ProcessLogsEndpoint { get; set; }
        public string SiteTypesEndpoint { get; set; }
        public string SitesEndpoint { get; set; }
        public string SizeEndpoint { get; set; }
        public string StocktakeEndpoint { get; set; }
        public string TasksEndpoint { get; set; }
        public string TyreEndpoint { get; set; }
        public string TyreObservationEndpoint { get; set; }
        public string VehicleCategoryEndpoint { get; set; }
        public string VehiclesEndpoint { get; set; }

        /// <summary>
        /// Identity and account pages hang off the base itself and data endpoints off base/api. The
        /// base is used as given, so a base ending in a slash gives doubled slashes, for example S/
        /// gives S//api.
        /// </summary>
        private void UpdateEndpoint(string endpoint)
        {
            // For example, a base of S gives S/api, a TokenEndpoint of S/connect/token and a
            // VehiclesEndpoint of S/api/vehicles.
            var api = $"{endpoint}/api";

            TokenEndpoint = $"{endpoint}/connect/token";
            UserInfoEndpoint = $"{endpoint}/connect/userinfo";
            LogoutEndpoint = $"{endpoint}/connect/endsession";
            LogoutCallback = $"{endpoint}/Account/Redirecting";
            IdentityCallback = $"{endpoint}/xamarincallback";
            RegisterWebsite = $"{endpoint}/Account/Register";

            AccountEndpoint = $"{api}/account";
            ActionsEndpoint = $"{api}/actions";
            AttachmentsEndpoint = $"{api}/attachments";
            AxleTypesEndpoint = $"{api}/axletypes";
            // ContactEndpoint is the bare api root and LocationEndpoint the bare base; neither
            // carries a resource path of its own.
            ContactEndpoint = api;
            FailureTypesEndpoint = $"{api}/failuretypes";
            FailuresEndpoint = $"{api}/failures";
            FleetsEndpoint = $"{api}/fleets";
            LocationEndpoint = endpoint;
            LocationsEndpoint = $"{api}/locations";
            MakesEndpoint = $"{api}/makes";
            // This is the only endpoint that ends with a slash.
            NotificationTokenEndpoint = $"{api}/notificationtokens/";
            ObservationTypesEndpoint = $"{api}/observationtypes";
            ObservationsEndpoint = $"{api}/observations";
            PatternsEndpoint = $"{api}/patterns";
            ProcessLogsEndpoint = $"{api}/processlogs";
            SiteTypesEndpoint = $"{api}/sitetypes";
            SitesEndpoint = $"{api}/sites";
            SizeEndpoint = $"{api}/sizes";
            StocktakeEndpoint = $"{api}/stocktakes";
            TasksEndpoint = $"{api}/tasks";
            TyreEndpoint = $"{api}/tyres";
            TyreObservationEndpoint = $"{api}/tyreobservations";
            VehicleCategoryEndpoint = $"{api}/vehiclecategories";
            VehiclesEndpoint = $"{api}/vehicles";
        }
    }
}
