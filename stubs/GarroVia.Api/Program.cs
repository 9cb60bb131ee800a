// Stands in for the app's backend and its sign-in server: every call the app's services make, served from an
// in-memory store filled at start from data.json. Address: --urls (or ASPNETCORE_URLS), default http://127.0.0.1:5080;
// another data file: --data <path>.
namespace GarroVia.Api;

public static class Program
{
    public static void Main(string[] args)
    {
        var config = new ConfigurationBuilder().AddEnvironmentVariables("ASPNETCORE_").AddCommandLine(args).Build();
        var app = ApiServer.Start(config["urls"] ?? "http://127.0.0.1:5080", config["data"]);
        Console.WriteLine($"GarroVia API stand-in listening on {string.Join(", ", app.Urls)}");
        app.WaitForShutdown();
    }
}
