/*
 * Per-user notification settings: whether and when to notify, a token, the city and country by id
 * and name, and flags Imsaku, LDiellit, Dreka, Ikindia, Akshami and Jacia.
 */
namespace Calendar.Models
{
    public class UserPreferences
    {
        public bool NotifyMe { get; set; }
        public string TimeToBeNotified { get; set; }
        public string Token { get; set; }
        public int CityId { get; set; }
        public int CountryId { get; set; }
        public string CityName { get; set; }
        public string CountryName { get; set; }
        public bool Imsaku { get; set; }
        public bool LDiellit { get; set; }
        public bool Dreka { get; set; }
        public bool Ikindia { get; set; }
        public bool Akshami { get; set; }
        public bool Jacia { get; set; }
    }
}
