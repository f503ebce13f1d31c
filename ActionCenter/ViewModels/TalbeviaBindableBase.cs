/*
 * Base view model shared by pages. It holds the navigation service and event aggregator, exposes
 * platform flags, and mirrors view state into app-wide state: the SAT flag is persisted through
 * App.SaveEnvironment, and navigation enablement is copied to App.NavEnabled. IsLoading drives the
 * UserDialogs loading overlay. The navigation hooks re-enable navigation on arrival and never
 * block leaving a page.
 */
using Plugin.Connectivity;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using ActionCenter.Helpers;
using System;
using ActionCenter.Models;
using Acr.UserDialogs;

namespace ActionCenter.ViewModels
{
    public abstract class TalbeviaBindableBase : BindableBase, IConfirmNavigation, INavigationAware
    {
        private bool _navEnabled;
        public readonly INavigationService NavService;
        public readonly IEventAggregator EventAgg;
        private bool _isLoading;

        public bool IsiOS
        {
            get { return Device.OS == TargetPlatform.iOS; }
        }

        public bool IsAndroid
        {
            get { return Device.OS == TargetPlatform.Android; }
        }

        /// <summary>
        /// This starts from Settings, so the constructor's identical assignment makes SetProperty
        /// report no change, and nothing is saved at construction.
        /// </summary>
        private bool _isSat = Settings.Environment == "SAT";
        public bool IsSat
        {
            get { return _isSat; }
            set
            {
                // Only a real change persists "SAT" or "PRD". It also raises ShouldShowSatLabel,
                // which has no setter of its own to notify.
                if (SetProperty(ref _isSat, value))
                {
                    App.SaveEnvironment(value ? "SAT" : "PRD");
                    OnPropertyChanged("ShouldShowSatLabel");
                }
            }
        }

        public bool ShouldShowSatLabel
        {
            get { return IsSat && Settings.IsTalbeviaUser; }
        }

        public bool NavEnabled
        {
            get { return _navEnabled; }
            // App.NavEnabled is written even when the value is unchanged.
            set
            {
                SetProperty(ref _navEnabled, value);
                App.NavEnabled = value;
            }
        }

		public bool IsLoading
		{
			get { return _isLoading; }
			// The overlay is shown or hidden first. If that call throws, _isLoading keeps its old
			// value and no change notification fires, so the property tracks the last successful
			// overlay change.
			set
			{
				bool failed = false;
				try
				{
					if (value)
						UserDialogs.Instance.ShowLoading(masktype: MaskType.Gradient);
					else
						UserDialogs.Instance.HideLoading();
				}
				catch (Exception e)
				{
					failed = true;
				}
				finally
				{
					if(failed == false)
						SetProperty(ref _isLoading, value);
				}
			}
		}

        /// <summary>
        /// IsSat and NavEnabled are set before NavService and EventAgg are assigned.
        /// </summary>
        public TalbeviaBindableBase(INavigationService navigationService, IEventAggregator eventAggregator)
        {
            IsSat = Settings.Environment == "SAT";
            NavEnabled = true;
            NavService = navigationService;
            EventAgg = eventAggregator;
        }

        public virtual void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(NavigationParameters parameters)
        {
            NavEnabled = true;
        }

        public bool CanNavigate(NavigationParameters parameters)
        {
            return true;
        }
    }
}
