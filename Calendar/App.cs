/*
 * Starts the app: it registers dependencies, names the Akavache cache, stores a shared JSON
 * HttpClient on TempCacheClass.Instance and shows the first page. Firebase push is registered, and
 * event handlers keep the push token and the connectivity flag current on that same shared
 * instance. AppCenter starts in OnStart, and on iOS push registration is retried on resume.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Akavache;
using Calendar.Bootstrap;
using Calendar.Helpers;
using Calendar.IServices;
using Calendar.ViewModels;
using FreshMvvm;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Calendar
{
    [Preserve]
    public static class LinkerPreserve
    {
        /// <summary>
        /// The typeof reference keeps the Akavache SQLite cache type reachable for the linker; if
        /// this static constructor ever runs it throws, so no code may touch LinkerPreserve at
        /// runtime.
        /// </summary>
        static LinkerPreserve()
        {
            throw new Exception(
                typeof(Akavache.Sqlite3.SQLitePersistentBlobCache).FullName);
        }
    }

    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            // Must run before the token-refresh handler below, which resolves IDataService from
            // FreshIOC.
            AppContainer.RegisterDependencies();
            BlobCache.ApplicationName = "Calendar";
            TempCacheClass.Instance.HttpClient = CreateHttpClient("");

            CrossFirebasePushNotification.Current.RegisterForPushNotifications();
            TempCacheClass.Instance.Token = CrossFirebasePushNotification.Current.Token;
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) => {
            };
            
            // On refresh the new token is stored first, so GetUserData can use it.
            CrossFirebasePushNotification.Current.OnTokenRefresh += async (s, p) => {
                TempCacheClass.Instance.Token = p.Token;
                await FreshIOC.Container.Resolve<IDataService>().GetUserData();
            };

            // At startup only full Internet access sets Connected, while the change handler below
            // also counts Local access; otherwise Connected keeps its previous value.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                TempCacheClass.Instance.Connected = true;
            }

            Connectivity.ConnectivityChanged += (object sender, ConnectivityChangedEventArgs e) => {
                TempCacheClass.Instance.Connected = e.NetworkAccess == NetworkAccess.Internet || e.NetworkAccess == NetworkAccess.Local;
            };

            MainPage = MainViewModel.Instance.CreateContainerPage(FreshPageModelResolver.ResolvePageModel<BlankViewModel>());
        }

        private HttpClient CreateHttpClient(string authToken)
        {
            var httpClient = new HttpClient(new HttpClientHandler());
            // Requests taking longer than 15 seconds are cancelled.
            httpClient.Timeout = TimeSpan.FromSeconds(15);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // An Authorization header is added only for a non-empty token, so the client built in
            // the constructor carries none.
            if (!string.IsNullOrEmpty(authToken))
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", authToken);
            }
           
            return httpClient;
        }


        protected override void OnStart()
        {
            AppCenter.Start("android={android-app-secret};" +
                              "ios={ios-app-secret}",
    typeof(Analytics), typeof(Crashes));
        }

        protected override void OnSleep()
        {
        }

        protected override async void OnResume()
        {
            if(Device.RuntimePlatform == Device.iOS)
            {
                var push = DependencyService.Get<IPushNotifications>();
                // Registers again only when notifications are allowed but the device is not yet
                // registered for remote ones.
                if (push.HasNotificationEnabled && push.IsRegisteredForRemote == false)
                {
                    await push.RegisterForNotifications();
                }

            }
          
        }
    }

    public class PreserveAttribute : Attribute
    {
        public PreserveAttribute()
        {
        }
    }
}
