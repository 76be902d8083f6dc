/*
 * A popup page that loads its layout from compiled XAML and absorbs back-button presses, so back
 * navigation cannot dismiss it.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calendar.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : PopupPage
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public HelpPage()
        {
            // Builds the controls declared in the XAML; this must run before any named element is
            // used.
            InitializeComponent();
        }

        #endregion

        #region Methods

        #region [Navigation]

        /// <summary>
        /// Ignore when user tap on back button
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the popup stays open.
            return true;
        }

        #endregion
        #endregion
    }
}
