/*
 * Resident list page for prebilling that lets the user sort and filter the Telerik list BillList
 * through Acr.UserDialogs dialogs. Sorting works through the first PropertySortDescriptor in the
 * list: it is created on first use and then rewritten in place, so each choice replaces the
 * previous sort key rather than adding another. Searching stores the prompt text in the view
 * model's SearchText and installs a delegate filter whose Filter method matches that text against
 * each resident's Name. Clearing the search removes every filter. Each handler casts
 * BindingContext to PrebillingResidentsViewModel and stops when that fails.
 */
using System;
using System.Linq;
using ActionCenter.ViewModels;
using Acr.UserDialogs;
using TALBEVIA.ActionCenter.Entities;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ActionCenter.Views
{
    public partial class PrebillingResidents : BaseContentPage
    {
        public PrebillingResidents()
        {
            InitializeComponent();

            // On iOS the page turns on the navigation bar and the back button itself.
            if (Device.OS == TargetPlatform.iOS)
            {
                NavigationPage.SetHasBackButton(this, true);
                NavigationPage.SetHasNavigationBar(this, true);
            }
        }

        private async void SortButton_OnClicked(object sender, EventArgs e)
        {
            var bindingContext = BindingContext as PrebillingResidentsViewModel;

            if (bindingContext == null) return;

            // Options come from the view model's SortingOptions. The chosen text must equal one of
            // the case labels below exactly; otherwise the switch matches nothing and the sort is
            // left unchanged.
            var result = await UserDialogs.Instance.ActionSheetAsync("Select a sort order", "Cancel", null, bindingContext.SortingOptions.ToArray());

            // The header is turned on before the cancel check, so it shows even when the user
            // cancels.
            bindingContext.ShouldShowHeader = true;

            // A null or empty result, or the cancel text itself, ends the handler with the sort
            // untouched.
            if (string.IsNullOrEmpty(result) || result == "Cancel")
            {
                return;
            }

            // Only the first sort descriptor is reused; any later ones in the collection stay as
            // they are.
            var descriptor = BillList.SortDescriptors.FirstOrDefault();

            switch (result)
            {
                // None removes every sort descriptor, so the next sort choice creates a fresh one.
                case "None":
                {
                    BillList.SortDescriptors.Clear();
                }
                    break;
                case "First Name (Asc)":
                {
                    // First use creates and adds the descriptor; later choices overwrite its
                    // property name and order, which requires the first descriptor to be a
                    // PropertySortDescriptor. Choosing First Name (Asc) and then Last Name (Desc)
                    // leaves one descriptor with PropertyName LastName and SortOrder Descending.
                    if (descriptor == null)
                    {
                        descriptor = new PropertySortDescriptor()
                        {
                            PropertyName = "Name",
                            SortOrder = SortOrder.Ascending
                        };
                        BillList.SortDescriptors.Add(descriptor);
                    }
                    else
                    {
                        (descriptor as PropertySortDescriptor).PropertyName = "Name";
                        (descriptor as PropertySortDescriptor).SortOrder = SortOrder.Ascending;
                    }
                }
                    break;
                case "First Name (Desc)":
                {
                    if (descriptor == null)
                    {
                        descriptor = new PropertySortDescriptor()
                        {
                            PropertyName = "Name",
                            SortOrder = SortOrder.Descending
                        };
                        BillList.SortDescriptors.Add(descriptor);
                    }
                    else
                    {
                        (descriptor as PropertySortDescriptor).PropertyName = "Name";
                        (descriptor as PropertySortDescriptor).SortOrder = SortOrder.Descending;
                    }
                }
                    break;
                case "Last Name (Asc)":
                {
                    if (descriptor == null)
                    {
                        descriptor = new PropertySortDescriptor()
                        {
                            PropertyName = "LastName",
                            SortOrder = SortOrder.Ascending
                        };
                        BillList.SortDescriptors.Add(descriptor);
                    }
                    else
                    {
                        (descriptor as PropertySortDescriptor).PropertyName = "LastName";
                        (descriptor as PropertySortDescriptor).SortOrder = SortOrder.Ascending;
                    }
                }
                    break;
                case "Last Name (Desc)":
                {
                    if (descriptor == null)
                    {
                        descriptor = new PropertySortDescriptor()
                        {
                            PropertyName = "LastName",
                            SortOrder = SortOrder.Descending
                        };
                        BillList.SortDescriptors.Add(descriptor);
                    }
                    else
                    {
                        (descriptor as PropertySortDescriptor).PropertyName = "LastName";
                        (descriptor as PropertySortDescriptor).SortOrder = SortOrder.Descending;
                    }
                }
                    break;
                // Building and Unit sort ascending only; no descending option exists for them.
                case "Building":
                {
                    if (descriptor == null)
                    {
                        descriptor = new PropertySortDescriptor()
                        {
                            PropertyName = "BuildingNumber",
                            SortOrder = SortOrder.Ascending
                        };
                        BillList.SortDescriptors.Add(descriptor);
                    }
                    else
                    {
                        (descriptor as PropertySortDescriptor).PropertyName = "BuildingNumber";
                        (descriptor as PropertySortDescriptor).SortOrder = SortOrder.Ascending;
                    }
                    
                }
                    break;
                case "Unit":
                {
                    if (descriptor == null)
                    {
                        descriptor = new PropertySortDescriptor()
                        {
                            PropertyName = "UnitNumber",
                            SortOrder = SortOrder.Ascending
                        };
                        BillList.SortDescriptors.Add(descriptor);
                    }
                    else
                    {
                        (descriptor as PropertySortDescriptor).PropertyName = "UnitNumber";
                        (descriptor as PropertySortDescriptor).SortOrder = SortOrder.Ascending;
                    }
                }
                    break;
                // Both bill amount choices sort on the TotalCharges property, differing only in
                // direction.
                case "Bill Amount (Asc)":
                    {
                        if (descriptor == null)
                        {
                            descriptor = new PropertySortDescriptor()
                            {
                                PropertyName = "TotalCharges",
                                SortOrder = SortOrder.Ascending
                            };
                            BillList.SortDescriptors.Add(descriptor);
                        }
                        else
                        {
                            (descriptor as PropertySortDescriptor).PropertyName = "TotalCharges";
                            (descriptor as PropertySortDescriptor).SortOrder = SortOrder.Ascending;
                        }
                    }
                    break;
                case "Bill Amount (Desc)":
                    {
                        if (descriptor == null)
                        {
                            descriptor = new PropertySortDescriptor()
                            {
                                PropertyName = "TotalCharges",
                                SortOrder = SortOrder.Descending
                            };
                            BillList.SortDescriptors.Add(descriptor);
                        }
                        else
                        {
                            (descriptor as PropertySortDescriptor).PropertyName = "TotalCharges";
                            (descriptor as PropertySortDescriptor).SortOrder = SortOrder.Descending;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The DelegateFilterDescriptor calls this for each list item, and returning false hides
        /// the item. With no view model, every resident is hidden.
        /// </summary>
        private bool Filter(object arg)
        {
            var bindingContext = BindingContext as PrebillingResidentsViewModel;
            if (bindingContext == null) return false;

           // Items are cast directly, so the list's items must be ResidentPrebillDetail.
           var resident = (ResidentPrebillDetail) arg;

            // Both sides are lowercased, giving a case-insensitive substring match: SearchText
            // "AN" keeps a resident named "Danny".
            return resident.Name.ToLower().Contains(bindingContext.SearchText.ToLower());
        }

        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            var bindingContext = BindingContext as PrebillingResidentsViewModel;

            if (bindingContext == null) return;

            // Text shorter than two characters adds no filter and leaves existing filters in
            // place.
            if (e.NewTextValue.Length < 2) return;



            // The descriptor runs Filter, which compares against the view model's SearchText
            // rather than the typed value in e. It is added without removing earlier descriptors.
            BillList.FilterDescriptors.Add(new DelegateFilterDescriptor { Filter = Filter });
        }

        private async void SearchButton_OnClicked(object sender, EventArgs e)
        {
            var bindingContext = BindingContext as PrebillingResidentsViewModel;

            if (bindingContext == null) return;

            var result = await UserDialogs.Instance.PromptAsync("Search for a name.", okText: "Search" , cancelText: "Cancel" , placeholder: "Enter a name here");

            // The header is shown whether or not the prompt was confirmed.
            bindingContext.ShouldShowHeader = true;


            // Only a confirmed, non-blank entry changes the filter; cancelling or entering only
            // whitespace keeps whatever filter was active.
            if (result.Ok && !string.IsNullOrWhiteSpace(result.Text))
            {
                bindingContext.SearchText = result.Text;
                // Existing filters are cleared first, so exactly one name filter applies after a
                // search.
                BillList.FilterDescriptors.Clear();
                BillList.FilterDescriptors.Add(new DelegateFilterDescriptor { Filter = Filter });
            }


        }

        private void ClearSearchButton_OnClicked(object sender, EventArgs e)
        {
            var bindingContext = BindingContext as PrebillingResidentsViewModel;

            if (bindingContext == null) return;

            // SearchText stays in the view model; only the list's filters are removed, so every
            // resident shows again.
            BillList.FilterDescriptors.Clear();
            bindingContext.ShouldShowHeader = true;
        }
    }
}
