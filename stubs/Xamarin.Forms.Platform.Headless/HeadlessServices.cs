// Headless stand-in for the Xamarin.Forms platform (no drawing): the services Forms' core asks of its
// platform. Main-thread work runs at once on the caller's thread; timers are real timers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Headless;

public class HeadlessPlatformServices : IPlatformServices
{
    static readonly HttpClient Http = new HttpClient();
    static readonly HashSet<Timer> Timers = new HashSet<Timer>(); // keeps running timers alive

    public bool IsInvokeRequired => false;
    public OSAppTheme RequestedTheme => OSAppTheme.Light;
    public string RuntimePlatform => Device.Android;
    public void BeginInvokeOnMainThread(Action action) => action();
    public Ticker CreateTicker() => new HeadlessTicker();
    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
    public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
    public string GetMD5Hash(string input) => GetHash(input);
    /// <summary>
    /// Here every named color is Color.Default and every view measures 100 by 20. Forms on Android
    /// looks up the named platform colors and measures the native view.
    /// </summary>
    public Color GetNamedColor(string name) => Color.Default;
    /// <summary>
    /// Throws in this stub, whereas Forms on Android returns the app's isolated storage.
    /// </summary>
    public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage here");
    public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");
    public void QuitApplication() => Console.WriteLine("[quit]");
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small or NamedSize.Caption => 12, NamedSize.Medium or NamedSize.Subtitle => 16,
        NamedSize.Large => 20, NamedSize.Header => 22, NamedSize.Title => 24, _ => 14,
    };

    public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
    {
        var response = (await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false)).EnsureSuccessStatusCode();
        return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
    }

    // Calls back after each interval for as long as the callback returns true.
    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        Timer timer = null;
        timer = new Timer(_ =>
        {
            bool again = false;
            try { again = callback(); } catch (Exception e) { Console.Error.WriteLine($"[timer] {e}"); }
            if (again) timer.Change(interval, Timeout.InfiniteTimeSpan);
            else { lock (Timers) Timers.Remove(timer); timer.Dispose(); }
        });
        lock (Timers) Timers.Add(timer);
        timer.Change(interval, Timeout.InfiniteTimeSpan);
    }

    class HeadlessTicker : Ticker
    {
        Timer _timer;
        protected override void EnableTimer() => _timer = new Timer(_ => SendSignals(), null, 16, 16);
        protected override void DisableTimer() { _timer?.Dispose(); _timer = null; }
    }
}

public class HeadlessDeviceInfo : DeviceInfo
{
    public override Size PixelScreenSize => new Size(1080, 1920);
    public override Size ScaledScreenSize => new Size(360, 640);
    public override double ScalingFactor => 3;
}

// Application's constructor takes its system resources from here; Device.Styles base on these keys.
public class HeadlessSystemResources : ISystemResourcesProvider
{
    public IResourceDictionary GetSystemResources()
    {
        var resources = new ResourceDictionary();
        foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
            Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey, Device.Styles.CaptionStyleKey })
            resources[key] = new Style(typeof(Label));
        return resources;
    }
}
