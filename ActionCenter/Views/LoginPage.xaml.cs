/*
 * Code-behind for a login page that navigates to the action items list and, on the way, brings the
 * server's push registration up to date. Push state lives in two settings: PushToken holds the
 * registered token and NewPushToken holds a pending one, with "None" meaning nothing is pending.
 */
using System;
using ActionCenter.Helpers;
using ActionCenter.Services;
using Prism.Navigation;
using Prism.Events;
using Xamarin.Forms;


namespace ActionCenter.Views
{
    public partial class LoginPage : BaseContentPage, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly INavigationService _navigationService;
        

        public LoginPage(INavigationService navigationService, IEventAggregator eventAggregator)
        {
            // Applies the SatTemplate control template only when the application resources define
            // it.
            if (Application.Current.Resources.TryGetValue("SatTemplate", out var template))
                ControlTemplate = (ControlTemplate)template;

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            _eventAggregator = eventAggregator;
            _navigationService = navigationService;
        }

        public async void NavigateToHome()
        {
            var navParams = new NavigationParameters
            {
                {"load", "load"}
            };

            // Being async void, this call returns at its first await, so navigation does not wait
            // for the registration calls.
            UpdateRegistrationNotificationForDevice();
            // Both cases navigate the same way; on any other platform no navigation happens.
            switch (Device.OS)
            {
                case TargetPlatform.Android:
                    await _navigationService.Navigate(new Uri("http://www.actioncenter.com/MainNavigationPage/ActionItems", UriKind.Absolute), navParams);
                    break;
                case TargetPlatform.iOS:
                    await _navigationService.Navigate(new Uri("http://www.actioncenter.com/MainNavigationPage/ActionItems", UriKind.Absolute), navParams);
                    break;
            }
        }

        private async void UpdateRegistrationNotificationForDevice()
        {
            var oldPush = Settings.PushToken;

            // A stored token is posted again on every call, before any pending change is handled.
            if(!String.IsNullOrWhiteSpace(oldPush))
                await TalbeviaSmartApiService.PostRegistrationIdAsync(oldPush);

            var newPush = Settings.NewPushToken;

            if (newPush == "None" || newPush == oldPush)
                return;

            // An unregistered pending token is discarded without contacting the server.
            if (newPush == "Unregistered")
            {
                Settings.NewPushToken = "None";
                return;
            }

            // On first registration the token is saved before posting. On an update, e.g. old "a"
            // and new "b", the update call gets both and only then is "b" saved, so a throwing
            // update leaves "b" pending for the next call.
            if (string.IsNullOrWhiteSpace(oldPush))
            {
                Settings.PushToken = newPush;
                Settings.NewPushToken = "None";
                await TalbeviaSmartApiService.PostRegistrationIdAsync(newPush);
            }
            else
            {
                await TalbeviaSmartApiService.UpdateRegistrationIdAsync(oldPush, newPush);
                Settings.PushToken = newPush;
                Settings.NewPushToken = "None";
            }

        }

        public async void NavigateBack()
        {
            switch (Device.OS)
            {
                case TargetPlatform.Android:
                    await _navigationService.Navigate(new Uri("http://www.actioncenter.com/LoginPageRedux", UriKind.Absolute));
                    break;
                case TargetPlatform.iOS:
                    await _navigationService.Navigate(new Uri("http://www.actioncenter.com/LoginPageRedux", UriKind.Absolute));
                    break;
            }
        }

        #region INavigationAware interfaces

        public void OnNavigatedFrom(NavigationParameters parameters)
        {

        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {

        }

        #endregion
    }
}
