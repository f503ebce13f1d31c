/*
 * Page behind the prebilling allocations view that passes user actions on to its
 * PrebillingAllocationsPageViewModel. On Android the constructor adds five toolbar items. Their
 * handlers, like the tap handler, cast BindingContext to that view model and call one of its
 * methods. They do nothing when the context is missing or of another type. A tap gesture passes
 * its command parameter, as text, to ViewBill.
 */
using System;
using ActionCenter.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ActionCenter.Views
{
    public partial class PrebillingAllocationsPage : BaseContentPage
    {
        public PrebillingAllocationsPage()
        {
            InitializeComponent();
            // Toolbar items are added only on Android. On iOS, PrebillingTabbedPage, which hosts
            // this page as a tab, adds its own Accept, Reject, Share and Open items instead.
            if (Device.OS == TargetPlatform.Android)
            {
                ToolbarItems.Add(new ToolbarItem("Accept", null, Accept));
                ToolbarItems.Add(new ToolbarItem("Reject", null, Reject));
                ToolbarItems.Add(new ToolbarItem("Share", null, Share));
                ToolbarItems.Add(new ToolbarItem("Open", null, Open));
                ToolbarItems.Add(new ToolbarItem("Download", null, Download));
            }
        }

        private void Share()
        {
            var bindingContext = BindingContext as PrebillingAllocationsPageViewModel;

            if (bindingContext == null) return;
            bindingContext.Share();
        }

        private void Download()
        {
            var bindingContext = BindingContext as PrebillingAllocationsPageViewModel;

            if (bindingContext == null) return;
            bindingContext.DownloadReport();
        }

        private void Open()
        {
            var bindingContext = BindingContext as PrebillingAllocationsPageViewModel;

            if (bindingContext == null) return;
            bindingContext.OpenInBrowser();
        }

        private void Reject()
        {
            var bindingContext = BindingContext as PrebillingAllocationsPageViewModel;

            if (bindingContext == null) return;
            bindingContext.Reject();
        }

        private void Accept()
        {
            var bindingContext = BindingContext as PrebillingAllocationsPageViewModel;

            if (bindingContext == null) return;
            bindingContext.Approve();
        }

        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            var bindingContext = BindingContext as PrebillingAllocationsPageViewModel;

            if (bindingContext == null) return;

            // The parameter is the gesture's command parameter. It is turned into a string with
            // ToString, so whatever object is bound there reaches ViewBill as text.
            var parameterBag = e as TappedEventArgs;

            if (parameterBag == null) return;

            bindingContext.ViewBill(parameterBag.Parameter.ToString());
        }
    }
}
