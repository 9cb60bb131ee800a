/*
 * User claims from JSON: the sub claim maps to UserId, alongside name and email.
 */
using Newtonsoft.Json;

namespace GarroVia.Core.Models.User
{
    public class UserInfo
    {
        [JsonProperty("sub")] public string UserId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("email")] public string Email { get; set; }
    }
}
