/*
 * Navigation page hosting the app's main pages; on Android it also hides its own back button.
 */
using ActionCenter.ViewModels;
using Xamarin.Forms;

namespace ActionCenter.Views
{
    public partial class MainNavigationPage : NavigationPage
    {
        public MainNavigationPage()
        {
            InitializeComponent();

            if (Device.OS == TargetPlatform.Android)
            {
                NavigationPage.SetHasBackButton(this, false);
            }
        }
    }
}
