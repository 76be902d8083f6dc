// The Android head as it runs here: what its MainActivity does on Android (Forms.Init, the head's own
// services, LoadApplication(new App())) done on the headless stand-in of the Forms platform. The console's lines
// that the platform does not take play the device: its network, push token, position and compass heading.
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Calendar.IServices;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;

namespace Calendar.Droid
{
    public static class MainActivity
    {
        public static void Main()
        {
            // As on Android, touching Resource runs its static constructor (ResourceIdManager.UpdateIdValues).
            RuntimeHelpers.RunClassConstructor(typeof(Resource).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Resource.Style).TypeHandle);
            HeadlessPlatform.Init();
            DependencyService.Register<ILocSettings, LocSettings>();
            HeadlessPlatform.Run(new App(), Device);
        }

        /// <summary>The device's knobs: network on|off, token, position LAT LON, position none, heading DEG.</summary>
        static void Device(string line)
        {
            bool Number(string text, out double value) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            switch (line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                case ["network", var state] when state is "on" or "off":
                    Connectivity.SetNetworkAccess(state == "on" ? NetworkAccess.Internet : NetworkAccess.None);
                    break;
                case ["token"]: CrossFirebasePushNotification.Current.RefreshToken(); break;
                case ["position", "none"]: Geolocation.Position = null; break;
                case ["position", var lat, var lon] when Number(lat, out var latitude) && Number(lon, out var longitude):
                    Geolocation.Position = new Location(latitude, longitude);
                    break;
                case ["heading", var text] when Number(text, out var degrees): Compass.Heading = degrees; break;
                default:
                    Console.WriteLine($"not known: {line} (a number on the screen, network on|off, token, position LAT LON|none, heading DEG, q)");
                    return;
            }
            Console.WriteLine($"[device] {line}");
        }
    }

    /// <summary>The head's location settings: the device's settings screen would open here.</summary>
    public class LocSettings : ILocSettings
    {
        public void OpenSettings() => Console.WriteLine("[settings] the device's location settings would open here");
    }
}
