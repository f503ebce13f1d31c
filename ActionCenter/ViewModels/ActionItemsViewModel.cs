/*
 * Backs a list page of prebilling and utility-alert action items, with a contact card for two
 * contacts (the Psr and Am fields) taken from the user's properties. On navigation it first
 * restores contacts, flags and cached collections from Settings and App. Then, depending on the
 * navigation parameters, it refreshes the access token, reloads from the API service, or removes a
 * "knocked" item. LoadData hooks each item's PropertyChanged to ItemChanged so the selection flags
 * stay current, and sets the launcher badge to the item count. Most XAML flags are computed
 * getters that raise no notification of their own, so UpdateProperties must run after any state
 * change they read.
 */
namespace ActionCenter.ViewModels
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net.Http;
    using ActionCenter.Events;
    using ActionCenter.Helpers;
    using ActionCenter.Models;
    using ActionCenter.Services;
    using ActionCenter.Views;
    using Xamarin.Forms.Xaml;
    using IdentityModel.Client;
    using Acr.UserDialogs;
    using TALBEVIA.ActionCenter.Entities;
    using TALBEVIA.ActionCenter.Entities.Enums;
    using TALBEVIA.ActionCenter.Entities.ServerToClientEntities;
    using ModernHttpClient;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Navigation;
    using XLabs.Ioc;
    using Xamarin.Forms;
    using System.Threading.Tasks;
    #endregion

    /// <summary>
    /// SetProperty, OnPropertyChanged, IsLoading, NavService, EventAgg, NavEnabled and IsSat are
    /// used without being declared in this class, so they come through the base type.
    /// </summary>
    public class ActionItemsViewModel : TalbeviaBindableBase
    {
        #region Fields

        private bool _isPropertyManager;
        private bool _isTalbeviaUser;
        private bool _isActionGrp;
        /// <summary>
        /// The constructor gives this a placeholder Prebilling item, so PrebillingSwiped and
        /// UtilityAlertSwiped have an item to read before any real swipe.
        /// </summary>
        private ActionItem _swipedItem;
        private bool _isPrebillingSwiped;
        private bool _isUtilityAlertSwiped;
        /// <summary>
        /// Kept as the opposite of _isActionGrp by ExecGroupBy and the constructor. The public
        /// getter also requires at least one action item.
        /// </summary>
        private bool _isNotActionGrp;
        private bool _multiSelect;
        private string _loadText;
        private string _resolveStr;
        private string _selectStr;
        private string _groupStr;
        /// <summary>
        /// Replaced with a new collection rather than edited in place. Only non-empty results
        /// replace it in LoadData and OnNavigatedTo.
        /// </summary>
        private ObservableCollection<PropertyDetail> _properties;
        private ObservableCollection<ActionItem> _actionItems;
        private string _psrName;
        private string _psrPhone;
        private string _psrEmail;
        private string _amName;
        private string _amPhone;
        private string _amEmail;

        #endregion

        #region Update

        /// <summary>
        /// Raises change notifications for every computed flag and contact field at once, because
        /// those getters depend on fields whose setters do not notify them. Call it after
        /// IsLoading, ActionItems or the grouping flags change, or the view keeps stale visibility.
        /// </summary>
        private void UpdateProperties()
        {
            OnPropertyChanged("ShouldAMCardBeShown");
            OnPropertyChanged("ShouldAMCardBeHidden");
            OnPropertyChanged("ShouldActionListBeShown");
            OnPropertyChanged("ShouldPropertyListBeShown");
            OnPropertyChanged("ShouldShowNoActions");
            OnPropertyChanged("ShouldShowOnLoadOrNone");
            OnPropertyChanged("AreNoActionItems");
            OnPropertyChanged("AreThereAnyActionItems");
            OnPropertyChanged("AreAnySelected");
            OnPropertyChanged("AreAnyPrebillingSelected");
            OnPropertyChanged("AreAnyUtilitySelected");
            OnPropertyChanged("PrebillingSwiped");
            OnPropertyChanged("PsrName");
            OnPropertyChanged("PsrEmail");
            OnPropertyChanged("PsrPhone");
            OnPropertyChanged("AmName");
            OnPropertyChanged("AmEmail");
            OnPropertyChanged("AmPhone");
        }

        #endregion

        #region XAML properties

        /// <summary>
        /// This flag and ShouldAMCardBeHidden are always opposites of each other, both derived from
        /// IsPropertyManager.
        /// </summary>
        public bool ShouldAMCardBeShown
        {
            get { return !IsPropertyManager; }
        }

        public bool ShouldAMCardBeHidden
        {
            get { return IsPropertyManager; }
        }
        public bool ShouldActionListBeShown
        {
            get
            {
                // True only when grouped by type and there is at least one real item. For example,
                // with "Type" chosen and three items, the action list shows and the property list
                // hides.
                return IsActionGrp && AreThereAnyActionItems;
            }
        }
        public bool ShouldPropertyListBeShown
        {
            get
            {
                // The property-grouped list needs the opposite grouping flag. IsNotActionGrp
                // already returns false when there are no items.
                return IsNotActionGrp && AreThereAnyActionItems;
            }
        }
        public bool ShouldShowNoActions
        {
            get
            {
                // While loading, the "no actions" message stays hidden even though ActionItems was
                // just emptied. For example, IsLoading true with zero items gives false here but
                // true for ShouldShowOnLoadOrNone.
                return !IsLoading && AreNoActionItems;
            }
        }

        public bool ShouldShowOnLoadOrNone
        {
            get
            {
                return IsLoading || AreNoActionItems;
            }
        }
        public bool AreNoActionItems
        {
            get
            {
                return !AreThereAnyActionItems;
            }
        }

        /// <summary>
        /// On iOS a collection whose first element has Description "Dummy" counts as empty. On
        /// every other platform any element counts.
        /// </summary>
        public bool AreThereAnyActionItems
        {
            get
            {
                // For iOS.
                if (Device.OS == TargetPlatform.iOS)
                {
                    return ActionItems != null &&
                        ActionItems.Any() &&
                        ActionItems[0].Description != "Dummy";
                }

                // For Android.
                else
                {
                    return ActionItems != null
                        && ActionItems.Any();
                }
            }
        }

        public bool AreAnySelected
        {
            get
            {
                // Scans every item on each read. ItemChanged raises this and the next two flags
                // whenever any item's property changes, so selection toggles update bindings.
                return ActionItems.Any(x => x.IsSelected);
            }
        }

        public bool AreAnyPrebillingSelected
        {
            get
            {
                return ActionItems.Any(x => x.IsSelected
                    && x.ActionType == ActionItemType.Prebilling);
            }
        }

        public bool AreAnyUtilitySelected
        {
            get
            {
                return ActionItems.Any(x => x.IsSelected
                    && x.ActionType == ActionItemType.UtilityAlert);
            }
        }

        public bool PrebillingSwiped
        {
            // Reads SwipedItem directly. It relies on SwipedItem never being null, which the
            // constructor's placeholder provides.
            get { return SwipedItem.ActionType == ActionItemType.Prebilling; }
        }

        public bool UtilityAlertSwiped
        {
            get { return SwipedItem.ActionType == ActionItemType.UtilityAlert; }
        }

        public bool IsPropertyManager
        {
            get { return _isPropertyManager; }
            set { SetProperty(ref _isPropertyManager, value); }
        }

        public bool IsTalbeviaUser
        {
            get { return _isTalbeviaUser; }
            set { SetProperty(ref _isTalbeviaUser, value); }
        }

        public bool IsActionGrp
        {
            get { return _isActionGrp; }
            set { SetProperty(ref _isActionGrp, value); }
        }

        public ActionItem SwipedItem
        {
            get { return _swipedItem; }
            set 
            { 
                // Raises both swipe flags as well, since their getters derive from this item and
                // have no notifying setter.
                SetProperty(ref _swipedItem, value);
                OnPropertyChanged("PrebillingSwiped");
                OnPropertyChanged("UtilityAlertSwiped");
            }
        }

        public bool IsPrebillingSwiped
        {
            get { return _isPrebillingSwiped; }
            set { SetProperty(ref _isPrebillingSwiped, value); }
        }

        public bool IsUtilityAlertSwiped
        {
            get { return _isUtilityAlertSwiped; }
            set { SetProperty(ref _isUtilityAlertSwiped, value); }
        }

        public bool IsNotActionGrp
        {
            // Returns false when the list is empty, even if the stored flag is true.
            get { return _isNotActionGrp && AreThereAnyActionItems; }
            set { SetProperty(ref _isNotActionGrp, value); }
        }

        public bool MultiSelect
        {
            get { return _multiSelect; }
            set { SetProperty(ref _multiSelect, value); }
        }

        public string LoadText
        {
            get { return _loadText; }
            set { SetProperty(ref _loadText, value); }
        }

        public string ResolveStr
        {
            get { return _resolveStr; }
            set { SetProperty(ref _resolveStr, value); }
        }

        public string SelectStr
        {
            get { return _selectStr; }
            set { SetProperty(ref _selectStr, value); }
        }

        public string GroupStr
        {
            get { return _groupStr; }
            set { SetProperty(ref _groupStr, value); }
        }

        public ObservableCollection<PropertyDetail> Properties
        {
            get { return _properties; }
            set { SetProperty(ref _properties, value); }
        }

        public ObservableCollection<ActionItem> ActionItems
        {
            get { return _actionItems; }
            set { SetProperty(ref _actionItems, value, "ActionItems"); }
        }

        public string PsrName
        {
            get { return _psrName; }
            set { SetProperty(ref _psrName, value); }
        }

        public string PsrPhone
        {
            get { return _psrPhone; }
            set { SetProperty(ref _psrPhone, value); }
        }

        public string PsrEmail
        {
            get { return _psrEmail; }
            set { SetProperty(ref _psrEmail, value); }
        }
        public string AmName
        {
            get { return _amName; }
            set { SetProperty(ref _amName, value); }
        }

        public string AmPhone
        {
            get { return _amPhone; }
            set { SetProperty(ref _amPhone, value); }
        }

        public string AmEmail
        {
            get { return _amEmail; }
            set { SetProperty(ref _amEmail, value); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// All six commands are created in the constructor and bound from XAML. The two string
        /// commands receive the phone number or email address as their parameter.
        /// </summary>
        public DelegateCommand<string> PhoneCommand { get; set; }
        public DelegateCommand<string> EmailCommand { get; set; }
        public DelegateCommand HamburgerCommand { get; set; }
        public DelegateCommand GroupByCommand { get; set; }
        public DelegateCommand ForwardCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }

        #endregion

        #region Command Methods

        /// <summary>
        /// Builds a plain-text summary of every selected item and opens an email draft with it. It
        /// does nothing when nothing is selected.
        /// </summary>
        private void ExecForward()
        {
            // Create email draft.
            var emailSrv = Resolver.Resolve<IEmailService>();

            // The query is deferred, so it is evaluated again by the foreach below against the
            // current selection.
            var selectedItems = ActionItems.Where(i => i.IsSelected);
            if (!selectedItems.Any())
            {
                return;
            }

            string selectedItemsStr = "";

            // Starts the body with three newline-plus-space pairs, leaving blank lines above the
            // list in the draft.
            for (int i = 0; i < 3; i++)
            {
                selectedItemsStr = selectedItemsStr + Environment.NewLine + " ";
            }

            foreach (var selectedItem in selectedItems)
            {
                var details = selectedItem.Details;

                if (selectedItem.ActionType == ActionItemType.Prebilling)
                {
                    object billMonthObj;
                    var prebillPeriodStr = PeriodHelper(selectedItem);

                    // If "Bill Month" is present, only the text before its first space is kept.
                    // For example, "1/31/2017 12:00:00 AM" becomes "1/31/2017". Without the key,
                    // the line omits the month.
                    if (details.TryGetValue("Bill Month", out billMonthObj))
                    {
                        var billMonth = billMonthObj.ToString().Split(' ')[0];

                        selectedItemsStr += "    " + $"{billMonth} {selectedItem.ActionTypeStr} for {selectedItem.Property}";
                    }
                    else
                    {
                        selectedItemsStr += "    " + $"{selectedItem.ActionTypeStr} for {selectedItem.Property}";
                    }

                    selectedItemsStr += Environment.NewLine;

                    // The period line is added only when PeriodHelper found both period keys.
                    if (!string.IsNullOrWhiteSpace(prebillPeriodStr))
                    {
                        selectedItemsStr += "    " + $"Period: {prebillPeriodStr}";

                        selectedItemsStr += Environment.NewLine;
                    }

                    object createdOnObj;

                    if (details.TryGetValue("Created On", out createdOnObj))
                    {
                        var createdDate = createdOnObj.ToString();

                        selectedItemsStr += "    " + $"Created on {createdDate}";
                    }

                    // Two newlines separate this item from the next one in the body.
                    selectedItemsStr += Environment.NewLine + Environment.NewLine;
                }
                else if (selectedItem.ActionType == ActionItemType.UtilityAlert)
                {
                    // Utility alert headers are written without the four-space indent used for
                    // prebilling headers.
                    selectedItemsStr += $"{selectedItem.ActionTypeStr} for {selectedItem.Property}";
                    selectedItemsStr += Environment.NewLine;

                    object acctNum, url;

                    // The account line appears only when both the account number and the URL are
                    // present.
                    if (details.TryGetValue("AccountNumber", out acctNum)
                        && details.TryGetValue("URL", out url))
                    {
                        selectedItemsStr += "    " + $"{acctNum} {url}";
                        selectedItemsStr += Environment.NewLine;
                    }

                    var alertPeriodStr = ServicePeriodHelper(selectedItem);

                    if (!string.IsNullOrWhiteSpace(alertPeriodStr))
                    {
                        selectedItemsStr += "    " + $"Period: {alertPeriodStr}";
                        selectedItemsStr += Environment.NewLine;
                    }

                    object alertCreationObj;

                    // Like the bill month, the process date keeps only its text before the first
                    // space, dropping any time part.
                    if (details.TryGetValue("ProcessDate", out alertCreationObj))
                    {
                        var alertCreationStr = alertCreationObj.ToString().Split(' ')[0];

                        selectedItemsStr += "    " + $"Created on {alertCreationStr}";
                        selectedItemsStr += Environment.NewLine;
                    }

                    object alertCommodityObj, alertUomObj, alertPreviousObj, alertNewObj, alertPercentObj;

                    // The whole summary block is added only when all five keys exist. If any one
                    // is missing, no summary lines are written at all.
                    if (details.TryGetValue("ServiceType", out alertCommodityObj)
                        && details.TryGetValue("UOM", out alertUomObj)
                        && details.TryGetValue("LastBillCurrentCharges", out alertPreviousObj)
                        && details.TryGetValue("CurrentCharges", out alertNewObj)
                        && details.TryGetValue("ConsumptionPercentVarPriorPeriod", out alertPercentObj))
                    {
                        selectedItemsStr += "    " + "Alert Summary - ";
                        selectedItemsStr += Environment.NewLine;
                        selectedItemsStr += "        " + $"Alert Type: {alertCommodityObj} ({alertUomObj.ToString().Trim()})";
                        selectedItemsStr += Environment.NewLine;
                        selectedItemsStr += "        " + $"Last Bill: {alertPreviousObj}";
                        selectedItemsStr += Environment.NewLine;
                        selectedItemsStr += "        " + $"This Bill: {alertNewObj}";
                        selectedItemsStr += Environment.NewLine;
                        decimal asPercent;

                        // The percentage is treated as a fraction and printed with one decimal.
                        // For example, "0.125" prints as 12.5 percent, with the sign placed by the
                        // current culture. Values that do not parse leave out the Change line.
                        if (decimal.TryParse(alertPercentObj.ToString(), out asPercent))
                        {
                            selectedItemsStr += "        " + $"Change: {asPercent:P1}";
                            selectedItemsStr += Environment.NewLine;
                        }
                    }

                    selectedItemsStr += Environment.NewLine + Environment.NewLine;
                }
            }

            // The built text goes in the second argument with empty strings elsewhere.
            // ExecEmailCommand passes the address in the fourth argument instead.
            emailSrv.ShowDraft(string.Empty, selectedItemsStr, true, string.Empty);

        }

        /// <summary>
        /// Flips between grouping by type and by property, keeping the two flags opposite. It
        /// stores "Type" or "Property" in Settings, where the constructor reads it back on the next
        /// creation.
        /// </summary>
        private void ExecGroupBy()
        {
            IsActionGrp = !IsActionGrp;
            IsNotActionGrp = !IsActionGrp;
            GroupStr = IsActionGrp ? "Type" : "Property";
            Settings.GroupedByChoice = GroupStr;
            UpdateProperties();
        }

        private async void ExecHamburger()
        {
            await NavService.Navigate("TalbeviaSelector");
        }

        /// <summary>
        /// On iOS it asks for confirmation first and dials through the DependencyService phone
        /// service, ignoring any exception. On Android it dials at once through the resolved XLabs
        /// device. On any other platform it does nothing.
        /// </summary>
        private async void ExecPhoneCommand(string phoneNumber)
        {
            if (Device.OS == TargetPlatform.iOS)
            {
                try
                {
                    var phoneService = DependencyService.Get<IPhoneService>();

                    var answer = await
                              UserDialogs.Instance.ConfirmAsync($"Call {phoneNumber}?",
                                  okText: "Yes", cancelText: "No");

                    // A "No" answer, or no registered phone service, means no call.
                    if (answer && phoneService != null)
                    {
                        phoneService.Call(phoneNumber);
                    }

                }
                catch (Exception)
                {
                    // ignored
                }
            }

            else if (Device.OS == TargetPlatform.Android)
            {
                var device = Resolver.Resolve<XLabs.Platform.Device.IDevice>();

                if (device != null && device.PhoneService != null)
                {
                    device.PhoneService.DialNumber(phoneNumber);
                }
            }
        }

        /// <summary>
        /// Shows a three-second error when no email service is registered or it reports it cannot
        /// send. Otherwise it opens a draft addressed to the given contact.
        /// </summary>
        private void ExecEmailCommand(string emailAddress)
        {
            var svc = DependencyService.Get<IEmailService>();

            if (svc == null || !svc.CanSend)
            {
                UserDialogs.Instance.ShowError("Cannot open the email service", 3000);
                return;
            }
            svc.ShowDraft(null, null, false, emailAddress);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reloads items and properties from the API service. The order of steps matters: the
        /// loading flags are shown, the list is cleared, data is fetched, items are prepared,
        /// contacts are picked, and then the badge is updated.
        /// </summary>
        public async Task LoadData()
        {
            // Runs before the try block, so a failure here is not caught by the handler below.
            await App.SaveUtilityResponses();

            try
            {

                IsLoading = true;
                UpdateProperties();

                // The list is emptied before fetching. If a later step throws, the view is left
                // with an empty list and the alert.
                ActionItems = new ObservableCollection<ActionItem>();

                // The two requests run one after the other, not in parallel.
                var actions = await TalbeviaSmartApiService.GetActionItemsAsync();
                var properties = await TalbeviaSmartApiService.GetPropertiesAsync();

                // An empty or null property result keeps the previous Properties and contact
                // values.
                if (properties != null && properties.Any())
                {
                    Properties = new ObservableCollection<PropertyDetail>(properties);
                    GetCsrAttributes(properties);
                }


                if (actions != null && actions.Any())
                {
                    foreach (var actionItem in actions)
                    {
                        // Every loaded item is subscribed so that selection changes refresh
                        // AreAnySelected and the related flags.
                        actionItem.PropertyChanged += ItemChanged;

                        if (actionItem.ActionType == ActionItemType.Prebilling)
                        {
                            actionItem.SetPrebillingAttributes();
                        }
                        else if (actionItem.ActionType == ActionItemType.UtilityAlert)
                        {
                            actionItem.SetUtilityAttributes();
                        }
                        actionItem.ChangeActTypeStr();
                    }

                    // Items are replaced only when the API returned some. Otherwise the collection
                    // stays empty from the step above.
                    ActionItems = new ObservableCollection<ActionItem>(actions);
                }

                    // The user counts as a property manager when the token says so or when the two
                    // contact names are equal. For example, if no property had complete contacts
                    // and both names still hold the constructor's single space, they match and the
                    // AM card is hidden.
                    IsPropertyManager = TokenHelper.IsPropertyManager() || (PsrName == AmName);

                IsTalbeviaUser = Settings.IsTalbeviaUser;
                IsLoading = false;
                UpdateProperties();

                // Update the app launcher icon badge.
                Settings.BadgeNumber = ActionItems.Count;
                BadgeNotification.Create().Notify();
            }
            catch (Exception)
            {
                IsLoading = false;
                UpdateProperties();
                UserDialogs.Instance.Alert("Unable to load your action items. Please try again later.");
            }
        }

        /// <summary>
        /// Ignores null items, a null list, or items not in the list, so a repeated removal is
        /// harmless and changes no badge.
        /// </summary>
        public void RemoveActionItem(ActionItem actionItem)
        {
            if (ActionItems == null || actionItem == null || !ActionItems.Contains(actionItem))
            {
                return;
            }

            ActionItems.Remove(actionItem);

            // Update the app launcher icon badge.
            Settings.BadgeNumber--;
            BadgeNotification.Create().Notify();

            UpdateProperties();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Saves non-empty collections to App so OnNavigatedTo can show them at once on return. It
        /// also stores the user flag and the inverse of IsPropertyManager in Settings.
        /// </summary>
        public override void OnNavigatedFrom(NavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Cache views.
            if (ActionItems != null && ActionItems.Any())
            {
                App.CacheActions(ActionItems);
            }

            if (Properties != null && Properties.Any())
            {
                App.CacheProperties(Properties);
            }

            // Persist settings.
            Settings.IsTalbeviaUser = IsTalbeviaUser;
            Settings.ShouldAmBeShown = !IsPropertyManager;
        }

        /// <summary>
        /// Shows cached state first. It then acts on the parameters in this order: token refresh,
        /// full load, then removal of a knocked item.
        /// </summary>
        public async override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Grab data from cache.
            PsrName = Settings.PsrName;
            PsrEmail = Settings.PsrEmail;
            PsrPhone = Settings.PsrPhone;
            AmName = Settings.AmName;
            AmEmail = Settings.AmEmail;
            AmPhone = Settings.AmPhone;
            IsTalbeviaUser = Settings.IsTalbeviaUser;
            // The stored flag is the inverse of ShouldAmBeShown. When it says to show the card,
            // the manager test is run again, so it can only switch the card off.
            IsPropertyManager = !Settings.ShouldAmBeShown;
            if (!IsPropertyManager)
            {
                IsPropertyManager = TokenHelper.IsPropertyManager() || (PsrName == AmName);
            }

            // Grab views from cache.
            if (App.ActionItemCache != null && App.ActionItemCache.Any())
            {
                ActionItems = new ObservableCollection<ActionItem>(App.ActionItemCache);
            }

            if (App.PropertiesCache != null && App.PropertiesCache.Any())
            {
                Properties = new ObservableCollection<PropertyDetail>(App.PropertiesCache);
                GetCsrAttributes(Properties.ToList());
            }

            UpdateProperties();

            // Without parameters the page shows cached data only, and no network call is made.
            if (parameters == null)
            {
                return;
            }

            if (parameters.ContainsKey("refreshToken"))
            {
                await RefreshToken();
            }

            if (parameters.ContainsKey("load"))
            {
                await LoadData();
                // Cleared even when LoadData failed, because LoadData catches its own errors.
                Settings.ShouldRefresh = false;
            }

            object knockedParam;

            // A "knock" parameter that is not an ActionItem is ignored.
            if (parameters.TryGetValue("knock", out knockedParam))
            {
                var actionItem = knockedParam as ActionItem;

                if (actionItem != null)
                {
                    RemoveActionItem(actionItem);
                }
            }
            UpdateProperties();
        }

        #endregion

        #region Construction

        /// <summary>
        /// Wires events and commands, restores the grouping choice, and seeds placeholder contacts
        /// and a placeholder swiped item, so bindings have values before the first navigation.
        /// </summary>
        public ActionItemsViewModel(INavigationService navigationService, IEventAggregator eventAggregator) : base(navigationService, eventAggregator)
        {
            NavEnabled = true;

           // Subscribe to events.
            EventAgg.GetEvent<LoggedInEvent>().Subscribe(HandleLoginEvent);
            EventAgg.GetEvent<KnockedActionItemEvent>().Subscribe(HandleKnockedActionItem);

            EventAgg.GetEvent<EnvironmentChanged>().Subscribe(b => IsSat = b);
            MessagingCenter.Subscribe<LoginPageReduxViewModel>(this, "load", Login);

            // XAML Properties.
            Properties = new ObservableCollection<PropertyDetail>();
            ActionItems = new ObservableCollection<ActionItem>();
            PhoneCommand = new DelegateCommand<string>(ExecPhoneCommand);
            EmailCommand = new DelegateCommand<string>(ExecEmailCommand);
            HamburgerCommand = new DelegateCommand(ExecHamburger);
            GroupByCommand = new DelegateCommand(ExecGroupBy);
            ForwardCommand = new DelegateCommand(ExecForward);
            RefreshCommand = new DelegateCommand(Refresh);
            IsLoading = false;
            MultiSelect = false;
            IsPrebillingSwiped = false;
            IsUtilityAlertSwiped = false;

            // With no saved choice it groups by type. A saved value other than "Type" or
            // "Property" leaves both grouping flags false.
            GroupStr = Settings.GroupedByChoice ?? "Type";

            if (GroupStr == "Property")
            {
                IsActionGrp = false;
                IsNotActionGrp = true;
                UpdateProperties();
            }
            else if (GroupStr == "Type")
            {
                IsActionGrp = true;
                IsNotActionGrp = false;
                UpdateProperties();
            }

            // Single spaces rather than empty strings. OnNavigatedTo overwrites them from
            // Settings.
            AmEmail = " ";
            AmPhone = " ";
            AmName = " ";
            PsrEmail = " ";
            PsrPhone = " ";
            PsrName = " ";
            // Placeholder so the swipe flags can be read before any real swipe. RejectPrebill
            // would act on it if called without a real swipe.
            SwipedItem = new ActionItem
            {
                ActionType = ActionItemType.Prebilling
            };
            LoadText = "Inverting the flux capacitor. . .";
        }
        #endregion

        #region Event Handlers

        private void Login(LoginPageReduxViewModel obj)
        {
            HandleLoginEvent(null);
        }

        private void HandleKnockedActionItem(ActionItem knock)
        {
            RemoveActionItem(knock);
        }

        /// <summary>
        /// The argument is ignored. Both login paths reload the page the same way.
        /// </summary>
        private void HandleLoginEvent(string obj)
        {
            Refresh();
        }

        /// <summary>
        /// async void so it can serve as the RefreshCommand target and an event handler. LoadData
        /// handles its own exceptions.
        /// </summary>
        public async void Refresh()
        {
            // Refresh the entire page.
            await LoadData();
        }

        #endregion

        #region Service Access

        /// <summary>
        /// Reach out to identity server to refresh token.
        /// </summary>
        private async Task RefreshAsync()
        {
            // Any failure, including no Wi-Fi, an error response or an inactive token, clears
            // Settings.AccessToken. RefreshToken checks that value afterwards to decide what
            // happens next.
            try
            {
                // Check connectivity.
                if (!App.IsWifiEnabled)
                {
                    throw new Exception("No internet access");
                }

                string identityUri = null;

                // The introspection endpoint is chosen from App.Environment. Only "SAT" and "PRD"
                // set one.
                if (App.Environment == "SAT")
                {
                    identityUri = "https://idsat.identity.example/identity/connect/introspect";
                }
                else if (App.Environment == "PRD")
                {
                    identityUri = "https://id.identity.example/identity/connect/introspect";
                }

                IntrospectionClient identityClient =
                    new IntrospectionClient(
                        identityUri,
                        "YOUR_CLIENT_ID",
                        "YOUR_CLIENT_SECRET",
                        new NativeMessageHandler()
                        );

                // The token sent for checking is the one currently stored in Settings.
                var response = await identityClient.SendAsync(new IntrospectionRequest { Token = Settings.AccessToken });

                if (response.IsError)
                {
                    throw new Exception(response.Error);
                }

                if (!response.IsActive)
                {
                    throw new Exception("token is not active");
                }

                // Each claim tuple becomes a CustomClaim, type from the first element and value
                // from the second, before being saved on App.
                var claims = from claim
                        in response.Claims
                             select new CustomClaim
                             {
                                 ClaimType = claim.Item1,
                                 ClaimValue = claim.Item2
                             };

                App.SaveUserClaims(claims.ToList());
            }

            catch (Exception)
            {
                Settings.AccessToken = "";
            }
        }

        /// <summary>
        /// Update push notification registration.
        /// </summary>
        private async void UpdatePushNotificationRegistration()
        {
            // PushToken holds the registered token and NewPushToken holds a pending one. "None"
            // means nothing is pending and "Unregistered" means notifications were turned off. For
            // example, an empty old token with new "abc" stores "abc" and posts it. An old "abc"
            // with new "def" posts "abc" again, then updates it to "def".
            var oldPush = Settings.PushToken;

            if (!string.IsNullOrWhiteSpace(oldPush))
            {
                await TalbeviaSmartApiService.PostRegistrationIdAsync(oldPush);
            }

            var newPush = Settings.NewPushToken;

            // Nothing pending, or the pending token equal to the registered one, needs no server
            // call.
            if (newPush == "None" || newPush == oldPush)
            {
                // Exit.
                return;
            }

            if (newPush == "Unregistered")
            {
                // Turned off notifications.
                Settings.NewPushToken = "None";
                return;
            }

            if (string.IsNullOrWhiteSpace(oldPush))
            {
                // New registration.
                Settings.PushToken = newPush;
                Settings.NewPushToken = "None";
                await TalbeviaSmartApiService.PostRegistrationIdAsync(newPush);

            }
            else
            {
                // Updated registration.
                await TalbeviaSmartApiService.UpdateRegistrationIdAsync(oldPush, newPush);
                Settings.PushToken = newPush;
                Settings.NewPushToken = "None";
            }
        }

        #endregion

        #region Service Consumption

        /// <summary>
        /// Extracts the service period string.
        /// </summary>
        /// <param name="selectedItem"> The selected action item. </param>
        /// <returns> The service period string. </returns>
        private string ServicePeriodHelper(ActionItem selectedItem)
        {
            // Returns "start - end" with times removed, only when both ServiceFrom and ServiceTo
            // exist and both parse as dates. Otherwise it returns an empty string, which
            // ExecForward treats as no period.
            var details = selectedItem.Details;

            string period = "";

            object serviceFromObj;
            object serviceToObj;

            if (details.TryGetValue("ServiceFrom", out serviceFromObj)
                && details.TryGetValue("ServiceTo", out serviceToObj))
            {
                DateTime from;
                DateTime to;

                if (DateTime.TryParse(serviceFromObj.ToString(), out from) &&
                    DateTime.TryParse(serviceToObj.ToString(), out to))
                {
                    var start = StringHelpers.GetDateWithoutTime(from);
                    var end = StringHelpers.GetDateWithoutTime(to);

                    period = $"{start} - {end}";
                }
            }

            return period;
        }

        /// <summary>
        /// Extracts the prebill period string.
        /// </summary>
        /// <param name="selectedItem"> The selected action item. </param>
        /// <returns> The prebill period string. </returns>
        public static string PeriodHelper(ActionItem selectedItem)
        {
            // Unlike ServicePeriodHelper, it does not parse dates. Both raw values go through
            // StringHelpers.HelpFormatDate, and if either key is missing it returns an empty
            // string.
            var details = selectedItem.Details;

            string period = "";

            object perBegObj;
            object perEndObj;

            if (details.TryGetValue("PerBegDt", out perBegObj)
                && details.TryGetValue("PerEndDt", out perEndObj))
            {
                var start = StringHelpers.HelpFormatDate(perBegObj.ToString());
                var end = StringHelpers.HelpFormatDate(perEndObj.ToString());

                period = $"{start} - {end}";
            }

            return period;
        }

        /// <summary>
        /// Tries to keep the stored token first and falls back to the login flow. It returns early
        /// when offline or when the token survives introspection.
        /// </summary>
        private async Task RefreshToken()
        {
            if (!App.IsWifiEnabled)
            {
                // Exit the LoginPageRedux view.
                if (Device.OS == TargetPlatform.iOS)
                {
                    // On iOS the main page is replaced with a new ActionItems page, which drops
                    // the login page from view.
                    Application.Current.MainPage = new ActionItems();
                }

                UserDialogs.Instance.Alert("No internet access. Please try again later.");
                return;
            }

            IsLoading = true;

            // Introspection runs only when a token exists. RefreshAsync clears it on failure, so
            // the next check sees the outcome.
            if (!string.IsNullOrWhiteSpace(Settings.AccessToken))
            {
                await RefreshAsync();
            }

            // Second pass.
            if (!string.IsNullOrWhiteSpace(Settings.AccessToken))
            {
                // Push registration is started but not awaited, because that method is async void.
                IsLoading = false;
                UpdatePushNotificationRegistration();

                // Exit the login page only if we got the new token.
                return;
            }

            // Third pass.
            // Use the login web view page.
            await TokenHelper.RequestManagerTokenAsync();
            IsLoading = false;

            await NavService.Navigate(new Uri("http://www.actioncenter.com/LoginPageRedux", UriKind.Absolute));
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Caches both collections before checking the argument, so even a null item refreshes the
        /// caches.
        /// </summary>
        public async void NavigateToActionItem(ActionItem actionItem)
        {
            // Cache views.
            App.CacheActions(ActionItems);
            App.CacheProperties(Properties);

            if (actionItem == null)
            {
                return;
            }

            var navParams = new NavigationParameters { { "ActionItem", actionItem } };

            switch (actionItem.ActionType)
            {
                // Items of type None lead nowhere.
                case ActionItemType.None:
                    break;
                case ActionItemType.Prebilling:
                    await NavService.Navigate("PrebillingTabbedPage", navParams);
                    break;
                case ActionItemType.UtilityAlert:
                    // Utility alerts also receive the PSR email address. iOS navigates through
                    // MainNavigationPage, while other platforms navigate to the page directly.
                    navParams.Add("EmailAddress", PsrEmail);
                    await NavService.Navigate(Device.OS == TargetPlatform.iOS
                        ? "MainNavigationPage/UtilityAlert"
                        : "UtilityAlert", 
                        navParams);
                    // The same parameter set is also published as an event after navigation
                    // completes.
                    EventAgg.GetEvent<UtilityAlertEvent>().Publish(navParams);
                    break;
            }
        }

        /// <summary>
        /// Applies only to a swiped prebilling item. It asks for a reason, then optional notes, and
        /// removes the item only after the server accepts the rejection.
        /// </summary>
        public async Task RejectPrebill()
        {
            if (SwipedItem.ActionType != ActionItemType.Prebilling)
            {
                return;
            }

            var selectedRejectionReason = await
                UserDialogs.Instance.ActionSheetAsync("Please select a reason",
                "Cancel",
                null,
                TALBEVIA.ActionCenter.Entities.Constants.PrebillRejectionReasons.ToArray());

            // Choosing Cancel, or getting a blank result, stops before any prompt or server call.
            if (string.IsNullOrWhiteSpace(selectedRejectionReason) || selectedRejectionReason == "Cancel")
            {
                return;
            }

            var noteResponse = await
                UserDialogs.Instance.PromptAsync("Would you like to add any notes?",
                null,
                "Yes",
                "No",
                "Notes",
                InputType.Default);

            // Answering "No", or getting no response, sends an empty note rather than null.
            var notes = noteResponse != null && noteResponse.Ok ? noteResponse.Text : "";

            if (!await TalbeviaSmartApiService.RejectPrebillingAsync(SwipedItem.InstanceId,
                    ActionItemHelpers.GetPropertyId(SwipedItem),
                    selectedRejectionReason,
                    notes))
            {
                // On failure the item stays in the list. On success RemoveActionItem also
                // decrements the badge.
                await UserDialogs.Instance.AlertAsync("Unable to reject. Please try again later.");
                return;
            }

            RemoveActionItem(SwipedItem);
        }

        #endregion
        #region helpers
        /// <summary>
        /// Picks the first property whose six contact fields are all non-blank and copies its
        /// names, phones and emails. If none qualify, the current values stay. An empty list throws
        /// on index 0, which the catch turns into empty strings.
        /// </summary>
        private void GetCsrAttributes(List<PropertyDetail> properties)
        {
            try
            {
                // The test covers PropSvcRep and AcctManager, but the names copied are
                // PsrFirstName and AmFirstName.
                if (!string.IsNullOrWhiteSpace(properties[0].PropSvcRep)
                        && !string.IsNullOrWhiteSpace(properties[0].AcctManager)
                        && !string.IsNullOrWhiteSpace(properties[0].PsrPhone)
                        && !string.IsNullOrWhiteSpace(properties[0].PsrEmail)
                        && !string.IsNullOrWhiteSpace(properties[0].AcctMgrPhone)
                        && !string.IsNullOrWhiteSpace(properties[0].AcctMgrEmail))
                {
                    PsrName = properties[0].PsrFirstName;
                    PsrPhone = properties[0].PsrPhone;
                    PsrEmail = properties[0].PsrEmail;
                    AmName = properties[0].AmFirstName;
                    AmPhone = properties[0].AcctMgrPhone;
                    AmEmail = properties[0].AcctMgrEmail;
                }
                else
                {
                    // i starts at -1 and is incremented before use, so indexes 0 to Count-1 are
                    // checked. For example, with [incomplete, complete, complete] the second
                    // property is used.
                    var i = -1;
                    while (i < properties.Count - 1)
                    {
                        i++;
                        if (!string.IsNullOrWhiteSpace(properties[i].PropSvcRep)
                            && !string.IsNullOrWhiteSpace(properties[i].AcctManager)
                            && !string.IsNullOrWhiteSpace(properties[i].PsrPhone)
                            && !string.IsNullOrWhiteSpace(properties[i].PsrEmail)
                            && !string.IsNullOrWhiteSpace(properties[i].AcctMgrPhone)
                            && !string.IsNullOrWhiteSpace(properties[i].AcctMgrEmail))
                        {
                            PsrName = properties[i].PsrFirstName;
                            AmName = properties[i].AmFirstName;
                            PsrPhone = properties[i].PsrPhone;
                            PsrEmail = properties[i].PsrEmail;
                            AmPhone = properties[i].AcctMgrPhone;
                            AmEmail = properties[i].AcctMgrEmail;
                            break;
                        }

                    }
                }
            }
            catch (Exception)
            {
                PsrName = string.Empty;
                PsrPhone = string.Empty;
                PsrEmail = string.Empty;
                AmName = string.Empty;
                AmPhone = string.Empty;
                AmEmail = string.Empty;
            }
            finally
            {
                // Always runs, persisting whatever values ended up set so OnNavigatedTo can
                // restore them. Nulls are stored as empty strings.
                Settings.PsrName = PsrName ?? string.Empty;
                Settings.PsrEmail = PsrEmail ?? string.Empty;
                Settings.PsrPhone = PsrPhone ?? string.Empty;
                Settings.AmName = AmName ?? string.Empty;
                Settings.AmEmail = AmEmail ?? string.Empty;
                Settings.AmPhone = AmPhone ?? string.Empty;

            }
        }
        /// <summary>
        /// Raised for any property change on any subscribed item, not only selection. It refreshes
        /// the three selection flags.
        /// </summary>
        private void ItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("AreAnySelected");
            OnPropertyChanged("AreAnyPrebillingSelected");
            OnPropertyChanged("AreAnyUtilitySelected");
        }
        #endregion

    }
}
