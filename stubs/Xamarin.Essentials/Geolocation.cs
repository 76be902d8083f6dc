// Stand-in for the Xamarin.Essentials package (the served build throws from every device call):
// positions come from the settable Geolocation.Position (null = no fix).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location() { }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class GeolocationRequest
    {
        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        private static volatile Location position;

        /// <summary>Stand-in knob: the device's position; null (the default) means no fix.</summary>
        public static Location Position
        {
            get => position;
            set => position = value;
        }

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(position);

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(position);
    }
}
