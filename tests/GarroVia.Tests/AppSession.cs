using GarroVia.Api;
using GarroVia.Core.ViewModels;
using GarroVia.Core.Views;
using GarroVia.Host;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarroVia.Tests
{
    /// <summary>
    /// Starts the backend stand-in once for the test run on a free loopback port, and starts the app in
    /// the host's terminal the way a person does.
    /// </summary>
    public static class AppSession
    {
        public static readonly string ApiBase;
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "garrovia-tests-" + Guid.NewGuid().ToString("N"));

        static AppSession()
        {
            ApiBase = ApiServer.Start().Urls.First();
            Environment.SetEnvironmentVariable("GARROVIA_CAMERA", "test camera");
            Directory.CreateDirectory(Folder);
        }

        public static Store Store => ApiServer.Store;

        /// <summary>
        /// A fresh start of the app with an empty settings store; signed in when a user is given.
        /// </summary>
        public static Terminal Start(string user = null, string password = null)
        {
            var settings = Path.Combine(Folder, "settings.json");
            File.Delete(settings);
            return Restart(user, password);
        }

        /// <summary>
        /// Starts the app again with the settings store as the last run left it.
        /// </summary>
        public static Terminal Restart(string user = null, string password = null)
        {
            Terminal.Init(ApiBase, Path.Combine(Folder, "settings.json"), Path.Combine(Folder, "downloads"));
            var terminal = new Terminal(new StringWriter());
            terminal.Start();
            if (user != null)
                terminal.Run($"type \"User name\" {user}", $"type Password {password}", "tap Sign in");
            return terminal;
        }

        public static Terminal SignedIn() => Start("admin", "admin123");

        /// <summary>The id of the admin user in the backend stand-in's store.</summary>
        public static string AdminId => Store.Users.First(u => u.UserName == "admin").Id;

        /// <summary>The wheel cells the vehicle page on top hit-tests, as its last paint left them.</summary>
        public static List<KeyValuePair<SKRect, Core.Models.Vehicle.TirePosition>> Wheels(this Terminal terminal) =>
            (List<KeyValuePair<SKRect, Core.Models.Vehicle.TirePosition>>)typeof(VehicleView)
                .GetField("WheelPositions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(terminal.CurrentPage);

        /// <summary>A tap on the middle of a tyre position of the vehicle diagram on top, where its last paint drew it.</summary>
        public static string TapPosition(this Terminal terminal, int positionId)
        {
            var r = terminal.Wheels().First(w => w.Value.Id == positionId).Key;
            return terminal.Run($"canvas {(int)r.MidX} {(int)r.MidY}");
        }

        /// <summary>Signed in as the user, on the vehicle opened from the Vehicles tab.</summary>
        public static Terminal OpenVehicle(string user, string password, string vehicle)
        {
            var terminal = Start(user, password);
            terminal.Run("tab Vehicles", $"select lvVehicles {vehicle}");
            Assert.IsType<VehicleViewModel>(terminal.CurrentPage.BindingContext);
            return terminal;
        }

        /// <summary>Signed in, on the tyre opened from the Tyres tab's search.</summary>
        public static Terminal OpenTyre(string serial)
        {
            var terminal = SignedIn();
            terminal.Run("tab Tyres", $"type Search {serial}", "enter Search", $"select lvTyres {serial}");
            Assert.Contains($"== {serial} ==", terminal.Show());
            return terminal;
        }

        /// <summary>Runs the lines with the app's server on a closed loopback port (a network failure); the server comes back after.</summary>
        public static string Offline(this Terminal terminal, params string[] lines)
        {
            var server = Core.GlobalSetting.Instance.BaseEndpoint;
            Core.GlobalSetting.Instance.BaseEndpoint = "http://127.0.0.1:1";
            try { return terminal.Run(lines); }
            finally { Core.GlobalSetting.Instance.BaseEndpoint = server; }
        }

        /// <summary>Runs work on the app's UI thread and returns what the terminal printed meanwhile.</summary>
        public static string OnUi(this Terminal terminal, Action action)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
            return terminal.Run("show");
        }
    }
}
