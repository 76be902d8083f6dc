/*
 * Boots the real App on the headless Xamarin.Forms platform and gives the tests helpers to start
 * it, wait, read the cache and container, find elements, tap them and capture console output. The
 * first Start sets up the server, proxy, data folder and platform once per process, guarded by
 * _server. Every later Start only resets cache keys, popups, network and alerts before building a
 * new App. All of this state is static, so parallel test runs are turned off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using Akavache;
using Calendar.Droid;
using Calendar.IServices;
using Calendar.ViewModels;
using FreshMvvm;
using Microsoft.AspNetCore.Builder;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calendar.Tests
{
    /// <summary>
    /// Starts the app as the head does, on the headless platform, with the server stand-in in this
    /// process reached through the proxy setting and the cache in a folder of its own.
    /// </summary>
    public static class TestApp
    {
        static WebApplication _server;

        public static readonly string[] MenuOrder = { "Ditë më ditë", "Orët e namazit", "Busulla", "Ditët dhe netët e shënuara", "Harta e kalendarit", "INFO" };

        public static App Start(bool online = true)
        {
            if (_server == null)
            {
                // This is set before anything opens the cache, so the cache's files land in a temp
                // folder unique to this process.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "calendar-tests-" + Environment.ProcessId));
                // Port 0 lets the system pick a free port. The address actually bound is read from
                // Urls and becomes the default proxy, so default HttpClients reach this server
                // whatever host a URL names.
                _server = CalendarApi.Server.Build("http://127.0.0.1:0");
                _server.StartAsync().Wait();
                HttpClient.DefaultProxy = new WebProxy(_server.Urls.First());
                HeadlessPlatform.Init();
                DependencyService.Register<ILocSettings, LocSettings>();
                // Alerts are declined unless a test sets another answer.
                HeadlessPlatform.Answer = alert => false;
            }

            // Invalidating these keys makes every test start from an empty cache, like a fresh
            // install.
            foreach (var key in new[] { "CalendarData", "userPreferences", "ImportantDays", "countriesAndCities" })
            {
                BlobCache.LocalMachine.Invalidate(key).Wait();
            }
            while (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.PopAsync().Wait();
            }
            Connectivity.SetNetworkAccess(online ? NetworkAccess.Internet : NetworkAccess.None);
            HeadlessPlatform.ClearAlerts();

            var menu = MainViewModel.Instance.MenuItems;
            var app = new App();
            HeadlessPlatform.Attach(app);
            if (online)
            {
                // The menu list starts bound to the MenuItems read before the App was built.
                // Online, Start waits until a loaded list has replaced it.
                Wait(() => app.MainPage is MasterDetailPage main && All<ListView>(main.Master).Single().ItemsSource is object items && items != menu);
            }
            return app;
        }

        public static void Wait(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                // Conditions are polled every 50 ms, and the test fails with a message once the
                // deadline passes.
                Assert.True(DateTime.UtcNow < end, "timed out waiting");
                Thread.Sleep(50);
            }
        }

        public static T Cached<T>(string key) => Resolve<ICacheService>().GetFromCache<T>(key).Result;

        public static T Resolve<T>() where T : class => FreshIOC.Container.Resolve<T>();

        public static MasterDetailPage Main => (MasterDetailPage)Application.Current.MainPage;

        public static Page Shown => ((NavigationPage)Main.Detail).CurrentPage;

        public static T Model<T>() => (T)Shown.BindingContext;

        /// <summary>Taps a row of the menu's list, as a finger would.</summary>
        public static void TapMenu(string text)
        {
            var list = All<ListView>(Main.Master).Single();
            // The row is found by its text in the view model's list, so an unknown or repeated
            // text makes Single throw.
            var row = MainViewModel.Instance.MenuItems.IndexOf(MainViewModel.Instance.MenuItems.Single(m => m.MenuText == text));
            list.NotifyRowTapped(row, null);
        }

        public static void Tap(View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
            {
                tap.SendTapped(view);
            }
        }

        /// <summary>
        /// The toolbar item is matched by its icon source text containing the given word, and
        /// exactly one item must match.
        /// </summary>
        public static void Toolbar(Page page, string icon)
        {
            ((IMenuItemController)page.ToolbarItems.Single(t => t.IconImageSource.ToString().Contains(icon))).Activate();
        }

        /// <summary>
        /// Depth-first over logical children, yielding the root before its descendants.
        /// </summary>
        public static IEnumerable<T> All<T>(Element root)
        {
            if (root is T match)
            {
                yield return match;
            }
            foreach (var child in (((IElementController)root).LogicalChildren ?? Enumerable.Empty<Element>()).SelectMany(All<T>))
            {
                yield return child;
            }
        }

        /// <summary>What the app writes to the console while the action runs.</summary>
        public static string Console(Action action)
        {
            var before = System.Console.Out;
            var output = new StringWriter();
            // The writer is synchronized because the app may write from other threads while the
            // action runs.
            System.Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(before);
            }
            return output.ToString();
        }
    }
}
