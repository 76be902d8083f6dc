/*
 * Page that, whenever it appears on an iOS device with a bottom safe-area inset, marks its footer
 * as being on such a device and sets the footer height to 60.
 */
using Calendar.Models;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Calendar.Pages
{
    public partial class NamazPage : ContentPage
    {
        double _previousScrollPosition;
        bool _isFooterAdjusted = false;

        public NamazPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var padding = kalendari.On<iOS>().SafeAreaInsets();
            // The inset is read on every platform, but only iOS with a bottom inset above zero
            // changes the footer.
            if (Device.RuntimePlatform == Device.iOS && padding.Bottom > 0)
            {
                footer.IsDeviceWithSafeArea = true;
                footer.HeightRequest = 60;
            }

        }
    }
}
