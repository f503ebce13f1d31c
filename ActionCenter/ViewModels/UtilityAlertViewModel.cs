/*
 * Shows one utility-alert action item and lets the user update or close its case, open its
 * document, or email the contact. OnNavigatedTo, which the UtilityAlertEvent subscription also
 * calls, builds a UtilityAlert from the item and fetches the saved notes for its task. Update and
 * Close both go through CallApi, which reads UtilityAlertDailyId and TaskId from the item's
 * Details. Closing first asks for a variance reason and, after a successful save, returns to
 * ActionItems with the resolved item under "knock". LaunchWeb resolves and opens the alert's PDF,
 * and ContactPsr opens an email draft.
 */
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using ActionCenter.Services;
using ActionCenter.Models;
using ActionCenter.Helpers;

using TALBEVIA.ActionCenter.Entities;


namespace ActionCenter.ViewModels
{
    public class UtilityAlertViewModel : TalbeviaBindableBase
    {
        private bool _isCallingApi;
        public bool IsCallingApi
        {
            get { return _isCallingApi; }
            set { SetProperty(ref _isCallingApi, value); }
        }

        public DelegateCommand LaunchWebCommand { get; set; }
        public DelegateCommand UpdateCaseCommand { get; set; }
        public DelegateCommand CloseCaseCommand { get; set; }
        public DelegateCommand ContactPsrCommand { get; set; }

        private ActionItem _actionItem;
        public ActionItem ActionItem
        {
            get { return _actionItem; }
            set { SetProperty(ref _actionItem, value); }
        }

        private bool _isPriorBill;
        public bool IsPriorBill
        {
            get { return _isPriorBill; }
            set { SetProperty(ref _isPriorBill, value); }
        }

        /// <summary>
        /// True when the trimmed alert type and description differ, ignoring case under the current
        /// culture. False when they match or when no alert is loaded.
        /// </summary>
        public bool IsAlertSameAsDesc
        {
            get
            {
                if (UtilityAlert == null)
                    return false;
                return !string.Equals(UtilityAlert.AlertType.Trim(), UtilityAlert.AlertDescription.Trim(),
                    StringComparison.CurrentCultureIgnoreCase);
            }
        }

        private string _psrEmail;
        public string PsrEmail
        {
            get { return _psrEmail; }
            set { SetProperty(ref _psrEmail, value); }
        }

        private UtilityAlert _utilityAlert;
        public UtilityAlert UtilityAlert
        {
            get { return _utilityAlert; }
            set 
            { 
                // SvcPer and IsAlertSameAsDesc are both derived from the alert, so their changes
                // are raised with it.
                SetProperty(ref _utilityAlert, value);
                OnPropertyChanged("SvcPer");
                OnPropertyChanged("IsAlertSameAsDesc");
            }
        }

        /// <summary>
        /// Keeps only the text before the first space of ServiceFrom and ServiceTo, so a trailing
        /// time such as " 12:00:00 AM" is dropped from each end.
        /// </summary>
        public string SvcPer
        {
            get
            {
                if (UtilityAlert != null)
                    return string.Format("{0} - {1}",
                        UtilityAlert.ServiceFrom.Split(' ')[0], 
                        UtilityAlert.ServiceTo.Split(' ')[0]);
                return "";
            }
        }

        private string _userNotesText;
        public string UserNotesText
        {
            get { return _userNotesText; }
            set { SetProperty(ref _userNotesText, value); }
        }

        public bool HasUserNotes
        {
            // Computed, so OnNavigatedTo raises this name by hand after it loads the notes.
            get { return !string.IsNullOrWhiteSpace(UserNotesText); }
        }

        private string _userNotesEntry;
        public string UserNotesEntry 
        {
            get { return _userNotesEntry; }
            set { SetProperty(ref _userNotesEntry, value); }
        }

        private string _selectedResponse;
        public string SelectedResponse
        {
            get { return _selectedResponse; }
            set { SetProperty(ref _selectedResponse, value); }
        }

        /// <summary>
        /// Skips the first entry of App.UtilityAlertResponseReasons. CallApi maps the chosen text
        /// back by comparing it with each entry's Reason, so these strings must equal those Reason
        /// values.
        /// </summary>
        public List<string> UtilityAlertResponseReasons
        {
            get
            {
                return App.UtilityAlertResponseReasons.Select(utilityAlertResponseReason => 
                    utilityAlertResponseReason
                    .ToString()).Skip(1).ToList();
            }
        }

        ///Call the Utility Alert API.
        ///isClosed indicates if the Case is to be Closed.
        private async Task CallApi(bool isClosed)
        {
            // Both keys must be present in Details as strings, and the daily id must parse as an
            // int, or this throws before any dialog or call.
            int dailyId = int.Parse((string)ActionItem.Details["UtilityAlertDailyId"]);
            string taskId = (string)ActionItem.Details["TaskId"];
            if (isClosed)
            {
                string response = await UserDialogs.Instance.ActionSheetAsync(
                    "Please select a variance reason", "Cancel", null, UtilityAlertResponseReasons.ToArray());
                // A dismissed sheet or a "Cancel" choice ends here, with no save and the case left
                // open.
                if (string.IsNullOrWhiteSpace(response) || response == "Cancel")
                    return;
                SelectedResponse = response;
                var utilityAlertResponseReason = App.UtilityAlertResponseReasons.FirstOrDefault(r => r.Reason == SelectedResponse);
                IsLoading = true;
                // The chosen reason's id and the typed notes are saved with the closed flag set.
                var closed = await TalbeviaSmartApiService.SaveUtilityAlertAsync(dailyId, taskId, utilityAlertResponseReason.ReasonId, UserNotesEntry, isClosed);
                IsLoading = false;
                // On failure the user stays on this page with the entered notes, so they can try
                // again.
                if (!closed)
                {
                    await UserDialogs.Instance.AlertAsync("Unable to close. Please try again later.");
                    return;
                }
                NavigateToActionItems(ActionItem);
            }
            else /// 'Update Case'
            {
                IsLoading = true;
                // Updating sends no reason id and does not inspect the returned result.
                await Task.Run(() => TalbeviaSmartApiService.SaveUtilityAlertAsync(
                dailyId, taskId, null, UserNotesEntry, isClosed));
                IsLoading = false;

            }
            IsCallingApi = false;
        }

        /// <summary>
        /// DelegateCommand takes a plain action, so these async void wrappers let the commands run
        /// the awaitable CallApi.
        /// </summary>
        private async void ExecCloseCase()
        {
            await CallApi(true);
        }
        private async void ExecUpdateCase()
        {
            await CallApi(false);
        }

        private async void ExecLaunchWeb()
        {
            IsLoading = true;
            // The alert's URL is resolved through the API service; an empty result shows "Unable
            // to open." and stops there.
            string pdf = await TalbeviaSmartApiService.GetPdfUrlAsync(UtilityAlert.URL);
            if (String.IsNullOrWhiteSpace(pdf))
            {
                IsLoading = false;
                await UserDialogs.Instance.AlertAsync("Unable to open.");
                return;
            }
            if (Device.OS == TargetPlatform.Android)
            {
                //pdf URLs only work in iOS. Use Google Docs viewer for Android
                pdf = @"https://docs.google.com/gview?embedded=true&url=" + pdf;
            }
            IsLoading = false;
            // IsLoading is cleared before the external viewer takes over.
            Device.OpenUri(new Uri(pdf));
        }

        /// <summary>
        /// Navigates back to Action Items page with the params of: resolvedAction.
        /// </summary>
        /// <param name="resolvedAction">The ActionItem that was resolved or taken care of.</param>
        public void NavigateToActionItems(ActionItem resolvedAction)
        {
            var parameters = new NavigationParameters();
            if (resolvedAction != null)
            {
                // The resolved item travels under the "knock" key.
                parameters.Add("knock", resolvedAction);
                // A badge notification is only raised when the stored badge count is at least one.
                if (Helpers.Settings.BadgeNumber >= 1)
                    Models.BadgeNotification.Create().Notify();
            }
            // On iOS an absolute URI is used, which in Prism rebuilds the navigation stack from
            // MainNavigationPage. Other platforms navigate relatively to ActionItems.
            if (Device.OS == TargetPlatform.iOS)
                NavService.Navigate(new Uri("http://www.app.example/MainNavigationPage/ActionItems", UriKind.Absolute), parameters);
            else
                NavService.Navigate("ActionItems", parameters);
        }

        /// <summary>
        /// Runs on normal navigation and also when UtilityAlertEvent is published, because the
        /// constructor subscribes it.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            object tmp;
            if (parameters.TryGetValue("ActionItem", out tmp))
            {
                var item = tmp as ActionItem;
                // A non-ActionItem value ends the method early, so the previous alert stays and
                // EmailAddress is not read.
                if (item == null)
                    return;
                
                ActionItem = item;
                UtilityAlert = new UtilityAlert(item);
                // Notes are looked up by the item's TaskId.
                UserNotesText = await TalbeviaSmartApiService.GetUtilityAlertNotes((string)ActionItem.Details["TaskId"]);
                OnPropertyChanged("HasUserNotes");
                // Marks the alert as a prior-bill alert when PriorPeriodAlert has any non-blank
                // text.
                IsPriorBill = !string.IsNullOrWhiteSpace(UtilityAlert.PriorPeriodAlert);
            }
            if (parameters.TryGetValue("EmailAddress", out tmp))
                PsrEmail = tmp.ToString();
        }

        public UtilityAlertViewModel(INavigationService navigationService, IEventAggregator eventAggregator)
            : base(navigationService, eventAggregator)
        {
            EventAgg.GetEvent<Events.EnvironmentChanged>().Subscribe((b) =>
            {
                IsSat = b;
            });
            LaunchWebCommand = new DelegateCommand(ExecLaunchWeb);
            UpdateCaseCommand = new DelegateCommand(ExecUpdateCase);
            CloseCaseCommand = new DelegateCommand(ExecCloseCase);
            ContactPsrCommand = new DelegateCommand(ExecContactPsr);

            IsCallingApi = false;
            SelectedResponse = "";
            UserNotesText = "";
            PsrEmail = "";
            UserNotesEntry = "";
            // Reuses OnNavigatedTo so the event's NavigationParameters payload can refresh the
            // page without a new navigation.
            EventAgg.GetEvent<Events.UtilityAlertEvent>().Subscribe(OnNavigatedTo);
        }

        private void ExecContactPsr()
        {
            IEmailService emailComposer = DependencyService.Get<IEmailService>();
            // Needs a platform email service that can send, and a PsrEmail taken from the
            // "EmailAddress" parameter; otherwise an error toast is shown.
            if (emailComposer == null || !emailComposer.CanSend || string.IsNullOrWhiteSpace(PsrEmail))
            {
                UserDialogs.Instance.ShowError("Error opening email.", 3000);
                return;
            }

            // The alert's ticket number and PsrEmail are passed to the draft.
            string caseNumber = UtilityAlert.TicketNumber;
            emailComposer.ShowDraft(null, caseNumber, false, PsrEmail);
        }
    }
}
