/*
 * Code-behind for the action items list, turning taps, swipes, pull-to-refresh and button clicks
 * into calls on ActionItemsViewModel. A swipe records the item and its type on the view model, and
 * the Accept and Reject buttons then act on that stored item. The view model's NavEnabled flag
 * guards against double navigation: a tap or the hamburger clears it before navigating, and
 * OnAppearing sets it again when the page shows.
 */
using System;
using ActionCenter.Helpers;
using ActionCenter.Services;
using ActionCenter.ViewModels;
using Acr.UserDialogs;
using TALBEVIA.ActionCenter.Entities;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;

namespace ActionCenter.Views
{
    public partial class ActionItems : BaseContentPage
    {
        /// <summary>
        /// Set when a swipe starts and consumed by the next tap event, which is then ignored
        /// instead of opening the item.
        /// </summary>
        private bool _isSwiping = false;

        public ActionItems()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            ForceLayout();

            // Clears any selection left from the last tap, so rows are not highlighted when the
            // user comes back.
            ActionListView.SelectedItems.Clear();
            PropertyListView.SelectedItems.Clear();

            if (!(BindingContext is ActionItemsViewModel vm))
                return;

            vm.NavEnabled = true;

            // Reloads only when a refresh was requested, and clears the request once the load
            // finishes.
            if (!Helpers.Settings.ShouldRefresh)
                return;

            await vm.LoadData();

            Helpers.Settings.ShouldRefresh = false;
        }

        private void List_OnItemTapped(object sender, ItemTapEventArgs args)
        {
            // if you are swiping, the tapped event will still be fired
            // this causes unexpected navigating to the action item page
            // We should handle the tapped event and swiped event differently.
            if (!_isSwiping)
            {
                if (!(args.Item is ActionItem item) ||
                    !(BindingContext is ActionItemsViewModel itemVm) ||
                    !(sender is Telerik.XamarinForms.DataControls.RadListView lv) ||
                    !itemVm.NavEnabled)
                {
                    return;
                }

                // Disabled before navigating, so a quick second tap cannot open the item twice.
                itemVm.NavEnabled = false;

                lv.SelectedItems.Clear();
                itemVm.NavigateToActionItem(item);
                return;
            }

            _isSwiping = false;
        }

        private void ActionListView_OnItemSwipeStarting(object sender, ItemSwipeStartingEventArgs args)
        {
            if (!(args.Item is ActionItem item) ||
                !(BindingContext is ActionItemsViewModel vm))
            {
                return;
            }

            if (sender is Telerik.XamarinForms.DataControls.RadListView lv)
                lv.SelectedItems.Clear();

            // Both flags are false for any item type other than UtilityAlert and Prebilling.
            vm.IsUtilityAlertSwiped = item.ActionType == TALBEVIA.ActionCenter.Entities.Enums.ActionItemType.UtilityAlert;
            vm.IsPrebillingSwiped = item.ActionType == TALBEVIA.ActionCenter.Entities.Enums.ActionItemType.Prebilling;
            vm.SwipedItem = item;
            _isSwiping = true;
        }

        private async void ActionListView_OnRefreshRequested(object sender, PullToRefreshRequestedEventArgs e)
        {
            // the pullToRefresh will not be closed itself
            // so we need to call endRefresh with updateData parameter set to true.

            if (sender is Telerik.XamarinForms.DataControls.RadListView lv)
                lv.EndRefresh(true);

            if (sender is Telerik.XamarinForms.DataControls.RadListView swipeListView)
                swipeListView.SelectedItems.Clear();

            if (BindingContext is ActionItemsViewModel vm)
                await vm.LoadData();
        }

        private async void AcceptButton_OnClicked(object sender, EventArgs e)
        {
            if (!(BindingContext is ActionItemsViewModel vm))
                return;

            var actionItem = vm.SwipedItem;

            if (actionItem == null)
                return;

            // A missing or unreadable property id is sent as 0.
            var propId = actionItem.GetPropertyId();

            // On failure the swipe stays open and the item stays in the list, so the user can try
            // again.
            if (!await TalbeviaSmartApiService.ApprovePrebillingAsync(actionItem.InstanceId, propId))
            {
                await UserDialogs.Instance.AlertAsync("Unable to approve. Please try again later.");
                return;
            }

            ActionListView.EndItemSwipe(false);

            vm.RemoveActionItem(actionItem);
        }

        private void RejectButton_OnClicked(object sender, EventArgs e)
        {
            if (!(BindingContext is ActionItemsViewModel vm))
                return;

            // Rejection is left to the view model, and the swipe is closed straight after; no
            // outcome is checked here.
            vm.RejectPrebill();

            ActionListView.EndItemSwipe(false);
        }

        private async void Hamburger_OnTapped(object sender, EventArgs e)
        {
            if (!(BindingContext is ActionItemsViewModel vm) || !vm.NavEnabled)
                return;

            vm.NavEnabled = false;

            await vm.HamburgerCommand.Execute();
        }
    }
}
