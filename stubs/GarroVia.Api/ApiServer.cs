// Stands in for the app's backend and sign-in server: starts it on a given address, in this process or from Program.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GarroVia.Api;

public static partial class ApiServer
{
    /// <summary>The store of the server started last.</summary>
    public static Store Store { get; private set; }

    /// <summary>Starts the server (port 0 = a free one; read the bound address from app.Urls) and returns it running.</summary>
    public static WebApplication Start(string url = "http://127.0.0.1:0", string dataFile = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory, Args = ["--hostBuilder:reloadConfigOnChange=false"] });
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders().AddConsole().SetMinimumLevel(LogLevel.Warning);
        var store = Store = Store.Load(dataFile ?? Path.Combine(Path.GetDirectoryName(typeof(ApiServer).Assembly.Location)!, "data.json"));
        builder.Services.AddSingleton(store);
        var app = builder.Build();
        var gate = new SemaphoreSlim(1);
        app.Use(async (c, next) =>
        {
            var path = Regex.Replace(c.Request.Path.Value ?? "/", "/{2,}", "/");
            c.Request.Path = path.Length > 1 ? path.TrimEnd('/') : path;
            await gate.WaitAsync();
            try
            {
                store.Viewer = null;
                var auth = c.Request.Headers.Authorization.ToString();
                if (auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && store.AccessTokens.TryGetValue(auth[7..].Trim(), out var user)) c.Items["user"] = store.Viewer = user;
                else if (Regex.IsMatch(c.Request.Path, "^/(api(/|$)|connect/userinfo)", RegexOptions.IgnoreCase) && !c.Request.Path.Equals("/api/contact", StringComparison.OrdinalIgnoreCase))
                { c.Response.StatusCode = 401; return; }
                await next(c);
            }
            catch (Exception e) when (e is JsonException or FormatException or BadHttpRequestException or InvalidDataException)
            {
                c.Response.StatusCode = 400;
                await c.Response.WriteAsync(e.Message);
            }
            finally { gate.Release(); }
        });
        app.UseRouting();
        MapIdentity(app, store);
        var api = app.MapGroup("/api");
        MapFleet(api, store);
        MapSites(api, store);
        MapTasks(api, store);
        app.Start();
        return app;
    }

    #region Helpers
    static User Me(HttpContext c) => (User)c.Items["user"];
    static IResult Ok(object data, string message = "") => Results.Json(new { isSuccess = true, message, data });
    static IResult Fail(string message) => Results.Json(new { isSuccess = false, message, data = (object)null });
    static IResult Bad(string message, int status = 400) => Results.Text(message, statusCode: status);
    static bool Has(string s, string term) => s != null && s.Contains(term, StringComparison.OrdinalIgnoreCase);

    static readonly JsonNodeOptions CaseInsensitive = new() { PropertyNameCaseInsensitive = true };
    static async Task<JsonObject> Body(HttpRequest r)
    {
        var s = await new StreamReader(r.Body).ReadToEndAsync();
        return (string.IsNullOrWhiteSpace(s) ? null : JsonNode.Parse(s, CaseInsensitive)) as JsonObject ?? new JsonObject(CaseInsensitive);
    }
    static string GetText(this JsonObject o, string k) => o.TryGetPropertyValue(k, out var v) && v is JsonValue ? v.ToString() : null;
    static int? GetInt(this JsonObject o, string k) => int.TryParse(o.GetText(k), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : null;
    static double? GetDouble(this JsonObject o, string k) => double.TryParse(o.GetText(k), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
    static bool? GetBool(this JsonObject o, string k) => bool.TryParse(o.GetText(k), out var b) ? b : null;
    static Guid? GetGuid(this JsonObject o, string k) => Guid.TryParse(o.GetText(k), out var g) && g != Guid.Empty ? g : null;
    static DateTime? GetDate(this JsonObject o, string k) =>
        DateTime.TryParse(o.GetText(k), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var t) ? t : null;
    static E? GetEnum<E>(this JsonObject o, string k) where E : struct, Enum => Enum.TryParse<E>(o.GetText(k), true, out var e) && Enum.IsDefined(e) ? e : null;
    static List<int> Ints(this JsonObject o, string k) => o[k] is JsonArray a ? a.Select(x => int.TryParse(x?.ToString(), out var i) ? i : (int?)null).OfType<int>().ToList() : null;
    static string Str(this JsonObject o, string k) => string.IsNullOrWhiteSpace(o.GetText(k)) ? null : o.GetText(k).Trim();

    /// <summary>One page (1-based) of the matches; with no page or pageSize, all of them.</summary>
    static List<X> Slice<X>(IEnumerable<X> src, int? page, int? size)
    {
        var all = src.ToList();
        if (page is not > 0 || size is not > 0) return all;
        var skip = (long)(page.Value - 1) * size.Value;
        return skip >= all.Count ? [] : all.Skip((int)skip).Take(size.Value).ToList();
    }

    /// <summary>A PagedResult of the matches.</summary>
    static object Page<X>(IEnumerable<X> src, int? page, int? size)
    {
        var all = src.ToList();
        var data = Slice(all, page, size);
        if (page is not > 0 || size is not > 0) return new { data, total = all.Count, page = 1, pageSize = all.Count, pageCount = 1 };
        return new { data, total = all.Count, page, pageSize = size, pageCount = (int)Math.Ceiling(all.Count / (double)size.Value) };
    }

    static readonly Comparer<object> KeyComparer = Comparer<object>.Create((a, b) =>
        a is string x && b is string y ? string.Compare(x, y, StringComparison.OrdinalIgnoreCase) : Comparer<object>.Default.Compare(a, b));

    /// <summary>Sorts by the field a SortOrders value names (falling back to the first key), then by id, so pages stay stable.</summary>
    static IEnumerable<X> Sort<X>(IEnumerable<X> src, SortOrders? order, Func<X, int> id, params (string field, Func<X, object> key)[] keys)
    {
        var name = (order ?? SortOrders.NameAsc).ToString();
        var desc = name.EndsWith("Desc");
        var key = keys.FirstOrDefault(k => k.field == name[..^(desc ? 4 : 3)]).key ?? keys[0].key;
        return (desc ? src.OrderByDescending(key, KeyComparer) : src.OrderBy(key, KeyComparer)).ThenBy(id);
    }
    #endregion
}
