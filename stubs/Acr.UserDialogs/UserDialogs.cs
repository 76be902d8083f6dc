// Stand-in for the Acr.UserDialogs package (not served here): the loading indicator is a console
// line, and alerts/confirmations are handed to Xamarin.Forms' own Page.DisplayAlert on the
// application's main page (the platform stand-in answers them).
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        Gradient,
        Clear,
        None,
    }

    public interface IUserDialogs
    {
        /// <summary>Shows a loading indicator until the returned object is disposed.</summary>
        IDisposable Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);

        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
    }

    public static class UserDialogs
    {
        /// <summary>The dialogs the app uses; replaceable by the host or tests.</summary>
        public static IUserDialogs Instance { get; set; } = new FormsUserDialogs();
    }

    /// <summary>The default IUserDialogs: console loading line, Forms DisplayAlert for the rest.</summary>
    public class FormsUserDialogs : IUserDialogs
    {
        public IDisposable Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            if (show)
                Console.WriteLine($"[loading] {title}");
            return new LoadingScope();
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            return Device.InvokeOnMainThreadAsync(
                () => Application.Current.MainPage.DisplayAlert(title, message, okText ?? "OK"));
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            return Device.InvokeOnMainThreadAsync(
                () => Application.Current.MainPage.DisplayAlert(title, message, okText ?? "OK", cancelText ?? "Cancel"));
        }

        private sealed class LoadingScope : IDisposable
        {
            // Nothing is on screen to take down; disposing just ends the loading scope.
            public void Dispose() { }
        }
    }
}
