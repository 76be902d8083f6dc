/*
 * A page with no content of its own whose back-button override returns true, so the hardware back
 * button is swallowed and the page stays open.
 */
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calendar.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlankPage : ContentPage
    {

        public BlankPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
           
            return true;
        }
    }
}
