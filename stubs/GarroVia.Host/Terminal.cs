// Stand-in for the phone's screen and touch (the host's terminal): it starts the app on the platform
// stand-in, prints the page on top as text and works it from commands, one a line, the way a person
// works the phone; dialogs print and take their answer from the next line.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using GarroVia.Core;
using GarroVia.Core.Controls;
using GarroVia.Core.Services.Bluetooth;
using GarroVia.Core.Services.Downloader;
using GarroVia.Core.Services.Settings;
using Plugin.FirebasePushNotification;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Device = Xamarin.Forms.Device;
using Switch = Xamarin.Forms.Switch;

namespace GarroVia.Host;

public class Terminal
{
    const string HelpText = @"show                  the page on top (runs work that came in meanwhile)
type <entry> <text>   an entry's text (a decimal number is written the en-ZA way: 8.5 -> 8,5)
enter <entry>         the keyboard's done key (Completed, a search bar's search)
tap <name>            a button, toolbar item, tab, tappable element; a label in a list row selects the row
pick <picker> <item>  an item (text or number); a date picker yyyy-mm-dd, a time picker hh:mm
select <list> <row>   tap a row (number or text in it)   refresh <list>  pull to refresh
scroll <list>         show the last row (next page)      toggle <switch> a switch or check box
tab <name>            switch tab                         back            the back button
push <key> <value>    a push notification                token <value>   a new push token
gauge <value>         a Bluetooth gauge reading (T5.2)   canvas <x> <y> | canvas save <file.png>
help, quit
Names: x:Name, text, placeholder, picker title or the label before (also a button's), any case; the longest exact match,
else the first containing the first word; ""quotes"" group words; a page's only entry/picker/list needs
no name. Icons print as {name}. A dialog takes the next line: alert: empty/ok or cancel; action sheet:
an option (text or number), empty = cancel; prompt: the text, empty = cancel.";

    static readonly Dictionary<char, string> Glyphs = new()
    {
        ['\uf007'] = "user", ['\uf00d'] = "close", ['\uf013'] = "settings", ['\uf030'] = "camera", ['\uf05a'] = "info",
        ['\uf05e'] = "ban", ['\uf071'] = "warning", ['\uf0b0'] = "filter", ['\uf0c7'] = "save", ['\uf0c8'] = "unchecked",
        ['\uf142'] = "more", ['\uf14a'] = "checked", ['\uf15b'] = "file", ['\uf1f8'] = "delete", ['\uf2f1'] = "refresh",
        ['\uf304'] = "edit", ['\uf067'] = "add",
    };

    static HostPlatform _platform;
    static GaugeManager _gauges;
    static Terminal _current;

    public static TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

    readonly TextWriter _output;
    readonly StringBuilder _capture = new();
    readonly List<Func<string, bool>> _answers = new();
    List<Page> _appeared = new();
    object _shown;

    public Terminal(TextWriter output)
    {
        _output = output;
        _current = this;
    }

    public App App { get; private set; }
    public bool Stopped { get; private set; }
    public Page CurrentPage => Chain().LastOrDefault();

    #region Start

    /// <summary>Platform stand-in, culture, the app's platform services and its API address; may be called again.</summary>
    public static void Init(string apiBase, string settingsFile, string downloadsFolder)
    {
        var culture = (CultureInfo)CultureInfo.GetCultureInfo("en-ZA").Clone();
        culture.NumberFormat.NumberDecimalSeparator = ",";
        culture.NumberFormat.NumberGroupSeparator = "\u00a0";
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
        if (_platform == null)
        {
            HttpWatch.Start();
            // Opening a link only prints it, where a device would hand it to another app; quitting
            // prints and marks the current terminal stopped, so the read loop ends instead of the
            // process closing.
            Device.PlatformServices = _platform = new HostPlatform
            {
                OpenUri = uri => Say($"open {uri}"),
                Quit = () => { Say("(the app quits)"); if (_current != null) _current.Stopped = true; },
            };
            Device.Info = new HostDeviceInfo();
            // The idiom is fixed to phone whatever the host is, so code that branches on
            // Device.Idiom always takes its phone path.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HostResources>();
            // On a device the platform answers these messages with native dialogs. Here each one
            // prints and queues an answer taken from the next line, so the awaited DisplayAlert,
            // DisplayActionSheet or DisplayPromptAsync stays pending until that line comes.
            MessagingCenter.Subscribe<Page, AlertArguments>(_platform, Page.AlertSignalName, (_, a) => _current?.Alert(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(_platform, Page.ActionSheetSignalName, (_, a) => _current?.Sheet(a));
            MessagingCenter.Subscribe<Page, PromptArguments>(_platform, Page.PromptSignalName, (_, a) => _current?.Prompt(a));
            Trace.Listeners.Add(new TerminalTraceListener());
        }
        var gauges = Environment.GetEnvironmentVariable("GARROVIA_GAUGES")?.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        DependencyService.RegisterSingleton<ISettingsServiceImplementation>(new FileSettings(settingsFile));
        DependencyService.RegisterSingleton<IBluetoothManager>(_gauges = new GaugeManager(gauges ?? new[] { "TreadGauge 1", "TreadGauge 2", "TreadGauge Offline" }) { Print = Say });
        DependencyService.RegisterSingleton<IDownloaderService>(new Downloader(downloadsFolder) { Print = Say });
        DependencyService.RegisterSingleton<IProgressService>(new Progress { Print = Say });
        GlobalSetting.Instance.BaseEndpoint = apiBase.TrimEnd('/');
    }

    /// <summary>Creates the app, sends Start and runs until idle.</summary>
    public void Start() => OnUi(() =>
    {
        CrossFirebasePushNotification.Current.Reset();
        App = new App();
        App.SendStart();
        Settle();
    });

    /// <summary>Runs each line as a command (or as the answer of an open dialog) and returns all that was printed.</summary>
    public string Run(params string[] lines)
    {
        var start = _capture.Length;
        foreach (var line in lines)
        {
            if (Stopped) break;
            WriteLine("> " + line);
            Feed(line);
        }
        lock (_capture) return _capture.ToString(start, _capture.Length - start);
    }

    public void Feed(string line)
    {
        line = line?.Trim() ?? "";
        OnUi(() =>
        {
            if (_answers.Count == 0 && line.Length > 0) Execute(line);
            else if (_answers.Count > 0 && _answers[0](line)) _answers.RemoveAt(0);
        });
        OnUi(Settle);
    }

    void OnUi(Action action)
    {
        var previous = SynchronizationContext.Current;
        UiContext.Instance.Enter();
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentCulture;
        try { action(); }
        catch (Exception e) { WriteLine("error: " + Describe(e)); }
        finally { SynchronizationContext.SetSynchronizationContext(previous); }
    }

    /// <summary>Pumps the UI thread until idle, then prints the page if another one is on top.</summary>
    void Settle()
    {
        if (!UiContext.Instance.Pump(Idle, Timeout, e => WriteLine("error: " + Describe(e))))
            WriteLine($"(still busy after {Timeout.TotalSeconds:0} s)");
        var page = CurrentPage;
        var key = (page, (page as MenuContainerPage)?.SlideMenu?.IsShown == true);
        if (!key.Equals(_shown))
        {
            _shown = key;
            WriteLine(Show());
        }
    }

    /// <summary>Enables the pages and sends appearing/disappearing as the visible chain changes.</summary>
    bool Idle()
    {
        var chain = Chain();
        foreach (var page in Pages(App?.MainPage).Concat(App?.MainPage?.Navigation.ModalStack.SelectMany(Pages) ?? Enumerable.Empty<Page>()))
            page.IsPlatformEnabled = true;
        // Appearing and disappearing come from the platform on a device. Here they are found by
        // comparing the visible chain with the last one: pages that left get Disappearing,
        // innermost first, before new pages get Appearing, outermost first.
        foreach (var page in _appeared.Except(chain).Reverse().ToList()) page.SendDisappearing();
        foreach (var page in chain.Except(_appeared).ToList()) page.SendAppearing();
        _appeared = chain;
        return !_gauges.Busy && ((UiContext.Instance.Operations == 0 && HttpWatch.InFlight == 0) || _answers.Count > 0);
    }

    List<Page> Chain()
    {
        var chain = new List<Page>();
        for (var page = App?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? App?.MainPage; page != null;)
        {
            chain.Add(page);
            page = page switch { NavigationPage n => n.CurrentPage, TabbedPage t => t.CurrentPage, FlyoutPage f => f.Detail, _ => null };
        }
        return chain;
    }

    static IEnumerable<Page> Pages(Page page) => page == null ? Enumerable.Empty<Page>() : new[] { page }.Concat((page switch
    {
        NavigationPage n => n.Navigation.NavigationStack,
        MultiPage<Page> m => m.Children,
        FlyoutPage f => new[] { f.Flyout, f.Detail },
        _ => Enumerable.Empty<Page>(),
    }).SelectMany(Pages));

    #endregion

    #region Output and dialogs

    void WriteLine(string text)
    {
        lock (_capture)
        {
            _output.WriteLine(text);
            _output.Flush();
            _capture.AppendLine(text);
        }
    }

    static void Say(string text) => _current?.WriteLine(text);

    class TerminalTraceListener : TraceListener
    {
        public override void Write(string message) => Say(message);
        public override void WriteLine(string message) => Say(message);
    }

    static string Describe(Exception e)
    {
        while (e is TargetInvocationException or TypeInitializationException && e.InnerException != null) e = e.InnerException;
        return e is HostException ? e.Message : $"{e.GetType().Name}: {e.Message}";
    }

    static string Heading(params string[] parts) => string.Join(": ", parts.Where(p => !string.IsNullOrEmpty(p)));

    void Alert(AlertArguments a)
    {
        WriteLine($"[alert] {Heading(a.Title, a.Message)}  [{(a.Accept != null ? a.Accept + " / " : "")}{a.Cancel}]");
        _answers.Add(s =>
        {
            // As on a device, an alert with only a cancel button gives false even when answered
            // with an empty line or ok.
            if (s.Length == 0 || Eq(s, "ok") || Eq(s, a.Accept)) a.SetResult(a.Accept != null);
            else if (Eq(s, "cancel") || Eq(s, a.Cancel)) a.SetResult(false);
            else { WriteLine("(answer ok or cancel)"); return false; }
            return true;
        });
    }

    void Sheet(ActionSheetArguments a)
    {
        var options = (a.Destruction != null ? new[] { a.Destruction } : new string[0]).Concat(a.Buttons.Where(b => b != null)).ToList();
        WriteLine($"[sheet] {a.Title}  " + string.Join("  ", options.Select((o, i) => $"{i + 1}) {o}")) + (a.Cancel != null ? $"  [{a.Cancel}]" : ""));
        _answers.Add(s =>
        {
            var pick = int.TryParse(s, out var n) && n >= 1 && n <= options.Count ? options[n - 1] : options.FirstOrDefault(o => Eq(o, s));
            if (pick == null && !(s.Length == 0 || Eq(s, "cancel") || Eq(s, a.Cancel))) { WriteLine("(answer an option, or cancel)"); return false; }
            a.SetResult(pick ?? a.Cancel);
            return true;
        });
    }

    void Prompt(PromptArguments a)
    {
        WriteLine($"[prompt] {Heading(a.Title, a.Message)}{(string.IsNullOrEmpty(a.Placeholder) ? "" : $" ({a.Placeholder})")}  [{a.Accept} / empty line: {a.Cancel ?? "cancel"}]");
        // Any non-empty line is taken as the accepted text and an empty line as cancel (null), so
        // an empty text can't be accepted as it can be on a device.
        _answers.Add(s => { a.SetResult(s.Length == 0 ? null : s); return true; });
    }

    #endregion

    #region Commands

    class HostException : Exception { public HostException(string message) : base(message) { } }

    void Execute(string line)
    {
        var (command, arg) = Split(line);
        Target t;
        string rest;
        switch (command.ToLowerInvariant())
        {
            case "show": WriteLine(Show()); break;
            case "help": WriteLine(HelpText); break;
            case "quit": Stopped = true; break;
            case "type":
                (t, rest) = Find(arg, "entry editor search");
                if (t.Element is InputView { IsReadOnly: true }) { WriteLine("(read-only: it takes no typing)"); break; }
                ((InputView)t.Element).Text = Regex.IsMatch(rest, @"^[-+]?\d+[.,]\d+$") ? Regex.Replace(rest, "[.,]", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) : rest;
                break;
            case "enter":
                (t, _) = Find(arg, "entry editor search", true);
                if (t.Element is Entry entry) entry.SendCompleted();
                else if (t.Element is SearchBar search) search.OnSearchButtonPressed();
                else ((Editor)t.Element).SendCompleted();
                break;
            case "tap": Tap(Find(arg, null, true).Item1); break;
            case "pick":
                (t, rest) = Find(arg, "picker date time");
                if (t.Element is Picker picker) picker.SelectedIndex = Choose(picker.Items, rest);
                else if (t.Element is DatePicker date) date.Date = DateTime.ParseExact(rest, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                else ((TimePicker)t.Element).Time = TimeSpan.Parse(rest, CultureInfo.InvariantCulture);
                break;
            case "select":
                (t, rest) = Find(arg, "list");
                Select(t, Choose(t.Rows.Select(r => r.Text).ToList(), rest));
                break;
            case "refresh":
                (t, _) = Find(arg, "list", true);
                if (t.Element is ListView refreshList) refreshList.SendRefreshing();
                else if (Ancestors(t.Element).OfType<RefreshView>().FirstOrDefault() is RefreshView refreshView) refreshView.IsRefreshing = true;
                else WriteLine("(no pull to refresh there)");
                break;
            case "scroll":
                (t, _) = Find(arg, "list", true);
                // On a device ItemAppearing fires for each cell as it scrolls into view; here only
                // the last row's fires, once per scroll command.
                if (t.Element is ListView scrollList && t.Rows.Count > 0) scrollList.SendCellAppearing((Cell)t.Rows[^1].Content);
                else if (t.Element is ItemsView items) items.SendRemainingItemsThresholdReached();
                break;
            case "toggle": Tap(Find(arg, "switch", true).Item1); break;
            case "tab": Tap(Find(arg, "tab", true).Item1); break;
            case "back": Back(); break;
            case "push":
                var (key, value) = Split(arg);
                CrossFirebasePushNotification.Current.DeliverNotification(new Dictionary<string, object> { [key] = value });
                break;
            case "token": CrossFirebasePushNotification.Current.DeliverToken(arg); break;
            case "gauge": _gauges.Add(arg); break;
            case "canvas": Canvas(arg); break;
            default: throw new HostException($"unknown command '{command}' (help lists them)");
        }
    }

    static (string, string) Split(string s) => s.IndexOf(' ') is var i && i < 0 ? (s, "") : (s[..i], s[(i + 1)..].Trim());

    static bool Eq(string a, string b) => b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    static int Choose(IList<string> options, string choice)
    {
        var i = options.ToList().FindIndex(o => Eq(choice, o));
        if (i < 0 && int.TryParse(choice, out var n) && n >= 1 && n <= options.Count) i = n - 1;
        if (i < 0 && choice.Length > 0) i = options.ToList().FindIndex(o => o?.Contains(choice, StringComparison.OrdinalIgnoreCase) == true);
        return i >= 0 ? i : throw new HostException($"no '{choice}' to choose");
    }

    /// <summary>The element the argument names (see help) and the rest of the argument.</summary>
    (Target, string) Find(string arg, string kinds, bool whole = false)
    {
        var all = Walk().Targets.Where(t => kinds == null || kinds.Split(' ').Contains(t.Kind));
        var targets = (kinds == null ? all.OrderBy(t => t.Kind == "tab" || TapHost(t.Element) != null ? 0 : 1) : all).ToList();
        if (arg.StartsWith('"') && arg.IndexOf('"', 1) is var close && close > 0)
            return (Match(targets, arg[1..close], true) ?? Match(targets, arg[1..close], false) ?? throw NotFound(arg[1..close], kinds), arg[(close + 1)..].Trim());
        var words = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        for (var n = words.Length; n > 0 && (!whole || n == words.Length); n--)
            if (Match(targets, string.Join(" ", words.Take(n)), true) is Target exact)
                return (exact, string.Join(" ", words.Skip(n)));
        var first = whole ? arg : words.FirstOrDefault();
        if (!string.IsNullOrEmpty(first) && Match(targets, first, false) is Target near)
            return (near, whole ? "" : string.Join(" ", words.Skip(1)));
        if (kinds != null && targets.Count == 1)
            return (targets[0], arg);
        throw NotFound(arg, kinds);
    }

    static Target Match(List<Target> targets, string name, bool exact) =>
        targets.FirstOrDefault(t => t.Keys.Any(k => exact ? Eq(name, k) : k.Contains(name, StringComparison.OrdinalIgnoreCase)));

    static HostException NotFound(string name, string kinds) => new(name.Length == 0 ? $"which {kinds?.Replace(" ", "/")}? (name it)" : $"no {kinds?.Replace(" ", "/") ?? "element"} '{name}' on the page");

    static IEnumerable<Element> Ancestors(object element)
    {
        for (var e = element as Element; e != null; e = e.Parent) yield return e;
    }

    static bool Tappable(Element e) => e is Button or ImageButton or ToolbarItem or CheckBox or Switch || e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    /// <summary>The element itself or the nearest container that a tap on it reaches, inside its list row.</summary>
    static Element TapHost(object element) => Ancestors(element).TakeWhile(e => e is not (ListView or ItemsView or Page)).FirstOrDefault(Tappable);

    void Tap(Target t)
    {
        var host = t.Kind == "tab" ? (Element)t.Element : TapHost(t.Element);
        if (host is VisualElement { IsEnabled: false }) { WriteLine("(disabled)"); return; }
        switch (host)
        {
            case IButtonController button: button.SendClicked(); break;
            case ToolbarItem item: ((IMenuItemController)item).Activate(); break;
            case CheckBox box: box.IsChecked = !box.IsChecked; break;
            case Switch toggle: toggle.IsToggled = !toggle.IsToggled; break;
            case Page tab: ((TabbedPage)tab.Parent).CurrentPage = tab; break;
            case View view: foreach (var g in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(view); break;
            default:
                if (t.List != null) Select(t.List, t.Row);
                else WriteLine("(nothing to tap there)");
                break;
        }
    }

    void Select(Target list, int row)
    {
        var (_, content, item) = list.Rows[row];
        if (list.Element is ListView listView) listView.NotifyRowTapped(row, (Cell)content);
        else if (list.Element is SelectableItemsView { SelectionMode: not SelectionMode.None } selectable) selectable.SelectedItem = item;
        else if (new[] { content }.Concat(Descendants(content)).FirstOrDefault(Tappable) is Element tappable) Tap(new Target { Element = tappable });
        else WriteLine("(the row takes no tap)");
    }

    static IEnumerable<Element> Descendants(Element e) => ((IElementController)e).LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));

    void Back()
    {
        var modal = App?.MainPage?.Navigation.ModalStack.LastOrDefault();
        if (modal != null)
        {
            if (!modal.SendBackButtonPressed()) modal.Navigation.PopModalAsync();
        }
        else if (App?.MainPage?.SendBackButtonPressed() != true)
            WriteLine("(nothing to go back to: on a phone the app would close)");
    }

    void Canvas(string arg)
    {
        var view = Walk().Targets.FirstOrDefault(t => t.Kind == "canvas")?.Element as SKCanvasView ?? throw new HostException("no canvas on the page");
        if (arg.StartsWith("save "))
        {
            var file = Path.GetFullPath(arg[5..].Trim());
            using var data = (view.LastImage ?? throw new HostException("nothing painted yet")).Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(file, data.ToArray());
            WriteLine($"(saved {file})");
            return;
        }
        var xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        view.SendTap(new SKPoint(xy[0], xy[1]));
    }

    #endregion

    #region Page as text

    class Target
    {
        public object Element;
        public string Kind;
        public string[] Keys;
        public Target List;
        public int Row = -1;
        public List<(string Text, Element Content, object Item)> Rows;
    }

    class Walker
    {
        public readonly List<string> Lines = new();
        public readonly List<Target> Targets = new();
        public string LastLabel;
        public Target LastSwitch;
        public Target List;
        public int Row = -1;

        public Target Add(object element, string kind, string line, params string[] keys)
        {
            if (line != null) Lines.Add(line);
            var t = new Target { Element = element, Kind = kind, Keys = keys.Where(k => !string.IsNullOrEmpty(k)).ToArray(), List = List, Row = Row };
            Targets.Add(t);
            return t;
        }
    }

    /// <summary>The page on top as text.</summary>
    public string Show() => string.Join(Environment.NewLine, Walk().Lines);

    Walker Walk()
    {
        var w = new Walker();
        var chain = Chain();
        var page = chain.LastOrDefault();
        if (page == null) { w.Lines.Add("(no page)"); return w; }
        w.Lines.Add($"== {Text(chain.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t))) ?? page.GetType().Name} ==");
        if (chain.OfType<TabbedPage>().LastOrDefault() is TabbedPage tabs)
            w.Lines.Add("tabs: " + string.Join(" | ", tabs.Children.Select(c => { var name = Text(c.Title) ?? Text((c.IconImageSource as FontImageSource)?.Glyph); w.Add(c, "tab", null, name, c.StyleId); return c == tabs.CurrentPage ? $"[{name}]" : name; })));
        var tools = chain.SelectMany(p => p.ToolbarItems).Select(i => (i, Text(i.Text) ?? Text((i.IconImageSource as FontImageSource)?.Glyph) ?? i.StyleId)).ToList();
        if (tools.Count > 0)
            w.Lines.Add("toolbar: " + string.Join(" ", tools.Select(x => { w.Add(x.i, "toolbar", null, x.Item2, x.i.StyleId, x.i.AutomationId); return $"[{x.Item2}]{(x.i.IsEnabled ? "" : " (disabled)")}"; })));
        foreach (var child in ((IElementController)page).LogicalChildren.ToList()) Walk(child, w);
        if (page is MenuContainerPage { SlideMenu: { IsShown: true } menu })
        {
            w.Lines.Add("-- menu --");
            Walk(menu, w);
        }
        return w;
    }

    /// <summary>Icon-font glyphs (private use area) as {name}.</summary>
    static string Text(string s) => string.IsNullOrEmpty(s) ? null
        : string.Concat(s.Select(c => c >= '\ue000' && c <= '\uf8ff' ? "{" + (Glyphs.TryGetValue(c, out var n) ? n : ((int)c).ToString("x")) + "}" : c.ToString()));

    static string Named(string s) => string.IsNullOrEmpty(s) ? "" : " " + s;

    static string Off(VisualElement e) => e.IsEnabled ? "" : " (disabled)";

    void Walk(Element e, Walker w)
    {
        if (e == null || e is VisualElement { IsVisible: false }) return;
        var name = e.StyleId ?? e.AutomationId;
        var before = w.LastLabel;
        switch (e)
        {
            case Label label:
                var text = Text(label.FormattedText?.ToString() ?? label.Text);
                if (string.IsNullOrWhiteSpace(text)) return;
                w.Add(label, "label", text + (TapHost(label) != null ? "  (tap)" : ""), name, text);
                w.LastLabel = text;
                // A switch whose label stands after it is named by that label too.
                if (w.LastSwitch != null) w.LastSwitch.Keys = w.LastSwitch.Keys.Append(text).ToArray();
                w.LastSwitch = null;
                return;
            case InputView input:
                var kind = e is Entry ? "entry" : e is Editor ? "editor" : "search";
                var value = e is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text;
                w.Add(e, kind, $"{kind}{Named(name)}: \"{value}\"{(string.IsNullOrEmpty(input.Placeholder) ? "" : $" ({input.Placeholder})")}{Off(input)}{(input.IsReadOnly ? " (read-only)" : "")}", name, input.Placeholder, before);
                return;
            case Button button:
                w.Add(button, "button", $"[{Text(button.Text) ?? name}]{Off(button)}", name, Text(button.Text), before);
                return;
            case ImageButton image:
                var glyph = Text((image.Source as FontImageSource)?.Glyph) ?? name ?? "image";
                w.Add(image, "button", $"[{glyph}]{Off(image)}", name, glyph);
                return;
            case Picker picker:
                var items = picker.Items.Take(12).Concat(picker.Items.Count > 12 ? new[] { $"+{picker.Items.Count - 12}" } : new string[0]);
                w.Add(picker, "picker", $"picker{Named(picker.Title ?? name)}: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "(none)")}  [{string.Join(" | ", items)}]{Off(picker)}", name, picker.Title, before);
                return;
            case DatePicker date:
                w.Add(date, "date", $"date{Named(name)}: {date.Date:yyyy-MM-dd}{Off(date)}", name, before);
                return;
            case TimePicker time:
                w.Add(time, "time", $"time{Named(name)}: {time.Time:hh\\:mm}{Off(time)}", name, before);
                return;
            case Switch toggle:
                w.LastSwitch = w.Add(toggle, "switch", $"switch{Named(name)}: {(toggle.IsToggled ? "on" : "off")}{Off(toggle)}", name, before);
                return;
            case CheckBox box:
                w.LastSwitch = w.Add(box, "switch", $"checkbox{Named(name)}: {(box.IsChecked ? "[x]" : "[ ]")}{Off(box)}", name, before);
                return;
            case ActivityIndicator busy:
                if (busy.IsRunning) w.Lines.Add("(busy)");
                return;
            case SKCanvasView canvas:
                w.Add(canvas, "canvas", $"canvas{Named(name)}: {canvas.CanvasSize.Width}x{canvas.CanvasSize.Height}{(canvas.LastImage != null ? ", painted" : "")}", name);
                return;
            case TextCell cell:
                foreach (var line in new[] { cell.Text, cell.Detail }.Where(l => !string.IsNullOrEmpty(l))) w.Add(cell, "label", Text(line), Text(line));
                return;
            case ListView or ItemsView:
                List((View)e, name, before, w);
                return;
        }
        if (e is View && Tappable(e)) w.Add(e, "tap", null, name);
        foreach (var child in ((IElementController)e).LogicalChildren.ToList()) Walk(child, w);
    }

    /// <summary>A list: header, each row through the item template, footer (or the empty view).</summary>
    void List(View list, string name, string before, Walker w)
    {
        var t = w.Add(list, "list", null, name, before);
        t.Rows = new();
        var at = w.Lines.Count;
        var listView = list as ListView;
        void Extra(object o) { if (o is View v) Walk(v, w); else if (o is string s) w.Lines.Add(s); }
        Extra(listView?.Header ?? (list as StructuredItemsView)?.Header);
        var rows = new List<(Element, object)>();
        if (listView != null)
        {
            var cells = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            for (var i = 0; i < cells.Count; i++) rows.Add((cells[i], cells[i].BindingContext));
        }
        else
        {
            var view = (ItemsView)list;
            foreach (var item in view.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                // A device's CollectionView creates views only for the items in view. Here every
                // item's template is built, and built anew on each walk, so view state not bound
                // to the item is gone by the next command.
                var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
                var content = template?.CreateContent() as Element;
                if (content != null) { content.Parent = view; content.BindingContext = item; }
                rows.Add((content, item));
            }
        }
        foreach (var (content, item) in rows)
        {
            var row = new Walker { List = t, Row = t.Rows.Count };
            if (content == null) row.Add(item, "label", Text(item?.ToString()), Text(item?.ToString()));
            else Walk(content is ViewCell cell ? cell.View : content, row);
            w.Targets.AddRange(row.Targets);
            t.Rows.Add((string.Join(" | ", row.Lines), content, item));
            w.Lines.Add($"  {t.Rows.Count}. {t.Rows[^1].Text}");
        }
        if (rows.Count == 0) Extra((list as ItemsView)?.EmptyView);
        Extra(listView?.Footer ?? (list as StructuredItemsView)?.Footer);
        w.Lines.Insert(at, $"list{Named(name)}: {rows.Count} row{(rows.Count == 1 ? "" : "s")}{(listView?.IsRefreshing == true ? " (refreshing)" : "")}");
    }

    #endregion
}
