using System.ComponentModel;
using System.Globalization;
using Calendar.Models;
using FreshMvvm;
using Xamarin.Essentials;
using Plugin.FirebasePushNotification;
using Calendar.Templates;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Calendar.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarPage : ContentPage, INotifyPropertyChanged
    {
        public CalendarPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Idea is to set table height depending on how much device supports. For
        /// example ipad pro could handle a lot more then regular ipad and iphone.
        /// 
        /// First we do check on device type, then on iOS devices with a bottom
        /// safe area the footer gets extra height.
        /// </summary>
        protected override void OnAppearing()
        {

            base.OnAppearing();
            if (Device.Idiom == TargetIdiom.Tablet) { 
                // Only tablets change here; phones keep their existing table height. This reruns
                // on every appearance, so the value is reapplied each time.
                absolute.HeightRequest = 350;
            }
            // Insets come from the iOS platform-specific API. The RuntimePlatform check below
            // keeps other platforms from acting on them, and a zero bottom inset leaves the footer
            // unchanged.
            var safeInsets = this.On<iOS>().SafeAreaInsets();
            if (Device.RuntimePlatform == Device.iOS && safeInsets.Bottom > 0)
            {
                footer.IsDeviceWithSafeArea = true;
                footer.HeightRequest = 60;

            }
        }
    }
}
