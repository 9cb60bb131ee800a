// Stand-ins for the platform's implementations of GarroVia's DependencyService interfaces, as the host provides
// them: settings kept in a JSON file, a Bluetooth tread-depth gauge fed from the terminal, downloads
// into a folder, and the progress overlay written to the terminal.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GarroVia.Core.Controls;
using GarroVia.Core.Services.Bluetooth;
using GarroVia.Core.Services.Downloader;
using GarroVia.Core.Services.Settings;

namespace GarroVia.Host;

class FileSettings : ISettingsServiceImplementation
{
    readonly string _file;

    public FileSettings(string file) => _file = Path.GetFullPath(file);

    // Read from the file each time, so the file is the store: a run or test that clears it starts signed out.
    Dictionary<string, string> Values => File.Exists(_file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_file)) : new();

    public bool GetValueOrDefault(string key, bool defaultValue) => Values.TryGetValue(key, out var v) && bool.TryParse(v, out var b) ? b : defaultValue;
    public string GetValueOrDefault(string key, string defaultValue) => Values.TryGetValue(key, out var v) ? v : defaultValue;
    public bool AddOrUpdateValue(string key, bool value) => AddOrUpdateValue(key, value.ToString());

    public bool AddOrUpdateValue(string key, string value)
    {
        var values = Values;
        if (value == null) values.Remove(key);
        else values[key] = value;
        Save(values);
        return true;
    }

    public void Remove(string key) => AddOrUpdateValue(key, null);

    void Save(Dictionary<string, string> values)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_file));
        File.WriteAllText(_file, JsonSerializer.Serialize(values));
    }
}

/// <summary>Gauges named by the host; a name containing "Offline" never connects. Readings are typed with `gauge`.</summary>
class GaugeManager : IBluetoothManager
{
    readonly BlockingCollection<string> _readings = new();
    readonly ThreadLocal<bool> _handedOut = new();
    readonly string[] _names;
    Device _connected;
    int _pending;

    public GaugeManager(string[] names) => _names = names;
    public Action<string> Print = _ => { };

    /// <summary>A reading waits, or was handed out and its reader has not come back for the next one.</summary>
    public bool Busy => _connected != null && _pending > 0;

    public void Add(string reading)
    {
        Interlocked.Increment(ref _pending);
        _readings.Add(reading);
    }

    public IEnumerable<Device> GetDevices() => _names.Select(n => new Device { Name = n, Connected = n == _connected?.Name }).ToList();

    public Task<bool> ConnectToDevice(Device device)
    {
        var ok = _names.Contains(device.Name) && !device.Name.Contains("Offline", StringComparison.OrdinalIgnoreCase);
        _connected = ok ? device : null;
        device.Connected = ok;
        Print($"(bluetooth: {(ok ? "connected to" : "could not connect to")} {device.Name})");
        return Task.FromResult(ok);
    }

    public void CloseDeviceConnection()
    {
        if (_connected == null) return;
        Print($"(bluetooth: disconnected from {_connected.Name})");
        _connected.Connected = false;
        _connected = null;
    }

    /// <summary>The next reading, or null when none comes within a short wait (the scanner calls it in a loop).</summary>
    public string GetData()
    {
        if (_handedOut.Value) Interlocked.Decrement(ref _pending);
        string reading = null;
        if (_connected == null) Thread.Sleep(100);
        _handedOut.Value = _connected != null && _readings.TryTake(out reading, 100);
        return reading;
    }

    public Task CheckPermissions() => Task.CompletedTask;
}

class Downloader : IDownloaderService
{
    static readonly HttpClient Http = new();
    readonly string _folder;
    public Action<string> Print = _ => { };

    public Downloader(string folder) => _folder = Path.GetFullPath(folder);
    public event EventHandler<DownloadEventArgs> OnFileDownloaded;

    public async void DownloadFile(string filename, string url, string token)
    {
        var saved = false;
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (!string.IsNullOrEmpty(token)) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            using var response = await Http.SendAsync(request);
            response.EnsureSuccessStatusCode();
            Directory.CreateDirectory(_folder);
            var path = Path.Combine(_folder, Path.GetFileName(filename));
            await File.WriteAllBytesAsync(path, await response.Content.ReadAsByteArrayAsync());
            Print($"(downloaded {path})");
            saved = true;
        }
        catch (Exception e) { Print($"(download of {filename} failed: {e.Message})"); }
        OnFileDownloaded?.Invoke(this, new DownloadEventArgs(saved));
    }
}

class Progress : IProgressService
{
    public Action<string> Print = _ => { };
    public void ShowProgress(string title = "Loading...") => Print($"({title})");
    public void HideProgress() => Print("(done)");
}
