/*
 * Each fact pins one rule that the jobs rest on by calling services, view models and the cache
 * directly instead of tapping through screens. Most facts first seed the cache with Cache and the
 * Day helper. Facts switch the network with Connectivity to reach online and offline branches, and
 * change the shared city id or HttpClient on TempCacheClass.Instance. Page models are resolved
 * fresh with FreshPageModelResolver so that they load from the seeded cache. Network state and
 * cache keys are reset by the next Start, and compass, permission and location settings are
 * restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using Calendar.Helpers;
using Calendar.IServices;
using Calendar.Models;
using Calendar.ViewModels;
using FreshMvvm;
using Plugin.Geolocator;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;
using Xunit;
using static Calendar.Tests.TestApp;

namespace Calendar.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// All six prayers share the one time passed in, so a test picks the next prayer through
        /// that time alone. For example, "00:00" today puts every prayer already past.
        /// </summary>
        static CalendarModel Day(DateTime date, string time) => new CalendarModel
        {
            FullDate = date,
            DateNumber = date.Day.ToString(),
            MonthNum = date.Month.ToString(),
            Year = date.Year.ToString(),
            Falje = new[] { "Imsaku", "L.Diellit", "Dreka", "Ikindia", "Akshami", "Jacia" }.ToDictionary(n => n, n => time),
        };

        /// <summary>
        /// Waiting on the write ensures the value is stored before the next call reads it.
        /// </summary>
        static void Cache<T>(string key, T value) => Resolve<ICacheService>().SetIntoCache(key, value).Wait();

        [Fact]
        public void DataService_UsesTheCacheOfflineAndRefetchesOnlyWhenItRunsOut()
        {
            Start();
            var data = Resolve<IDataService>();
            Resolve<ICacheService>().RemoveObjectFromCache("CalendarData").Wait();

            // With no cached calendar, going offline leaves GetCalendarData nothing to fall back
            // on, so it returns false and both fetching calls return null.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            Assert.False(data.GetCalendarData().Result);
            Assert.Null(data.AddMoreCalendarData("03/01/2027", true).Result);
            Assert.Null(data.SyncCalendarData().Result);

            // Offline, even a single past day counts as data: GetCalendarData returns true without
            // touching the list.
            var past = new List<CalendarModel> { Day(DateTime.Today.AddDays(-1), "05:00") };
            Cache("CalendarData", past);
            Assert.True(data.GetCalendarData().Result);
            Assert.Single(Cached<List<CalendarModel>>("CalendarData"));

            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            // Online with a future day cached, the data has not run out, so nothing is refetched
            // and the count stays 1.
            var future = new List<CalendarModel> { Day(DateTime.Today.AddDays(3), "05:00") };
            Cache("CalendarData", future);
            Assert.True(data.GetCalendarData().Result);
            Assert.Single(Cached<List<CalendarModel>>("CalendarData"));

            // Online with only yesterday cached, the data has run out. The refetch must reach 30
            // days ahead and must not repeat any day of the year.
            Cache("CalendarData", past);
            Assert.True(data.GetCalendarData().Result);
            var refetched = Cached<List<CalendarModel>>("CalendarData");
            Assert.Contains(refetched, d => d.FullDate.Date == DateTime.Today.AddDays(30));
            Assert.Equal(refetched.Count, refetched.Select(d => d.FullDate.DayOfYear).Distinct().Count());
        }

        [Fact]
        public void DataService_NamesWeekdaysAndMonthsAndFetchesEitherSideOfADate()
        {
            Start();
            var data = Resolve<IDataService>();

            // The date string is month/day/year, so "03/01/2027" is Monday 1 March 2027. ahead[6]
            // is then 7 March, a Sunday.
            var ahead = data.AddMoreCalendarData("03/01/2027", true).Result;
            Assert.Equal(new DateTime(2027, 3, 1), ahead[0].FullDate);
            Assert.Equal("E HËNË", ahead[0].DateString);
            Assert.Equal("Mars", ahead[0].Month);
            Assert.Equal("1 Mars 2027", ahead[0].NormalDate);
            Assert.Equal("E DIEL", ahead[6].DateString);

            // Fetching backwards gives the seven days that end on the given date: 23 February to 1
            // March.
            var behind = data.AddMoreCalendarData("03/01/2027", false).Result;
            Assert.Equal(new DateTime(2027, 2, 23), behind[0].FullDate);
            Assert.Equal("Shkurt", behind[0].Month);
            Assert.Equal(new DateTime(2027, 3, 1), behind[6].FullDate);
        }

        [Fact]
        public void DataService_UnknownCityGivesNoDaysAndOtherCitiesOtherTimes()
        {
            Start();
            var data = Resolve<IDataService>();
            var tirana = data.SyncCalendarData().Result.Single(d => d.FullDate.Date == DateTime.Today);

            // The city id on TempCacheClass decides which city's days a sync fetches, and city 9
            // must differ from city 1.
            TempCacheClass.Instance.City = 9;
            var skopje = data.SyncCalendarData().Result.Single(d => d.FullDate.Date == DateTime.Today);
            Assert.NotEqual(tirana.Falje["Imsaku"], skopje.Falje["Imsaku"]);

            // For city 99 the sync gives null, and with the cache emptied GetCalendarData has
            // nothing and returns false. A GET for that city gives null rather than throwing,
            // while a POST to an unknown path throws.
            TempCacheClass.Instance.City = 99;
            Resolve<ICacheService>().RemoveObjectFromCache("CalendarData").Wait();
            Assert.Null(data.SyncCalendarData().Result);
            Assert.False(data.GetCalendarData().Result);
            Assert.Null(Resolve<IRequestService>().GetRequest<List<CalendarModel>>("http://calendar-api.example/api/days/GetDaysForCity?cityID=99").Result);
            Assert.ThrowsAny<Exception>(() => Resolve<IRequestService>().PostAsync("http://calendar-api.example/api/days/Missing", new UserPreferences()).Result);
        }

        [Fact]
        public void DataService_SavesPreferencesOnlyOnlineAndKeepsTheNames()
        {
            Start();
            var data = Resolve<IDataService>();
            var token = TempCacheClass.Instance.Token;

            // Offline, SaveUserPreference neither caches nor posts, so the cached city stays at 1.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            data.SaveUserPreference(new UserPreferences { Token = token, CityId = 4, CityName = "Vlorë" }).Wait();
            Assert.Equal(1, Cached<UserPreferences>("userPreferences").CityId);

            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            data.SaveUserPreference(new UserPreferences { Token = token, CityId = 4, CityName = "Vlorë" }).Wait();
            Assert.Equal("Vlorë", Cached<UserPreferences>("userPreferences").CityName);
            Assert.Equal(4, CalendarApi.Server.Preferences[token].CityId);

            // A failed request still keeps them here, and the next GetUserData sends them.
            var client = TempCacheClass.Instance.HttpClient;
            // A proxy at port 1 on the loopback address makes every request fail to connect. The
            // shared client is put back right after the save.
            TempCacheClass.Instance.HttpClient = new HttpClient(new HttpClientHandler { Proxy = new WebProxy("http://127.0.0.1:1") });
            data.SaveUserPreference(new UserPreferences { Token = token, CityId = 7, CityName = "Prishtinë" }).Wait();
            TempCacheClass.Instance.HttpClient = client;
            Assert.Equal("Prishtinë", Cached<UserPreferences>("userPreferences").CityName);
            data.GetUserData().Wait();
            Assert.Equal(7, CalendarApi.Server.Preferences[token].CityId);

            // Cached preferences with an old token and city 0 are renewed by GetUserData with the
            // current token and the default city 1.
            Cache("userPreferences", new UserPreferences { Token = "old", CityId = 0 });
            data.GetUserData().Wait();
            var renewed = Cached<UserPreferences>("userPreferences");
            Assert.Equal(token, renewed.Token);
            Assert.Equal(1, renewed.CityId);
        }

        [Fact]
        public void NextPrayer_RollsOverToTomorrowAfterTheDaysLast()
        {
            Start();
            // With every prayer today at midnight, all of them have passed. So the next prayer is
            // tomorrow's Imsaku at 04:30, and the current one is today's last, Jacia.
            Cache("CalendarData", new List<CalendarModel> { Day(DateTime.Today, "00:00"), Day(DateTime.Today.AddDays(1), "04:30") });

            // The page model is resolved directly so that it reads the seeded cache. Its timer is
            // disposed at the end so it stops ticking.
            var day = (CalendarViewModel)FreshPageModelResolver.ResolvePageModel<CalendarViewModel>().BindingContext;
            Wait(() => day.TillFaljeTime != null);

            Assert.Equal("Imsaku", day.FaljeName);
            Assert.Equal("04:30", day.FaljeTime);
            Assert.Equal("Jacia", day.CurrentFalje);
            day._timer.Dispose();
        }

        [Fact]
        public void HolyDays_FirstSevenMonthsInOrderOfAppearanceAndAnAlertWhenNoneCanBeHad()
        {
            Start();
            // Trace: months appear as March, January, February, April, May and June, then the
            // unparsable entry, then July. The six months fill slots 00 to 21 in order of first
            // appearance, with both March days in slot 00. The unparsable entry becomes a seventh
            // group with key "" in slot 30, and July, an eighth group, has no slot.
            var dates = new[] { "01.03.2027", "10.01.2027", "15.03.2027", "01.02.2027", "01.04.2027", "01.05.2027", "01.06.2027", "not a date", "01.07.2027" };
            Cache("ImportantDays", dates.Select(d => new ImportantDays { Date = d, Description = d }).ToList());
            var page = FreshPageModelResolver.ResolvePageModel<ImportantDaysViewModel>();
            var holy = (ImportantDaysViewModel)page.BindingContext;
            // Appearing starts the load, and Key30 is the last slot to be filled.
            page.SendAppearing();
            Wait(() => holy.Key30 != null);

            Assert.Equal(new[] { "MARS", "JANAR", "SHKURT", "PRILL", "MAJ", "QERSHOR", "" }, new[] { holy.Key00, holy.Key01, holy.Key10, holy.Key11, holy.Key20, holy.Key21, holy.Key30 });
            Assert.Equal(new[] { "01.03.2027", "15.03.2027" }, holy.ImportantDays00.Select(d => d.Date));
            Assert.Equal("not a date", holy.ImportantDays30.Single().Date);

            // Offline, with the cache cleared by Start, the page has no holy days to show and must
            // alert.
            Start(online: false);
            FreshPageModelResolver.ResolvePageModel<ImportantDaysViewModel>().SendAppearing();
            Wait(() => HeadlessPlatform.Alerts.Any(a => a.Message.StartsWith("Nje gabim")));
        }

        [Fact]
        public void Compass_StopsWithoutAPositionAndTellsWhatIsMissing()
        {
            Start();
            try
            {
                TapMenu("Busulla");
                var qibla = Model<QiblaViewModel>();
                // Without a position the compass never starts, and IsPageReloaded turning false
                // marks the end of the load.
                Wait(() => !qibla.IsPageReloaded);
                Assert.False(Compass.IsMonitoring);

                Geolocation.Position = new Location(41.3275, 19.8187);
                CrossPermissions.Current.Status = PermissionStatus.Denied;
                // Disappearing and appearing again replays the page's load under the new settings.
                Shown.SendDisappearing();
                Shown.SendAppearing();
                Wait(() => HeadlessPlatform.LastAlert?.Message.StartsWith("Ju nuk i dhatë të drejta") == true);

                CrossPermissions.Current.Status = PermissionStatus.Granted;
                // With location off and the alert answered yes, the page opens the location
                // settings, which shows up on the console.
                CrossGeolocator.Current.IsGeolocationEnabled = false;
                HeadlessPlatform.Answer = alert => true;
                var output = TestApp.Console(() =>
                {
                    Shown.SendDisappearing();
                    Shown.SendAppearing();
                    Wait(() => !qibla.IsPageReloaded);
                });
                Assert.Contains("location settings", output);
                Assert.False(Compass.IsMonitoring);

                // Last, since the handler stays on the compass when starting it throws.
                CrossGeolocator.Current.IsGeolocationEnabled = true;
                // An unsupported compass must alert.
                Compass.IsSupported = false;
                Shown.SendDisappearing();
                Shown.SendAppearing();
                Wait(() => HeadlessPlatform.LastAlert?.Message.StartsWith("Pajisja juaj nuk suporton") == true);
            }
            finally
            {
                // The default answer set by Start is restored so that later alerts are declined
                // again.
                HeadlessPlatform.Answer = alert => false;
                CrossGeolocator.Current.IsGeolocationEnabled = true;
                CrossPermissions.Current.Status = PermissionStatus.Granted;
                Compass.IsSupported = true;
                Geolocation.Position = null;
            }
        }

        [Fact]
        public void Settings_SavesOnlyChangesAndOnlyOnline()
        {
            Start();
            var token = TempCacheClass.Instance.Token;
            var saved = CalendarApi.Server.Preferences[token];

            // Closing without a change must leave the very same stored object on the server, so
            // nothing was posted.
            var settings = OpenSettings();
            PopupNavigation.Instance.PopAsync().Wait();
            Wait(() => !TempCacheClass.Instance.IsBusy);
            Assert.Same(saved, CalendarApi.Server.Preferences[token]);

            settings = OpenSettings();
            // Offline, a new city takes effect locally as city 3 but is neither posted nor cached.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            settings.SelectedCity = settings.Cities[2];
            PopupNavigation.Instance.PopAsync().Wait();
            Wait(() => TempCacheClass.Instance.City == 3);
            Wait(() => !TempCacheClass.Instance.IsBusy);
            Assert.Same(saved, CalendarApi.Server.Preferences[token]);
            Assert.Equal(1, Cached<UserPreferences>("userPreferences").CityId);

            // No saved preferences: the picked city is saved. A saved country not in the list: the
            // other changes are saved and the saved city kept.
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            Resolve<ICacheService>().RemoveObjectFromCache("userPreferences").Wait();
            // With no cached preferences no city gets selected, so the wait is on Countries.
            // Picking the second country selects its first city, 7, which is saved.
            OpenSettings(s => s.Countries != null);
            All<Picker>(PopupNavigation.Instance.PopupStack.Last()).First().SelectedIndex = 1;
            PopupNavigation.Instance.PopAsync().Wait();
            Wait(() => Cached<UserPreferences>("userPreferences")?.CityId == 7);

            // Country 99 is not in the list, so the wait is on the Jacia switch. Turning Dreka on
            // is saved while city 99 is kept.
            Cache("userPreferences", new UserPreferences { Token = token, CountryId = 99, CityId = 99, TimeToBeNotified = "09:00:00", NotifyMe = true, Jacia = true });
            settings = OpenSettings(s => s.IsJaciaEnabled);
            settings.IsDrekaEnabled = true;
            PopupNavigation.Instance.PopAsync().Wait();
            Wait(() => Cached<UserPreferences>("userPreferences").Dreka);
            Assert.Equal(99, Cached<UserPreferences>("userPreferences").CityId);
        }

        /// <summary>Opens the settings popup and waits until its load has reached <paramref name="ready"/> (by default, a selected city).</summary>
        static SettingsViewModel OpenSettings(Func<SettingsViewModel, bool> ready = null)
        {
            Toolbar(Shown, "settings");
            // The popup is on top of the stack right after the toolbar tap, so its view model can
            // be read before its load ends.
            var settings = (SettingsViewModel)PopupNavigation.Instance.PopupStack.Last().BindingContext;
            Wait(() => (ready ?? (s => s.SelectedCity != null))(settings));
            return settings;
        }
    }
}
