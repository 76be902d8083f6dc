/*
 * Backs a settings popup for notification preferences and the chosen country and city. When the
 * view appears, it reads the saved user preferences and the country/city list from the cache
 * service and copies them into bindable properties. When the view disappears, it compares those
 * properties with the loaded preferences. If anything differs and the app is connected, it saves a
 * new preferences object through the data service and broadcasts "ChangedSettings". The comparison
 * depends on the snapshot that ViewIsAppearing loaded, and the singleton TempCacheClass supplies
 * the push token, connection state and a busy flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Calendar.Extensions;
using Calendar.Helpers;
using Calendar.IServices;
using Calendar.Models;
using FreshMvvm;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace Calendar.ViewModels
{
    public class SettingsViewModel : BasePageModel
    {
        /// <summary>
        /// Snapshot loaded from the cache on appearing; it stays null if nothing is cached. On
        /// disappearing it is the baseline for change detection and the fallback for country, city
        /// and their names when nothing is selected.
        /// </summary>
        public UserPreferences userPreferences;
        /// <summary>
        /// Keeps ViewIsAppearing, an async void handler, from starting a second load while one is
        /// running. It raises no change notification.
        /// </summary>
        public bool IsBusy;

        bool _isNotRegistered;

        /// <summary>
        /// Set only on iOS, where it is true when the device is not registered for remote
        /// notifications or notifications are turned off; on other platforms it stays false.
        /// </summary>
        public bool IsNotRegistered
        {
            get { return _isNotRegistered; }
            set
            {
                _isNotRegistered = value;
                RaisePropertyChanged(nameof(IsNotRegistered));
            }

        }

        private bool _IsAkshamiEnabled;

        public bool IsAkshamiEnabled
        {
            get { return _IsAkshamiEnabled; }
            set
            {
                _IsAkshamiEnabled = value;
                RaisePropertyChanged(nameof(IsAkshamiEnabled));
            }
        }

        private bool _IsDrekaEnabled;

        public bool IsDrekaEnabled
        {
            get { return _IsDrekaEnabled; }
            set
            {
                _IsDrekaEnabled = value;
                RaisePropertyChanged(nameof(IsDrekaEnabled));
            }
        }

        /// <summary>
        /// Each of these toggles, like the two above, maps one-to-one to the UserPreferences flag
        /// of the same name on load and on save.
        /// </summary>
        private bool _IsLDiellitEnabled;
        private bool _IsImsakuEnabled;
        private bool _IsIkindiaEnabled;
        private bool _IsJaciaEnabled;

        public bool IsLDiellitEnabled
        {
            get { return _IsLDiellitEnabled; }
            set
            {
                _IsLDiellitEnabled = value;
                RaisePropertyChanged(nameof(IsLDiellitEnabled));
            }
        }

        public bool IsImsakuEnabled
        {
            get { return _IsImsakuEnabled; }
            set
            {
                _IsImsakuEnabled = value;
                RaisePropertyChanged(nameof(IsImsakuEnabled));
            }
        }

        public bool IsIkindiaEnabled
        {
            get { return _IsIkindiaEnabled; }
            set
            {
                _IsIkindiaEnabled = value;
                RaisePropertyChanged(nameof(IsIkindiaEnabled));
            }
        }

        public bool IsJaciaEnabled
        {
            get { return _IsJaciaEnabled; }
            set
            {
                _IsJaciaEnabled = value;
                RaisePropertyChanged(nameof(IsJaciaEnabled));
            }
        }

        Country _SelectedCountry;

        /// <summary>
        /// Set on load by matching the saved CountryId; with no match it becomes null, and then
        /// Cities and SelectedCity become null too.
        /// </summary>
        public Country SelectedCountry
        {
            get { return _SelectedCountry; }
            set
            {
                _SelectedCountry = value;
                RaisePropertyChanged(nameof(SelectedCountry));
            }
        }

        City _SelectedCity;

        public City SelectedCity
        {
            get { return _SelectedCity; }
            set
            {
                _SelectedCity = value;
                RaisePropertyChanged(nameof(SelectedCity));
            }
        }

        /// <summary>
        /// The city list is replaced as a whole on load or on a country change rather than edited
        /// in place.
        /// </summary>
        ObservableCollection<City> _Cities;

        public ObservableCollection<City> Cities
        {
            get { return _Cities; }
            set
            {
                _Cities = value;
                RaisePropertyChanged(nameof(Cities));
            }
        }

        ObservableCollection<Country> _countries;

        public ObservableCollection<Country> Countries
        {
            get { return _countries; }
            set
            {
                _countries = value;
                RaisePropertyChanged(nameof(Countries));
            }
        }

        #region Propreties

        /// <summary>
        /// Maps to NotifyMe and starts true until preferences are loaded.
        /// </summary>
        private bool _isActive = true;

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                RaisePropertyChanged(nameof(IsActive));
            }
        }

        /// <summary>
        /// Starts at 09:00, which is also the fallback when the saved time fails to parse.
        /// </summary>
        private TimeSpan _timePickerTime = new TimeSpan(9, 0, 0);

        public TimeSpan TimePickerTime
        {
            get { return _timePickerTime; }
            set
            {
                _timePickerTime = value;
                RaisePropertyChanged(nameof(TimePickerTime));
            }
        }

        /// <summary>
        /// The base model gets null for its second and third dependencies; only the cache and data
        /// services are kept.
        /// </summary>
        public SettingsViewModel(ICacheService cacheService, IDataService dataService) : base(cacheService, null, null, dataService)
        {
            _cacheService = cacheService;
            _dataService = dataService;
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            // Drops an appearing event that arrives while an earlier load is still awaiting the
            // cache.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var pushNotifications = DependencyService.Resolve<IPushNotifications>(); // iOS
                    IsNotRegistered = !pushNotifications.IsRegisteredForRemote || !pushNotifications.HasNotificationEnabled;
                }

                // If the cached country list is null, the ObservableCollection constructor throws
                // ArgumentNullException. The catch below logs it, and the properties keep their
                // previous values.
                userPreferences = await _cacheService.GetFromCache<UserPreferences>("userPreferences");
                List<Country> countriesAndCities = await _cacheService.GetFromCache<List<Country>>("countriesAndCities");
                Countries = new ObservableCollection<Country>(countriesAndCities);

                if (userPreferences != null)
                {
                    // With the invariant culture, "07:30" parses to 7h30m and "09:00:00" to 9h. An
                    // empty, null or malformed string falls back to 09:00.
                    if (TimeSpan.TryParse(userPreferences.TimeToBeNotified, CultureInfo.InvariantCulture, out var validTime) == false)
                    {
                        validTime = new TimeSpan(9, 0, 0);
                    }
                    IsActive = userPreferences.NotifyMe;
                    TimePickerTime = validTime;
                    IsAkshamiEnabled = userPreferences.Akshami;
                    IsDrekaEnabled = userPreferences.Dreka;
                    IsLDiellitEnabled = userPreferences.LDiellit;
                    IsImsakuEnabled = userPreferences.Imsaku;
                    IsIkindiaEnabled = userPreferences.Ikindia;
                    IsJaciaEnabled = userPreferences.Jacia;
                    SelectedCountry = Countries.FirstOrDefault(s => s.CountryId == userPreferences.CountryId);
                    Cities = SelectedCountry?.Cities.ToObservableCollection();
                    // The city is looked up only within the selected country, so a saved CityId
                    // from another country leaves SelectedCity null.
                    SelectedCity = SelectedCountry?.Cities.FirstOrDefault(s => s.Id == userPreferences.CityId);
                }

                IsBusy = false;
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
                // The busy flag is cleared on both paths so that a later appearance can reload.
                IsBusy = false;
            }

            base.ViewIsAppearing(sender, e);
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Uses the shared TempCacheClass flag rather than the instance IsBusy, so a
            // disappearing event that comes while a save is running is skipped.
            if (TempCacheClass.Instance.IsBusy)
            {
                return;
            }

            TempCacheClass.Instance.IsBusy = true;
            // The body runs later on the main thread, where the loading dialog is shown; this
            // method returns before the save finishes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // The "c" format writes 9 hours as "09:00:00", which TimeSpan.TryParse in
                    // ViewIsAppearing reads back to the same value.
                    string timeToBeNotified = TimePickerTime.ToString("c");

                    // A save happens only when some field differs. The push token is included, so
                    // a refreshed token is sent even if the user changed nothing. With no saved
                    // preferences everything counts as changed; with no country or city picked,
                    // the saved ones are kept.
                    if (userPreferences?.TimeToBeNotified != timeToBeNotified ||
                        userPreferences.NotifyMe != IsActive ||
                        userPreferences.Token != TempCacheClass.Instance.Token ||
                        userPreferences.Ikindia != IsIkindiaEnabled ||
                        userPreferences.Dreka != IsDrekaEnabled ||
                        userPreferences.Imsaku != IsImsakuEnabled ||
                        userPreferences.LDiellit != IsLDiellitEnabled ||
                        userPreferences.Jacia != IsJaciaEnabled ||
                        userPreferences.Akshami != IsAkshamiEnabled ||
                        userPreferences.CountryId != (SelectedCountry?.CountryId ?? userPreferences.CountryId) ||
                        userPreferences.CityId != (SelectedCity?.Id ?? userPreferences.CityId))
                    {

                        // The loading dialog stays up for the whole using block and is dismissed
                        // when it ends. Its cancel action does nothing, and off iOS the cancel
                        // text is pushed to a new line.
                        using (UserDialogs.Instance.Loading("Duke ruajtur ...", () => { }, Device.RuntimePlatform == Device.iOS ? "❌" : "\n❌", true, MaskType.None))
                        {
                            // A fresh object is built instead of editing userPreferences, so the
                            // cached snapshot stays as it was loaded.
                            var userPref = new UserPreferences
                            {
                                NotifyMe = IsActive,
                                TimeToBeNotified = timeToBeNotified,
                                Token = TempCacheClass.Instance.Token,
                                Ikindia = IsIkindiaEnabled,
                                Dreka = IsDrekaEnabled,
                                Imsaku = IsImsakuEnabled,
                                LDiellit = IsLDiellitEnabled,
                                Jacia = IsJaciaEnabled,
                                Akshami = IsAkshamiEnabled,
                                CountryId = SelectedCountry?.CountryId ?? userPreferences.CountryId,
                                CityId = SelectedCity?.Id ?? userPreferences.CityId,
                                CityName = SelectedCity?.Name ?? userPreferences.CityName,
                                CountryName = SelectedCountry?.CountryName ?? userPreferences.CountryName
                            };
                            // The chosen city is stored in the shared cache even when offline,
                            // although the save below is skipped.
                            TempCacheClass.Instance.City = SelectedCity?.Id ?? userPreferences.CityId;
                            // When offline, nothing is sent and no message goes out; the next
                            // comparison is still against the snapshot from appearing.
                            if (TempCacheClass.Instance.Connected)
                            {
                                await _dataService.SaveUserPreference(userPref);
                                // The message is sent only after SaveUserPreference completes
                                // without throwing.
                                MessagingCenter.Send(this, "ChangedSettings");
                            }

                            TempCacheClass.Instance.IsBusy = false;
                        }
                    }
                    // Also clears the flag on the path where nothing changed.
                    TempCacheClass.Instance.IsBusy = false;
                }
                catch (Exception exp)
                {
                    // Errors are reported to App Center, and the flag is cleared so that a later
                    // disappearing event can still save.
                    Crashes.TrackError(exp);
                    TempCacheClass.Instance.IsBusy = false;
                }

            });
        }

        #endregion


        #region
        /// <summary>
        /// A new Command is created on each read; it closes the popup by calling PopPopupPageModel
        /// with true.
        /// </summary>
        public ICommand OnCloseButtonTapped => new Command(() =>
        {
            CoreMethods.PopPopupPageModel(true);
        });
        #endregion

        #region
        public ICommand CountryChangedCommand => new Command<Country>((country) =>
        {
            // If the country is null, the current city list is copied and kept. Otherwise,
            // choosing a country with cities [A, B] makes Cities [A, B].
            Cities = new ObservableCollection<City>(country?.Cities ?? Cities.ToList());
            // Resets the selection to the first city, or to null when the list is empty.
            SelectedCity = Cities.FirstOrDefault();
        });
        #endregion
    }
}
