/*
 * Loads the data the app needs each time the page appears, under a loading dialog, and then calls
 * MainViewModel.Instance.Init. Calendar data is fetched first. Only after it succeeds are user
 * data and other data started in parallel while countries and cities are awaited. Any false result
 * ends the dialog, alerts the user and shows the retry button, whose command reruns the same load.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Calendar.Helpers;
using Calendar.IServices;
using FreshMvvm;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace Calendar.ViewModels
{
    public class BlankViewModel : BasePageModel
    {
        private bool _retry;
        public bool RetryIsVisible
        {
            get => _retry;
            set
            {
                _retry = value;
                RaisePropertyChanged(nameof(RetryIsVisible));
            }
        }

        /// <summary>
        /// A new Command is built on each read of the property, and it simply reruns LoadData.
        /// </summary>
        public ICommand RetryCommand => new Command(async () =>
        {
            await LoadData();
        });

        /// <summary>
        /// Passes null as the third base argument and stores the services in fields inherited from
        /// BasePageModel.
        /// </summary>
        public BlankViewModel(ICacheService cacheService, IRequestService requestService, IDataService dataService) : base(cacheService, requestService, null, dataService)
        {
            _cacheService = cacheService;
            _requestService = requestService;
            _dataService = dataService;
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            await LoadData();
            base.ViewIsAppearing(sender, e);
        }

        private async Task LoadData()
        {
            using (UserDialogs.Instance.Loading("Të dhënat e kalendarit po ngarkohen ..."))
                {
                    RetryIsVisible = false;
                    var model = await _cacheService.GetFromCache<Models.UserPreferences>("userPreferences");
                    // Falls back to city 1 when no preferences are cached or CityId is 0.
                    TempCacheClass.Instance.City = (model == null || model.CityId == 0) ? 1 : model.CityId;

                    if (await _dataService.GetCalendarData())
                    {
                        Task t_user = _dataService.GetUserData();
                        Task t_other = _dataService.GetOtherData();
                        if (await _dataService.GetCountriesAndCities())
                        {
                            await Task.WhenAll(t_user, t_other);
                            MainViewModel.Instance.Init();
                            // Returning inside the using disposes the loading dialog and skips the
                            // alert and retry button below.
                            return;
                        }
                    }
                }

                await UserDialogs.Instance.AlertAsync("Lidhja me internetin u shkëput. Ju lutem provoni përsëri!");
                RetryIsVisible = true;
        }
    }
}
