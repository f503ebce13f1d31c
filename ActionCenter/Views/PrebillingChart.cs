/*
 * Chart page for prebilling resident bills that holds two Telerik charts, one per platform, and
 * passes actions on to its PrebillingChartViewModel. The constructor subscribes to the view
 * model's "ChartHeight" message, so Update can stretch the running platform's vertical axis to the
 * height the view model holds. Android gets five toolbar items that each call a view model method.
 * Selecting a chart point hands its CategoricalData to NavigateToDetails, and a tap runs
 * PromptColumnCommand.
 */
using System;
using System.Linq;
using ActionCenter.Models;
using ActionCenter.Services;
using ActionCenter.ViewModels;
using Acr.UserDialogs;
using Telerik.XamarinForms.Chart;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ActionCenter.Views
{
    public partial class PrebillingChart : BaseContentPage
    {
        public PrebillingChart()
        {
            InitializeComponent();
            // The subscription is keyed on sender type and message name, so only
            // PrebillingChartViewModel instances sending "ChartHeight" reach Update.
            MessagingCenter.Subscribe<PrebillingChartViewModel>(this, "ChartHeight", Update);


            // Both charts get the same palette, so colors match whichever chart the platform uses.
            telChartAndroid.Palette = TalbeviaChartPalettes.TalbeviaTemplate1;
            telChartiOS.Palette = TalbeviaChartPalettes.TalbeviaTemplate1;

            if (Device.OS == TargetPlatform.Android)
            {
                ToolbarItems.Add(new ToolbarItem("Accept", null, Accept));
                ToolbarItems.Add(new ToolbarItem("Reject", null, Reject));
                ToolbarItems.Add(new ToolbarItem("Share", null, Share));
                ToolbarItems.Add(new ToolbarItem("Open", null, Open));
                ToolbarItems.Add(new ToolbarItem("Download", null, Download));
            }
        }

        private void Update(PrebillingChartViewModel obj)
        {
            // The height is read from the page's own binding context, not from the message sender
            // passed in.
            var bindingContext = BindingContext as PrebillingChartViewModel;

            if (bindingContext == null) return;

            var axisAndroid = telChartAndroid.VerticalAxis as NumericalAxis;
            var axisiOS = telChartiOS.VerticalAxis as NumericalAxis;


            if (Device.OS == TargetPlatform.Android && axisAndroid != null)
            {
                // The maximum is changed only when the new height is above the axis minimum, which
                // keeps Maximum greater than Minimum. With Minimum 0, a ChartHeight of 1200 sets
                // Maximum to 1200 and calls ForceLayout, while a height of 0 leaves the axis as it
                // was.
                if (bindingContext.ChartHeight > axisAndroid.Minimum)
                {
                    axisAndroid.Maximum = bindingContext.ChartHeight;
                    ForceLayout();
                }
            }

            // The same rule applies to the iOS chart; each branch touches only the chart of the
            // running platform.
            if (Device.OS == TargetPlatform.iOS && axisiOS != null)
            {
                if (bindingContext.ChartHeight > axisiOS.Minimum)
                {
                    axisiOS.Maximum = bindingContext.ChartHeight;
                    ForceLayout();
                }
            }
        }

        private void Share()
        {
            var bindingContext = BindingContext as PrebillingChartViewModel;

            if (bindingContext == null) return;
           
            bindingContext.Share();
        }

        private void Download()
        {
            var bindingContext = BindingContext as PrebillingChartViewModel;

            if (bindingContext == null) return;

            bindingContext.DownloadReport();
        }

        private void Open()
        {
            var bindingContext = BindingContext as PrebillingChartViewModel;

            if (bindingContext == null) return;

            bindingContext.OpenInBrowser();
        }

        private void Reject()
        {
            var bindingContext = BindingContext as PrebillingChartViewModel;

            if (bindingContext == null) return;

            bindingContext.Reject();
        }

        private void Accept()
        {
            var bindingContext = BindingContext as PrebillingChartViewModel;

            if (bindingContext == null) return;

            bindingContext.Approve();
        }

        private void SingleSelected(object sender, EventArgs e)
        {
           
                var behavior = sender as ChartSelectionBehavior;
                if (behavior == null) return;

                // Only the first selected point is used; with nothing selected the handler ends
                // here.
                var item = behavior.SelectedPoints.FirstOrDefault();
                if (item == null) return;

                // The selection is cleared as soon as the point is taken and before its data item
                // is checked. The chart is left with nothing selected even when the item is not
                // CategoricalData.
                behavior.ClearSelection(true, true);

                var data = item.DataItem as CategoricalData;

                if (data == null) return;

            var bindingContext = BindingContext as PrebillingChartViewModel;

            if (bindingContext == null) return;
            bindingContext.NavigateToDetails(data);
        }

        private async void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            var bindingContext = BindingContext as PrebillingChartViewModel;

            if (bindingContext == null) return;

            await bindingContext.PromptColumnCommand.Execute();

        }
    }
  }
