/*
 * Defines a page that builds its layout from compiled XAML and blocks the hardware back button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;


namespace Calendar.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QiblaPage : ContentPage 
    {

        #region Implementation **************************************************************

        public QiblaPage() => InitializeComponent();

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the default back navigation never
            // leaves this page.
            return true;
        }

        #endregion

    }


}
