// The Android head as it runs here: what its MainActivity does on Android (Forms.Init, the head's own
// services, LoadApplication(new App())) done on the headless stand-in of the Forms platform.
using System;
using System.Runtime.CompilerServices;
using Calendar.IServices;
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
            HeadlessPlatform.Run(new App());
        }
    }

    /// <summary>The head's location settings: the device's settings screen would open here.</summary>
    public class LocSettings : ILocSettings
    {
        public void OpenSettings() => Console.WriteLine("[settings] the device's location settings would open here");
    }
}
