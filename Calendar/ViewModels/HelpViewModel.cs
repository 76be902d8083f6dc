/*
 * Closes the popup page through PopupExtension when the close button is tapped; a new Command is
 * built on each read.
 */
using System.Windows.Input;
using Calendar.Helpers;
using FreshMvvm;
using Xamarin.Forms;

namespace Calendar.ViewModels
{
    public class HelpViewModel : FreshBasePageModel
    {
        #region Command

        public ICommand OnCloseButtonTapped => new Command(() =>
        {
            PopupExtension.PopPopupPageModel(CoreMethods);
        });
        #endregion
    }
}
