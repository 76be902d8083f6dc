/*
 * A page built from its compiled XAML that keeps itself open by reporting every hardware back
 * press as already handled.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calendar.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportantDaysPage : ContentPage
    {
        public ImportantDaysPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
