// Stand-in for the phone platform under Xamarin.Forms: the UI thread (a single-threaded
// SynchronizationContext pumped by the host), Device.PlatformServices, system resources, device info
// and the animation ticker.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GarroVia.Host;

/// <summary>Counts the app's HTTP requests in flight, so the host waits for answers that no one awaits.</summary>
sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
{
    static int _inFlight;
    public static int InFlight => _inFlight;
    public static long LastAnswer { get; private set; }
    public static void Start() => DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

    public void OnNext(DiagnosticListener listener) { if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this); }
    public void OnNext(KeyValuePair<string, object> e)
    {
        if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref _inFlight);
        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") { LastAnswer = Environment.TickCount64; Interlocked.Decrement(ref _inFlight); }
    }
    public void OnCompleted() { }
    public void OnError(Exception error) { }
}

/// <summary>The UI thread: work posted here runs only while the host pumps it.</summary>
sealed class UiContext : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new();
    int _operations;

    public static readonly UiContext Instance = new();
    public int ThreadId { get; private set; } = -1;
    public int Operations => _operations;

    public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

    public override void Send(SendOrPostCallback d, object state)
    {
        if (Environment.CurrentManagedThreadId == ThreadId) { d(state); return; }
        using var done = new ManualResetEventSlim();
        Post(_ => { try { d(state); } finally { done.Set(); } }, null);
        done.Wait();
    }

    public override void OperationStarted() => Interlocked.Increment(ref _operations);
    public override void OperationCompleted() => Interlocked.Decrement(ref _operations);
    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Makes the calling thread the UI thread.</summary>
    public void Enter()
    {
        ThreadId = Environment.CurrentManagedThreadId;
        SetSynchronizationContext(this);
    }

    /// <summary>Runs posted work until idle() holds with nothing queued, or the timeout passes.</summary>
    public bool Pump(Func<bool> idle, TimeSpan timeout, Action<Exception> error)
    {
        bool Try(Func<bool> f) { try { return f(); } catch (Exception e) { error(e); return false; } }
        void Run((SendOrPostCallback, object) work) => Try(() => { work.Item1(work.Item2); return true; });
        var end = DateTime.UtcNow + timeout;
        while (true)
        {
            while (_queue.TryTake(out var work)) Run(work);
            if (Try(idle) && _queue.Count == 0)
            {
                // Just after an answer came in, its continuation may still be on its way: a short quiet spell settles it.
                if (Environment.TickCount64 - HttpWatch.LastAnswer > 50 || !_queue.TryTake(out var late, 20)) return true;
                Run(late);
                continue;
            }
            if (DateTime.UtcNow > end) return false;
            if (_queue.TryTake(out var next, 10)) Run(next);
        }
    }
}

class HostPlatform : IPlatformServices
{
    static readonly HttpClient Http = new();
    /// <summary>
    /// Opening a link and quitting do nothing unless the host sets these, unlike a real platform,
    /// which hands the link to the system or closes the app.
    /// </summary>
    public Action<Uri> OpenUri = uri => { };
    public Action Quit = () => { };

    public bool IsInvokeRequired => Environment.CurrentManagedThreadId != UiContext.Instance.ThreadId;
    /// <summary>
    /// The theme and platform are fixed to Light and Android, where a real device reports its own.
    /// </summary>
    public OSAppTheme RequestedTheme => OSAppTheme.Light;
    public string RuntimePlatform => Device.Android;
    public void BeginInvokeOnMainThread(Action action) => UiContext.Instance.Post(_ => action(), null);
    public Ticker CreateTicker() => new HostTicker();
    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
    public string GetHash(string input) => GetMD5Hash(input);
    public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
    /// <summary>
    /// Every name gives Color.Default, where a real platform looks the name up among its system
    /// colours.
    /// </summary>
    public Color GetNamedColor(string name) => Color.Default;
    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);
    public IIsolatedStorageFile GetUserStoreForApplication() => new HostStore();
    public void OpenUriAction(Uri uri) => OpenUri(uri);
    public void QuitApplication() => Quit();
    /// <summary>
    /// Every view measures 100 by 20 whatever its content and constraints, unlike a real platform,
    /// which measures the native control.
    /// </summary>
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new(new Size(100, 20));

    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small or NamedSize.Caption => 12, NamedSize.Medium or NamedSize.Body => 16,
        NamedSize.Large or NamedSize.Header => 20, NamedSize.Title => 24, NamedSize.Subtitle => 18, _ => 14,
    };

    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        Timer timer = null;
        timer = new Timer(_ => BeginInvokeOnMainThread(() =>
        {
            if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan); else timer.Dispose();
        }), null, interval, Timeout.InfiniteTimeSpan);
    }
}

/// <summary>The app's private storage (Xamarin.Forms keeps its image cache there): a folder in the temp folder.</summary>
class HostStore : IIsolatedStorageFile
{
    static string At(string path) => Path.Combine(Path.GetTempPath(), "garrovia-host", path);
    public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(At(path)));
    public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(At(path)));
    public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(At(path)));
    public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(At(path))));
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(At(path), mode, access, share));
}

class HostTicker : Ticker
{
    Timer _timer;
    /// <summary>
    /// A fixed 16 ms timer stands in for the display's frame signal that a real platform ticks on.
    /// </summary>
    protected override void EnableTimer() => _timer = new Timer(_ => UiContext.Instance.Post(_ => SendSignals(), null), null, 16, 16);
    protected override void DisableTimer() { _timer?.Dispose(); _timer = null; }
}

class HostResources : ISystemResourcesProvider
{
    /// <summary>
    /// The dictionary is empty, so the Device.Styles keys that a real platform supplies are missing
    /// here.
    /// </summary>
    public IResourceDictionary GetSystemResources() => new ResourceDictionary();
}

class HostDeviceInfo : DeviceInfo
{
    public override Size PixelScreenSize => new(1080, 1920);
    public override Size ScaledScreenSize => new(360, 640);
    public override double ScalingFactor => 3;
}
