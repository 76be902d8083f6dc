/*
 * Credits page that gives its footer a safe-area mode and a taller height on iOS devices with a
 * bottom inset, and opens two social pages when tapped.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using Xamarin.Essentials;

namespace Calendar.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreditsPage : ContentPage
    {
        public CreditsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The inset is read on every platform; only the check below limits its use to iOS.
            Thickness t = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<

                Xamarin.Forms.PlatformConfiguration.iOS>());

            // A zero bottom inset leaves the footer as set in XAML.
            if(Device.RuntimePlatform == Device.iOS && t.Bottom>0)
            {
                footer.IsDeviceWithSafeArea = true;
                footer.HeightRequest = 60;
            }
        }



        void Facebook_Tapped(object sender, EventArgs e)
        {
            // Hands the address to the platform's default handler through Xamarin.Essentials.
            Launcher.OpenAsync(new Uri("https://facebook.example/examplepage/"));
        }

        void Insta_Tapped(object sender, EventArgs e)
        {
            Launcher.OpenAsync(new Uri("https://instagram.example/example_page"));
        }

    }
}
