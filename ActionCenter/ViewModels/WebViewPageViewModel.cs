/*
 * Holds the address for a web view page and returns to the page of the action item it was opened
 * from. Setting UrlSource also parses it into WebViewUri, so both stay in step. The constructor
 * gives a default address, OnNavigatedTo replaces it with the "Url" parameter, and NavigateBack
 * chooses its target from the item's ActionType.
 */
using TALBEVIA.ActionCenter.Entities;
using TALBEVIA.ActionCenter.Entities.Enums;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using System;
using Xamarin.Forms;


namespace ActionCenter.ViewModels
{
    public class WebViewPageViewModel : TalbeviaBindableBase
    {
        public ActionItem ActionItem { get; set; }

        private string _urlSource;
        public string UrlSource
        {
            get { return _urlSource; }
            set 
            {
                SetProperty(ref _urlSource, value);
                // new Uri throws on relative or malformed text, so every address given here must
                // be absolute.
                WebViewUri = new Uri(value);
            }
        }

        private Uri _webViewUri;
        public Uri WebViewUri
        {
            get { return _webViewUri; }
            set { SetProperty(ref _webViewUri, value); }
        }


        public WebViewPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator)
            : base(navigationService, eventAggregator)
        {
            UrlSource = "https://www.google.com";
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            object tmp;
            // A missing or blank Url keeps the current address and also skips reading the
            // ActionItem.
            if (!parameters.TryGetValue("Url", out tmp))
                return;
            string url = tmp.ToString();
            if (string.IsNullOrWhiteSpace(url))
                return;
            UrlSource = url;
            if (parameters.TryGetValue("ActionItem", out tmp))
            {
                // The as cast gives null for a value of another type, and NavigateBack then goes
                // to ActionItems.
                ActionItem = tmp as ActionItem;
            }
        }

        public void NavigateBack()
        {
            if (ActionItem == null)
            {
                NavService.Navigate("ActionItems");
                return;
            }
            var parameters = new NavigationParameters
            {
                { "ActionItem", ActionItem }
            };
            // Only these three action types navigate; for any other type, NavigateBack does
            // nothing.
            switch (ActionItem.ActionType)
            {
                case ActionItemType.MissingBill:
                    NavService.Navigate("MissingBillPage", parameters);
                    break;
                case ActionItemType.Prebilling:
                    NavService.Navigate("PrebillingTabbedPage", parameters);
                    break;
                case ActionItemType.UtilityAlert:
                    NavService.Navigate("UtilityAlert", parameters);
                    break;
            }
        }
    }
}
