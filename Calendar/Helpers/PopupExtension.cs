/*
 * Lets a page model open the page resolved for another page model as a popup on the
 * Rg.Plugins.Popup stack, and pop the top popup again.
 */
using System.Threading.Tasks;
using FreshMvvm;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Calendar.Helpers
{
    /// <summary>
    /// Shows a page model's page as a popup over the current page.
    /// </summary>
    public static class PopupExtension
    {
        public static async Task PushPopupPageModel<T>(this IPageModelCoreMethods coreMethods, object data = null, bool animate = true) where T : FreshBasePageModel
        {
            var page = FreshPageModelResolver.ResolvePageModel<T>(data);
            // The cast throws unless the page resolved for T derives from PopupPage.
            await PopupNavigation.Instance.PushAsync((PopupPage)page, animate);
        }

        public static async Task PopPopupPageModel(this IPageModelCoreMethods coreMethods, bool animate = true)
        {
            await PopupNavigation.Instance.PopAsync(animate);
        }
    }
}
