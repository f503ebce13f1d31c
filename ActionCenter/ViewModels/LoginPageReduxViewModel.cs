/*
 * Drives the login screen. On arrival it checks connectivity and validates any stored access token
 * by token introspection, then either goes straight to the action items page or fetches a manager
 * token and waits for a username. Login finds the user's identity provider, either from a username
 * prefix in SAT or from a lookup on the manager user API. It stores the provider and username in
 * Settings and swaps the main page to LoginPage. After a token-based entry, push registration is
 * reconciled between the stored and pending push tokens, and the environment decides which hosts
 * are called.
 */
using Acr.UserDialogs;
using IdentityModel.Client;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using System;
using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using System.Threading.Tasks;
using System.Linq;
using ActionCenter.Helpers;
using ActionCenter.Models;
using ActionCenter.Services;
using ActionCenter.Views;

namespace ActionCenter.ViewModels
{
	public class LoginPageReduxViewModel : TalbeviaBindableBase
    {
        private Color _loginPageColor;
        public Color LoginPageColor
        {
            get { return _loginPageColor; }
            set { SetProperty(ref _loginPageColor, value); }
        }

        bool _shouldShowUserName;
        public bool ShouldShowUserName
        {
            get { return _shouldShowUserName; }
            set { SetProperty(ref _shouldShowUserName, value); }
        }

        string _userName;
        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }

        public LoginPageReduxViewModel(INavigationService navigationService, IEventAggregator eventAggregator) : base(navigationService, eventAggregator)
        {
            // Each EnvironmentChanged event carries the new SAT flag; assigning it through the
            // base IsSat setter also persists the environment.
            EventAgg.GetEvent<Events.EnvironmentChanged>().Subscribe((b) => {
                IsSat = b;
            });
            // An implicit login is republished as a plain LoggedInEvent before navigating.
            EventAgg.GetEvent<Events.LoggedInImplicitEvent>().Subscribe(HandleImplicitLogin);
            LoginCommand = new DelegateCommand(Login);
            LoginPageColor = Views.TALBEVIAColors.MainLogoBlue;
            ShouldShowUserName = true;
        }

        void HandleImplicitLogin(string nothing)
        {
            EventAgg.GetEvent<Events.LoggedInEvent>().Publish("");
            NavService.Navigate("MainNavigationPage/ActionItems");
        }

        public DelegateCommand LoginCommand { get; set; }

        /// <summary>
        /// PushToken holds the registered token and NewPushToken the pending one, where "None"
        /// means nothing pending and "Unregistered" means the pending token was dropped. The method
        /// is async void, so callers cannot await it.
        /// </summary>
        async void UpdatePushNotificationRegistration()
        {
            var oldPush = Settings.PushToken;

            // Any existing token is re-posted first on every call, whatever the pending state.
            if (!string.IsNullOrWhiteSpace(oldPush))
            {
                await TalbeviaSmartApiService.PostRegistrationIdAsync(oldPush);
            }

            var newPush = Settings.NewPushToken;

            if (newPush == "None" || newPush == oldPush)
                return;

            // Only the pending marker is cleared here; PushToken and the server registration are
            // left as they are.
            if (newPush == "Unregistered")
            {
                Settings.NewPushToken = "None";
                return;
            }

            // First registration, for example with oldPush empty and newPush "abc": PushToken
            // becomes "abc", NewPushToken becomes "None", then "abc" is posted.
            if (String.IsNullOrWhiteSpace(oldPush))
            {
                Settings.PushToken = newPush;
                Settings.NewPushToken = "None";
                await TalbeviaSmartApiService.PostRegistrationIdAsync(newPush);
                return;
            }
            // With oldPush "a" and newPush "b", the server swaps a for b, and only then is "b"
            // recorded locally.
            await TalbeviaSmartApiService.UpdateRegistrationIdAsync(oldPush, newPush);
            Settings.PushToken = newPush;
            Settings.NewPushToken = "None";
        }

        /// <summary>
        /// Sends a GET to getidp on the environment's manager user API, authorized with the stored
        /// manager token. Inside the try, every failure clears the loading overlay, shows an alert
        /// and returns "", which Login treats as a stop. The missing-Wi-Fi exception is thrown
        /// before the try, so it reaches the caller.
        /// </summary>
        public async Task<string> GetIdpRedirect(string name)
        {
            if (!App.IsWifiEnabled)
                throw new Exception("No internet access");
            
            try
            {
                Uri baseAddress = null;
                if(App.Environment == "SAT") {
                    baseAddress = new Uri("https://apisat.example/manager/user/");
                } else if(App.Environment == "PRD") {
                    baseAddress = new Uri("https://api.example/manager/user/");
                }
				var httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler()) { BaseAddress = baseAddress };
				httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + Settings.ManagerToken);
                var httpCall = "?username=" + WebUtility.UrlEncode(name);
                var response = await httpClient.GetAsync("getidp" + httpCall);
                response.EnsureSuccessStatusCode();
                var result = await response.Content.ReadAsStringAsync();

                var user = JsonConvert.DeserializeObject<ManagerUser>(result);
                // An error reported by the server is shown to the user word for word.
                if (user.IsError)
                {
                    IsLoading = false;
                    await UserDialogs.Instance.AlertAsync(user.ErrorMessage, null, "Ok");
                    return "";
                }

                // Users in these two realms are forced onto the app's own provider value, which
                // Login then leaves out of Settings.Idp.
                if (user.RealmNm == "NWPSC" || user.RealmNm == "NWPCIS")
                    user.IdentityProvider = "talbevia";

                return user.IdentityProvider;
            }
            catch (Exception e)
            {
                IsLoading = false;
                await UserDialogs.Instance.AlertAsync("An unexpected error has occured. Please try again later.", null, "Ok");
                return "";
            }
        }

		/// <summary>
		/// This is async void, so the navigation caller regains control at the first await.
		/// </summary>
		public override async void OnNavigatedTo(NavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);

            if(!App.IsWifiEnabled)
            {
                // On iOS the main page is replaced by a fresh LoginPageRedux before the alert is
                // shown.
                if(Device.OS == TargetPlatform.iOS)
                Application.Current.MainPage = new LoginPageRedux();

				UserDialogs.Instance.Alert("No internet access. Please try again later.");
                return;
            }

            IsLoading = true;

			// RefreshAsync empties AccessToken when validation fails, so the second check below
			// sees whether the token survived.
			if (!String.IsNullOrWhiteSpace(Settings.AccessToken))
			{
				await RefreshAsync();
			}

			// The token is still valid, so the username entry and page colour are hidden and the
			// user is taken in with a "load" parameter. Push registration is updated after that.
			if (!String.IsNullOrWhiteSpace(Settings.AccessToken))
			{
				ShouldShowUserName = false;
				LoginPageColor = Color.Transparent;
				IsLoading = false;
				var navParameters = new NavigationParameters();
				navParameters.Add("load", "load");
				await NavService.Navigate(new Uri("http://www.actioncenter.example/MainNavigationPage/ActionItems", UriKind.Absolute), navParameters);
				UpdatePushNotificationRegistration();
			}
			else
			{
				// Without a valid token, a manager token is fetched, because GetIdpRedirect later
				// sends it as its bearer token.
				await TokenHelper.RequestManagerTokenAsync();
				IsLoading = false;
			}
		}

        private async Task<string> GetUserNameFromUser()
        {
            var result = await UserDialogs.Instance.PromptAsync("Please enter your username", okText: "Ok", placeholder: "Username");
            if (result.Ok && !String.IsNullOrEmpty(result.Text))
                return result.Text;
            else
                return "Not okay";
        }

        /// <summary>
        /// Introspects Settings.AccessToken against the environment's identity server and, on
        /// success, saves the returned claims as CustomClaim objects through App.SaveUserClaims.
        /// Any exception, including no Wi-Fi, empties AccessToken and navigates to the login page.
        /// Nothing is rethrown, so callers detect failure only through the emptied token.
        /// </summary>
        async Task RefreshAsync()
        {
            try
            {
                if (!App.IsWifiEnabled)
                    throw new Exception("No internet access");
                
                string url = null;
                if(App.Environment == "SAT") {
                    url = "https://idsat.example/identity/connect/introspect";
                } else if(App.Environment == "PRD") {
                    url = "https://id.example/identity/connect/introspect";
                }

                var client = new IntrospectionClient(url, "CLIENT_ID", "CLIENT_SECRET", new ModernHttpClient.NativeMessageHandler());

                var request = new IntrospectionRequest
                {
                    Token = Settings.AccessToken
                };

                var response = await client.SendAsync(request);

                if (response.IsError) throw new Exception(response.Error);
                // A response without an error but with an inactive token is handled like an error.
                if (!response.IsActive) throw new Exception("token is not active");

                // get user's identity
                App.SaveUserClaims(response.Claims.Select(claim => new CustomClaim { ClaimType = claim.Item1, ClaimValue = claim.Item2 }).ToList());
            }
            catch (Exception e)
            {
                if (e.Message == "No internet access")
                {
				    Settings.AccessToken = "";
				    NavService.Navigate(new Uri("http://www.actioncenter.example/LoginPageRedux", UriKind.Absolute));
                }
                else
                {
				    Settings.AccessToken = "";
				    NavService.Navigate(new Uri("http://www.actioncenter.example/LoginPageRedux", UriKind.Absolute));
                }

            }
        }

		/// <summary>
		/// The username is trimmed and lowercased, so " JDoe " becomes "jdoe".
		/// </summary>
		public async void Login()
		{
			if (String.IsNullOrWhiteSpace(UserName))
			{
				await UserDialogs.Instance.AlertAsync("You must provide a username.");

				return;
			}
			var name = UserName.Trim().ToLower();

            // Idp is cleared up front so that an early return after this point cannot leave a
            // stale provider behind.
            Settings.Idp = "";

            if (!App.IsWifiEnabled)
            {
                await UserDialogs.Instance.AlertAsync("No internet access.");
                return;
            }

            IsLoading = true;

            var redirectProvider = "";

            // In SAT, names starting with either backslash-terminated prefix skip the lookup and
            // get a fixed provider string. In PRD the same names go through the lookup.
            if (name.StartsWith("azuread\\") && App.Environment == "SAT")
            {
                redirectProvider = "AzureAD";
            }
            else if(name.StartsWith("okta\\") && App.Environment == "SAT")
            {
                redirectProvider = "okta";
            }
            else
            {
                redirectProvider = await GetIdpRedirect(name);
            }

            IsLoading = false;

            // An empty result means GetIdpRedirect has already alerted the user.
            if (string.IsNullOrEmpty(redirectProvider))
                return;

            // The app's own provider value leaves Idp empty; any other provider is stored.
            if (redirectProvider != "talbevia")
                Settings.Idp = redirectProvider;
            
            Settings.LocalUser = name;
            Settings.LoginHint = name;

            // The main page is replaced directly with a new LoginPage rather than reached through
            // NavService.
            Application.Current.MainPage = new LoginPage(NavService, EventAgg);
        }
	}
}
