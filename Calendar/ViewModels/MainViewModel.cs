/*
 * Builds the app's shell. A singleton view model makes a resolved MainPage the application root,
 * creates one navigation-wrapped page per section once and keeps them in static fields, and fills
 * the side menu. Selecting a menu item swaps the master-detail page's Detail to the matching
 * stored page and closes the menu. Init must run first, because every later method casts
 * Application.Current.MainPage to MasterDetailPage.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Calendar.Helpers;
using Calendar.Models;
using Calendar.Pages;
using FreshMvvm;
using FreshTinyIoC;
using Xamarin.Forms;

namespace Calendar.ViewModels
{
    public class MainViewModel : FreshBasePageModel
    {
        /// <summary>
        /// The static page fields are shared and live for the whole app, so switching sections
        /// reuses the same page instances instead of creating new ones.
        /// </summary>
        public static MainViewModel Instance { get; } = new MainViewModel();
        public static Page _settingsPage;
        public static Page _orareFaljePage;
        public static Page _calendarPage;
        public static Page _CreditPage;
        public static Page _mapPage;
        public static Page _ImportantDaysPage;
        public static Page _qiblaPage;
        public static FreshTabbedNavigationContainer _tabbedNavigationPage;
        private ObservableCollection<MenuItems> _menuItems;

        public Application CurrentApplication => Application.Current;

        public ObservableCollection<MenuItems> MenuItems
        {
            get { return _menuItems; }
            set
            {
                _menuItems = value;
                RaisePropertyChanged("MenuItems");
            }
        }

        public ICommand RedirectToPageCommand
        {
            // Each read builds a new Command, which passes the tapped MenuItems to RedirectToPage.
            get => new Command<MenuItems>((menuItem) => RedirectToPage(menuItem));
        }



        public void Init()
        {
            // The root must be assigned before CreatePages and CreateMenuPage, which both cast it
            // to MasterDetailPage. This instance also becomes the page's binding context.
            var page = FreshTinyIoCContainer.Current.Resolve<Pages.MainPage>();
            CurrentApplication.MainPage = page;
            page.BindingContext = this;

            CreatePages();

            CreateMenuPage("Menu");
        }

        async void RedirectToPage(MenuItems menuItem)
        {
            // Routing goes by display text, so each case label must match a MenuText set in
            // CreateMenuPage exactly. An unmatched text leaves Detail unchanged but still closes
            // the menu.
            switch (menuItem.MenuText)
            {
                case "Ditë më ditë":
                    {
                        ((MasterDetailPage)CurrentApplication.MainPage).Detail = _calendarPage;
                        break;
                    }
                case "Orët e namazit":
                    {
                        ((MasterDetailPage)CurrentApplication.MainPage).Detail = _orareFaljePage;
                        break;
                    }
                case "Busulla":
                    {
                        ((MasterDetailPage)CurrentApplication.MainPage).Detail = _qiblaPage;
                        break;
                    }
                case "Ditët dhe netët e shënuara":
                    {
                        ((MasterDetailPage)CurrentApplication.MainPage).Detail = _ImportantDaysPage;
                        break;
                    }
                case "Harta e kalendarit":
                    {
                        ((MasterDetailPage)CurrentApplication.MainPage).Detail = _mapPage;
                        break;
                    }
                case "INFO":
                    {
                        ((MasterDetailPage)CurrentApplication.MainPage).Detail = _CreditPage;
                        break;
                    }
            }

            // On Android the selected text is recorded in TempCacheClass and the menu closes after
            // a 500 ms delay; on other platforms it closes at once. Because this method is async
            // void, its exceptions reach no caller.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                TempCacheClass.Instance.CurrentPage = menuItem.MenuText;
                await Task.Delay(500);
            }


            ((MasterDetailPage)CurrentApplication.MainPage).IsPresented = false;

        }


        void CreatePages()
        {
            // The calendar page is created first and shown as the initial Detail. On Android its
            // menu text is recorded as the current page, the same way RedirectToPage records a
            // selection.
            _calendarPage = CreateContainerPage(FreshMvvm.FreshPageModelResolver.ResolvePageModel<CalendarViewModel>());
            ((MasterDetailPage)CurrentApplication.MainPage).Detail = _calendarPage;

            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                TempCacheClass.Instance.CurrentPage = "Ditë më ditë";
            }


            // Each remaining page model is resolved once here, so its page exists before the user
            // first opens it.
            _orareFaljePage = CreateContainerPage(FreshMvvm.FreshPageModelResolver.ResolvePageModel<NamazViewModel>());
            _CreditPage = CreateContainerPage(FreshMvvm.FreshPageModelResolver.ResolvePageModel<CreditsViewModel>());
            _mapPage = CreateContainerPage(FreshMvvm.FreshPageModelResolver.ResolvePageModel<CalendarMapViewModel>());
            _ImportantDaysPage = CreateContainerPage(FreshMvvm.FreshPageModelResolver.ResolvePageModel<ImportantDaysViewModel>());
            _qiblaPage = CreateContainerPage(FreshMvvm.FreshPageModelResolver.ResolvePageModel<QiblaViewModel>());
        }


        public Page CreateContainerPage(Page page)
        {
            // Each section page is wrapped in a NavigationPage so it has a bar and its own push
            // stack, which NavigateToAsync uses. The bar color is read from the application
            // resource MainColor and cast to Color.
            var navigationPage = new NavigationPage(page)
            {
                BarBackgroundColor = (Color)Application.Current.Resources["MainColor"],
                BarTextColor = Color.White
            };
            // This is an iOS platform-specific setting: the status bar text follows the luminosity
            // of the bar text, which is white here.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.NavigationPage.SetStatusBarTextColorMode(navigationPage.On<Xamarin.Forms.PlatformConfiguration.iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.StatusBarTextColorMode.MatchNavigationBarTextLuminosity);

            
            return navigationPage;
        }

        protected void CreateMenuPage(string menuPageTitle)
        {
            ((MasterDetailPage)CurrentApplication.MainPage).Title = " ";
            ((MasterDetailPage)CurrentApplication.MainPage).IconImageSource = "hamburger.png";

            // The MenuText values double as routing keys in RedirectToPage, and the list order is
            // the menu order.
            MenuItems = new ObservableCollection<MenuItems>
            {
                new Models.MenuItems()
                {
                    MenuImage = "logoTransparent.png", MenuText="Ditë më ditë"
                },
                new Models.MenuItems()
                {
                    MenuImage = "oret.png", MenuText="Orët e namazit"
                },
                new Models.MenuItems()
                {
                    MenuImage = "compass3.png", MenuText="Busulla"
                },
                new Models.MenuItems()
                {
                    MenuImage = "important.png", MenuText="Ditët dhe netët e shënuara"
                },
                new Models.MenuItems()
                {
                    MenuImage = "harta.png", MenuText="Harta e kalendarit"
                },
                new Models.MenuItems()
                {
                    MenuImage = "credits.png", MenuText="INFO"
                },
            };
        }

        public async Task NavigateToAsync<T>(object data) where T : FreshBasePageModel
        {
            // Pushes onto the navigation stack of the current Detail, which is a NavigationPage
            // wrapper, and passes data to the resolved page model.
            await ((MasterDetailPage)Application.Current.MainPage).Detail.Navigation.PushAsync(FreshMvvm.FreshPageModelResolver.ResolvePageModel<T>(data));
        }
    }
}
