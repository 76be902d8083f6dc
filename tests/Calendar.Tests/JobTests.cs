/*
 * Each fact drives the whole app through one job a user would do. It starts the app with Start,
 * then acts through the screens by tapping menu rows, toolbar icons, tappable views and pickers.
 * It then checks what ends up in the cache, in the server's stored preferences and on the shown
 * page. The app does its work asynchronously, so every check after an action goes through Wait,
 * which polls a condition until it holds or the time runs out. The server, cache and popup stack
 * are shared by all tests, which is why every fact begins with Start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Calendar.Helpers;
using Calendar.IServices;
using Calendar.Models;
using Calendar.Pages;
using Calendar.ViewModels;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;
using Xunit;
using static Calendar.Tests.TestApp;

namespace Calendar.Tests
{
    /// <summary>
    /// One test a job, through the app as the head starts it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Start_LoadsEverythingThenShowsTheMenuWithDayByDay()
        {
            // Start returns only after the menu list's items have been replaced, so the first load
            // of preferences, holy days and countries has already run by this point.
            Start();

            var preferences = Cached<UserPreferences>("userPreferences");
            // The cached preferences carry the push token, and the server holds preferences under
            // that same token with city 1. So the first start both registers the device and saves
            // a default city.
            Assert.Equal(CrossFirebasePushNotification.Current.Token, preferences.Token);
            Assert.Equal(1, CalendarApi.Server.Preferences[preferences.Token].CityId);
            // Both counts must match what the server hands out, so changing its data means
            // changing these numbers.
            Assert.Equal(10, Cached<List<ImportantDays>>("ImportantDays").Count);
            Assert.Equal(3, Cached<List<Country>>("countriesAndCities").Count);
            Assert.IsType<CalendarPage>(Shown);
        }

        [Fact]
        public void Start_Offline_AlertsAndRetryLoadsAgain()
        {
            // Offline, Start does not wait for the menu, so the main page is still a navigation
            // page whose current page is the blank page.
            var app = Start(online: false);
            var blank = ((NavigationPage)app.MainPage).CurrentPage;
            // The retry button becomes visible only after the failed load, so the alert is checked
            // after it appears.
            Wait(() => ((BlankViewModel)blank.BindingContext).RetryIsVisible);
            Assert.StartsWith("Lidhja me internetin", HeadlessPlatform.LastAlert.Message);

            // Network access is restored before the tap so that the retried load succeeds and
            // replaces the main page.
            Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            ((IButtonController)All<Button>(blank).Single()).SendClicked();

            Wait(() => app.MainPage is MainPage);
        }

        [Fact]
        public void Menu_EachEntryShowsItsPageAndClosesTheMenu()
        {
            Start();
            // The array follows menu order, so index i pairs MenuOrder[i] with the page that entry
            // must show. Assert.Same requires the kept page instance, not a newly built one.
            var pages = new[] { MainViewModel._calendarPage, MainViewModel._orareFaljePage, MainViewModel._qiblaPage, MainViewModel._ImportantDaysPage, MainViewModel._mapPage, MainViewModel._CreditPage };

            // Walking backwards from the last entry makes every tap change the detail, and the
            // last tap returns to the day-by-day page that Start shows.
            foreach (var i in new[] { 5, 4, 3, 2, 1, 0 })
            {
                // The menu is opened before each tap so that its closing can be seen.
                Main.IsPresented = true;
                TapMenu(MenuOrder[i]);
                Wait(() => !Main.IsPresented);
                Assert.Same(pages[i], Main.Detail);
            }
        }

        [Fact]
        public void DayByDay_ShowsTodayTheNextPrayerAndACountdownThatMoves()
        {
            Start();
            var day = Model<CalendarViewModel>();
            // TillFaljeTime is filled by the view model's timer, so a non-null value means the
            // first tick has run.
            Wait(() => day.TillFaljeTime != null);

            Assert.Equal(DateTime.Today, day.CurrentData.FullDate.Date);
            // Both the prayer keys and their order are fixed here.
            Assert.Equal(new[] { "Imsaku", "L.Diellit", "Dreka", "Ikindia", "Akshami", "Jacia" }, day.CurrentData.Falje.Keys);
            // CurrentData must be the very entry at Index in AllData, not a copy of it.
            Assert.Same(day.CurrentData, day.AllData[day.Index]);
            Assert.Contains(day.FaljeName, day.CurrentData.Falje.Keys);
            var countdown = day.TillFaljeTime;
            // A later tick must give a different countdown, which shows the timer keeps running.
            Wait(() => day.TillFaljeTime != countdown);

            // The reference comparison means refresh must assign a new list; refilling the same
            // list would time out here.
            var before = day.AllData;
            Toolbar(Shown, "refresh");
            Wait(() => day.AllData != before);

            Toolbar(Shown, "settings");
            Wait(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is SettingsPage);
        }

        [Fact]
        public void Settings_CountryChangeListsItsCitiesAndClosingSavesAndReloads()
        {
            Start();
            var day = Model<CalendarViewModel>();
            Wait(() => day.CurrentData.Falje != null);
            // The noon time for the first city is kept so the reload for the new city can be
            // detected.
            var tirana = day.CurrentData.Falje["Dreka"];
            Toolbar(Shown, "settings");
            var popup = PopupNavigation.Instance.PopupStack.Last();
            var settings = (SettingsViewModel)popup.BindingContext;
            // The popup fills its lists asynchronously, and the saved city is selected only after
            // that.
            Wait(() => settings.SelectedCity?.Name == "Tiranë");

            // Picking the second country must refill Cities with that country's cities and select
            // the first of them.
            All<Picker>(popup).First().SelectedIndex = 1;
            Assert.Equal(new[] { "Prishtinë", "Prizren" }, settings.Cities.Select(c => c.Name));
            Assert.Equal("Prishtinë", settings.SelectedCity.Name);
            // The only view with a gesture is the popup's close area, and closing the popup is
            // what saves the settings.
            Tap(All<ContentView>(popup).Single(v => v.GestureRecognizers.Count > 0));

            // City 7 is the id of the new country's first city, and it must reach both the cache
            // and the server under the current token.
            Wait(() => Cached<UserPreferences>("userPreferences").CityId == 7);
            Assert.Equal(7, CalendarApi.Server.Preferences[TempCacheClass.Instance.Token].CityId);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            // Closing the popup also reloads the calendar, so the noon time moves away from the
            // first city's value.
            Wait(() => day.CurrentData.Falje["Dreka"] != tirana);
        }

        [Fact]
        public void PrayerTimes_ArrowsMoveTheDayAndFetchWhatIsNotCached()
        {
            // The device's own culture, whose date separator is not "/".
            var culture = CultureInfo.CurrentCulture;
            // The app's date formatting and parsing run under sq-AL for the rest of this test.
            CultureInfo.CurrentCulture = new CultureInfo("sq-AL");
            Start();
            TapMenu("Orët e namazit");
            var times = Model<NamazViewModel>();
            Wait(() => times.Date != null);
            Assert.Equal("Tiranë", times.Place);
            Assert.Equal(DateTime.Today, times.CurrentData.FullDate.Date);
            // Of the tappable images, index 0 moves a day back and index 1 a day forward, as the
            // waits below show.
            var arrows = All<Image>(Shown).Where(i => i.GestureRecognizers.Count > 0).ToList();

            Tap(arrows[1]);
            Wait(() => times.CurrentData.FullDate.Date == DateTime.Today.AddDays(1));
            Assert.Equal(6, times.CurrentData.Falje.Count);

            // Trace: the first tap goes from tomorrow to today (back = 0), and the ninth tap
            // reaches back = -8, eight days before today.
            for (var back = 0; back >= -8; back--)
            {
                Tap(arrows[0]);
                Wait(() => times.CurrentData.FullDate.Date == DateTime.Today.AddDays(back));
            }
            // Eight days back was not in the first load, so it had to be fetched and added to
            // CalendarData.
            Assert.Contains(Cached<List<CalendarModel>>("CalendarData"), d => d.FullDate.Date == DateTime.Today.AddDays(-8));

            // A year back is fetched, not taken for this year's day, and Day by day still finds today.
            times.GetRequestedDateCommand.Execute(DateTime.Today.AddYears(-1));
            Wait(() => times.CurrentData.FullDate.Date == DateTime.Today.AddYears(-1));
            // Init runs again after the year-old day has been cached, and the day-by-day page must
            // still land on today.
            MainViewModel.Instance.Init();
            Wait(() => Model<CalendarViewModel>().CurrentData?.FullDate.Date == DateTime.Today);
            CultureInfo.CurrentCulture = culture;
        }

        [Fact]
        public void Compass_TurnsDialAndNeedleToTheKaabaAndShowsHelp()
        {
            Start();
            // With the device heading 90, the dial is expected at 360 - 90 = 270 and the needle
            // 134 further, at the bearing the app computes from this position.
            Geolocation.Position = new Location(41.3275, 19.8187);
            Compass.Heading = 90;
            // The finally leaves the compass page and clears the position even when an assert
            // fails, so later tests do not inherit them.
            try
            {
                TapMenu("Busulla");
                var qibla = Model<QiblaViewModel>();
                Wait(() => qibla.DirectionHeading != 0);

                Assert.Equal(270, qibla.Heading);
                Assert.Equal(270 + 134, qibla.DirectionHeading);

                Toolbar(Shown, "help");
                var help = PopupNavigation.Instance.PopupStack.Last();
                Assert.IsType<HelpPage>(help);
                // Tapping the help popup's only tappable view closes it.
                Tap(All<ContentView>(help).Single(v => v.GestureRecognizers.Count > 0));
                Assert.Empty(PopupNavigation.Instance.PopupStack);
            }
            finally
            {
                // Leaving for the day-by-day page makes the compass page disappear, which must
                // stop monitoring; this is checked after the finally.
                TapMenu("Ditë më ditë");
                Geolocation.Position = null;
            }
            Assert.False(Compass.IsMonitoring);
        }

        [Fact]
        public void HolyDays_AreGroupedByMonthIntoTheirSlots()
        {
            Start();
            TapMenu("Ditët dhe netët e shënuara");
            var holy = Model<ImportantDaysViewModel>();
            // Key00 is set once grouping is done.
            Wait(() => holy.Key00 != null);

            var slots = new[] { holy.ImportantDays00, holy.ImportantDays01, holy.ImportantDays10, holy.ImportantDays11, holy.ImportantDays20, holy.ImportantDays21, holy.ImportantDays30 };
            // The seven slots must hold all ten holy days between them.
            Assert.Equal(10, slots.Sum(s => s.Count));
            Assert.Equal("Viti i Ri Hixhri", holy.ImportantDays00[0].Description);
            // The first slot's key is the upper-cased sq-AL month name of its first day, parsed as
            // dd.MM.yyyy.
            var firstMonth = DateTime.ParseExact(holy.ImportantDays00[0].Date, "dd.MM.yyyy", null).ToString("MMMM", new System.Globalization.CultureInfo("sq-AL"));
            Assert.Equal(firstMonth.ToUpper(), holy.Key00);
            // Describe renders the visible tree, so the key must actually appear on screen, not
            // only be set.
            Assert.Contains(holy.Key00, HeadlessPlatform.Describe());
        }

        [Fact]
        public void MapAndInfo_ShowTheirTextsAndOpenTheirLinks()
        {
            Start();
            TapMenu("Harta e kalendarit");
            Assert.Contains("E hëna e", HeadlessPlatform.Describe());
            // Opening a link on the headless platform writes its address to the console, and
            // Console captures that output.
            var footerLinks = All<StackLayout>(Shown).Where(s => s.GestureRecognizers.Count > 0).ToList();
            Assert.Contains("https://www.facebook.com/rennelio/", TestApp.Console(() => Tap(footerLinks[0])));

            TapMenu("INFO");
            var credits = Model<CreditsViewModel>();
            Wait(() => credits.WorkGroup != null);
            Assert.Equal(6, credits.WorkGroup.Count);
            // The credits links sit in the collection view's footer view, and the second tappable
            // label opens the second link.
            var links = All<Label>((View)All<CollectionView>(Shown).Single().Footer).Where(l => l.GestureRecognizers.Count > 0).ToList();
            Assert.Contains("https://instagram.example/example_page", TestApp.Console(() => Tap(links[1])));
        }

        [Fact]
        public void TokenRefreshResendsThePreferencesAndConnectivityFollowsTheNetwork()
        {
            Start();

            // A new token must make the app post the preferences again under that token.
            CrossFirebasePushNotification.Current.RefreshToken();
            var token = CrossFirebasePushNotification.Current.Token;
            // The server stores the preferences before the app caches its answer.
            Wait(() => CalendarApi.Server.Preferences.ContainsKey(token) && Cached<UserPreferences>("userPreferences").Token == token);

            // Connected follows the network: None makes it false and Local already counts as
            // connected.
            Connectivity.SetNetworkAccess(NetworkAccess.None);
            Assert.False(TempCacheClass.Instance.Connected);
            Connectivity.SetNetworkAccess(NetworkAccess.Local);
            Assert.True(TempCacheClass.Instance.Connected);
        }

        [Fact]
        public void ServiceCalls_NoScreenUsesYet()
        {
            Start();

            // The cities of country 3 come back in the server's order.
            Assert.Equal(new[] { "Shkup", "Tetovë" }, Resolve<IDataService>().GetCities(3).Result.Select(c => c.Name));

            // After the key is removed, reading it gives null rather than throwing.
            Resolve<ICacheService>().RemoveObjectFromCache("countriesAndCities").Wait();
            Assert.Null(Cached<List<Country>>("countriesAndCities"));

            var sent = new UserPreferences { Token = "service-call", CityId = 5 };
            // PostAsync returns what the server stored, and the server keeps it under the posted
            // token.
            var stored = Resolve<IRequestService>().PostAsync("http://calendar-api.example/api/days/AddOrUpdateUserPreference?pas=YOUR_API_PASSWORD", sent).Result;
            Assert.Equal(5, stored.CityId);
            Assert.Equal(5, CalendarApi.Server.Preferences["service-call"].CityId);

            // With no parameter, the map page is pushed and becomes the shown page.
            MainViewModel.Instance.NavigateToAsync<CalendarMapViewModel>(null).Wait();
            Assert.IsType<CalendarMapPage>(Shown);
        }
    }
}
