/*
 * Tabbed container for the prebilling screens that appends a PrebillingChart tab, "Resident
 * Bills", and a PrebillingAllocationsPage tab, "Utility Allocations", after InitializeComponent.
 * On iOS it replaces its toolbar with Accept, Reject, Share and Open items that call
 * PrebillingTabbedPageViewModel; on Android those actions come from the child pages. Each handler
 * does nothing when BindingContext is not that view model.
 */
using ActionCenter.ViewModels;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ActionCenter.Views
{
    public partial class PrebillingTabbedPage : TabbedPage
    {
        public PrebillingTabbedPage()
        {
            InitializeComponent();
            if (Device.OS == TargetPlatform.iOS)
            {
                // Any toolbar items already present are removed, so the iOS bar holds only these
                // four.
                ToolbarItems.Clear();
                ToolbarItems.Add(new ToolbarItem("Accept", null, Accept));
                ToolbarItems.Add(new ToolbarItem("Reject", null, Reject));
                ToolbarItems.Add(new ToolbarItem("Share", null, Share));
                ToolbarItems.Add(new ToolbarItem("Open", null, Open));
                NavigationPage.SetHasNavigationBar(this, true);
            }
            // Tabs are appended in this order, so Resident Bills comes before Utility Allocations.
            Children.Add(new PrebillingChart() { Title = "Resident Bills" });
            Children.Add(new PrebillingAllocationsPage() {Title = "Utility Allocations"});
        }
        

        private void Accept()
        {
            var bindingContext = BindingContext as PrebillingTabbedPageViewModel;

            if (bindingContext == null) return;
            bindingContext.Approve();
        }

        private void Reject()
        {
            var bindingContext = BindingContext as PrebillingTabbedPageViewModel;

            if (bindingContext == null) return;
            bindingContext.Reject();
        }

        private void Share()
        {
            var bindingContext = BindingContext as PrebillingTabbedPageViewModel;

            if (bindingContext == null) return;
            bindingContext.Share();
        }

        private void Open()
        {
            var bindingContext = BindingContext as PrebillingTabbedPageViewModel;

            if (bindingContext == null) return;
            bindingContext.Open();
        }
    }
}
