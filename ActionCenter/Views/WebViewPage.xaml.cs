/*
 * Hands the back button to the page's view model, if it has one, and always blocks the default
 * back navigation.
 */
using ActionCenter.ViewModels;

namespace ActionCenter.Views
{
    public partial class WebViewPage : BaseContentPage
    {
        public WebViewPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is WebViewPageViewModel vm)
                vm.NavigateBack();

            return true;
        }
    }
}
