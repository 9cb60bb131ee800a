using GarroVia.Core.Models.APIModels;

namespace GarroVia.Core.Services.Settings
{
    public interface ISettingsService
    {
        string AuthAccessToken { get; set; }
        string AuthRefreshToken { get; set; }
        /// <summary>
        /// Setting it decodes the id token into Settings, Permissions and ProfileSettings.
        /// </summary>
        string AuthIdToken { get; set; }
        bool UseMocks { get; set; }
        string UrlBase { get; set; }
        bool UseFakeLocation { get; set; }
        Models.APIModels.Settings Settings { get; set; }
        ProfileSettings ProfileSettings { get; set; }
        bool HasPermission(string permission);
    }
}
