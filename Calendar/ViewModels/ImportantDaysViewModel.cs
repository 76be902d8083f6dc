/*
 * Loads the cached list of important Islamic days, fetching it through the data service when the
 * cache has none. It groups the entries by the Albanian name of their month and spreads the first
 * seven groups over seven numbered collection-and-key pairs for the view to bind to. Each time the
 * view appears, GetDates is posted to the main thread and rebuilds all seven collections from
 * scratch. If the list cannot be loaded, the user sees an alert. Any other exception is reported
 * to App Center and swallowed, which can leave some collections only partly filled.
 */
using Acr.UserDialogs;
using Calendar.IServices;
using Calendar.Models;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Calendar.ViewModels
{
           public class ImportantDaysViewModel : BasePageModel
    {
        /// <summary>
        /// Slot fields, one per group position: ...00 holds group 0, ...01 group 1, ...10 group 2,
        /// ...11 group 3, ...20 group 4, ...21 group 5 and ...30 group 6, matching the switch in
        /// GetDates.
        /// </summary>
        ObservableCollection<ImportantDaysDTO> importantDays00;
        ObservableCollection<ImportantDaysDTO> importantDays01;
        ObservableCollection<ImportantDaysDTO> importantDays10;
        ObservableCollection<ImportantDaysDTO> importantDays11;
        ObservableCollection<ImportantDaysDTO> importantDays20;
        ObservableCollection<ImportantDaysDTO> importantDays21;
        ObservableCollection<ImportantDaysDTO> importantDays30;

        public ObservableCollection<ImportantDaysDTO> ImportantDays00
        {
            get { return importantDays00; }
            // The reference check means only replacing the collection raises PropertyChanged here;
            // adding to the same collection is reported by the collection itself. GetDates always
            // assigns new instances, so every reload notifies the view.
            set
            {
                if (importantDays00 != value)
                {
                    importantDays00 = value;
                    RaisePropertyChanged(nameof(ImportantDays00));
                }
            }
        }
        public ObservableCollection<ImportantDaysDTO> ImportantDays01
        {
            get { return importantDays01; }
            set
            {
                if (importantDays01 != value)
                {
                    importantDays01 = value;
                    RaisePropertyChanged(nameof(ImportantDays01));
                }
            }
        }
        public ObservableCollection<ImportantDaysDTO> ImportantDays10
        {
            get { return importantDays10; }
            set
            {
                if (importantDays10 != value)
                {
                    importantDays10 = value;
                    RaisePropertyChanged(nameof(ImportantDays10));
                }
            }
        }
        public ObservableCollection<ImportantDaysDTO> ImportantDays11
        {
            get { return importantDays11; }
            set
            {
                if (importantDays11 != value)
                {
                    importantDays11 = value;
                    RaisePropertyChanged(nameof(ImportantDays11));
                }
            }
        }
        public ObservableCollection<ImportantDaysDTO> ImportantDays20
        {
            get { return importantDays20; }
            set
            {
                if (importantDays20 != value)
                {
                    importantDays20 = value;
                    RaisePropertyChanged(nameof(ImportantDays20));
                }
            }
        }
        public ObservableCollection<ImportantDaysDTO> ImportantDays21
        {
            get { return importantDays21; }
            set
            {
                if (importantDays21 != value)
                {
                    importantDays21 = value;
                    RaisePropertyChanged(nameof(ImportantDays21));
                }
            }
        }
        public ObservableCollection<ImportantDaysDTO> ImportantDays30
        {
            get { return importantDays30; }
            set
            {
                if (importantDays30 != value)
                {
                    importantDays30 = value;
                    RaisePropertyChanged(nameof(ImportantDays30));
                }
            }
        }

        /// <summary>
        /// Heading for each slot, taken from the key of the group placed in it. Unlike the
        /// collection setters, these raise PropertyChanged on every assignment even when the value
        /// is unchanged, and GetDates assigns the same key once per day in the group.
        /// </summary>
        string key00, key01, key10, key11, key20, key21, key30;
        public string Key00
        {
            get { return key00; }
            set
            {
                key00 = value;
                RaisePropertyChanged(nameof(Key00));
            }
        }
        public string Key01
        {
            get { return key01; }
            set
            {
                key01 = value;
                RaisePropertyChanged(nameof(Key01));
            }
        }
        public string Key10
        {
            get { return key10; }
            set
            {
                key10 = value;
                RaisePropertyChanged(nameof(Key10));
            }
        }
        public string Key11
        {
            get { return key11; }
            set
            {
                key11 = value;
                RaisePropertyChanged(nameof(Key11));
            }
        }
        public string Key20
        {
            get { return key20; }
            set
            {
                key20 = value;
                RaisePropertyChanged(nameof(Key20));
            }
        }
        public string Key21
        {
            get { return key21; }
            set
            {
                key21 = value;
                RaisePropertyChanged(nameof(Key21));
            }
        }
        public string Key30
        {
            get { return key30; }
            set
            {
                key30 = value;
                RaisePropertyChanged(nameof(Key30));
            }
        }

        /// <summary>
        /// The services go to the base constructor, with null for the two middle dependencies, and
        /// are also stored in the fields that GetDates reads.
        /// </summary>
        public ImportantDaysViewModel(IDataService dataService, ICacheService cacheService) : base(cacheService, null, null, dataService)
        {
            _dataService = dataService;
            _cacheService = cacheService;
        }

        string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // GetDates is posted to the main thread and not awaited, so the base handler can run
            // before the data has loaded. The setters and dialogs it touches then run on the UI
            // thread.
            Device.BeginInvokeOnMainThread(async () => await GetDates());

            base.ViewIsAppearing(sender, e);
        }

        async Task GetDates()
        {
            try
            {
                Title = "DITËT DHE NETËT E SHËNUARA ISLAME";

                // A non-null list from the cache skips the fetch entirely, even when it is empty;
                // an empty list produces no groups and seven empty collections.
                var holidays = await _cacheService.GetFromCache<List<ImportantDays>>("ImportantDays");

                if (holidays == null)
                {
                    // Disposing the loading dialog at the end of the block closes it whether
                    // GetOtherData succeeds or throws. Nothing is taken from GetOtherData's
                    // result; the list is read from the cache again afterwards.
                    using (UserDialogs.Instance.Loading("Të dhënat po ngarkohen ...", null, null, true, null))
                    {
                        await _dataService.GetOtherData();
                        holidays = await _cacheService.GetFromCache<List<ImportantDays>>("ImportantDays");
                    }
                }
                 

                // A null list here means the fetch did not fill the cache. The user is told to
                // check the connection, and the collections from any earlier load stay as they
                // were.
                if (holidays == null)
                {
                    await UserDialogs.Instance.AlertAsync("Nje gabim ndodhi gjate ngarkimit të ditëve të shënuara Islame. Ju lutem sigurohuni që keni lidhje të qëndrueshme me internetin dhe provoni përsëri!", "", "Ok");
                    return;
                }

                // Each entry is copied into a new ImportantDays carrying only Date and
                // Description, then grouped by month. A string matching exactly dd.MM.yyyy with
                // month part 03 is keyed by the sq-AL name of March, so the same month in
                // different years shares one group. Strings that do not match fall into one group
                // with an empty key. GroupBy keeps groups in the order their first entry appears,
                // so slot order follows the source list, not the calendar. Keys are upper-cased
                // with the current culture.
                var months = holidays.Select(day => new ImportantDays { Date = day.Date, Description = day.Description })
                        .GroupBy(day =>
                        {
                            return
                            DateTime.TryParseExact(day.Date, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d.ToString("MMMM", new CultureInfo("sq-AL")) :
                            string.Empty;
                        })
                        .Select(group => new Grouping<string, ImportantDays>(group.Key.ToUpper(), group));


                // Fresh collections drop entries from a previous load, and each setter notifies
                // the view.
                ImportantDays00 = new ObservableCollection<ImportantDaysDTO>();
                ImportantDays01 = new ObservableCollection<ImportantDaysDTO>();
                ImportantDays10 = new ObservableCollection<ImportantDaysDTO>();
                ImportantDays11 = new ObservableCollection<ImportantDaysDTO>();
                ImportantDays20 = new ObservableCollection<ImportantDaysDTO>();
                ImportantDays21 = new ObservableCollection<ImportantDaysDTO>();
                ImportantDays30 = new ObservableCollection<ImportantDaysDTO>();

                // months is a deferred query. Count() and each Skip(j) below re-run the projection
                // and grouping over holidays.
                var count = months.Count();

                // Position j picks the slot: 0 to 6 map to ...00 through ...30. Groups from
                // position 7 on are enumerated but match no case, so they are not shown. With
                // fewer than seven groups, the remaining collections stay empty.
                for (var j = 0; j < count; j++)
                {
                    foreach (var day in months.Skip(j).Take(1).FirstOrDefault())
                    {
                        // The key is the same for every day of group j.
                        var key = months.Skip(j).Take(1).FirstOrDefault().Key;
                        // Each day becomes a DTO holding its raw date string and description.
                        var holiday = new ImportantDaysDTO
                        {
                            Date = day.Date,
                            Description = day.Description
                        };

                        switch (j)
                        {
                            case 0:
                                ImportantDays00.Add(holiday);
                                Key00 = key;
                                break;
                            case 1:
                                ImportantDays01.Add(holiday);
                                Key01 = key;
                                break;
                            case 2:
                                ImportantDays10.Add(holiday);
                                Key10 = key;
                                break;
                            case 3:
                                ImportantDays11.Add(holiday);
                                Key11 = key;
                                break;
                            case 4:
                                ImportantDays20.Add(holiday);
                                Key20 = key;
                                break;
                            case 5:
                                ImportantDays21.Add(holiday);
                                Key21 = key;
                                break;
                            case 6:
                                ImportantDays30.Add(holiday);
                                Key30 = key;
                                break;
                        }

                    }
                }


            }
            catch (Exception ex)
            {
                // The exception is reported and not rethrown, so the page keeps whatever was
                // assigned before the failure.
                Crashes.TrackError(ex);
            }
                

        }
    }
}
