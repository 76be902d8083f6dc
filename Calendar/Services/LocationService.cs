/*
 * Returns the device's current position, or null whenever permission, the GPS switch or the fix
 * itself is unavailable. The when-in-use location permission is checked and requested once if
 * missing; a denial shows an alert and returns null. Errors are reported to Crashes.TrackError and
 * also give null.
 */
using Acr.UserDialogs;
using Calendar.IServices;
using Microsoft.AppCenter.Crashes;
using Plugin.Geolocator;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Calendar.Services
{
    public class LocationService : ILocationService
    {
        public async Task<Location> GetCurrentPosition()
        {
            try
            {

                var locationForGetStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationWhenInUsePermission>();
                if (locationForGetStatus != PermissionStatus.Granted)
                {
                    locationForGetStatus = await CrossPermissions.Current.RequestPermissionAsync<LocationWhenInUsePermission>();
                    if (locationForGetStatus != PermissionStatus.Granted)
                    {
                        await UserDialogs.Instance.AlertAsync("Ju nuk i dhatë të drejta aplikacionit të përdori GPS. GPS është i nevojshëm që të përdorni busullën", "Kujdes!", "OK");
                        return null;
                    }
                }
                if (locationForGetStatus == PermissionStatus.Granted)
                {
                    // With GPS switched off, the user is offered to open settings through the
                    // platform ILocSettings service. Either choice returns null, so the caller
                    // must ask again after GPS is on.
                    if (!CrossGeolocator.Current.IsGeolocationEnabled)
                    {
                        var result = await UserDialogs.Instance.ConfirmAsync("Aktivizoni GPS në telefonin tuaj", "GPS", "OK", "Anullo");
                        if (result)
                        {
                            DependencyService.Get<ILocSettings>().OpenSettings();
                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync("Ju duhet te aktivizoni GPS në mënyrë që të përdorni busullën", "Kujdes!", "OK");

                        }
                        return null;
                    }

                    // Devices reporting geolocation as unavailable also get null, without any
                    // dialog.
                    if (!CrossGeolocator.Current.IsGeolocationAvailable || !CrossGeolocator.Current.IsGeolocationEnabled)
                    {
                        return null;
                    }

                    // The fix waits at most 10 seconds. If it returns null, the last known
                    // position is used, which may itself be null.
                    var request = new GeolocationRequest { Timeout = TimeSpan.FromSeconds(10) };
                    var location = await Geolocation.GetLocationAsync(request);
                    if (location == null) location = await Geolocation.GetLastKnownLocationAsync();

                    return location;
                }

                return null;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }
        }
    }
}
