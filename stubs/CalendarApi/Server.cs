// Stand-in for the calendar server that the prayer-calendar app calls
// (http://calendar-api.example/api/days/...): countries and cities, daily prayer times,
// holy days and user notification preferences (kept in memory).
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json.Serialization;
using System.Text.Unicode;

namespace CalendarApi;

public class City
{
    public int Id { get; set; }
    public string Name { get; set; }
    [JsonIgnore] public double Lat { get; set; }
    [JsonIgnore] public double Lon { get; set; }
}

public class Country
{
    public int CountryId { get; set; }
    public string CountryName { get; set; }
    [JsonIgnore] public string Zone { get; set; }
    public List<City> Cities { get; set; }
}

public class CalendarModel
{
    public DateTime FullDate { get; set; }
    public OrderedDictionary<string, string> Falje { get; set; }
    public string MuslimDate { get; set; }
    public string LongDescTitle { get; set; }
    public string LongDescr { get; set; }
    public string LongDescAuthor { get; set; }
    public string FilePath { get; set; }
}

public class ImportantDay
{
    public string Date { get; set; }
    public string Description { get; set; }
}

public class UserPreferences
{
    public bool NotifyMe { get; set; }
    public string TimeToBeNotified { get; set; }
    public string Token { get; set; }
    public int CityId { get; set; }
    public int CountryId { get; set; }
    public string CountryName { get; set; }
    public string CityName { get; set; }
    public bool Akshami { get; set; }
    public bool Dreka { get; set; }
    public bool Ikindia { get; set; }
    public bool Imsaku { get; set; }
    public bool LDiellit { get; set; }
    public bool Jacia { get; set; }
}

public static class Server
{
    static readonly UmAlQuraCalendar Hijri = new UmAlQuraCalendar();

    static readonly string[] HijriMonths =
    {
        "Muharrem", "Safer", "Rebiul Evel", "Rebiul Ahir", "Xhumadel Ula", "Xhumadel Ahire",
        "Rexheb", "Shaban", "Ramazan", "Sheval", "Dhul Kade", "Dhul Hixhe"
    };

    static readonly Dictionary<DayOfWeek, string> Themes = new()
    {
        [DayOfWeek.Monday] = "E hëna e marrëdhënies me veten",
        [DayOfWeek.Tuesday] = "E marta e etikës profetike",
        [DayOfWeek.Wednesday] = "E mërkura e reflektimeve për jetën",
        [DayOfWeek.Thursday] = "E enjtja e xhenetit",
        [DayOfWeek.Friday] = "E premtja e marrëdhënies me Kuranin",
        [DayOfWeek.Saturday] = "E shtuna e marrëdhënieve familjare",
        [DayOfWeek.Sunday] = "E diela e civilizimit islam",
    };

    static readonly (int Month, int Day, string Description)[] HolyDays =
    {
        (1, 1, "Viti i Ri Hixhri"), (1, 10, "Ashura"), (3, 12, "Mevludi"),
        (7, 27, "Israja dhe Miraxhi"), (8, 15, "Nata e Beratit"), (9, 1, "Fillimi i Ramazanit"),
        (9, 27, "Nata e Kadrit"), (10, 1, "Fitër Bajrami"), (12, 9, "Dita e Arafatit"),
        (12, 10, "Kurban Bajrami"),
    };

    public static readonly List<Country> Countries = new()
    {
        new Country { CountryId = 1, CountryName = "Shqipëri", Zone = "Europe/Tirane", Cities = new()
        {
            new City { Id = 1, Name = "Tiranë", Lat = 41.3275, Lon = 19.8187 },
            new City { Id = 2, Name = "Durrës", Lat = 41.3231, Lon = 19.4414 },
            new City { Id = 3, Name = "Shkodër", Lat = 42.0683, Lon = 19.5126 },
            new City { Id = 4, Name = "Vlorë", Lat = 40.4667, Lon = 19.4897 },
            new City { Id = 5, Name = "Korçë", Lat = 40.6186, Lon = 20.7808 },
            new City { Id = 6, Name = "Elbasan", Lat = 41.1125, Lon = 20.0822 },
        } },
        new Country { CountryId = 2, CountryName = "Kosovë", Zone = "Europe/Belgrade", Cities = new()
        {
            new City { Id = 7, Name = "Prishtinë", Lat = 42.6629, Lon = 21.1655 },
            new City { Id = 8, Name = "Prizren", Lat = 42.2139, Lon = 20.7397 },
        } },
        new Country { CountryId = 3, CountryName = "Maqedoni e Veriut", Zone = "Europe/Skopje", Cities = new()
        {
            new City { Id = 9, Name = "Shkup", Lat = 41.9981, Lon = 21.4254 },
            new City { Id = 10, Name = "Tetovë", Lat = 42.0069, Lon = 20.9715 },
        } },
    };

    public static readonly ConcurrentDictionary<string, UserPreferences> Preferences = new();

    /// <summary>Builds the server listening on the given url (e.g. http://127.0.0.1:0).</summary>
    public static WebApplication Build(string url) => Build(new[] { "--urls", url });

    /// <summary>Builds the server from command-line args (honours --urls).</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = null;
            o.SerializerOptions.DictionaryKeyPolicy = null;
            o.SerializerOptions.PropertyNameCaseInsensitive = true;
            o.SerializerOptions.Encoder = JavaScriptEncoder.Create(UnicodeRanges.All);
        });
        var app = builder.Build();

        app.MapGet("/api/days/GetStates", () => Countries);

        app.MapGet("/api/days/GetDaysForCity", (int cityID) =>
        {
            var (country, city) = FindCity(cityID);
            if (city == null) return Results.NotFound();
            var today = DateTime.Today;
            var days = Enumerable.Range(-7, 38).Select(i => MakeDay(country, city, today.AddDays(i)));
            return Results.Ok(days.ToList());
        });

        app.MapGet("/api/days/GetPrayingTimesForCity", (string datestr, bool inAdvance, int cityID) =>
        {
            if (!TryParseDate(datestr, out var date)) return Results.BadRequest("bad datestr");
            var (country, city) = FindCity(cityID);
            if (city == null) return Results.NotFound();
            var first = inAdvance ? date : date.AddDays(-6);
            return Results.Ok(Enumerable.Range(0, 7).Select(i => MakeDay(country, city, first.AddDays(i))).ToList());
        });

        app.MapGet("/api/days/GetImportantDays", () =>
        {
            int year = Hijri.GetYear(DateTime.Today);
            return HolyDays.Select(h => new ImportantDay
            {
                Date = Hijri.ToDateTime(year, h.Month, h.Day, 0, 0, 0, 0).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture),
                Description = h.Description,
            }).ToList();
        });

        app.MapPost("/api/days/AddOrUpdateUserPreference", (UserPreferences prefs) =>
        {
            if (prefs == null) return Results.BadRequest();
            Preferences[prefs.Token ?? ""] = prefs;
            Console.WriteLine($"[preferences] token {prefs.Token} city {prefs.CityId} {prefs.CityName}");
            return Results.Ok(prefs);
        });

        return app;
    }

    static (Country, City) FindCity(int id)
    {
        foreach (var country in Countries)
            foreach (var city in country.Cities)
                if (city.Id == id) return (country, city);
        return (null, null);
    }

    // MM/dd/yyyy, '/' only.
    static bool TryParseDate(string s, out DateTime date) =>
        DateTime.TryParseExact(s, new[] { "MM/dd/yyyy", "M/d/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);

    static CalendarModel MakeDay(Country country, City city, DateTime day)
    {
        var date = new DateTime(day.Year, day.Month, day.Day, 0, 0, 0, DateTimeKind.Local);
        var theme = Themes[date.DayOfWeek];
        return new CalendarModel
        {
            FullDate = date,
            Falje = PrayerTimes(city, TimeZoneInfo.FindSystemTimeZoneById(country.Zone), date),
            MuslimDate = $"{Hijri.GetDayOfMonth(date)} {HijriMonths[Hijri.GetMonth(date) - 1]} {Hijri.GetYear(date)}",
            LongDescTitle = theme,
            LongDescr = $"{theme}: mendime për ditën {date:dd.MM.yyyy} në {city.Name}.",
            LongDescAuthor = "",
            FilePath = "",
        };
    }

    // Sun position from the day of year (NOAA fractional-year formulas), times in local hours.
    public static OrderedDictionary<string, string> PrayerTimes(City city, TimeZoneInfo zone, DateTime date)
    {
        double rad = Math.PI / 180;
        double g = 2 * Math.PI / 365 * (date.DayOfYear - 1);
        double eqTime = 229.18 * (0.000075 + 0.001868 * Math.Cos(g) - 0.032077 * Math.Sin(g)
            - 0.014615 * Math.Cos(2 * g) - 0.040849 * Math.Sin(2 * g)); // minutes
        double decl = 0.006918 - 0.399912 * Math.Cos(g) + 0.070257 * Math.Sin(g) - 0.006758 * Math.Cos(2 * g)
            + 0.000907 * Math.Sin(2 * g) - 0.002697 * Math.Cos(3 * g) + 0.00148 * Math.Sin(3 * g); // radians
        double offset = zone.GetUtcOffset(new DateTime(date.Year, date.Month, date.Day, 12, 0, 0)).TotalHours;
        double noon = 12 - city.Lon / 15 - eqTime / 60 + offset;
        double lat = city.Lat * rad;

        // Hours between solar noon and the moment the sun is at the given altitude (degrees).
        double HourAngle(double altitude)
        {
            double cos = (Math.Sin(altitude * rad) - Math.Sin(lat) * Math.Sin(decl)) / (Math.Cos(lat) * Math.Cos(decl));
            return Math.Acos(Math.Clamp(cos, -1, 1)) / rad / 15;
        }

        double asrAltitude = Math.Atan(1 / (1 + Math.Tan(Math.Abs(lat - decl)))) / rad;
        return new OrderedDictionary<string, string>
        {
            ["Imsaku"] = Format(noon - HourAngle(-18)),
            ["L.Diellit"] = Format(noon - HourAngle(-0.833)),
            ["Dreka"] = Format(noon),
            ["Ikindia"] = Format(noon + HourAngle(asrAltitude)),
            ["Akshami"] = Format(noon + HourAngle(-0.833)),
            ["Jacia"] = Format(noon + HourAngle(-17)),
        };
    }

    static string Format(double hours)
    {
        int minutes = ((int)Math.Round(hours * 60) % 1440 + 1440) % 1440;
        return $"{minutes / 60:00}:{minutes % 60:00}";
    }
}
