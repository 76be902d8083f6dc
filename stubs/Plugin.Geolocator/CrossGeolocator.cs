// Stand-in for the Plugin.Geolocator package (not served here): a device whose location service
// is available and switched on unless the host or tests say otherwise.
namespace Plugin.Geolocator
{
    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; set; }

        bool IsGeolocationEnabled { get; set; }
    }

    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new FakeGeolocator();
    }

    public class FakeGeolocator : IGeolocator
    {
        public bool IsGeolocationAvailable { get; set; } = true;

        public bool IsGeolocationEnabled { get; set; } = true;
    }
}
