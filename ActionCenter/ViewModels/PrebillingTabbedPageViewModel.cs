/*
 * Hosts the prebilling tabs and forwards the parameters it is navigated with. OnNavigatedTo
 * records the ActionItem and publishes every parameter through the prebilling event, which the
 * chart view model consumes to load its data. It also offers its own approve, reject, open and
 * share actions on that same item, keeping the rejection reason and notes in locals rather than in
 * properties, and it returns to the action item list after a successful approve or reject. Detail
 * requests that arrive over the messaging center from the chart view model are forwarded to the
 * residents page.
 */
using System;
using System.Linq;
using ActionCenter.Events;
using ActionCenter.Services;
using TALBEVIA.ActionCenter.Entities;
using System.Windows.Input;
using Prism.Navigation;
using Acr.UserDialogs;
using Prism.Events;
using Xamarin.Forms;
using ActionCenter.Helpers;
using ActionCenter.Models;

namespace ActionCenter.ViewModels
{
    public class PrebillingTabbedPageViewModel : TalbeviaBindableBase
    {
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

        public PrebillingTabbedPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator) : base(navigationService, eventAggregator)
        {
            // Subscribes for the lifetime of this instance to "detail" messages sent by a
            // PrebillingChartViewModel; the message payload is used as-is as the navigation
            // parameters.
            MessagingCenter.Subscribe<PrebillingChartViewModel, NavigationParameters>(this, "detail", NavigateToDetail);
        }

        async void NavigateToDetail(PrebillingChartViewModel arg1, NavigationParameters arg2)
        {
            await NavService.Navigate("MainNavigationPage/PrebillingResidents", arg2);
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            object val;
            if (parameters.TryGetValue("ActionItem", out val))
            {
                var item = val as ActionItem;
                // A value that is not an ActionItem triggers going back, but the null is still
                // assigned and the parameters are still published below.
                if (item == null)
                {
                    NavService.GoBack(null, false, false);
                }
                ActionItem = item;

            }
            // Converted to a plain dictionary because the event carries Dictionary<string,
            // object>; the chart view model reads its ActionItem and UserInput keys.
            EventAgg.GetEvent<PrebillingEvent>().Publish(parameters.ToDictionary(p => p.Key, p => p.Value));

        }

        public async void Approve()
        {
            if (!await TalbeviaSmartApiService.ApprovePrebillingAsync(ActionItem.InstanceId, ActionItemHelpers.GetPropertyId(ActionItem)))
            {
                await UserDialogs.Instance.AlertAsync("Unable to approve. Please try again later.");
                return;
            }
            NavigateToActionItems(ActionItem);
        }

        public async void Reject()
        {
            // Reason and notes live only in locals here; declining the notes prompt sends an empty
            // string.
            var selected = await UserDialogs.Instance.ActionSheetAsync("Please select a reason", "Cancel", null, Constants.PrebillRejectionReasons.ToArray());
            if (String.IsNullOrWhiteSpace(selected) || selected == "Cancel")
            {
                return;
            }
            var rejectionNotes = "";
            var result = await UserDialogs.Instance.PromptAsync("Would you like to add any notes?", okText: "Yes", cancelText: "No", placeholder: "Notes");
            if (result != null && result.Ok)
            {
                rejectionNotes = result.Text;
            }
            if (!await TalbeviaSmartApiService.RejectPrebillingAsync(ActionItem.InstanceId, ActionItemHelpers.GetPropertyId(ActionItem), selected, rejectionNotes))
            {
                await UserDialogs.Instance.AlertAsync("Unable to reject. Please try again later.");
                return;
            }
            NavigateToActionItems(ActionItem);
        }
        public async void Open()
        {
            IsLoading = true;


            // A null URL becomes an empty string, so the replacements below run on a string and
            // the blank check covers both cases.
            string url = await TalbeviaSmartApiService.GetBillingPreviewUrlAsync(ActionItemHelpers.GetPropertyId(ActionItem), ActionItemHelpers.GetPerEndDt(ActionItem)) ?? "";
            if (Device.OS == TargetPlatform.iOS)
            {
                // On iOS these characters are percent-encoded so the URL can travel inside the
                // query of the viewer address added below; for example "&" becomes %26 and no
                // longer splits that query.
                url = url.Replace("#", "%23");
                url = url.Replace("&", "%26");
                url = url.Replace("'", "%27");
                url = url.Replace(",", "%2C");
                url = url.Replace("@", "%40");
                url = url.Replace("-", "%2D");
                url = url.Replace("\\", "%5C");
            }
            if (string.IsNullOrWhiteSpace(url))
            {
                IsLoading = false;
                await UserDialogs.Instance.AlertAsync("Unable to Open.");
                return;
            }
            // Only iOS wraps the URL in the document viewer; other platforms open the preview URL
            // directly.
            if (Device.OS == TargetPlatform.iOS)
            {
                url = "https://docs.google.com/gview?embedded=true&url=" + url;

            }
            IsLoading = false;
            Device.OpenUri(new Uri(url));
        }

        public void Share()
        {
            // Same link construction as the chart view model: the environment picks the base, the
            // action type picks the page, and the property id goes in the query.
            var emailService = DependencyService.Get<IEmailService>();
            if (emailService != null && emailService.CanSend)
            {
                string url = "";
                if (App.Environment == "SAT")
                {
                    url = "https://wwwsat.galdalor.example/Portal/Pages/";
                }
                else if (App.Environment == "PRD")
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
                UserDialogs.Instance.ShowError("Cannot open the email service", 3000);
            }
        }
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
            // Navigates on every platform, whereas the chart view model's version does so only on
            // Android.
            NavService.Navigate(new Uri("http://www.actioncenter.example/MainNavigationPage/ActionItems", UriKind.Absolute), navParams);

        }
    }
}
