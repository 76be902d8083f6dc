/*
 * Shows calendar entries for about a week either side of today and keeps a live countdown to the
 * next Falje time. Init reads the cached list into AllData, selects today's entry into CurrentData
 * and Index, then starts a one-second timer. Each tick reuses the target time stored in
 * fullTimeDate until diffTime runs out, then searches again. SyncData refetches from the data
 * service and rewrites the cache; it runs on the refresh command, on a "ChangedSettings" message
 * from SettingsViewModel, and on appearing when today is the last loaded day. The timer shares
 * AllData and CurrentData with these methods and uses IsProcessing to skip ticks while a search
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Acr.UserDialogs;
using Calendar.Extensions;
using Calendar.Helpers;
using Calendar.IServices;
using Calendar.Models;
using FreshMvvm;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace Calendar.ViewModels
{
    public class CalendarViewModel : BasePageModel
    {
        #region Vars
        private CalendarModel _currentData;

        /// <summary>
        /// Remaining time to fullTimeDate; null tells the next timer tick to search for a new
        /// target Falje time.
        /// </summary>
        public TimeSpan? diffTime;
        private string _token;

        private int _index;
        public DateTime fullTimeDate;

        /// <summary>
        /// Set while a tick searches for the target so that overlapping ticks return at once.
        /// </summary>
        public bool IsProcessing = false;

        private string _FaljeName, _FaljeTime, _TillFaljeTime;

        /// <summary>
        /// Index of today's entry in AllData; Index is reset to it whenever the view appears or
        /// disappears.
        /// </summary>
        public int _defaultIndex;
        private ObservableCollection<CalendarModel> _allData;
        public Timer _timer;
        private string _CurrentFalje;
        #endregion

        #region Prop
        public CalendarModel CurrentData
        {
            get
            {
                return _currentData;
            }
            set
            {
                _currentData = value;
                RaisePropertyChanged(nameof(CurrentData));
            }
        }

        public string FaljeName
        {
            get
            {
                return _FaljeName;
            }
            set
            {
                _FaljeName = value;
                RaisePropertyChanged(nameof(FaljeName));
            }
        }

        public string CurrentFalje
        {
            get => _CurrentFalje;
            set
            {
                _CurrentFalje = value;
                RaisePropertyChanged(nameof(CurrentFalje));
            }
        }

        public string FaljeTime
        {
            get
            {
                return _FaljeTime;
            }
            set
            {
                _FaljeTime = value;
                RaisePropertyChanged(nameof(FaljeTime));
            }
        }

        public string TillFaljeTime
        {
            get
            {
                return _TillFaljeTime;
            }
            set
            {
                _TillFaljeTime = value;
                RaisePropertyChanged(nameof(TillFaljeTime));
            }
        }

        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
                RaisePropertyChanged(nameof(Index));
            }
        }

        public ObservableCollection<CalendarModel> AllData
        {
            get
            {
                return _allData;
            }
            set
            {
                _allData = value;
                RaisePropertyChanged(nameof(AllData));
            }
        }

        public ICommand ShowSettingsCommand => new Command(async () =>
        {
            await PopupExtension.PushPopupPageModel<SettingsViewModel>(CoreMethods);
        });

        public ICommand RefreshCommand => new Command(async () =>
        {
            // Shows a cancellable loading dialog with a ❌ cancel label, moved onto a new line
            // except on iOS; the cancel action is empty and does not stop SyncData.
            using (UserDialogs.Instance.Loading(
                "Të dhënat e kalendarit po ngarkohen",
                () => { },
                Device.RuntimePlatform == Device.iOS ? "❌" : "\n❌",
                true,
                MaskType.Clear
                ))
            {
                await SyncData();
            }
        });

        #endregion
        #region Private
        private async Task SyncData()
        {
            try
            {
                // Does nothing without a connection, leaving AllData and the cache as they are.
                if (TempCacheClass.Instance.Connected)
                {
                    var data = await _dataService.SyncCalendarData();
                    if (data != null && data.Count() != 0)
                    {
                        AllData = data.ToObservableCollection();
                        // Sorts by date, keeps the first entry per day of year, then keeps entries
                        // within seven days of now. E.g. at 10 March 14:00 the window runs from 3
                        // March 14:00 to 17 March 14:00, so a 3 March entry stamped at midnight
                        // falls outside it.
                        AllData = data
                        .OrderBy(s => s.FullDate.Year)
                        .ThenBy(s => s.FullDate.Month)
                        .ThenBy(s => s.FullDate.Day)
                        .ThenBy(s => s.FullDate.DayOfYear)
                        .DistinctBy(x => x.FullDate.DayOfYear)
                        .Where(s => s.FullDate >= DateTime.Now.AddDays(-7) && s.FullDate <= DateTime.Now.AddDays(7))
                        .ToObservableCollection();

                        // Stores the filtered list under the key GetAllData reads, so the next
                        // start begins from this window.
                        await _cacheService.SetIntoCache("CalendarData", AllData.ToList());

                        // Reselects today and restarts the timer only when no day is selected yet;
                        // otherwise the running timer's next tick looks up today's entry in the
                        // new AllData.
                        if (CurrentData?.DateNumber == null)
                        {
                            GetRequestedData(DateTime.Now);
                            FindNearestTime();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures are logged to App Center and not rethrown, so callers carry on with the
                // old data.
                Crashes.TrackError(exc);
            }
        }
        #endregion
        #region Public
        public CalendarViewModel(ICacheService cacheService, IRequestService requestService, IDataService dataService) : base(cacheService, requestService, null, dataService)
        {
            _cacheService = cacheService;
            _requestService = requestService;
            _dataService = dataService;
        }

        #endregion

        #region Overrides
        public bool OnInit { get; set; }
        public override async void Init(object initData)
        {
            // OnInit stops ViewIsAppearing from starting a sync while the initial load is still
            // awaiting the cache.
            OnInit = true;
            CurrentData = new CalendarModel();
            // GetAllData must finish first, since GetRequestedData and the timer both read
            // AllData.
            await GetAllData();
            GetRequestedData(DateTime.Now);
            FindNearestTime();
            OnInit = false;

            // Each settings change resyncs the calendar data.
            MessagingCenter.Subscribe<SettingsViewModel>(this, "ChangedSettings", async (SettingsViewModel sender) =>
            {
                await SyncData();
            });

            base.Init(initData);
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            // Scrolls back to today's entry whenever the page returns.
            Index = _defaultIndex;
            // Syncs only when today is selected and the newest entry in AllData is dated no later
            // than CurrentData, meaning no days after today are loaded. The newest entry is found
            // by ordering on Year, MonthNum and DateNumber as numbers. A null AllData makes the
            // comparison false and skips the sync.
            if (!OnInit && CurrentData?.DateNumber != null && Convert.ToInt32(CurrentData.DateNumber) == DateTime.Now.Day && AllData?.OrderByDescending(s => Convert.ToInt32(s.Year)).ThenByDescending(s => Convert.ToInt32(s.MonthNum)).ThenByDescending(s => Convert.ToInt32(s.DateNumber)).AsEnumerable()?.FirstOrDefault()?.FullDate.Date <= CurrentData.FullDate.Date)
            {
                await SyncData();
            }

            base.ViewIsAppearing(sender, e);
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            Index = _defaultIndex;
            base.ViewIsDisappearing(sender, e);
        }

        #region Methods

        private async Task GetAllData()
        {
            // Starts from an empty collection, so later lookups find an empty list rather than
            // null when the cache holds nothing.
            AllData = new ObservableCollection<CalendarModel>();
            var model = await _cacheService.GetFromCache<List<CalendarModel>>("CalendarData");

            if (model == null || model.Count() == 0)
            {
                return;
            }

            // Captured once so every entry is compared with the same moment.
            DateTime today = DateTime.Now;
            AllData = new ObservableCollection<CalendarModel>(model
                        .OrderBy(s => s.FullDate.Year)
                        .ThenBy(s => s.FullDate.Month)
                        .ThenBy(s => s.FullDate.Day)
                        .ThenBy(s => s.FullDate.DayOfYear)
                        .DistinctBy(x => x.FullDate.Date)
                        .Where(s => s.FullDate >= today.AddDays(-7) && s.FullDate <= today.AddDays(7))
                            );
        }

        private void GetRequestedData(DateTime date)
        {
            try
            {
                // Matches on day and month only, ignoring the year.
                var data = AllData.FirstOrDefault(s => s.FullDate.Day == date.Date.Day && s.FullDate.Month == date.Date.Month);
                if (data != null)
                {
                    CurrentData = data;
                    // Records today's position both as the shown Index and as the default restored
                    // on appear and disappear.
                    _defaultIndex = Index = AllData.IndexOf(data);
                }
                else
                {
                    try
                    {
                        // A missing day is reported to Analytics with its day number, and
                        // CurrentData keeps its previous value.
                        Analytics.TrackEvent("Error te CurrentData", new Dictionary<string, string> { { "Error te CurrentData", "" }, { "Data", date.Date.Day.ToString() } });
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
            }
        }

        private void FindNearestTime()
        {
            // Stops and disposes any earlier timer, so only this call's timer keeps ticking.
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
            _timer = new Timer();

            _timer.Interval = 1000;
            _timer.Elapsed += Timer_Elapsed;
            _timer.Start();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (IsProcessing)
                {
                    return;
                }

                DateTime time = e.SignalTime;
                // Looks up the entry for the tick's date. After midnight this differs from
                // CurrentData, so the selection moves and diffTime is cleared to force a new
                // search.
                var model = AllData.FirstOrDefault(s => s.FullDate.Day == e.SignalTime.Date.Day && s.FullDate.Month == e.SignalTime.Date.Month);
                if (model != CurrentData)
                {
                    CurrentData = model;
                    Index = AllData.IndexOf(model);
                    _defaultIndex = Index;
                    diffTime = null;
                }
                if (diffTime != null)
                {
                    // The hh\:mm\:ss format shows only the hours part and drops whole days.
                    TillFaljeTime = String.Format("{0:hh\\:mm\\:ss}", (fullTimeDate - time));
                    diffTime = fullTimeDate - time;

                    // Once the target time is reached, the next tick searches for the following
                    // one.
                    if (diffTime <= TimeSpan.Zero)
                    {
                        diffTime = null;
                    }
                }
                else
                {
                    IsProcessing = true;
                    var nearestDate = CurrentData;

                    // Each Falje value is a time of day joined to the entry's date as
                    // month/day/year and parsed with the invariant culture. The first one later
                    // than the tick becomes the target. E.g. with 05:00, 12:30 and 18:00, a tick
                    // at 13:00 picks 18:00 and the countdown shows 05:00:00.
                    var nearestFalje = CurrentData.Falje.FirstOrDefault(s => DateTime.Compare(time, DateTime.Parse($"{CurrentData.MonthNum}/{CurrentData.DateNumber}/{CurrentData.Year} {s.Value}", System.Globalization.CultureInfo.InvariantCulture)) == -1);
                    // A pair with a null Key means no time is left today, so the search moves to
                    // the entry whose day number is tomorrow's. At 19:00 that yields the next
                    // day's 05:00 and a countdown of 10:00:00.
                    if (nearestFalje.Key == null)
                    {
                        nearestDate = AllData.FirstOrDefault(s => s.FullDate.Day == time.Date.AddDays(1).Day);
                        nearestFalje = nearestDate.Falje.FirstOrDefault(s => DateTime.Compare(time, DateTime.Parse($"{nearestDate.MonthNum}/{nearestDate.DateNumber}/{nearestDate.Year} {s.Value}", System.Globalization.CultureInfo.InvariantCulture)) == -1);
                    }

                    FaljeName = nearestFalje.Key;
                    // The last time already passed today, 12:30 in the 13:00 example; it is null
                    // before the day's first time.
                    CurrentFalje = CurrentData.Falje.LastOrDefault(s => DateTime.Compare(time, DateTime.Parse($"{CurrentData.MonthNum}/{CurrentData.DateNumber}/{CurrentData.Year} {s.Value}", System.Globalization.CultureInfo.InvariantCulture)) == 1).Key;
                    FaljeTime = nearestFalje.Value;
                    fullTimeDate = DateTime.Parse($"{nearestDate.MonthNum}/{nearestDate.DateNumber}/{nearestDate.Year} {FaljeTime}", System.Globalization.CultureInfo.InvariantCulture);
                    TillFaljeTime = String.Format("{0:hh\\:mm\\:ss}", (fullTimeDate - time));
                    // diffTime is set last, so a failure above leaves it null and the next tick
                    // retries the search.
                    diffTime = fullTimeDate - time;
                    IsProcessing = false;
                }
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
                // Logs which case failed: a null display string, or real values that were showing
                // before the failure.
                if (FaljeTime == null || FaljeName == null || TillFaljeTime == null)
                {
                    Analytics.TrackEvent("Error te timeri", new Dictionary<string, string> { { "Nje nga stringet eshte null", "null" } });
                }
                else if (FaljeName != "-" && FaljeTime != "-" && TillFaljeTime != "-")
                {
                    Analytics.TrackEvent("Error te timeri", new Dictionary<string, string> { { "FaljeTime", FaljeTime }, { "FaljeName", FaljeName }, { "TillFaljeTime", TillFaljeTime } });
                }

                // Dashes replace the display strings until a later tick succeeds.
                FaljeName = "-";
                FaljeTime = "-";
                TillFaljeTime = "-";
                IsProcessing = false;
            }
        }
        #endregion
        #endregion
    }
}
