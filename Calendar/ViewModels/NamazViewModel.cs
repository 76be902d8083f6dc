/*
 * Shows prayer times for a chosen day from a cached calendar list, fetching and caching more days
 * when the requested one is missing. Each appearance reads the city from cached user preferences,
 * reloads the list from the cache key CalendarData, then selects today. The command selects any
 * other date. GetAllData must run before GetRequestedData, which searches AllData.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Calendar.IServices;
using Calendar.Models;
using Xamarin.Forms;
using Calendar.Helpers;
using System.Collections.ObjectModel;
using Calendar.Extensions;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;


namespace Calendar.ViewModels
{
    /// <summary>
    /// Prayer times for one day. AllData holds the cached days, and lookups match the whole date.
    /// </summary>
    public class NamazViewModel : BasePageModel
    {
        CalendarModel _currentData;

        public CalendarModel CurrentData
        {
            get { return _currentData; }
            set
            {
                _currentData = value;
                RaisePropertyChanged(nameof(CurrentData));
            }
        }

        string _Place;
        public string Place
        {
            get { return _Place; }
            set
            {
                _Place = value;
                RaisePropertyChanged(nameof(Place));
            }
        }

        string _Date;
        public string Date
        {
            get { return _Date; }
            set
            {
                _Date = value;
                RaisePropertyChanged(nameof(Date));
            }
        }

        ObservableCollection<CalendarModel> _allData;

        public ObservableCollection<CalendarModel> AllData
        {
            get { return _allData; }
            set
            {
                _allData = value;
                RaisePropertyChanged(nameof(AllData));
            }
        }

        /// <summary>
        /// Each read builds a new command. Running it follows the same lookup-then-fetch path as an
        /// appearance, for the given date.
        /// </summary>
        public ICommand GetRequestedDateCommand
        {
            get
            {
                return new Command<DateTime>(
                    async (date) => { await GetRequestedData(date); }
                );
            }
        }

        public NamazViewModel(ICacheService cacheService, IRequestService requestService, IDataService dataService) : base(cacheService, requestService, null,dataService)
        {
            _cacheService = cacheService;
            _requestService = requestService;
            _dataService = dataService;
        }

        /// <summary>
        /// Starts with an empty model so bindings have an object before the first lookup.
        /// </summary>
        public override void Init(object initData)
        {
            CurrentData = new CalendarModel();
        }

        protected async override void ViewIsAppearing(object sender, EventArgs e)
        {
            // The cached preferences are used without a null check, so they must exist before this
            // page appears.
            var userPrefs = await _cacheService.GetFromCache<UserPreferences>("userPreferences");

            Place = userPrefs.CityName;

            await GetAllData();

            await GetRequestedData(DateTime.Now);

            base.ViewIsAppearing(sender, e);
        }

        async Task GetAllData()
        {
            // AllData is reset first, so a missing or empty cache leaves an empty list instead of
            // the previous one.
            AllData = new ObservableCollection<CalendarModel>();

            var cacheData = await _cacheService.GetFromCache<List<CalendarModel>>("CalendarData");

            // Otherwise MonthNum and DateNumber are converted with Convert.ToInt32 for sorting:
            // months run from highest to lowest, and days ascend within each month. Entries (month
            // 3, day 2), (month 4, day 1) and (month 3, day 1) come out as 4/1, 3/1, 3/2.
            if (cacheData == null || cacheData.Count() == 0)
            {
                return;
            }

            // One entry is kept per date.
            AllData = new ObservableCollection<CalendarModel>(cacheData.OrderByDescending(s => Convert.ToInt32(s.MonthNum))
                                                                       .ThenBy(s => Convert.ToInt32(s.DateNumber))
                                                                       .DistinctBy(s=>s.FullDate.Date));
        }

        async Task GetRequestedData(DateTime date)
        {
            // Only the date parts are compared, so the time of day in DateTime.Now does not
            // matter. A hit sets Date to the day number, a space and the month, with no service
            // call.
            var requestedData = AllData.FirstOrDefault(s => s.FullDate.Date == date.Date);

            if (requestedData != null)
            {
                CurrentData = requestedData;

                Date = CurrentData.DateNumber + " " + CurrentData.Month;
                return;
            }


            // The cancel action does nothing, and its text is only the ❌ mark, with a leading
            // newline on platforms other than iOS. Disposal at the end of the using closes the
            // dialog on every exit, including the early return and a caught exception.
            using (UserDialogs.Instance.Loading("Orët e namazit po ngarkohen ...", () => { }, Device.RuntimePlatform == Device.iOS ? "❌" : "\n❌", true, MaskType.None))
            {
                try
                {
                    // The invariant culture keeps "/" as the date separator. The second argument is
                    // true for today or a later date.
                    var addMoreCalendarData = await _dataService.AddMoreCalendarData(date.Date.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture), !(date.Date < DateTime.Now.Date));

                    // A null or empty result ends the lookup with CurrentData unchanged.
                    if (addMoreCalendarData == null || addMoreCalendarData.Count() == 0)
                    {
                        return;
                    }

                    // New days are appended after the sorted ones and are not re-sorted.
                    AllData.AddRange(addMoreCalendarData);

                    // The merged list is deduplicated by date and written back to
                    // "CalendarData", so the next appearance reads the added days.
                    AllData = AllData.DistinctBy(s=>s.FullDate.Date).ToObservableCollection();

                    await _cacheService.SetIntoCache("CalendarData", AllData);

                    // If the service did not return the requested date, CurrentData and Date keep
                    // their previous values.
                    requestedData = AllData.FirstOrDefault(s => s.FullDate.Date == date.Date);

                    if (requestedData != null)
                    {
                        CurrentData = requestedData;

                        Date = CurrentData.DateNumber + " " + CurrentData.Month;
                    }
                }
                catch (Exception ex)
                {
                    // Service and cache failures are reported to App Center and swallowed, and the
                    // displayed day stays as it was.
                    Crashes.TrackError(ex);
                }

            }
        }
    }
}
