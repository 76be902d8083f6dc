/*
 * Drives a compass page that points toward the Kaaba. When the view appears, it fetches the device
 * position once and then starts compass monitoring. Each compass reading becomes a dial rotation
 * and a needle rotation, which the view reads through Heading and DirectionHeading. Stop
 * unsubscribes and stops the compass when the view disappears or no position is found. MyLocation
 * and qiblaDirection are set before Start, because GetQiblaAngleInDegrees reads both on every
 * reading.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Calendar.Helpers;
using Calendar.IServices;
using Calendar.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Calendar.ViewModels
{
    public class QiblaViewModel : BasePageModel
    {

        /// <summary>
        /// Set while a position lookup is pending, so a repeated appear event does not start a
        /// second lookup.
        /// </summary>
        private bool _isPageReloaded;
        public bool IsPageReloaded
        {
            get
            {
                return _isPageReloaded;
            }

            set
            {
                _isPageReloaded = value;
                RaisePropertyChanged();
            }
        }

        double heading = 0;
        public double Heading
        {
            get
            {
                return heading;
            }

            set
            {
                heading = value;
                RaisePropertyChanged();
            }
        }

        double _dirheading = 0;
        public double DirectionHeading
        {
            get
            {
                return _dirheading;
            }

            set
            {
                _dirheading = value;
                RaisePropertyChanged();
            }
        }

        public QiblaModel qiblaDirection { get; set; }
        public Location MyLocation { get; set; }
        public Command StopCommand { get; }
        public Command ShowHelpCommand { get; }

        public QiblaViewModel(ILocationService locationService) : base(null, null, locationService, null)
        {
            StopCommand = new Command(Stop);
            StartCommand = new Command(Start);
            ShowHelpCommand = new Command(async () => await ShowHelp());
        }

        private async Task ShowHelp()
        {
            await CoreMethods.PushPopupPageModel<HelpViewModel>(null, true);
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            if (!IsPageReloaded)
            {
                IsPageReloaded = true;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The flag is cleared only after the lookup returns, so the next appearance
                    // can fetch a fresh position.
                    MyLocation = await _locationService.GetCurrentPosition();
                    IsPageReloaded = false;
                    if (MyLocation == null)
                    {
                        Stop();
                        return;
                    }
                    else
                    {
                        qiblaDirection = new QiblaModel();
                        StartCommand.Execute(null);
                    }
                });
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            Stop();
            base.ViewIsDisappearing(sender, e);
        }

        private void Stop()
        {
            try
            {
                // Returning early when the compass is not monitoring means Stop can run after a
                // failed lookup and again on disappear without error.
                if (!Compass.IsMonitoring)
                    return;

                // The handler is removed before stopping, because Start adds it again on each
                // restart; this keeps exactly one subscription.
                Compass.ReadingChanged -= Compass_ReadingChanged;
                Compass.Stop();

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        public Command StartCommand { get; }

        private void Start()
        {
            try
            {
                // This guard mirrors Stop and prevents a second subscription if Start is executed
                // while monitoring.
                if (Compass.IsMonitoring)
                    return;

                // Register for reading changes
                Compass.ReadingChanged += Compass_ReadingChanged;

                // Start compass updates
                Compass.Start(SensorSpeed.UI, true);
            }
            catch (Exception ex)
            {
                // A failure to start, such as a device without the sensor, is logged and an alert
                // is shown on the main thread; a failure to show that alert is logged too.
                Crashes.TrackError(ex);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        await UserDialogs.Instance.AlertAsync("Pajisja juaj nuk suporton sensor për të përdorur busullën!", null, "Ok");
                    }
                    catch (Exception expMessage)
                    {
                        Crashes.TrackError(expMessage);
                    }
                });
            }
        }

        private void Compass_ReadingChanged(object sender, CompassChangedEventArgs e)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                // Rotating the dial opposite to the magnetic heading keeps its north mark on
                // magnetic north; a heading of 90 gives a dial angle of 270.
                double dialAngle = 360 - e.Reading.HeadingMagneticNorth;

                double qDirection = GetQiblaAngleInDegrees();

                // Adds the bearing to the dial angle without wrapping; a dial of 270 plus a
                // bearing of 120 gives 390.
                double needleAngle = dialAngle + qDirection;

                Heading = dialAngle;
                DirectionHeading = needleAngle;

            });

        }
        /// <summary>
        /// Returns the initial great-circle bearing from MyLocation to KaabahLocation in whole
        /// degrees, clockwise from north, between -180 and 180.
        /// </summary>
        public double GetQiblaAngleInDegrees()
        {
            var kaabahlocation = qiblaDirection.KaabahLocation;

            // Converts degrees to radians for the trigonometric calls.
            var lat1 = (MyLocation.Latitude * Math.PI) / 180;
            var lon1 = (MyLocation.Longitude * Math.PI) / 180;
            var lat2 = (kaabahlocation.Latitude * Math.PI) / 180;
            var lon2 = (kaabahlocation.Longitude * Math.PI) / 180;

            double x = Math.Sin(lon2 - lon1);
            double y = Math.Cos(lat1) * Math.Tan(lat2) - Math.Sin(lat1) * Math.Cos(lon2 - lon1);

            // Atan2 takes the east component first, so positive results lie east of north and
            // negative ones west.
            var qiblaAngle = Math.Atan2(x, y) * (180 / Math.PI);
            return Math.Round(qiblaAngle);
        }
    }
}
