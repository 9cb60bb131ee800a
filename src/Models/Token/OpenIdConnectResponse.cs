/*
 * A token endpoint reply in its snake_case names; when the request is refused, the error fields
 * are filled instead of the tokens.
 */
namespace GarroVia.Core.Models.Token
{
    public class OpenIdConnectResponse
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string id_token { get; set; }
        public string error { get; set; }
        public string error_description { get; set; }
    }
}
