// Part of the stand-in for the phone (the host): starts GarroVia in the terminal: dotnet run --project stubs/GarroVia.Host [-- --api URL --settings FILE
// --downloads DIR --timeout SECONDS]; the environment variables GARROVIA_API, GARROVIA_SETTINGS,
// GARROVIA_DOWNLOADS, GARROVIA_TIMEOUT and GARROVIA_GAUGES (gauge names, comma-separated) do the same.
using System;
using System.Globalization;

namespace GarroVia.Host;

static class Program
{
    static void Main(string[] args)
    {
        string Option(string name, string variable, string fallback)
        {
            var i = Array.IndexOf(args, "--" + name);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable(variable) ?? fallback;
        }

        Terminal.Timeout = TimeSpan.FromSeconds(double.Parse(Option("timeout", "GARROVIA_TIMEOUT", "30"), CultureInfo.InvariantCulture));
        Terminal.Init(Option("api", "GARROVIA_API", "http://127.0.0.1:5080"), Option("settings", "GARROVIA_SETTINGS", "garrovia-settings.json"),
            Option("downloads", "GARROVIA_DOWNLOADS", "downloads"));
        var terminal = new Terminal(Console.Out);
        Console.WriteLine("GarroVia on the host terminal: type help for the commands.");
        terminal.Start();
        string line;
        while (!terminal.Stopped && (line = Console.ReadLine()) != null)
        {
            if (Console.IsInputRedirected) Console.WriteLine("> " + line);
            terminal.Feed(line);
        }
    }
}
