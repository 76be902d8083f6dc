/*
 * Code-behind for a compiled XAML page that swallows back-button presses and, on iOS devices with
 * a bottom safe-area inset, puts the footer in safe-area mode at height 60.
 */
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Calendar.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarMapPage : ContentPage
    {
        public CalendarMapPage()
        {            
            InitializeComponent();            	
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the back button never pops this page.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Thickness safeAreaInsets = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // With no bottom inset, the footer keeps the values set in XAML.
                if (safeAreaInsets.Bottom > 0)
                {
                    footer.IsDeviceWithSafeArea = true;
                    footer.HeightRequest = 60;
                }
            }
        }
    }
}
