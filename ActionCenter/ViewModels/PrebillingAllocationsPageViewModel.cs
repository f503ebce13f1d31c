/*
 * Backs a page for reviewing one pre-billing action item, where the user approves or rejects it,
 * groups its utility allocations by service or by bill account, opens the bill preview, or shares
 * a portal link by email. A PrebillingEvent supplies the ActionItem. LoadData then fetches
 * allocations for the item's instance and property and builds the two grouped lists from separate
 * copies of the same data. Approve and Reject call the API and, on success, return to the
 * ActionItems page. Several computed properties have no setter, so their dependents raise change
 * notifications for them by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ActionCenter.Events;
using ActionCenter.Helpers;
using ActionCenter.Models;
using ActionCenter.Services;
using Acr.UserDialogs;
using Newtonsoft.Json;
using TALBEVIA.ActionCenter.Entities;
using TALBEVIA.ActionCenter.Entities.Enums;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Forms;
using Settings = ActionCenter.Helpers.Settings;

namespace ActionCenter.ViewModels
{
    public class PrebillingAllocationsPageViewModel : TalbeviaBindableBase
    {
        #region >>>>>>>>>>>>>>>> Data-bound Properties <<<<<<<<<<<<<<<<

        #region # ShowEmptyDatasetMessage notifications
        private bool _showEmptyDatasetMessage;

        public bool ShowEmptyDatasetMessage
        {
            get { return _showEmptyDatasetMessage; }
            set { SetProperty(ref _showEmptyDatasetMessage, value); }
        }
        #endregion

        #region # EmptyDatasetMessage notifications
        private string _emptyDatasetMessage;

        public string EmptyDatasetMessage
        {
            get { return _emptyDatasetMessage; }
            set { SetProperty(ref _emptyDatasetMessage, value); }
        }
        #endregion

        #region # SearchText notifications
        private string _searchText;

        public string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value); }
        }
        #endregion

        #region # TalbeviaBillPeriod notifications
        /// <summary>
        /// Returns an empty string unless Details holds both PerBegDt and PerEndDt. Otherwise it
        /// formats both dates and joins them with " - ". It has no backing field, so LoadData
        /// raises its change notification once ActionItem is loaded.
        /// </summary>
        public string TalbeviaBillPeriod
        {
            get
            {
                if (ActionItem == null || ActionItem.Details == null)
                {
                    return "";
                }
                var details = ActionItem.Details;
            
                object perBegDtObj, perEndDtObj;
                string billPeriod = "";
                if (!details.TryGetValue("PerBegDt", out perBegDtObj) || !details.TryGetValue("PerEndDt", out perEndDtObj))
                {
                    return billPeriod;
                }

                var begDt = StringHelpers.HelpFormatDate(perBegDtObj.ToString());
                var endDt = StringHelpers.HelpFormatDate(perEndDtObj.ToString());
                billPeriod = string.Format("{0} - {1}", begDt, endDt);
            
                return billPeriod;
            }
        }

        private string _dateAndProperty;

        public string DateAndProperty
        {
            get { return _dateAndProperty; }
            set { SetProperty(ref _dateAndProperty, value); }
        }

        /// <summary>
        /// When the empty-dataset message is showing, the day count is left out, giving "Period: X
        /// - Y" instead of "Period: X - Y (30 days)". Only the TalbeviaDayStr setter raises this
        /// property's notification.
        /// </summary>
        public string BillPeriodString
        {
            get
            {
                if (ShowEmptyDatasetMessage)
                {
                    return string.Format("Period: {0}", TalbeviaBillPeriod);
                }
                return string.Format("Period: {0} ({1} days)", TalbeviaBillPeriod, TalbeviaDayStr);
            }
        }
        #endregion

        #region # SelectedRejectionReason notifications
        private string _selectedRejectionReason;

        public string SelectedRejectionReason
        {
            get { return _selectedRejectionReason; }
            // CanReject and RejectionNotesHelper are computed from this value, so their
            // notifications are raised here to refresh their bindings.
            set
            {
                SetProperty(ref _selectedRejectionReason, value);
                OnPropertyChanged("CanReject");
                OnPropertyChanged("RejectionNotesHelper");
            }
        }
        #endregion

        public DelegateCommand LaunchExcelCommand { get; set; }

        #region # IsRejecting notifications
        private bool _isRejecting;

        public bool IsRejecting
        {
            get { return _isRejecting; }
            // The early return skips redundant notifications. Each real change also sets
            // IsNotRejecting to the opposite value, so views can bind to either flag.
            set
            {
                if (_isRejecting == value) return;
                SetProperty(ref _isRejecting, value);
                IsNotRejecting = !value;
            }
        }
        #endregion

        public string RejectionNotesHelper
        {
            get
            {
                // Only the exact reason "Other" marks the notes as required in the label. Any
                // other value, including null, gives the plain label.
                if (SelectedRejectionReason != "Other")
                {
                    return "Notes:";
                }
                return "Notes: (required)";
            }
        }

        #region # BillDate notifications
        private string _billDate;

        public string BillDate
        {
            get { return _billDate; }
            set { SetProperty(ref _billDate, value); }
        }
        #endregion

        #region # AcceptBtnStr notifications
        private string _acceptBtnStr;

        public string AcceptBtnStr
        {
            get { return _acceptBtnStr; }
            set { SetProperty(ref _acceptBtnStr, value); }
        }
        #endregion

        #region # RejectBtnStr notifications
        private string _rejectBtnStr;

        public string RejectBtnStr
        {
            get { return _rejectBtnStr; }
            set { SetProperty(ref _rejectBtnStr, value); }
        }
        #endregion

        #region # TalbeviaDayStr notifications
        private string _talbeviaDayStr;

        public string TalbeviaDayStr
        {
            get { return _talbeviaDayStr; }
            set
            {
                // BillPeriodString embeds this value, so its notification is raised here as well.
                SetProperty(ref _talbeviaDayStr, value);
                OnPropertyChanged("BillPeriodString");
            }
        }
        #endregion

        #region # GroupByStr notifications
        private string _groupByStr;

        public string GroupByStr
        {
            get { return _groupByStr; }
            set { SetProperty(ref _groupByStr, value); }
        }
        #endregion

        #region # TALBEVIADays notifications
        private int _talbeviaDays;

        public int TALBEVIADays
        {
            get { return _talbeviaDays; }
            set { SetProperty(ref _talbeviaDays, value); }
        }
        #endregion

        #region # ActionItem notifications
        private ActionItem _actionItem;

        public ActionItem ActionItem
        {
            get { return _actionItem; }
            set { SetProperty(ref _actionItem, value); }
        }
        #endregion

        #region # IsGroupedByService notifications
        private bool _isGroupedByService;

        public bool IsGroupedByService
        {
            get { return _isGroupedByService; }
            // IsGroupedByAccount is derived from this flag. HandleGroupByCommand raises that
            // property's notification after toggling this one.
            set { SetProperty(ref _isGroupedByService, value); }
        }
        #endregion

        #region # IsGroupedByAccount notifications
        public bool IsGroupedByAccount
        {
            get { return !IsGroupedByService; }
        }
        #endregion

        #region # RejectionNotes notifications
        private string _rejectionNotes;

        public string RejectionNotes
        {
            get { return _rejectionNotes; }
            set { SetProperty(ref _rejectionNotes, value); }
        }
        #endregion

        #region # CanReject notifications
        public bool CanReject
        {
            // True for any non-blank reason. The constructor may preselect a default reason, so
            // this can already be true before the user chooses one.
            get { return !string.IsNullOrWhiteSpace(SelectedRejectionReason); }
        }
        #endregion

        #region # IsNotRejecting notifications
        private bool _isNotRejecting;

        public bool IsNotRejecting
        {
            get { return _isNotRejecting; }
            private set { SetProperty(ref _isNotRejecting, value); }
        }
        #endregion

        #region # Services notifications
        private List<GroupedService> _services;

        public List<GroupedService> Services
        {
            get { return _services; }
            set { SetProperty(ref _services, value); }
        }
        #endregion

        #region # Accounts notifications
        private List<GroupedAccount> _accounts;

        public List<GroupedAccount> Accounts
        {
            get { return _accounts; }
            set { SetProperty(ref _accounts, value); }
        }
        #endregion

        #endregion

        public DelegateCommand AcceptBilling { get; set; }

        public DelegateCommand RejectBilling { get; set; }

        public DelegateCommand GroupByCommand { get; set; }
        public DelegateCommand ShareCommand { get; set; }
        public DelegateCommand<string> ViewBillCommand { get; set; }

        public List<string> RejectionReasons { get; private set; }

        /// <summary>
        /// On Android the bill URL is wrapped in an online document viewer's query string.
        /// Characters such as '&amp;' and '#' are percent-encoded first so they stay inside the url
        /// parameter instead of splitting it or starting a fragment. On other platforms the URL is
        /// opened as given. A blank URL shows an alert and opens nothing.
        /// </summary>
        public async void ViewBill(string url)
        {
            IsLoading = true;
            if (string.IsNullOrWhiteSpace(url))
            {
                IsLoading = false;
                await UserDialogs.Instance.AlertAsync("Unable to open.");
                return;
            }
            if (Device.OS == TargetPlatform.Android)
            {
                url = url.Replace("#", "%23");
                url = url.Replace("&", "%26");
                url = url.Replace("'", "%27");
                url = url.Replace(",", "%2C");
                url = url.Replace("@", "%40");
                url = url.Replace("-", "%2D");
                url = url.Replace("\\", "%5C");
                url = url.Replace(" ", "%20");
            }
            
            IsLoading = false;
            if (Device.OS == TargetPlatform.Android)
            {
                url = "https://docs.google.com/gview?embedded=true&url=" + url;
            }

            Device.OpenUri(new Uri(url));
        }

        public void Share()
        {
            ExecShare();
        }

        /// <summary>
        /// Handles the PrebillingEvent subscribed in the constructor. If the parameters have no
        /// ActionItem key, the event is ignored. If the value is not an ActionItem, the page
        /// navigates back. When the parameters also carry a UserInput that matches a known
        /// rejection reason, the reject flow starts after loading. Reject still shows the reason
        /// sheet, and the user's pick from it replaces this preset.
        /// </summary>
        async void HandlePrebillingEvent(Dictionary<string, object> navParams)
        {
            object val;
            if (!navParams.TryGetValue("ActionItem", out val))
            {
                return;
            }
            var actionItem = val as ActionItem;
            if (actionItem == null)
            {
                await NavService.GoBack(null, false, false);
                return;
            }

           
            ActionItem = actionItem;
            await LoadData();

            if (!navParams.TryGetValue("UserInput", out val))
            {
                return;
            }

            var result = val.ToString();
            if (string.IsNullOrWhiteSpace(result) || !Constants.PrebillRejectionReasons.Contains(result))
            {
                return;
            }

            SelectedRejectionReason = result;
            Reject();
        }

        /// <summary>
        /// If the API returns false, an alert is shown and the page stays open. On success the page
        /// returns to the action item list.
        /// </summary>
        public async void Approve()
        {
            if (!await TalbeviaSmartApiService.ApprovePrebillingAsync(ActionItem.InstanceId, ActionItemHelpers.GetPropertyId(ActionItem)))
            {
                await UserDialogs.Instance.AlertAsync("Unable to approve. Please try again later.");
                return;
            }
            NavigateToActionItems(ActionItem);
        }

        /// <summary>
        /// Runs three steps in order: choose a reason from an action sheet, optionally enter notes,
        /// then call the reject API. Cancelling the sheet or getting a blank result stops before
        /// any API call.
        /// </summary>
        public async void Reject()
        {

            var res = await UserDialogs.Instance.ActionSheetAsync("Please select a reason", "Cancel", null, RejectionReasons.ToArray());

            if (string.IsNullOrWhiteSpace(res) || res == "Cancel")
            {
                return;
            }

            SelectedRejectionReason = res;
            var result = await UserDialogs.Instance.PromptAsync("Would you like to add any notes?", null, "Yes", "No", "Notes", InputType.Default);

            // Notes are stored only when the prompt is confirmed. Otherwise RejectionNotes keeps
            // its earlier value, which is an empty string after construction.
            if (result != null && result.Ok)
            {
                RejectionNotes = result.Text;
            }
            if (!CanReject) return;
            if (!await TalbeviaSmartApiService.RejectPrebillingAsync(ActionItem.InstanceId, ActionItemHelpers.GetPropertyId(ActionItem),
                SelectedRejectionReason, RejectionNotes))
            {
                await UserDialogs.Instance.AlertAsync("Unable to reject. Please try again later.");
                return;
            }
            NavigateToActionItems(ActionItem);
        }

        /// <summary>
        /// Wires the event subscriptions and commands and sets the default labels and empty
        /// strings. The default grouping is by service.
        /// </summary>
        public PrebillingAllocationsPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator) : base(navigationService, eventAggregator)
        {
            EventAgg.GetEvent<PrebillingEvent>().Subscribe(HandlePrebillingEvent);
            EventAgg.GetEvent<EnvironmentChanged>().Subscribe(b => { IsSat = b; });

            IsGroupedByService = true;
            GroupByStr = "Service";

            GroupByCommand = new DelegateCommand(HandleGroupByCommand);
            AcceptBilling = new DelegateCommand(Approve);
            RejectBilling = new DelegateCommand(Reject);
            ViewBillCommand = new DelegateCommand<string>(ViewBill);
            LaunchExcelCommand = new DelegateCommand(ExecLaunchExcel);
            ShareCommand = new DelegateCommand(ExecShare);
            AcceptBtnStr = "Accept";
            RejectBtnStr = "Reject";
            DateAndProperty = "";
            SearchText = "";
            RejectionNotes = "";
            BillDate = "";

            RejectionReasons = Constants.PrebillRejectionReasons;
            // "Bills too high" is preselected only if the shared reason list contains it.
            // Otherwise no reason is selected and CanReject stays false.
            if (RejectionReasons.Contains("Bills too high"))
            {
                SelectedRejectionReason = "Bills too high";
            }
        }

        /// <summary>
        /// Builds a portal link and opens an email draft, using the item's PropertyStr as the first
        /// argument. The base address depends on App.Environment and is left empty for any value
        /// other than SAT or PRD. The page name depends on ActionType, and other types add nothing.
        /// For example, a Prebilling item with property id 42 produces the base address, then
        /// "PreBillingApproval.aspx?PropertyId=42".
        /// </summary>
        private void ExecShare()
        {
            var emailService = DependencyService.Get<IEmailService>();
            // If no email service is registered or it cannot send, a 3000 ms error toast is shown
            // and nothing else happens.
            if (emailService == null || !emailService.CanSend)
            {
                UserDialogs.Instance.ShowError("Cannot open the email service", 3000);
                return;
            }

            var url = "";
            if (App.Environment == "SAT")
            {
                url = "https://sat.portal.example/Portal/Pages/";
            }
            else if (App.Environment == "PRD")
            {
                url = "https://www.portal.example/Portal/Pages/";
            }


            switch (ActionItem.ActionType)
            {
                case ActionItemType.Prebilling:
                    url += "PreBillingApproval";
                    break;
                case ActionItemType.UtilityAlert:
                    url += "UtilityAlerts";
                    break;
            }
            var body = url + ".aspx?PropertyId=" + ActionItemHelpers.GetPropertyId(ActionItem);

            emailService.ShowDraft(ActionItem.PropertyStr, body);
        }

        public void DownloadReport()
        {
            ExecLaunchExcel();
        }

        /// <summary>
        /// Asks the API for a preview URL from the property id and period end date. On every
        /// platform that URL is wrapped in the document viewer prefix. ExecLaunchExcel opens the
        /// same URL without the prefix.
        /// </summary>
        public async void OpenInBrowser()
        {
            IsLoading = true;
            var url = await TalbeviaSmartApiService.GetBillingPreviewUrlAsync(ActionItemHelpers.GetPropertyId(ActionItem),
                ActionItemHelpers.GetPerEndDt(ActionItem));

            if (string.IsNullOrWhiteSpace(url))
            {
                IsLoading = false;
                await UserDialogs.Instance.AlertAsync("Unable to Open.");
                return;
            }
            url = "https://docs.google.com/gview?embedded=true&url=" + url;
            IsLoading = false;
            Device.OpenUri(new Uri(url));
        }

        async void ExecLaunchExcel()
        {
            IsLoading = true;
            var url = await TalbeviaSmartApiService.GetBillingPreviewUrlAsync(ActionItemHelpers.GetPropertyId(ActionItem),
                ActionItemHelpers.GetPerEndDt(ActionItem));

            if (string.IsNullOrWhiteSpace(url))
            {
                IsLoading = false;
                await UserDialogs.Instance.AlertAsync("Unable to Open.");
                return;
            }

            IsLoading = false;
            Device.OpenUri(new Uri(url));
        }


        /// <summary>
        /// Flips between the two groupings and updates the label to "Service" or "Bill". The
        /// notification for IsGroupedByAccount must be raised here because that property has no
        /// setter of its own.
        /// </summary>
        private void HandleGroupByCommand()
        {
            IsGroupedByService = !IsGroupedByService;
            OnPropertyChanged("IsGroupedByAccount");
            GroupByStr = IsGroupedByService ? "Service" : "Bill";
        }

        /// <summary>
        /// Returns to the ActionItems page as a new root and clears the navigation history. The
        /// handled item is passed under the "knock" key, and a badge notification fires when
        /// BadgeNumber is at least 1. A null item navigates with no parameters and no badge update.
        /// OnPlatform(true, true, true) evaluates to true on every platform.
        /// </summary>
        public void NavigateToActionItems(ActionItem resolvedAction)
        {
            var navParams = new NavigationParameters();
            if (resolvedAction != null)
            {
                navParams.Add("knock", resolvedAction);
                if (Settings.BadgeNumber >= 1)
                {
                    BadgeNotification.Create().Notify();
                }
            }
            NavService.Navigate("ActionItems", navParams: navParams, forceRoot: Device.OnPlatform(true, true, true), clearNavigationUri: true);
        }

        /// <summary>
        /// Resets the empty-dataset state, then fetches allocations only when Details has a
        /// PropertyId. If the PropertyId is present but not an integer, loading stops right there
        /// and DateAndProperty is not updated. If the key is missing, no fetch happens, but the
        /// header and period are still refreshed.
        /// </summary>
        public async Task LoadData()
        {
			IsLoading = true;
			BillDate = ActionItemHelpers.GetBillDate(ActionItem);
			ShowEmptyDatasetMessage = false;
			EmptyDatasetMessage = String.Empty;

			object obj;
			if (ActionItem.Details.TryGetValue("PropertyId", out obj))
			{
				int propertyId;
				if (!int.TryParse(obj.ToString(), out propertyId))
				{
					IsLoading = false;
					return;
				}

				var allocations = await TalbeviaSmartApiService.GetPrebillingAllocationsPageAsync(ActionItem.InstanceId, propertyId);
				if (allocations != null && allocations.Any())
				{
					// A JSON round-trip gives the service grouping its own allocation objects.
					// Both grouping methods add amounts into the allocations they keep, so sharing
					// the same objects would double-count amounts between the two views.
					Services = HandleGroupedServices(JsonConvert.DeserializeObject<List<UtilityAllocation>>(JsonConvert.SerializeObject(allocations)));

					Accounts = HandleGroupedAccounts(allocations);

					//update the pre-billing number of days on page to that of the first detail
					if (Services.Any() && Services[0].ServiceDetails.Any())
					{
						TalbeviaDayStr = Services[0].ServiceDetails[0].TalbeviaDays.ToString();
					}
				}
				else
				{
					// ShowEmptyDatasetMessage is set before TalbeviaDayStr on purpose. The
					// TalbeviaDayStr setter raises BillPeriodString, and that refresh needs the
					// flag already set so the period drops the day count.
					EmptyDatasetMessage = "The resident billing of this property is not calculated based on a specific utility bill, but rather uses a pre-determined formula.  As a result, no utility bill is presented here.  If you would like more information about this billing methodology, please contact your TALBEVIA Property Services Representative. ";
					ShowEmptyDatasetMessage = true;
					TalbeviaDayStr = "0";
				}
			}

			if (ActionItem != null)
			{
			    DateAndProperty = string.Format("{0} Billing for {1}", BillDate, ActionItem.Property);
			}

			OnPropertyChanged("TalbeviaBillPeriod");
			IsLoading = false;
        }

        /// <summary>
        /// A fire-and-forget wrapper so views can trigger a reload without awaiting it.
        /// </summary>
        public async void Refresh()
        {
            await LoadData();
        }

        /// <summary>
        /// Walks the allocations sorted by account number and then by offering. It starts a new
        /// group at each account change and merges consecutive rows with the same offering into the
        /// first kept row. For example, (acct 1, Gas, 10), (1, Gas, 5), (1, Water, 7), (2, Gas, 3)
        /// gives account 1 with Gas 15 and Water 7 (total 22), and account 2 with Gas 3.
        /// IsDefaulted is taken from the first row of each account.
        /// </summary>
        List<GroupedAccount> HandleGroupedAccounts(List<UtilityAllocation> utilityAllocations)
		{
			string currentAccountNo = "";
			string currentOfferingDesc = "";
			var accounts = new List<GroupedAccount>();
			GroupedAccount groupedAccount = null;
			foreach (var allocation in utilityAllocations.OrderBy(a => a.UtlBillAcctNo).ThenBy(a => a.OfferingDesc))
			{
				if (allocation.UtlBillAcctNo != currentAccountNo)
				{
					currentAccountNo = allocation.UtlBillAcctNo;
					// The offering tracker is reset so the first row of a new account is always
					// added rather than merged.
					currentOfferingDesc = "";
					groupedAccount = new GroupedAccount
					{
						AccountDetails = new List<UtilityAllocation>(),
						AccountNumber = currentAccountNo,
						IsDefaulted = allocation.IsDefaulted
					};
					accounts.Add(groupedAccount);
				}

				if (groupedAccount != null)
				{
					if (currentOfferingDesc != allocation.OfferingDesc)
					{
						currentOfferingDesc = allocation.OfferingDesc;
						groupedAccount.TotalAllocation += allocation.ProratedAmt;
						groupedAccount.AccountDetails.Add(allocation);
					}
					else
					{
						// Merging adds into the kept allocation object itself, which mutates the
						// list passed in.
						var existingAllocation = groupedAccount.AccountDetails.FirstOrDefault(a => a.OfferingDesc == allocation.OfferingDesc && a.UtlBillAcctNo == allocation.UtlBillAcctNo);
						if (existingAllocation != null)
						{
							existingAllocation.ProratedAmt += allocation.ProratedAmt;
							existingAllocation.ChargeAmt += allocation.ChargeAmt;
							existingAllocation.DnaLwdAmt += allocation.DnaLwdAmt;

							groupedAccount.TotalAllocation += allocation.ProratedAmt;
						}
					}

					currentAccountNo = allocation.UtlBillAcctNo;
				}
			}
			return accounts;
        }

        /// <summary>
        /// Works in two passes. The first collects the distinct offerings in sorted order as empty
        /// groups. The second gathers each offering's rows sorted by account number, so rows for
        /// the same account sit next to each other. For example, Gas rows (acct 1, 10), (1, 5), (2,
        /// 3) give BillCount 2, total 18, and a kept account-1 row of 15.
        /// </summary>
        private List<GroupedService> HandleGroupedServices(List<UtilityAllocation> utilityAllocations)
        {
            var services = new List<GroupedService>();
            foreach (var utilityAllocation in utilityAllocations.OrderBy(a => a.OfferingDesc))
            {
                var serviceGroup = services.FirstOrDefault(u => u.ServiceType == utilityAllocation.OfferingDesc);
                if (serviceGroup == null)
                {
                    serviceGroup = new GroupedService
                    {
                        ServiceType = utilityAllocation.OfferingDesc,
                        ServiceDetails = new List<UtilityAllocation>()
                    };
                    services.Add(serviceGroup);
                }
            }

            foreach (var service in services)
            {
                string currentAccountNo = "";
                var serviceDetails = utilityAllocations.FindAll(x => x.OfferingDesc == service.ServiceType).OrderBy(x => x.UtlBillAcctNo);
                foreach (var allocation in serviceDetails)
                {
                    // A repeat account is folded into the row already kept for it, so BillCount
                    // counts distinct accounts per service, not raw rows.
                    if (currentAccountNo == allocation.UtlBillAcctNo)
                    {
                        //if we already have this accountno then add the details to the existing object
                        var existingAllocation = service.ServiceDetails.FirstOrDefault(a => a.OfferingDesc == allocation.OfferingDesc && a.UtlBillAcctNo == allocation.UtlBillAcctNo);
                        if (existingAllocation != null)
                        {
                            existingAllocation.ProratedAmt += allocation.ProratedAmt;
                            service.TotalAllocation += allocation.ProratedAmt;
                            existingAllocation.ChargeAmt += allocation.ChargeAmt;
                            existingAllocation.DnaLwdAmt += allocation.DnaLwdAmt;
                        }
                    }
                    else
                    {
                        service.BillCount++; //increment the bill count on the summary object
                        service.TotalAllocation += allocation.ProratedAmt;
                        service.ServiceDetails.Add(allocation);
                    }

                    currentAccountNo = allocation.UtlBillAcctNo;
                }
            }
            return services;
        }
    }
}
