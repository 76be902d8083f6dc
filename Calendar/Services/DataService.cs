/*
 * Loads calendar days, important days, user preferences and country and city lists from the remote
 * API through the request service, and keeps them in the cache service so screens can use cached
 * data when offline. Connectivity, the selected city and the device token are read from the shared
 * TempCacheClass.Instance. Every fetched day list passes through ProcessCalendar, which rebuilds
 * each entry's display strings. Errors never propagate: each method reports to Crashes.TrackError
 * and returns null, false or nothing.
 */
using Akavache;
using Calendar.Extensions;
using Calendar.Helpers;
using Calendar.IServices;
using Calendar.Models;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Calendar.Services
{
    public class DataService : IDataService
    {
        /// <summary>
        /// Set only by GetCalendarData, to the cached list or to freshly processed days, so it
        /// stays null until that method has run.
        /// </summary>
        public List<CalendarModel> AllData { get; set; }
        public List<ImportantDays> ImportantDays { get; set; }
        public List<AlbanianCitiesData> AlbanianCitiesData { get; set; }
        public List<OtherCitiesData> OtherCitiesData { get; set; }
        protected ICacheService _cacheService;
        protected IRequestService _requestService;
        protected ILocationService _locationService;
        protected IDataService _dataService;

        public DataService(ICacheService cacheService, IRequestService requestService)
        {
            _cacheService = cacheService;
            _requestService = requestService;
        }


        public async Task GetOtherData()
        {
            try
            {
                // Offline, ImportantDays keeps whatever an earlier call left, and that list is
                // written to the cache again.
                if (TempCacheClass.Instance.Connected)
                {
                    ImportantDays = await _requestService.GetRequest<List<ImportantDays>>("http://calendar-api.example/api/days/GetImportantDays?pas=YOUR_API_PASSWORD");
                }

                // A null or empty result is not cached, so a failed fetch does not overwrite an
                // earlier cached list.
                if (ImportantDays != null && ImportantDays.Count() != 0)
                {
                    await _cacheService.SetIntoCache("ImportantDays", ImportantDays);
                }

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        public async Task<bool> GetCalendarData()
        {
            try
            {
                var data = await _cacheService.GetFromCache<List<CalendarModel>>("CalendarData");
                // Sorts newest first by parsing Year, MonthNum and DateNumber as integers, since
                // string order would put day "9" after "10". A non-numeric value makes
                // Convert.ToInt32 throw, which lands in the catch and returns false.
                var newestFirst = data != null ? data.OrderByDescending(s => Convert.ToInt32(s.Year)).ThenByDescending(s => Convert.ToInt32(s.MonthNum)).ThenByDescending(s => Convert.ToInt32(s.DateNumber)).AsEnumerable() : null;
                // With nothing cached, the data can only come from the network, so offline the
                // method returns false.
                if (newestFirst == null || newestFirst.Count() == 0)
                {
                    if (TempCacheClass.Instance.Connected)
                    {
                        var days = await _requestService.GetRequest<List<CalendarModel>>("http://calendar-api.example/api/days/GetDaysForCity?pas=YOUR_API_PASSWORD&cityID=" + TempCacheClass.Instance.City.ToString());
                        AllData = ProcessCalendar(days);
                        if (AllData != null && AllData.Count != 0)
                        {
                            await _cacheService.SetIntoCache("CalendarData", AllData);
                            return true;
                        }
                    }

                    return false;
                }
                else
                {
                    AllData = data;
                    var dateTime = DateTime.Now;
                    var newestDay = newestFirst.FirstOrDefault();
                    // A refresh runs only when the newest cached day is today or already past,
                    // meaning the cache holds no future days. For example, if the newest day is
                    // yesterday and the device is online, the list is refetched; if it is
                    // tomorrow, the cache is kept.
                    if (TempCacheClass.Instance.Connected && newestDay.FullDate.Date <= dateTime.Date)
                    {
                        var days = await _requestService.GetRequest<List<CalendarModel>>("http://calendar-api.example/api/days/GetDaysForCity?pas=YOUR_API_PASSWORD&cityID=" + TempCacheClass.Instance.City.ToString());
                        AllData = ProcessCalendar(days);
                        if (AllData != null && AllData.Count != 0)
                        {
                            // Keeps only days strictly between 30 days before and 30 days after
                            // now, deduplicated by DayOfYear, before caching.
                            AllData = AllData.Where(s => s.FullDate > DateTime.Now.AddDays(-30) && s.FullDate < DateTime.Now.AddDays(30)).DistinctBy(s => s.FullDate.DayOfYear).ToList();
                            await _cacheService.SetIntoCache("CalendarData", AllData);
                        }
                    }
                    // True whenever cached data existed, even if offline or the refresh was
                    // skipped.
                    return true;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }
        }

        public async Task GetUserData()
        {
            try
            {
                var userData = await _cacheService.GetFromCache<UserPreferences>("userPreferences");
                // No cached preferences means defaults are built (notifications on at 09:00:00,
                // city and country id 1) and passed to SaveUserPreference rather than returned.
                if (userData == null)
                {
                    userData = new UserPreferences
                    {
                        NotifyMe = true,
                        TimeToBeNotified = "09:00:00",
                        Token = TempCacheClass.Instance.Token,
                        CityId = 1,
                        CountryId = 1,
						CountryName = "Shqipëri",
						CityName = "Tiranë"
					};

                    await SaveUserPreference(userData);
                    return;
                }

                if (userData != null)
                {
                    // A changed device token or a CityId of 0 triggers a rebuild that copies every
                    // stored setting, takes the current token and maps id 0 to 1. For example,
                    // CityId 0 with CountryId 3 becomes CityId 1 and CountryId 3. Otherwise
                    // nothing is saved.
                    if (TempCacheClass.Instance.Token != userData.Token || userData.CityId == 0)
                    {
                        userData = new UserPreferences
                        {
                            NotifyMe = userData.NotifyMe,
                            TimeToBeNotified = userData.TimeToBeNotified,
                            Token = TempCacheClass.Instance.Token,
                            CityId = userData.CityId == 0 ? 1 : userData.CityId,
                            CountryId = userData.CountryId == 0 ? 1 : userData.CountryId,
                            Akshami = userData.Akshami,
                            Dreka = userData.Dreka,
                            Ikindia = userData.Ikindia,
                            Imsaku = userData.Imsaku,
                            LDiellit = userData.LDiellit,
                            Jacia = userData.Jacia,
							CityName = userData.CityName,
							CountryName = userData.CountryName
						};
                        await SaveUserPreference(userData);
                    }
                }
            }
            catch (Exception exec)
            {
                Crashes.TrackError(exec);
            }
        }

        public async Task SaveUserPreference(UserPreferences userPreferences)
        {
            try
            {
                // Offline, nothing is posted or cached.
                if (TempCacheClass.Instance.Connected)
                {
                    // Only preferences with a token are posted to the server; an empty token means
                    // they are cached locally as they are.
                    if (userPreferences.Token != "")
                    {
                        var result = await _requestService.PostAsync<UserPreferences, UserPreferences>("http://calendar-api.example/api/days/AddOrUpdateUserPreference?pas=YOUR_API_PASSWORD", userPreferences);
                        // A failed request gives null: the preferences are kept with no token, so
                        // GetUserData sends them again once a token differs from it.
                        if (result == null)
                        {
                            // result is the same object as the argument, so clearing the token
                            // here also clears it on the caller's instance.
                            result = userPreferences;
                            result.Token = "";
                        }
                        // City and country names always come from the argument, overriding
                        // whatever the server reply carried.
                        result.CityName = userPreferences.CityName;
                        result.CountryName = userPreferences.CountryName;

						await _cacheService.SetIntoCache("userPreferences", result);
					}
                    else
                    {
                        await _cacheService.SetIntoCache("userPreferences", userPreferences);

                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Asks for days around dateTime, passed unchanged as datestr, with add sent as "True" or
        /// "False". Returns the processed list, or null when offline or when the request failed.
        /// Nothing is cached or stored in AllData.
        /// </summary>
        public async Task<List<CalendarModel>> AddMoreCalendarData(string dateTime, bool add)
        {
            try
            {
                if (TempCacheClass.Instance.Connected)
                {
                    var data = await _requestService.GetRequest<List<CalendarModel>>("http://calendar-api.example/api/days/GetPrayingTimesForCity?pas=YOUR_API_PASSWORD&datestr=" + dateTime + "&inAdvance=" + add.ToString() + "&cityID=" + TempCacheClass.Instance.City.ToString());

                    if (data != null)
                    {
                        return ProcessCalendar(data);

                    }
                }
                return null;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }
        }

        /// <summary>
        /// Builds new CalendarModel copies, and a null input gives an empty list. Weekday names are
        /// indexed by DayOfWeek (Sunday = 0) and month names by Month - 1. All date strings come
        /// from FullDate as received, while the stored FullDate is converted with ToLocalTime. For
        /// example, the 5th of the third month gives DateNumber "5", MonthNum "3" and Month set to
        /// the third name.
        /// </summary>
        private List<CalendarModel> ProcessCalendar(List<CalendarModel> calendars)
        {
            string[] dayToStringArray = new string[] { "E DIEL", "E HËNË", "E MARTË", "E MËRKURË", "E ENJTE", "E PREMTE", "E SHTUNË" };
            string[] monthToStringArray = new string[] { "Janar", "Shkurt", "Mars", "Prill", "Maj", "Qershor", "Korrik", "Gusht", "Shtator", "Tetor", "Nëntor", "Dhjetor" };
            List<CalendarModel> calendarModel = new List<CalendarModel>();
            try
            {
                calendars?.ForEach(s =>
               {
                   calendarModel.Add(new CalendarModel
                   {
                       DateNumber = s.FullDate.Day.ToString(),
                       DateString = dayToStringArray[(int)s.FullDate.DayOfWeek],
                       Falje = s.Falje,
                       FullDate = s.FullDate.ToLocalTime(),
                       LongDescr = s.LongDescr,
                       Month = monthToStringArray[s.FullDate.Month - 1],
                       MonthNum = s.FullDate.Month.ToString(),
                       MuslimDate = s.MuslimDate,
                       NormalDate = s.FullDate.Day.ToString() + " " + monthToStringArray[s.FullDate.Month - 1] + " " + s.FullDate.Year.ToString(),
                       Year = s.FullDate.Year.ToString(),
                       LongDescAuthor = s.LongDescAuthor,
                       LongDescTitle = s.LongDescTitle,
                       FilePath = s.FilePath,
                   });
               });
            }
            catch (Exception e)
            {
                // An exception partway through returns the entries built before it.
                Crashes.TrackError(e);
            }

            return calendarModel;
        }

        /// <summary>
        /// Fetches the same per-city list as GetCalendarData but only returns it processed; AllData
        /// and the cache are untouched.
        /// </summary>
        public async Task<List<CalendarModel>> SyncCalendarData()
        {
            try
            {
                if (TempCacheClass.Instance.Connected)
                {
                    var data = await _requestService.GetRequest<List<CalendarModel>>("http://calendar-api.example/api/days/GetDaysForCity?pas=YOUR_API_PASSWORD&cityID=" + TempCacheClass.Instance.City.ToString());
                    if (data != null)
                    {
                        return ProcessCalendar(data);
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }
        }

        public async Task<bool> GetCountriesAndCities()
        {
            try
            {
				// No Connected check here: offline, the request service returns null and the
				// method returns false.
				var countries = await _requestService.GetRequest<List<Country>>("http://calendar-api.example/api/days/GetStates?pas=YOUR_API_PASSWORD");
				if (countries != null)
				{
					await _cacheService.SetIntoCache("countriesAndCities", countries);
                    return true;
				}

                return false;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }
        }

        public async Task<List<City>> GetCities(int countryId)
        {
            try
            {

				// Reads only the list cached by GetCountriesAndCities. An unknown countryId, or
				// any exception while reading, gives null.
				var countriesAndCities =  await _cacheService.GetFromCache<List<Country>>("countriesAndCities");
                return countriesAndCities.FirstOrDefault(s => s.CountryId == countryId)?.Cities;

			}
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }
        }
    }
}
