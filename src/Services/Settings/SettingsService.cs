/*
 * Persists app settings as key/value pairs through a platform ISettingsServiceImplementation
 * obtained from the dependency service, with a default for each key that has no stored value.
 * Simple values are stored as they are, while Settings, Permissions and ProfileSettings are stored
 * as JSON strings. Those three are deserialized again on every read, so each get returns a new
 * object, and changes to it are not saved until the object is assigned back. Assigning AuthIdToken
 * decodes the JWT payload and writes Settings, Permissions and ProfileSettings from its claims
 * before the token itself is stored.
 */
using GarroVia.Core.Models.APIModels;
using GarroVia.Core.Services.Dependency;
using JWT;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace GarroVia.Core.Services.Settings
{
    public class SettingsService : ISettingsService
    {

        private readonly ISettingsServiceImplementation _settingsService;

        /// <summary>
        /// Storage keys. IdName to IdPhone and IdUserId ("sub") are also JWT claim names read by
        /// DecodeProfileSettings, and IdSettings is read as a claim by DecodeSettings.
        /// </summary>
        private const string AccessToken = "access_token";
        private const string RefreshToken = "refresh_token";
        private const string IdToken = "id_token";
        private const string IdUseMocks = "use_mocks";
        private const string IdUrlBase = "url_base";
        private const string IdUseFakeLocation = "use_fake_location";
        private const string IdLatitude = "latitude";
        private const string IdLongitude = "longitude";
        private const string IdAllowGpsLocation = "allow_gps_location";
        private const string IdSettings = "settings";
        private const string IdPermissions = "permissions";
        private const string IdName = "name";
        private const string IdJobTitle = "jobtitle";
        private const string IdFullName = "fullname";
        private const string IdCompanyId = "companyid";
        private const string IdEmail = "email";
        private const string IdPhone = "phone";
        private const string IdProfileSettings = "profile_settings";
        private const string IdUserId = "sub";

        public static SettingsService Instance { get; set; }

        private readonly string AccessTokenDefault = string.Empty;
        private readonly string RefreshTokenDefault = string.Empty;
        private readonly string IdTokenDefault = string.Empty;
        private readonly bool UseMocksDefault = false;
        private readonly bool UseFakeLocationDefault = false;
        private readonly bool AllowGpsLocationDefault = false;
        /// <summary>
        /// JSON returned by Settings when nothing is stored: ZAR currency with kilometers, bar,
        /// millimeters and kilograms as units.
        /// </summary>
        private readonly string DefaultSettings = JsonConvert.SerializeObject(new Models.APIModels.Settings() { Currency = "ZAR", Distance = DistanceUnitOfMeasure.Kilometers, Pressure = PressureUnitOfMeasure.Bar, TreadDepth = TreadDepthUnitOfMeasure.Millimeter, Weight = WeightUnitOfMeasure.Kilogram });
        private readonly string DefaultPermissions = JsonConvert.SerializeObject(new List<string>());
        /// <summary>
        /// Returned as strings by Latitude and Longitude when no value is stored; parameterless
        /// ToString uses the current culture, so the decimal separator can differ by locale.
        /// </summary>
        private readonly double FakeLatitudeDefault = 47.60461;
        private readonly double FakeLongitudeDefault = -122.315752;
        /// <summary>
        /// Read from GlobalSetting.Instance once, when this service is constructed, so later
        /// changes to BaseEndpoint do not change this default.
        /// </summary>
        private readonly string UrlBaseDefault = GlobalSetting.Instance.BaseEndpoint;
        private readonly string DefaultProfileSettings = JsonConvert.SerializeObject(new ProfileSettings());

        public SettingsService(IDependencyService dependencyService)
        {
            _settingsService = dependencyService.Get<ISettingsServiceImplementation>();
            // Each construction overwrites the static Instance, so it always refers to the most
            // recently created SettingsService.
            Instance = this;
        }

        private ISettingsServiceImplementation AppSettings { get { return _settingsService; } }

        public string AuthAccessToken
        {
            get { return AppSettings.GetValueOrDefault(AccessToken, AccessTokenDefault); }
            set { AppSettings.AddOrUpdateValue(AccessToken, value); }
        }

        public string AuthRefreshToken
        {
            get { return AppSettings.GetValueOrDefault(RefreshToken, RefreshTokenDefault); }
            set { AppSettings.AddOrUpdateValue(RefreshToken, value); }
        }

        public string AuthIdToken
        {
            get { return AppSettings.GetValueOrDefault(IdToken, IdTokenDefault); }
            set
            {
                // The token is stored only after all three decoders succeed; if a later decoder
                // throws, the values already written by earlier steps stay in place.
                Settings = DecodeSettings(value);
                Permissions = DecodePermissions(value);
                ProfileSettings = DecodeProfileSettings(value);
                AppSettings.AddOrUpdateValue(IdToken, value);
            }
        }

        public bool UseMocks
        {
            get { return AppSettings.GetValueOrDefault(IdUseMocks, UseMocksDefault); }
            set { AppSettings.AddOrUpdateValue(IdUseMocks, value); }
        }

        public string UrlBase
        {
            // All trailing slashes are trimmed on read, so a stored value ending in "//" comes
            // back with both removed and callers can append "/path" safely.
            get { return AppSettings.GetValueOrDefault(IdUrlBase, UrlBaseDefault).TrimEnd('/'); }
            set { AppSettings.AddOrUpdateValue(IdUrlBase, value); }
        }

        public bool UseFakeLocation
        {
            get { return AppSettings.GetValueOrDefault(IdUseFakeLocation, UseFakeLocationDefault); }
            set { AppSettings.AddOrUpdateValue(IdUseFakeLocation, value); }
        }

        public string Latitude
        {
            get { return AppSettings.GetValueOrDefault(IdLatitude, FakeLatitudeDefault.ToString()); }
            set { AppSettings.AddOrUpdateValue(IdLatitude, value); }
        }

        public string Longitude
        {
            get { return AppSettings.GetValueOrDefault(IdLongitude, FakeLongitudeDefault.ToString()); }
            set { AppSettings.AddOrUpdateValue(IdLongitude, value); }
        }

        public bool AllowGpsLocation
        {
            get { return AppSettings.GetValueOrDefault(IdAllowGpsLocation, AllowGpsLocationDefault); }
            set { AppSettings.AddOrUpdateValue(IdAllowGpsLocation, value); }
        }

        public Models.APIModels.Settings Settings
        {
            get { return JsonConvert.DeserializeObject<Models.APIModels.Settings>(AppSettings.GetValueOrDefault(IdSettings, DefaultSettings)); }
            set { AppSettings.AddOrUpdateValue(IdSettings, JsonConvert.SerializeObject(value)); }
        }

        public List<string> Permissions
        {
            get { return JsonConvert.DeserializeObject<List<string>>(AppSettings.GetValueOrDefault(IdPermissions, DefaultPermissions)); }
            set { AppSettings.AddOrUpdateValue(IdPermissions, JsonConvert.SerializeObject(value)); }
        }

        public ProfileSettings ProfileSettings
        {
            get { return JsonConvert.DeserializeObject<ProfileSettings>(AppSettings.GetValueOrDefault(IdProfileSettings, DefaultProfileSettings)); }
            set { AppSettings.AddOrUpdateValue(IdProfileSettings, JsonConvert.SerializeObject(value)); }
        }

        /// <summary>
        /// Deserializes the stored list on every call and matches with List.Contains, which is an
        /// exact, case-sensitive string comparison; with nothing stored, every check returns false.
        /// </summary>
        public bool HasPermission(string permission) => Permissions.Contains(permission);

        /// <summary>
        /// Copies only the claims present in the payload onto a new ProfileSettings, and missing
        /// claims keep that object's defaults. companyid must parse as an int and sub as a Guid, or
        /// this throws.
        /// </summary>
        private ProfileSettings DecodeProfileSettings(string token)
        {
            IDictionary<string, object> payload = DecodeToken(token);

            ProfileSettings profileSettings = new ProfileSettings();

            if (payload.Keys.Contains(IdName))
            {
                profileSettings.Name = payload[IdName].ToString();
            }
            if (payload.Keys.Contains(IdJobTitle))
            {
                profileSettings.JobTitle = payload[IdJobTitle].ToString();
            }
            if (payload.Keys.Contains(IdFullName))
            {
                profileSettings.FullName = payload[IdFullName].ToString();
            }
            if (payload.Keys.Contains(IdCompanyId))
            {
                profileSettings.CompanyId = int.Parse(payload[IdCompanyId].ToString());
            }
            if (payload.Keys.Contains(IdEmail))
            {
                profileSettings.Email = payload[IdEmail].ToString();
            }
            if (payload.Keys.Contains(IdPhone))
            {
                profileSettings.phone = payload[IdPhone].ToString();
            }
            if (payload.Keys.Contains(IdUserId))
            {
                profileSettings.Id = Guid.Parse(payload[IdUserId].ToString());
            }

            return profileSettings;
        }

        private List<string> DecodePermissions(string token)
        {
            IDictionary<string, object> payload = DecodeToken(token);
            // The claim value is turned back into text with ToString and parsed as a JSON list of
            // strings; a missing claim yields an empty list.
            const string PermissionsKey = "permission";

            return payload.ContainsKey(PermissionsKey) ? JsonConvert.DeserializeObject<List<string>>(payload[PermissionsKey].ToString()) : new List<string>();
        }

        private Models.APIModels.Settings DecodeSettings(string token)
        {
            IDictionary<string, object> payload = DecodeToken(token);
            // Unlike the other two decoders, this reads the settings claim without checking for it
            // first, so a token without that claim fails here.
            return JsonConvert.DeserializeObject<Models.APIModels.Settings>(payload[IdSettings].ToString());
        }

        private IDictionary<string, object> DecodeToken(string token)
        {
            // Decodes the token's payload segment into a claim dictionary using Json.NET and
            // Base64Url decoding; AuthIdToken's setter runs this three times for the same token,
            // once per decoder.
            var serializer = new JWT.Serializers.JsonNetSerializer();
            var urlEncoder = new JWT.JwtBase64UrlEncoder();

            var decoder = new JWT.JwtDecoder(serializer, urlEncoder);

            return decoder.DecodeToObject<IDictionary<string, object>>(token);
        }
    }
}
