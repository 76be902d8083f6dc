/*
 * Content view whose layout comes entirely from its compiled XAML, which the constructor loads.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calendar.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportantDaysTemplate : ContentView
    {
        public ImportantDaysTemplate()
        {
            InitializeComponent();
        }
    }
}
