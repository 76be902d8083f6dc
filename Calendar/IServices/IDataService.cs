/*
 * Async operations to load and sync calendar data, add more calendar data for a date, load user
 * and other data, countries and cities, and save user preferences.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Calendar.Models;

namespace Calendar.IServices
{
    public interface IDataService
    {
        Task GetOtherData();
        Task<bool> GetCalendarData();
        Task GetUserData();
        Task SaveUserPreference(UserPreferences userPreferences);
        Task<List<CalendarModel>> AddMoreCalendarData(string dateTime, bool add);
        Task<List<CalendarModel>> SyncCalendarData();
        Task<bool> GetCountriesAndCities();
        Task<List<City>> GetCities(int countryId);
    }
}
