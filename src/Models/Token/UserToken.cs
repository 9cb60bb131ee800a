/*
 * The access and ID tokens, mapped from their snake_case JSON names.
 */
using Newtonsoft.Json;

namespace GarroVia.Core.Models.Token
{
    public class UserToken
    {
        [JsonProperty("access_token")] public string AccessToken { get; set; }
        [JsonProperty("id_token")] public string IdToken { get; set; }
    }
}
