/*
 * Application entry point that wires up Prism navigation and holds app-wide state in static
 * members shared by pages and view models. On launch it clears stored tokens once, starts watching
 * connectivity and routes either to the login page or to the action items list, depending on
 * whether an access token is stored. The lifecycle hooks and the connectivity handler reload the
 * list when the user comes back to it. The static caches and token setters are filled by other
 * code and read back through the same properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ActionCenter.Helpers;
using ActionCenter.Services;
using ActionCenter.ViewModels;
using ActionCenter.Views;
using IdentityModel.Client;
using Microsoft.Practices.Unity;
using TALBEVIA.ActionCenter.Entities;
using TALBEVIA.ActionCenter.Entities.ServerToClientEntities;
using Plugin.Connectivity;
using Prism.Events;
using Prism.Navigation;
using Prism.Unity;
using Xamarin.Forms;


namespace ActionCenter
{
    public partial class App : PrismApplication
    {
        public static string Environment { get; private set; } = Settings.Environment;

        public static void SaveEnvironment(string envCode)
        {
            // Updates the in-memory value and the persisted setting together, so both report the
            // same environment code.
            Environment = envCode;
            Settings.Environment = Environment;
        }

        public static IEventAggregator EventAggregator { get; set; }
        public static bool NavEnabled { get; set; }

        protected override void OnInitialized()
        {
            InitializeComponent();
            EventAggregator = Container.Resolve<IEventAggregator>();

            // Replaces whatever environment was restored from Settings at startup, so every launch
            // runs with the code passed here.
            SaveEnvironment("PRD");

            // Runs only while the stored FirstRun flag is false: the Idp, Token and AccessToken
            // settings are cleared and the flag is set, so later launches keep their tokens.
            if (!Settings.FirstRun)
            {
                Settings.Idp = "";
                Settings.Token = "";
                Settings.AccessToken = "";
                Settings.FirstRun = true;
            }

            // Assumed connected by default, so if the connectivity plugin throws, the app behaves
            // as online and no change handler is attached.
            IsWifiEnabled = true;
            try
            {
                IsWifiEnabled = CrossConnectivity.Current.IsConnected;
                CrossConnectivity.Current.ConnectivityChanged += ConnectivityChanged;
            }
            catch (Exception)
            {
            }

            // Prism treats an absolute URI as replacing the whole navigation stack; refreshToken
            // and load reach the action items page as query parameters.
            if (string.IsNullOrWhiteSpace(Settings.AccessToken))
                NavigationService.Navigate(nameof(LoginPageRedux));
            else NavigationService.Navigate(new Uri("http://www.actioncenter.com/MainNavigationPage/ActionItems" +
                "?refreshToken=1&load=load", UriKind.Absolute));
        }


        protected override async void OnStart()
        {
            base.OnStart();

            // Loads data only when the current page is the action items list with a binding
            // context; any exception from the cast or the load is swallowed.
            if (!CheckIfOnActionItemsPage())
                return;

            try
            {
                var itemsViewModel = (ActionItemsViewModel)((MainNavigationPage)MainPage).CurrentPage.BindingContext;

                await itemsViewModel.LoadData();
            }
            catch
            {
                /* Try to load data on start up for fast app opening up*/
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();

            try
            {
                if (CheckIfOnActionItemsPage())
                {
                    // On iOS a resume reloads only when ShouldRefresh is set; on other platforms
                    // every resume on the list reloads it.
                    if (Device.OS == TargetPlatform.iOS && !Settings.ShouldRefresh)
                        return;

                    // Cleared before loading, so a second resume does not start another refresh
                    // for the same request.
                    Settings.ShouldRefresh = false;

                    var content = ((MainNavigationPage)MainPage).CurrentPage as ActionItems;
                    ((ActionItemsViewModel)content.BindingContext).LoadData();
                } 
                else if(Device.OS == TargetPlatform.iOS && Settings.ShouldRefresh)
                {
                    // When iOS asks for a refresh while another page is showing, the stack is
                    // rebuilt to the list first and data is then loaded from the new current page.
                    await NavigationService.Navigate(new Uri("http://www.actioncenter.com/MainNavigationPage/ActionItems" +
                "?refreshToken=1" +
                "", UriKind.Absolute));

                    var content = ((MainNavigationPage)MainPage).CurrentPage;
                    ((ActionItemsViewModel)content.BindingContext).LoadData();
                }
            }
            catch { }
        }

        private bool CheckIfOnActionItemsPage()
        {
            if (!(MainPage is MainNavigationPage mainPage))
                return false;

            if (!(mainPage.CurrentPage is ActionItems page) || page.BindingContext == null)
                return false;

            return true;
        }

        private void ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {

            // A lost connection clears IsWifiEnabled and alerts the user if a page is already
            // showing.
            if (!e.IsConnected)
            {
                IsWifiEnabled = false;

                if (Current.MainPage != null)
                    Acr.UserDialogs.UserDialogs.Instance.Alert("No internet connection found. Please try again later.");

                return;
            }

            // Acts only on the change back from disconnected, so repeated connected events do not
            // reload the list twice.
            if (e.IsConnected && !IsWifiEnabled)
            {
                IsWifiEnabled = true;

                if (CheckIfOnActionItemsPage())
                {
                    try
                    {
                        var itemsViewModel = (ActionItemsViewModel)((MainNavigationPage)MainPage).CurrentPage.BindingContext;
                        itemsViewModel.LoadData();
                    }
                    catch
                    {
                        /* Try to load data on resuming back in wifi connection*/
                    }
                }
                else
                {
                    // Same routing as at launch, used when the connection returns while the list
                    // is not showing.
                    if (string.IsNullOrWhiteSpace(Settings.AccessToken))
                        NavigationService.Navigate(nameof(LoginPageRedux));
                    else NavigationService.Navigate(new Uri("http://www.actioncenter.com/MainNavigationPage/ActionItems" +
                        "?refreshToken=1&load=load", UriKind.Absolute));
                }
            }
        }

        /// <summary>
        /// Every page reached by name or by URI segment, such as MainNavigationPage/ActionItems,
        /// must be registered here for Prism to resolve it.
        /// </summary>
        protected override void RegisterTypes()
        {

            Container.RegisterTypeForNavigation<MainNavigationPage>();
            Container.RegisterTypeForNavigation<ActionItems>();
            Container.RegisterTypeForNavigation<LoginPage>();
            Container.RegisterTypeForNavigation<LoginPageRedux>();
            Container.RegisterTypeForNavigation<TalbeviaSelector>();
            Container.RegisterTypeForNavigation<PrebillingAllocationsPage>();
            Container.RegisterTypeForNavigation<PrebillingResidents>();
            Container.RegisterTypeForNavigation<PrebillingTabbedPage>();
            Container.RegisterTypeForNavigation<Views.UtilityAlert>();
            Container.RegisterTypeForNavigation<WebViewPage>();
        }

        public static bool IsWifiEnabled { get; private set; }

        public static bool IsLoggedIn => !String.IsNullOrWhiteSpace(Settings.AccessToken);

        public static List<ActionItem> ActionItemCache { get; private set; }

        public static List<PropertyDetail> PropertiesCache { get; private set; }

        public static List<CustomClaim> UserClaims { get; private set; }

        public static void SaveUserClaims(List<CustomClaim> claims)
        {
            // Stores the claims, then records the user name and the admin flag obtained from
            // TokenHelper in Settings.
            UserClaims = claims;
            Settings.LocalUser = TokenHelper.GetUsername();
            Settings.IsTalbeviaUser = TokenHelper.IsAdmin();
        }

        public static void CacheActions(ObservableCollection<ActionItem> actionItems)
        {
            // ToList copies the items into a new list, so later changes to the observable
            // collection do not alter the cache.
            ActionItemCache = actionItems.ToList();
        }

        public static void CacheProperties(ObservableCollection<PropertyDetail> properties)
        {
            PropertiesCache = properties.ToList();
        }

        /// <summary>
        /// An empty result counts as not loaded, so the next call fetches the options again.
        /// </summary>
        public static async Task SaveUtilityResponses()
        {
            // Only load the response reasons if they are not already loaded.
            if (UtilityAlertResponseReasons == null || !UtilityAlertResponseReasons.Any())
                UtilityAlertResponseReasons = await TalbeviaSmartApiService.GetUtilityAlertResponseOptionsAsync();
        }

        public static List<UtilityAlertResponseReason> UtilityAlertResponseReasons { get; private set; }

        /// <summary>
        /// Keeps both the raw token response and the access token; the string overload below
        /// replaces only the access token and leaves Settings.Token as it was.
        /// </summary>
        public static void SaveToken(TokenResponse token)
        {
            Settings.Token = token.Raw;
            Settings.AccessToken = token.AccessToken;
        }

        public static void SaveToken(string token)
        {
            Settings.AccessToken = token;
        }

    }
}
