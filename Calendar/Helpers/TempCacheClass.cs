using System.Net.Http;

namespace Calendar.Helpers
{
    /// <summary>
    /// State shared by the whole app for as long as it runs.
    /// </summary>
    public class TempCacheClass
    {
        public static TempCacheClass Instance { get; } = new TempCacheClass();

        public HttpClient HttpClient { get; set; }
        public string Token { get; set; }
        public bool Connected { get; set; }
        public int City { get; set; }
        public string CurrentPage { get; set; }
        public bool IsBusy { get; set; }
    }
}
