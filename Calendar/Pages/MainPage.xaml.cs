/*
 * Master-detail page code-behind that builds its XAML layout and ignores hardware back-button
 * presses.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Calendar.Pages
{
    [DesignTimeVisible(false)]
    public partial class MainPage : MasterDetailPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press handled, so the default back navigation never runs.
            return true;
        }
    }
}
