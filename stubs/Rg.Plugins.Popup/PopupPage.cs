// Stand-in for the Rg.Plugins.Popup package (not served here): a popup is a ContentPage with a
// background-tap flag and an animation description (used only as data, nothing is animated).
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        public IPopupAnimation Animation { get; set; }
    }
}
