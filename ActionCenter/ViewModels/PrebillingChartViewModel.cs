/*
 * Drives a prebilling approval screen for one action item. A prebilling event carrying the item
 * triggers LoadData, which fetches chart data, fills in the bill date and heading, and sizes the
 * chart from its largest bucket. Commands then let the user drill into resident details, open or
 * download the billing preview, email a portal link, or approve or reject the bill through the API
 * service. Rejection state is shared through SelectedRejectionReason and RejectionNotes, and a
 * successful approve or reject returns to the action item list. Most actions read ActionItem, so
 * they expect the event to have set it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ActionCenter.Events;
using ActionCenter.Helpers;
using TALBEVIA.ActionCenter.Entities;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Forms;
using ActionCenter.Models;
using ActionCenter.Services;
using Acr.UserDialogs;

namespace ActionCenter.ViewModels
{
    public class PrebillingChartViewModel : TalbeviaBindableBase
    {
        int _chartHeight;
        public int ChartHeight
        {
            get { return _chartHeight; }
            set { SetProperty(ref _chartHeight, value); }
        }
        string _selectedRejectionReason;
        public string SelectedRejectionReason
        {
            get { return _selectedRejectionReason; }
            // CanReject and RejectionNotesHelper are computed from the reason and have no setters
            // of their own, so their change notifications are raised here by name so bindings
            // refresh.
            set
            {
                SetProperty(ref _selectedRejectionReason, value);
                OnPropertyChanged("CanReject");
                OnPropertyChanged("RejectionNotesHelper");
            }
        }
        string _dateAndProperty;
        public string DateAndProperty
        {
            get { return _dateAndProperty; }
            set { SetProperty(ref _dateAndProperty, value); }
        }
        public DelegateCommand ShareCommand { get; set; }
        public DelegateCommand AcceptBilling { get; set; }
        public DelegateCommand RejectBilling { get; set; }
        public DelegateCommand LaunchExcelCommand { get; set; }
        public DelegateCommand PromptColumnCommand { get; set; }
        public DelegateCommand PromptCommand { get; set; }
        string _billDate;
        public string BillDate 
        { 
            get
            {
                return _billDate;
            } 
            set
            {
                SetProperty(ref _billDate, value);
            } 
        }
        string _acceptBtnStr;
        public string AcceptBtnStr
        {
            get
            {
                return _acceptBtnStr;
            }
            set
            {
                SetProperty(ref _acceptBtnStr, value);
            }
        }
        string _rejectBtnStr;
        public string RejectBtnStr
        {
            get
            {
                return _rejectBtnStr;
            }
            set
            {
                SetProperty(ref _rejectBtnStr, value);
            }
        }
        ActionItem _actionItem;
        public ActionItem ActionItem
        {
            get
            {
                return _actionItem;
            }
            set
            {
                SetProperty(ref _actionItem, value);
            }
        }
        string _rejectionNotes;
        public string RejectionNotes
        {
            get
            {
                return _rejectionNotes;
            }
            set
            {
                SetProperty(ref _rejectionNotes, value);
            }
        }
        public List<string> RejectionReasons { get; private set; }
        bool _isRejecting;
        public bool IsRejecting
        {
            get
            {
                return _isRejecting;
            }
            set
            {
                // The early return skips rewriting IsNotRejecting when nothing changed; otherwise
                // IsNotRejecting is kept as the exact inverse, so views can bind to either one.
                if (_isRejecting == value) { return; }

                SetProperty(ref _isRejecting, value);
                IsNotRejecting = !value;
            }
        }
        /// <summary>
        /// True once any non-blank reason is chosen; Reject checks it before calling the API.
        /// </summary>
        public bool CanReject
        {
            get
            {
                return !String.IsNullOrWhiteSpace(SelectedRejectionReason);
            }
        }
            
        bool _isNotRejecting;
        public bool IsNotRejecting
        {
            get
            {
                return _isNotRejecting;
            }
            private set
            {
                SetProperty(ref _isNotRejecting, value);
            }
        }
        /// <summary>
        /// Label text for the notes field; "Other" is the single reason that marks the notes as
        /// required.
        /// </summary>
        public string RejectionNotesHelper
        {
            get
            {
                if (SelectedRejectionReason == "Other")
                {
                    return "Notes: (required)";
                }
                else return "Notes:";

            }
        }
        LocalChart _chart;
        public LocalChart Chart 
        {
            get
            {
                return _chart;
            }
            set
            {
                SetProperty(ref _chart, value);
            }
        }

        public PrebillingChartViewModel(INavigationService navigationService, IEventAggregator eventAggregator) : base(navigationService, eventAggregator)
        {
            // Keeps IsSat in step with environment switches; the prebilling event is the entry
            // point that supplies the ActionItem and starts loading.
            EventAgg.GetEvent<EnvironmentChanged>().Subscribe(b => IsSat = b);
            EventAgg.GetEvent<PrebillingEvent>().Subscribe(HandlePrebillingEvent);

            AcceptBilling = new DelegateCommand(Approve);
            RejectBilling = new DelegateCommand(Reject);
            LaunchExcelCommand = new DelegateCommand(ExecLaunchExcel);
            ShareCommand = new DelegateCommand(Share);

            // Both prompt commands run the same drill-down into all residents.
            PromptColumnCommand = new DelegateCommand(ExecPromptCommand);
            PromptCommand = new DelegateCommand(ExecPromptCommand);
            AcceptBtnStr = "Accept";
            RejectBtnStr = "Reject";

            RejectionNotes = "";
            BillDate = "";
            RejectionReasons = Constants.PrebillRejectionReasons;
            DateAndProperty = "";

            // Preselects a default reason only when the configured list contains it, so in that
            // case CanReject starts out true.
            if (RejectionReasons.Contains("Bills too high"))
            {
                SelectedRejectionReason = "Bills too high";
            }
        }

        /// <summary>
        /// Needs loaded chart data, so the command does nothing until LoadData has succeeded. The
        /// synthetic "All" category carries the billable count as its value.
        /// </summary>
        private void ExecPromptCommand()
        {
            if(Chart == null || Chart.Chart == null)
            {
                return;
            }

            var data = new CategoricalData { Category = "All", Value = Chart.Chart.BillableCount };
            NavigateToDetails(data);
        }

        /// <summary>
        /// Passes the item, the tapped category and the bill date to the residents page. iOS adds a
        /// false argument to the call, and on any other platform no navigation happens.
        /// </summary>
        public async void NavigateToDetails(CategoricalData data)
        {
            if (data == null) { return; }

            var navParams = new NavigationParameters
            {
                { "ActionItem",ActionItem},
                { "data",data},
                { "date",BillDate},
            };

            if(Device.OS == TargetPlatform.Android)
            {
                await NavService.Navigate("PrebillingResidents", navParams);
            }
            else if(Device.OS == TargetPlatform.iOS)
            {
                await NavService.Navigate("PrebillingResidents", navParams, false);
            }
        }

        /// <summary>
        /// Builds the portal link from the environment, then appends the page for the action type.
        /// For a Prebilling item in PRD the result is the production base plus
        /// "PreBillingApproval.aspx?PropertyId=" and the property id. An environment other than SAT
        /// or PRD leaves the base empty, and other action types add no page name.
        /// </summary>
        void ExecShare()
        {
            var emailService = DependencyService.Get<IEmailService>();
            if (emailService != null && emailService.CanSend)
            {
                string url = "";
                if (App.Environment == "SAT")
                {
                    url = "https://wwwsat.galdalor.example/Portal/Pages/";
                }
                else if(App.Environment == "PRD")
                {
                    url = "https://www.galdalor.example/Portal/Pages/";
                }

                switch (ActionItem.ActionType)
                {
                    case TALBEVIA.ActionCenter.Entities.Enums.ActionItemType.Prebilling:
                        url += "PreBillingApproval";
                        break;
                    case TALBEVIA.ActionCenter.Entities.Enums.ActionItemType.UtilityAlert:
                        url += "UtilityAlerts";
                        break;
                }
                var mainUrl = $"{url}.aspx?PropertyId={ActionItemHelpers.GetPropertyId(ActionItem)}";
                emailService.ShowDraft(ActionItem.PropertyStr, mainUrl);

            }
            else
            {
                // Shown when no email service is registered or the service reports that it cannot
                // send.
                UserDialogs.Instance.ShowError("Cannot open the email service", 3000);
            }
        }

        public void Share()
        {
            ExecShare();
        }
        /// <summary>
        /// IsLoading is cleared on both paths; an empty or missing URL ends silently here, whereas
        /// OpenInBrowser alerts the user.
        /// </summary>
        private async void ExecLaunchExcel()
        {
            IsLoading = true;
            string url = await TalbeviaSmartApiService.GetBillingPreviewUrlAsync(ActionItemHelpers.GetPropertyId(ActionItem), ActionItemHelpers.GetPerEndDt(ActionItem));
            if (String.IsNullOrWhiteSpace(url))
            {
                IsLoading = false;
                return;
            }
            IsLoading = false;
            Device.OpenUri(new Uri(url));
        }

        public void DownloadReport()
        {
            ExecLaunchExcel();
        }

        public async void OpenInBrowser()
        {
            IsLoading = true;
            string url = await TalbeviaSmartApiService.GetBillingPreviewUrlAsync(ActionItemHelpers.GetPropertyId(ActionItem), ActionItemHelpers.GetPerEndDt(ActionItem));
            if (String.IsNullOrWhiteSpace(url))
            {
                IsLoading = false;
                await UserDialogs.Instance.AlertAsync("Cannot open that file. Please try again later.");
                return;
            }
            // The preview URL is appended as a query value of an online document viewer, so the
            // file opens inside that viewer page.
            url = "https://docs.google.com/gview?embedded=true&url=" + url;
            IsLoading = false;
            Device.OpenUri(new Uri(url));

        }

        public async void Approve()
        {
            // On failure the user stays on this page and can retry; only a successful approval
            // navigates away.
            if (!await TalbeviaSmartApiService.ApprovePrebillingAsync(ActionItem.InstanceId, ActionItemHelpers.GetPropertyId(ActionItem)))
            {
                await UserDialogs.Instance.AlertAsync("Unable to approve. Please try again later.");
                return;
            }
            NavigateToActionItems(ActionItem);
        }

        public async void Reject()
        {
            // The chosen reason overwrites any preselected one; cancelling or dismissing the sheet
            // leaves state untouched and sends nothing.
            var selected = await UserDialogs.Instance.ActionSheetAsync("Please select a reason", "Cancel", null, RejectionReasons.ToArray());
            if(String.IsNullOrWhiteSpace(selected)||selected == "Cancel")
            {
                return;
            }
            else
            {
                SelectedRejectionReason = selected;
            }
            // Declining the prompt keeps RejectionNotes at its prior value, which starts as an
            // empty string.
            var result = await UserDialogs.Instance.PromptAsync("Would you like to add any notes?", okText: "Yes", cancelText: "No", placeholder: "Notes");
            if (result != null && result.Ok)
            {
                RejectionNotes = result.Text;
            }
            if (!CanReject) { return; }
            if (!await TalbeviaSmartApiService.RejectPrebillingAsync(ActionItem.InstanceId, ActionItemHelpers.GetPropertyId(ActionItem), SelectedRejectionReason, RejectionNotes))
            {
                await UserDialogs.Instance.AlertAsync("Unable to reject. Please try again later.");
                return;
            }
            NavigateToActionItems(ActionItem);
        }

        /// <summary>
        /// Hands the resolved item to the action item list under the "knock" key, and fires a badge
        /// notification when the stored badge count is at least one. The navigation itself happens
        /// only on Android here.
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
            if (Device.OS == TargetPlatform.Android)
            {
                NavService.Navigate(new Uri("http://www.actioncenter.example/MainNavigationPage/ActionItems", UriKind.Absolute), navParams);
            }
        }

        public async Task LoadData()
        {
            IsLoading = true;
            // A null result keeps any chart loaded earlier, while the bill date below is refreshed
            // either way.
            var chart = await TalbeviaSmartApiService.GetChartDataAsync(ActionItem.InstanceId, ActionItemHelpers.GetPropertyId(ActionItem));
            if (chart != null)
            {
                Chart = chart;
            }
            BillDate = ActionItemHelpers.GetBillDate(ActionItem);
            if(Chart == null || Chart.Chart == null) { IsLoading = false; return; }

            // The seven resident-count buckets; the largest one sets the vertical scale.
            var allResidents = new List<int>() { Chart.Chart.Count_0_10, Chart.Chart.Count_10_20, Chart.Chart.Count_20_30, Chart.Chart.Count_30_40,
                Chart.Chart.Count_40_50, Chart.Chart.Count_50_60, Chart.Chart.Count_GT60};

            var maxCount = allResidents.OrderByDescending(x => x).First();
            // Adds 20% headroom plus two, truncated: a largest bucket of 7 gives (int)8.4 + 2 =
            // 10, and all-zero buckets give 2.
            ChartHeight = (int)(maxCount * 1.2) + 2;
            // Tells subscribed views that the height has changed; it is sent only after
            // ChartHeight is set.
            MessagingCenter.Send(this, "ChartHeight");

            if (ActionItem != null)
            {
                DateAndProperty = $"{BillDate} Billing for {ActionItem.Property}";
            }
            IsLoading = false;
        }
        /// <summary>
        /// The tabbed page publishes this event with its navigation parameters. An ActionItem key
        /// holding anything other than an ActionItem sends the user back; a valid item is stored
        /// and fully loaded before any user input is handled.
        /// </summary>
        public async void HandlePrebillingEvent(Dictionary<string, object> navParams)
        {
            object val;
            if (navParams.TryGetValue("ActionItem", out val))
            {
                var item = val as ActionItem;
                if (item == null)
                {
                    await NavService.GoBack(null, false, false);
                    return;
                }
                ActionItem = item;
                await LoadData();
            }
            if (navParams.TryGetValue("UserInput", out val))
            {

                // Only reasons from the configured list are accepted. Reject still shows its own
                // reason picker afterwards, and the user's choice there replaces this one.
                var reason = val.ToString();
                if (!String.IsNullOrWhiteSpace(reason) && Constants.PrebillRejectionReasons.Contains(reason))
                {
                    SelectedRejectionReason = reason;
                    Reject();
                }
            }
        }
    }
}
