// Stands in for the app's sign-in server: password grant (and refresh) at /connect/token, users from data.json.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;

namespace GarroVia.Api;

public static partial class ApiServer
{
    /// <summary>
    /// The key is drawn anew at each start and given to no one, so no client can verify an id
    /// token's HS256 signature, and tokens from an earlier run fail against it; under OpenID
    /// Connect an HS256 key comes from the client's secret.
    /// </summary>
    static readonly byte[] SigningKey = RandomNumberGenerator.GetBytes(32);

    static void MapIdentity(WebApplication app, Store s)
    {
        app.MapPost("/connect/token", async (HttpRequest r) =>
        {
            var form = QueryHelpers.ParseQuery(await new StreamReader(r.Body).ReadToEndAsync());
            string Field(string k) => form.TryGetValue(k, out var v) ? v.ToString() : null;
            var grant = Field("grant_type");
            var u = grant switch
            {
                "password" => s.Users.FirstOrDefault(x => (string.Equals(x.UserName, Field("username"), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(x.Email, Field("username"), StringComparison.OrdinalIgnoreCase)) && x.Password == Field("password")),
                "refresh_token" => s.RefreshTokens.GetValueOrDefault(Field("refresh_token") ?? ""),
                _ => null
            };
            if (u == null)
                return Results.Json(grant is "password" or "refresh_token"
                    ? new { error = "invalid_grant", error_description = grant == "password" ? "Invalid username or password." : "The refresh token is not valid." }
                    : new { error = "unsupported_grant_type", error_description = $"Grant type '{grant}' is not supported." }, statusCode: 400);
            string NewToken() => Base64UrlTextEncoder.Encode(RandomNumberGenerator.GetBytes(32));
            var access = NewToken(); var refresh = NewToken();
            s.AccessTokens[access] = u; s.RefreshTokens[refresh] = u;
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var id = Jwt(new
            {
                iss = $"{r.Scheme}://{r.Host}", aud = "garrovia.xamarin", iat = now, nbf = now, exp = now + 30 * 86400, sub = u.Id.ToLowerInvariant(),
                name = u.UserName, fullname = u.FullName, jobtitle = u.JobTitle, companyid = u.CompanyId, email = u.Email, phone = u.Phone, settings = u.Settings, permission = u.Permissions
            });
            return Results.Json(new { access_token = access, refresh_token = refresh, id_token = id, token_type = "Bearer", expires_in = 30 * 86400, scope = Field("scope") });
        });
        app.MapGet("/connect/userinfo", (HttpContext c) =>
        {
            var u = Me(c);
            return Results.Json(new { sub = u.Id, name = u.UserName, fullname = u.FullName, email = u.Email, phone = u.Phone, jobtitle = u.JobTitle });
        });
    }

    static string Jwt(object payload)
    {
        var head = Base64UrlTextEncoder.Encode(JsonSerializer.SerializeToUtf8Bytes(new { alg = "HS256", typ = "JWT" }));
        var body = Base64UrlTextEncoder.Encode(JsonSerializer.SerializeToUtf8Bytes(payload));
        return $"{head}.{body}.{Base64UrlTextEncoder.Encode(HMACSHA256.HashData(SigningKey, Encoding.ASCII.GetBytes($"{head}.{body}")))}";
    }
}
