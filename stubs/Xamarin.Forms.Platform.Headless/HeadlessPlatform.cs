// Headless stand-in for the Xamarin.Forms platform (no drawing). It gives Forms its platform services, sends the
// app Start and Sleep, sends Appearing/Disappearing to the pages on screen as a platform would (following
// Application.MainPage, FlyoutPage.Detail, NavigationPage pushes and pops), makes those pages and open popups
// platform-enabled so their alerts get sent, shows Forms' alerts on the console and prints the screen as text.
// It stands in for the touch screen too: a typed number acts on what the printed screen marks with it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Headless;

public static partial class HeadlessPlatform
{
    static readonly object Gate = new object(), Subscriber = new object();
    static readonly ConcurrentDictionary<Page, bool> Shown = new();
    static readonly HashSet<Page> Hooked = new();
    static readonly List<AlertArguments> ShownAlerts = new();
    static readonly ConcurrentQueue<AlertArguments> Questions = new();
    static Application _app;
    static Timer _watch, _printTimer;
    static object _topPopup;
    static volatile List<object> _shown = new(); // what the last printed screen marks <N>
    static bool _initialized;
    static volatile bool _running, _printPending;
    static int _printGeneration;

    /// <summary>Answers questions (alerts with Accept and Cancel); when null, the next console line does (y = accept).</summary>
    public static Func<AlertArguments, bool> Answer { get; set; }
    public static AlertArguments LastAlert { get { lock (ShownAlerts) return ShownAlerts.LastOrDefault(); } }
    public static IReadOnlyList<AlertArguments> Alerts { get { lock (ShownAlerts) return ShownAlerts.ToArray(); } }
    public static void ClearAlerts() { lock (ShownAlerts) ShownAlerts.Clear(); }

    /// <summary>Sets Forms' platform services, idiom, device info and system resources. Safe to call again.</summary>
    public static void Init()
    {
        Device.PlatformServices = new HeadlessPlatformServices();
        Device.SetIdiom(TargetIdiom.Phone);
        if (Device.info == null) Device.Info = new HeadlessDeviceInfo();
        lock (Gate)
        {
            if (_initialized) return;
            _initialized = true;
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (_, a) => OnAlert(a));
        }
    }

    /// <summary>Puts the app on screen: makes it current, sends Start, shows its MainPage and from then on follows
    /// what is on screen. An app attached before is detached first.</summary>
    public static void Attach(Application app)
    {
        Init();
        Detach();
        Application.SetCurrentApplication(_app = app);
        app.PropertyChanging += OnAppChanging;
        app.PropertyChanged += OnAppChanged;
        app.PageAppearing += OnPageAppearing;
        app.SendStart();
        Show(app.MainPage);
        _watch = new Timer(_ => WatchPopups(), null, 100, 100);
    }

    /// <summary>Stops following the attached app (sends it nothing).</summary>
    public static void Detach()
    {
        if (_app == null) return;
        _app.PropertyChanging -= OnAppChanging;
        _app.PropertyChanged -= OnAppChanged;
        _app.PageAppearing -= OnPageAppearing;
        _watch?.Dispose();
        lock (Gate) { foreach (var page in Hooked) Hook(page, false); Hooked.Clear(); }
        Shown.Clear();
        _topPopup = _app = null;
    }

    static void OnAppChanging(object s, PropertyChangingEventArgs e) { if (e.PropertyName == "MainPage") Hide(((Application)s).MainPage); }
    static void OnAppChanged(object s, PropertyChangedEventArgs e) { if (e.PropertyName == "MainPage") Show(((Application)s).MainPage); }
    static void OnDetailChanging(object s, PropertyChangingEventArgs e) { if (e.PropertyName == "Detail" && Shown.ContainsKey((Page)s)) Hide(((FlyoutPage)s).Detail); }
    static void OnDetailChanged(object s, PropertyChangedEventArgs e) { if (e.PropertyName == "Detail" && Shown.ContainsKey((Page)s)) Show(((FlyoutPage)s).Detail); }
    static void OnPageAppearing(object s, Page page) => SchedulePrint();
    static void OnPushed(object s, NavigationEventArgs e)
    {
        var stack = ((NavigationPage)s).Navigation.NavigationStack;
        if (!Shown.ContainsKey((Page)s)) return;
        if (stack.Count > 1) Hide(stack[stack.Count - 2]);
        Show(e.Page);
    }
    static void OnPopped(object s, NavigationEventArgs e)
    {
        if (!Shown.ContainsKey((Page)s)) return;
        Hide(e.Page);
        if (e is PoppedToRootEventArgs root) foreach (var page in root.PoppedPages) Hide(page);
        Show(((NavigationPage)s).CurrentPage);
    }

    static void Hook(Page page, bool on)
    {
        if (page is FlyoutPage f)
        {
            f.PropertyChanging -= OnDetailChanging; f.PropertyChanged -= OnDetailChanged;
            if (on) { f.PropertyChanging += OnDetailChanging; f.PropertyChanged += OnDetailChanged; }
        }
        else if (page is NavigationPage n)
        {
            n.Pushed -= OnPushed; n.Popped -= OnPopped; n.PoppedToRoot -= OnPopped;
            if (on) { n.Pushed += OnPushed; n.Popped += OnPopped; n.PoppedToRoot += OnPopped; }
        }
    }

    // SendAppearing/SendDisappearing ignore repeats, and a NavigationPage forwards them to its CurrentPage itself;
    // a FlyoutPage does not, so its Flyout and Detail are shown here.
    static void Show(Page page)
    {
        if (page == null) return;
        Enable(page);
        Shown[page] = true;
        lock (Gate) if (Hooked.Add(page)) Hook(page, true);
        page.SendAppearing();
        if (page is FlyoutPage flyout) { Show(flyout.Flyout); Show(flyout.Detail); }
        else if (page is IPageContainer<Page> container) Show(container.CurrentPage);
    }

    static void Hide(Page page)
    {
        if (page == null) return;
        Shown.TryRemove(page, out _);
        if (page is FlyoutPage flyout) { Hide(flyout.Detail); Hide(flyout.Flyout); }
        else if (page is IPageContainer<Page> container) Hide(container.CurrentPage);
        page.SendDisappearing();
    }

    // Page.DisplayAlert sends its message only from a platform-enabled page (else it queues it until then).
    static void Enable(Element element)
    {
        if (element is not Page page) return;
        page.IsPlatformEnabled = true;
        foreach (var child in page.LogicalChildren) Enable(child);
    }

    // Rg.Plugins.Popup's stand-in opens the popups: enable them, and print the screen when the top one changes.
    static void WatchPopups()
    {
        try
        {
            var stack = PopupNavigation.Instance.PopupStack.ToArray();
            foreach (var popup in stack) popup.IsPlatformEnabled = true;
            if (stack.LastOrDefault() != _topPopup) { _topPopup = stack.LastOrDefault(); SchedulePrint(); }
        }
        catch (Exception) { } // changed while looked at: look again next time
    }

    static void OnAlert(AlertArguments alert)
    {
        lock (ShownAlerts) ShownAlerts.Add(alert);
        bool question = !string.IsNullOrEmpty(alert.Accept);
        Console.WriteLine($"[alert] {alert.Title}".TrimEnd() + $"\n  {alert.Message}\n  " +
            (question ? $"y = [{alert.Accept}], anything else = [{alert.Cancel}]" : $"[{alert.Cancel}]"));
        SchedulePrint();
        if (!question) alert.SetResult(false);
        else if (Answer != null) alert.SetResult(Answer(alert));
        else if (_running) Questions.Enqueue(alert);
        else Task.Run(() => alert.SetResult(IsYes(Console.ReadLine())));
    }

    static bool IsYes(string line) => line?.Trim().ToLowerInvariant() == "y";

    static void SchedulePrint()
    {
        if (!_running) return;
        Interlocked.Increment(ref _printGeneration);
        _printPending = true;
        _printTimer?.Change(1000, Timeout.Infinite);
    }

    public static void PrintScreen()
    {
        var shown = new List<object>();
        Console.Write($"----- screen -----\n{Describe(shown)}\n------------------\n");
        _shown = shown;
    }

    /// <summary>The head's loop: attaches the app, prints the screen once pages have stopped appearing for 1 s and on
    /// an empty line; a pending question takes the next line; `N` or `N TEXT` acts on element N of the printed screen;
    /// other lines go to the device; `q` or end of input sends Sleep and returns.</summary>
    public static void Run(Application app, Action<string> device)
    {
        _printTimer = new Timer(_ =>
        {
            int generation = _printGeneration;
            PrintScreen();
            if (generation == _printGeneration) _printPending = false;
        });
        _running = true;
        Attach(app);
        var last = DateTime.MinValue;
        while (true)
        {
            string line = Console.ReadLine();
            // Like a person, act on a line once the screen has settled, and on one line a second at most.
            var giveUp = DateTime.UtcNow.AddSeconds(60);
            while ((_printPending || DateTime.UtcNow - last < TimeSpan.FromSeconds(1)) && DateTime.UtcNow < giveUp) Thread.Sleep(50);
            last = DateTime.UtcNow;
            if (Questions.TryDequeue(out var question)) question.SetResult(IsYes(line));
            else if (line == null || line.Trim() == "q") break;
            else if (line.Trim() == "") PrintScreen();
            else if (Regex.Match(line.Trim(), @"^(\d+)(?:\s+(.+))?$") is { Success: true } m) Act(int.Parse(m.Groups[1].Value), m.Groups[2].Value);
            else device(line.Trim());
        }
        _running = false;
        _printTimer.Dispose();
        app.SendSleep();
        Detach();
    }

    // As a finger would: taps a row, a button, a toolbar item or a tappable view, toggles a switch or a checkbox;
    // with text, picks a picker's item, sets a time picker (HH:mm) or moves a carousel to item K of M.
    static void Act(int n, string text)
    {
        var shown = _shown;
        if (n < 1 || n > shown.Count) { Console.WriteLine($"<{n}> is not on the screen"); return; }
        var target = shown[n - 1];
        try
        {
            switch (target)
            {
                case (ListView list, int row): list.NotifyRowTapped(row, null); break;
                case ToolbarItem item: ((IMenuItemController)item).Activate(); break;
                case Button button: ((IButtonController)button).SendClicked(); break;
                case Switch toggle: toggle.IsToggled = !toggle.IsToggled; break;
                case CheckBox box: box.IsChecked = !box.IsChecked; break;
                case Picker picker when picker.Items.Contains(text): picker.SelectedIndex = picker.Items.IndexOf(text); break;
                case TimePicker time when TimeSpan.TryParseExact(text, @"hh\:mm", CultureInfo.InvariantCulture, out var at): time.Time = at; break;
                case CarouselView carousel when int.TryParse(text, out var k) && k >= 1 && k <= Items(carousel.ItemsSource).Count:
                    carousel.Position = k - 1;
                    break;
                case View view when Taps(view) is { Count: > 0 } taps: taps.ForEach(tap => tap.SendTapped(view)); break;
                case Picker picker: Console.WriteLine($"<{n}> takes one of: {string.Join(" | ", picker.Items)}"); return;
                case TimePicker: Console.WriteLine($"<{n}> takes a time, HH:mm"); return;
                case CarouselView carousel: Console.WriteLine($"<{n}> takes an item from 1 to {Items(carousel.ItemsSource).Count}"); return;
            }
        }
        catch (Exception e) { Console.WriteLine($"<{n}> failed: {e.Message}"); }
        SchedulePrint();
    }
}
