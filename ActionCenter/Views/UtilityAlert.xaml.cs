/*
 * Code-behind for a page bound to a UtilityAlertViewModel. Its toolbar items and the notes
 * completion event become calls to the view model's contact, close and update commands.
 */
namespace ActionCenter.Views
{
    #region Using directives

    using System;
    using ActionCenter.ViewModels;
    using Xamarin.Forms;

    #endregion

    public partial class UtilityAlert : BaseContentPage
    {
        public UtilityAlert()
        {
            InitializeComponent();

            if (Device.OS == TargetPlatform.iOS)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

            this.ToolbarItems.Add(new ToolbarItem("Close", null, Close));
            this.ToolbarItems.Add(new ToolbarItem("Contact", null, Contact));
        }

        private async void Contact()
        {
            // Each handler returns without doing anything when the binding context is not a
            // UtilityAlertViewModel, which includes null, so the buttons have no effect until that
            // view model is set.
            var viewModel = this.BindingContext as UtilityAlertViewModel;
            if (viewModel == null)
            {
                return;
            }

            await viewModel.ContactPsrCommand.Execute();
        }

        private async void Close()
        {
            var viewModel = this.BindingContext as UtilityAlertViewModel;
            if (viewModel == null)
            {
                return;
            }

			await viewModel.CloseCaseCommand.Execute();
        }

        private async void Save()
        {
            var viewModel = this.BindingContext as UtilityAlertViewModel;
            if (viewModel == null)
            {
                return;
            }

            await viewModel.UpdateCaseCommand.Execute();
        }

        async void UserNotesCompleted(object sender, EventArgs e)
        {
            var viewModel = this.BindingContext as UtilityAlertViewModel;
            if (viewModel == null)
            {
                return;
            }

            // IsCallingApi is set before the update runs and is never cleared in this method, so
            // further completion events are dropped until something else resets it.
            if (viewModel.IsCallingApi)
            {
                return;
            }

            viewModel.IsCallingApi = true;

            await viewModel.UpdateCaseCommand.Execute();
        }

    }
}
