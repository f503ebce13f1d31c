/*
 * Drives a settings screen where the user picks one scope (a portfolio, a property or a validated
 * user name), switches between the testing and production environments, or logs out. When the
 * screen is shown, OnNavigatedTo refreshes the user flag from Settings and, only when it is set,
 * awaits LoadData, which fills sorted entity lists and matching "Name (Number)" display strings.
 * SaveCommand writes the chosen scope into Settings, re-registers the push token and navigates
 * back with a "load" parameter. The environment toggle asks for confirmation, then publishes
 * EnvironmentChanged and logs out, so the user signs in again against the new environment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using ActionCenter.Events;
using ActionCenter.Helpers;
using ActionCenter.Models;
using ActionCenter.Services;
using Newtonsoft.Json;
using TALBEVIA.ActionCenter.Entities;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Forms;

namespace ActionCenter.ViewModels
{
    public class TalbeviaSelectorViewModel : TalbeviaBindableBase
	{
        private bool _isTalbeviaUser;
        /// <summary>
        /// Arms the confirmation prompt in ShouldBeSat: false until the first assignment, so the
        /// constructor's initial value is stored without asking the user.
        /// </summary>
        private bool _shouldUpdateShouldBeSat;
        private bool _shouldBeSat;
        private string _selectedMask;
        private bool _shouldPortfolioBeVisible;
        private bool _shouldPropertyBeVisible;
        private bool _shouldUserNameBeVisible;
        private string _searchText;
        private bool _isPortfolio;
        private bool _isProperty;
        private bool _isUser;
        private string _loadingText;
        private ObservableCollection<NamedEntity> _properties;
        private string _userName;
        private ObservableCollection<NamedEntity> _portfolios;
        private string _selectedPropertyStr;
        private NamedEntity _selectedProperty;
        private ObservableCollection<string> _portfoliosStr;
        private ObservableCollection<string> _propertiesStr;
        private string _selectedPortfolioStr;
        private NamedEntity _selectedPortfolio;

        public bool IsDanReynoldsOrWestonOrJosh
        {
            get { return false; }
        }
            
        private bool _shouldShowDevOptions = true;
        public bool ShouldShowDevOptions
        {
            // Developer options appear only when both this flag and the user flag are true.
            // Setting this alone never clears the user-flag requirement.
            get { return _shouldShowDevOptions && IsTalbeviaUser; }
            set
            {
                SetProperty(ref _shouldShowDevOptions, value);
            }
        }

        public bool IsTalbeviaUser
        {
            get => _isTalbeviaUser;
            set
            {
                SetProperty(ref _isTalbeviaUser, value);
                // ShouldShowDevOptions depends on this flag, so its bindings must be refreshed
                // whenever the flag changes.
                OnPropertyChanged("ShouldShowDevOptions");
            }
        }

        public bool ShouldBeSat
        {
            get => _shouldBeSat;
            set
            {
                // First call, from the constructor: store the value silently and arm the flag.
                // After this, every real change goes through the dialog below.
                if (!_shouldUpdateShouldBeSat)
                {
                    SetProperty(ref _shouldBeSat, value);
                    _shouldUpdateShouldBeSat = true;
                    return;
                }

                if (value == _shouldBeSat)
                    return;

                // Example: the toggle moves from false to true, so the dialog names "Testing";
                // moving back to false names "Production".
                var envStr = value ? "Testing" : "Production";

                var config = new ConfirmConfig();
                // The dialog is not awaited, so the setter returns before the user answers and
                // _shouldBeSat keeps its old value until the callback runs.
                config.SetAction(b =>
                {
                    if (!b)
                    {
                        // On "No" the field is unchanged, so SetProperty raises nothing; the
                        // explicit notification forces a bound toggle to snap back to the stored
                        // value.
                        value = _shouldBeSat;
                        SetProperty(ref _shouldBeSat, value);
                        OnPropertyChanged(nameof(ShouldBeSat));
                        return;
                    }
                    // Publish and log out only if the value really changed, so a repeated
                    // confirmation does not log the user out twice.
                    if (!SetProperty(ref _shouldBeSat, value))
                        return;

                    EventAgg.GetEvent<EnvironmentChanged>().Publish(value);
                    ExecLogout();
                });
                config.SetMessage(
                        $"Are you sure you want to switch to the {envStr} environment? This will require you to login again.");
                config.UseYesNo();

                UserDialogs.Instance.Confirm(config);
            }
        }

        public string SelectedMask
        {
            get => _selectedMask;
            set => SetProperty(ref _selectedMask, value);
        }

        public bool ShouldPortfolioBeVisible
        {
            get => _shouldPortfolioBeVisible;
            set => SetProperty(ref _shouldPortfolioBeVisible, value);
        }

        public bool ShouldPropertyBeVisible
        {
            get => _shouldPropertyBeVisible;
            set => SetProperty(ref _shouldPropertyBeVisible, value);
        }

        public bool ShouldUserNameBeVisible
        {
            get => _shouldUserNameBeVisible;
            set => SetProperty(ref _shouldUserNameBeVisible, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public bool IsPortfolio
        {
            get => _isPortfolio;
            set => SetProperty(ref _isPortfolio, value);
        }

        public bool IsProperty
        {
            get => _isProperty;
            set => SetProperty(ref _isProperty, value);
        }

        public bool IsUser
        {
            get => _isUser;
            set => SetProperty(ref _isUser, value);
        }

        public string LoadingText
        {
            get => _loadingText;
            set => SetProperty(ref _loadingText, value);
        }

        /// <summary>
        /// Replaced wholesale by LoadData rather than edited in place; the extra notification is
        /// raised for a "PropertyNames" binding name.
        /// </summary>
        public ObservableCollection<NamedEntity> Properties
        {
            get => _properties;
            set
            {
                SetProperty(ref _properties, value);
                OnPropertyChanged("PropertyNames");
            }
        }

        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }
        
        public ObservableCollection<NamedEntity> Portfolios
        {
            get => _portfolios;
            set
            {
                SetProperty(ref _portfolios, value);
                OnPropertyChanged("PortfolioNames");
            }
        }

        public string SelectedPropertyStr
        {
            get => _selectedPropertyStr;
            set => SetProperty(ref _selectedPropertyStr, value);
        }

        public NamedEntity SelectedProperty
        {
            get => _selectedProperty;
            set
            {
                SetProperty(ref _selectedProperty, value);
                // Also notifies bindings of SelectedPropertyStr, but does not assign that string;
                // ExecSave reads only the string.
                OnPropertyChanged(nameof(SelectedPropertyStr));
            }
        }

        public ObservableCollection<string> PortfoliosStr
        {
            get => _portfoliosStr;
            set => SetProperty(ref _portfoliosStr, value);
        }

        public ObservableCollection<string> PropertiesStr
        {
            get => _propertiesStr;
            set => SetProperty(ref _propertiesStr, value);
        }

        public string SelectedPortfolioStr
        {
            get => _selectedPortfolioStr;
            set => SetProperty(ref _selectedPortfolioStr, value);
        }

        public NamedEntity SelectedPortfolio
        {
            get => _selectedPortfolio;
            set
            {
                SetProperty(ref _selectedPortfolio, value);
                // Same pattern as SelectedProperty: raises SelectedPortfolioStr without assigning
                // it.
                OnPropertyChanged(nameof(SelectedPortfolioStr));
            }
        }
        
        public DelegateCommand LogoutCommand { get; set; }

        public DelegateCommand SaveCommand { get; set; }
        
        public TalbeviaSelectorViewModel(INavigationService navigationService, IEventAggregator eventAggregator)
            : base(navigationService, eventAggregator)
        {
            ShouldPortfolioBeVisible = true;
            ShouldPropertyBeVisible = true;
            ShouldUserNameBeVisible = true;

            // The user flag is set before ShouldBeSat so that ShouldShowDevOptions is already
            // correct when the view first binds.
            IsTalbeviaUser = Settings.IsTalbeviaUser;
            ShouldBeSat = IsSat;
            // Keeps the base IsSat in step with any environment switch published later, including
            // the one from this view's own toggle.
            EventAgg.GetEvent<EnvironmentChanged>().Subscribe(b => { IsSat = b; });

            SaveCommand = new DelegateCommand(ExecSave);
            LogoutCommand = new DelegateCommand(ExecLogout);
            
            PropertiesStr = new ObservableCollection<string>();
            PortfoliosStr = new ObservableCollection<string>();

            // "None" is the mask shown before LoadData or OnNavigatedTo finds a saved scope in
            // Settings.
            SelectedMask = "None";

            Properties = new ObservableCollection<NamedEntity>();
            Portfolios = new ObservableCollection<NamedEntity>();

            UserName = "";
            LoadingText = "Loading. Please wait.";
        }

        /// <summary>
        /// Clears both stored tokens before navigating to the login page with an absolute URI, and
        /// resets the badge count to zero so no stale count stays visible.
        /// </summary>
        private void ExecLogout()
        {
            Settings.Token = string.Empty;
            Settings.AccessToken = string.Empty;

            NavService.Navigate(new Uri("http://www.actioncenter.com/LoginPageRedux"), null, null, true);
            Settings.BadgeNumber = 0;
            BadgeNotification.Create().Notify();
        }

        private async void ExecSave()
        {
            // Scope priority: a portfolio wins over a property, which wins over a user name. Only
            // the chosen branch writes its value and TalbeviaAuthority. If all three are blank,
            // nothing is written and the screen simply goes back.
            if(!string.IsNullOrWhiteSpace(SelectedPortfolioStr))
            {
                Settings.TalbeviaPortfolio = SelectedPortfolioStr;
                Settings.TalbeviaAuthority = "portfolio";
            }
            else if (!string.IsNullOrWhiteSpace(SelectedPropertyStr))
            {
                Settings.TalbeviaProperty = SelectedPropertyStr;
                Settings.TalbeviaAuthority = "property";
            }
            else if(!String.IsNullOrWhiteSpace(UserName))
            {
                // User names must be checked by the remote lookup before they are stored. A failed
                // check clears the field and returns, so it skips re-registration and navigation.
                var user = await CheckIfUserNameIsValid(UserName) ;
                if (user.IsError)
                {
                    await UserDialogs.Instance.AlertAsync(user.ErrorMessage, null, "Ok");
                    UserName = "";
                    return;
                }
                Settings.TalbeviaUserId = user.UserId;
                Settings.TalbeviaUser = user.UserNm;
                Settings.TalbeviaAuthority = "username";
            }

            string pushToken = Settings.PushToken;
            // The same push token is passed for both arguments, so the service re-registers the
            // device under the scope just saved.
            await TalbeviaSmartApiService.UpdateRegistrationIdAsync(pushToken, pushToken);

            // The "load" parameter tells the previous page to reload after going back.
            var parameters = new NavigationParameters {{"load", "load"}};
            await NavService.GoBack(parameters, null, true);
        }

        /// <summary>
        /// Never throws: any failure, including no connection, a non-success status or an
        /// unparseable body, is turned into a ManagerUser with IsError set and a generic message.
        /// </summary>
        private async Task<ManagerUser> CheckIfUserNameIsValid(string name)
        {
            try
            {
                // Being offline while a page is shown is routed into the catch by throwing, so it
                // gets the same generic error as any other failure.
                if (!App.IsWifiEnabled && Application.Current.MainPage != null)
                    throw new Exception();
                Uri baseAddress = null;
                // Only "SAT" and "PRD" map to a base address. Any other value leaves it null, the
                // relative "getidp" request then throws, and the catch returns the error result.
                if (App.Environment == "SAT")
                {
                    baseAddress = new Uri("https://apisat.manager.example/manager/user/");
                }
                else if (App.Environment == "PRD")
                {
                    baseAddress = new Uri("https://api.manager.example/manager/user/");
                }

                var httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler())
                {
                    BaseAddress = baseAddress
                };

                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + Settings.ManagerToken);

                // The user name is escaped before it goes into the query string. Example: "a b"
                // becomes "?username=a%20b".
                string query = "?username=" + Uri.EscapeDataString(name);

                var response = await httpClient.GetAsync("getidp" + query);

                // Turns a non-success status into an exception, so it ends up as the generic error
                // result.
                response.EnsureSuccessStatusCode();

                var contents = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ManagerUser>(contents);
            }
            catch (Exception)
            {
                return new ManagerUser {IsError = true, ErrorMessage = "An unexpected error has occured. Please try again later."};
            }
        }

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            IsTalbeviaUser = Settings.IsTalbeviaUser;

            // Without the user flag, lists are not loaded and the mask keeps its previous value.
            if (IsTalbeviaUser)
            {
                await LoadData();
                // Repeats the mask selection that LoadData already made. An authority value other
                // than the three known ones leaves the mask unchanged.
                if (String.IsNullOrWhiteSpace(Settings.TalbeviaAuthority))
                {
                    SelectedMask = "None";
                }
                else
                {
                    switch (Settings.TalbeviaAuthority)
                    {
                        case "portfolio":
                            SelectedMask = Settings.TalbeviaPortfolio;
                            break;
                        case "property":
                            SelectedMask = Settings.TalbeviaProperty;
                            break;
                        case "username":
                            SelectedMask = Settings.TalbeviaUser;
                            break;
                    }
                    
                }
            }

        }
        /// <summary>
        /// The two fetches run one after the other. IsLoading stays true until both have returned;
        /// any exception from them leaves it true.
        /// </summary>
        public async Task LoadData()
        {
            IsLoading = true;

            var properties = await TalbeviaSmartApiService.GetAllPropertiesAsync();
            List<NamedEntity> portfolios = await TalbeviaSmartApiService.GetAllPortfoliosAsync();

            // If both lists are empty, the method returns early: the old collections and the
            // "Loading. Please wait." text are kept, and the mask is not updated.
            if (!properties.Any() && !portfolios.Any())
            {
                IsLoading = false;
                return;
            }

            // Both lists are sorted by Name before the display strings are built, so each string
            // has the same index as its entity in Properties or Portfolios.
            portfolios = portfolios.OrderBy(a => a.Name).ToList();
            properties = properties.OrderBy(a => a.Name).ToList();

            Properties = new ObservableCollection<NamedEntity>(properties);
            Portfolios = new ObservableCollection<NamedEntity>(portfolios);
            
            // Display format is "Name (Number)". Example: an entity named "Oak Plaza" with number
            // 1042 is shown as "Oak Plaza (1042)". This is the text that ExecSave later stores.
            List<string> portfolioNames =
                portfolios.Select(namedEntity => $"{namedEntity.Name} ({namedEntity.Number})")
                .ToList();
            List<string> propertyNames =
                properties.Select(namedEntity => $"{namedEntity.Name} ({namedEntity.Number})")
                .ToList();
            PortfoliosStr = new ObservableCollection<string>(portfolioNames);
            
            PropertiesStr = new ObservableCollection<string>(propertyNames);

            // The prompt changes only after data has arrived, so the pickers read "Select one"
            // only when there is something to choose.
            LoadingText = "Select one";

            // Shows the saved scope name for the stored authority ("portfolio", "property" or
            // "username"), or "None" when no authority is saved.
            if (String.IsNullOrWhiteSpace(Settings.TalbeviaAuthority))
            {
                SelectedMask = "None";
            }
            else
            {
                switch (Settings.TalbeviaAuthority)
                {
                    case "portfolio":
                        SelectedMask = Settings.TalbeviaPortfolio;
                        break;
                    case "property":
                        SelectedMask = Settings.TalbeviaProperty;
                        break;
                    case "username":
                        SelectedMask = Settings.TalbeviaUser;
                        break;
                }

            }

            IsLoading = false;
        }
    }
}
