/*
 * Shows the resident pre-billing details for one action item, optionally narrowed to a single
 * bill-amount band. OnNavigatedTo reads the action item, an optional band selection and an
 * optional date from the navigation parameters, then awaits LoadData. LoadData turns the band into
 * a price range, fetches the details through the API service, trims them and rebuilds Details and
 * the header strings. Several setters also raise change notifications for computed properties, so
 * bound views refresh without those properties having setters. After loading, a "load" message is
 * sent through MessagingCenter, and OptionCommand switches the page between its header and its
 * option pane.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using ActionCenter.Services;
using ActionCenter.Models;
using ActionCenter.Helpers;

using TALBEVIA.ActionCenter.Entities;


namespace ActionCenter.ViewModels

{
	public class PrebillingResidentsViewModel : TalbeviaBindableBase
    {
        private string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value); }
        }

        private List<string> _sortingOptions;
        public List<string> SortingOptions 
        { 
            get { return _sortingOptions; }
            set { SetProperty(ref _sortingOptions, value); }
        }    

        private string _dateAndProperty;
        public string DateAndProperty
        {
            get { return _dateAndProperty; }
            set { SetProperty(ref _dateAndProperty, value); }
        }

        private string _propertyName;
        public string PropertyName
        {
            get { return _propertyName; }
            set { SetProperty(ref _propertyName, value); }
        }
        /// <summary>
        /// Has no backing field, so bindings only pick up a new period when LoadData raises this
        /// name.
        /// </summary>
        public string BillPeriodString
        {
            get { return string.Format("Period: {0}", TalbeviaBillPeriod); }
        }

        /// <summary>
        /// Builds "start - end" from the PerBegDt and PerEndDt entries of the action item's
        /// Details, formatting each through HelpFormatDate.
        /// </summary>
        public string TalbeviaBillPeriod
        {
            get
            {
                // Returns an empty string when there is no item or no details, and also when
                // either key is missing.
                if (ActionItem == null || ActionItem.Details == null)
                    return "";
                Dictionary<string, object> details = ActionItem.Details;
                object begin, end;
                string period = "";
                if (!details.TryGetValue("PerBegDt", out begin) || !details.TryGetValue("PerEndDt", out end))
                    return period;

                string startDate = StringHelpers.HelpFormatDate(begin.ToString());
                string endDate = StringHelpers.HelpFormatDate(end.ToString());
                period = string.Format("{0} - {1}", startDate, endDate);
                return period;
            }
        }

        private ActionItem _actionItem;
        public ActionItem ActionItem
        {
            get { return _actionItem; }
            set 
            { 
                // Also notifies DateAndProperty so bindings re-read it, although its stored text
                // is only replaced by the constructor and LoadData.
                SetProperty(ref _actionItem, value);
                OnPropertyChanged("DateAndProperty");
            }
        }

        private string _billDate;
        public string BillDate
        {
            get { return _billDate; }
            set 
            { 
                SetProperty(ref _billDate, value);
                // Same as for ActionItem: bindings on DateAndProperty are told to re-read, but its
                // stored text does not change here.
                OnPropertyChanged("DateAndProperty");
            }
        }

        private bool _shouldShowHeader;
        public bool ShouldShowHeader
        {
            get { return _shouldShowHeader; }
            set 
            { 
                SetProperty(ref _shouldShowHeader, value);
                // ShouldShowOptionPane is computed from this flag, so its change has to be raised
                // here.
                OnPropertyChanged("ShouldShowOptionPane");
            }
        }

        /// <summary>
        /// Always the inverse of ShouldShowHeader, so exactly one of the header and the option pane
        /// is shown.
        /// </summary>
        public bool ShouldShowOptionPane
        {
            get { return !ShouldShowHeader; }
        }

        private ObservableCollection<ResidentPrebillDetail> _details;
        public ObservableCollection<ResidentPrebillDetail> Details
        {
            get { return _details; }
            set { SetProperty(ref _details, value); }
        }

        private ObservableCollection<ResidentPrebillDetail> _searchDetails;
        public ObservableCollection<ResidentPrebillDetail> SearchDetails
        {
            get { return _searchDetails; }
            set { SetProperty(ref _searchDetails, value); }
        }

        public DelegateCommand OptionCommand { get; set; }

        /// <summary>
        /// Category selects the price band in LoadData. When navigation supplies no band, LoadData
        /// creates an "All" entry whose Value is the current Details count.
        /// </summary>
        private CategoricalData _data;
        public CategoricalData Data
        {
            get { return _data; }
            set { SetProperty(ref _data, value); }
        }


        public PrebillingResidentsViewModel(INavigationService navigationService, IEventAggregator eventAggregator)
            : base(navigationService, eventAggregator)
        {
            // Keeps IsSat in step with the environment each time that event is published.
            EventAgg.GetEvent<Events.EnvironmentChanged>().Subscribe((b) =>
            {
                IsSat = b;
            });

            Details = new ObservableCollection<ResidentPrebillDetail>();
            SearchDetails = new ObservableCollection<ResidentPrebillDetail>();
            OptionCommand = new DelegateCommand(ExecOptionCommand);
            // Starts with the header shown and the option pane hidden.
            ShouldShowHeader = true;
            SortingOptions = new List<string>()
            {
                "None", "Last Name (Asc)", "Last Name (Desc)",
                "First Name (Asc)", "First Name (Desc)",
                "Building", "Unit",
                "Bill Amount (Asc)", "Bill Amount (Desc)"
            };
            DateAndProperty = "";
            SearchText = "";
        }

        public void NavigateBackWithParams()
        {
            // Passes the current ActionItem back so the tabbed page has the item it belongs to.
            var parameters = new NavigationParameters{ {"ActionItem", ActionItem} };
            NavService.Navigate("PrebillingTabbedPage", parameters, false);
        }

        private void ExecOptionCommand()
        {
            ShouldShowHeader = !ShouldShowHeader;
        }

        public async Task LoadData()
        {
            // Without an action item there is no property or instance to query, so nothing is
            // loaded.
            if (ActionItem == null)
                return;
            if (Data == null)
                Data = new CategoricalData
                {
                    Category = "All", 
                    Value = Details.Count
                };
            double lowerBound, upperBound;
            // Maps the band label to a price range. Neighbouring bands share no cent: 20.00 is the
            // top of "$10's" and 20.01 the bottom of "$20's". Labels must match exactly, including
            // the leading space in " > $60". "All" and any unknown label fall to the default, the
            // full Int32 range, which covers every bill amount.
            switch ((string)Data.Category)
            {
                case "< $10":
                    lowerBound = 0.01;
                    upperBound = 10.0;
                    break;
                case "$10's":
                    lowerBound = 10.01;
                    upperBound = 20.0;
                    break;
                case "$20's":
                    lowerBound = 20.01;
                    upperBound = 30.0;
                    break;
                case "$30's":
                    lowerBound = 30.01;
                    upperBound = 40.0;
                    break;
                case "$40's":
                    lowerBound = 40.01;
                    upperBound = 50.0;
                    break;
                case "$50's":
                    lowerBound = 50.01;
                    upperBound = 60.0;
                    break;
                case " > $60":
                    lowerBound = 60.01;
                    upperBound = 1000.0;
                    break;
                default:
                    lowerBound = Int32.MinValue;
                    upperBound = Int32.MaxValue;
                    break;
            }
            // Recomputed from the item, which replaces any value taken from the "date" parameter
            // in OnNavigatedTo.
            BillDate = ActionItemHelpers.GetBillDate(ActionItem);
            
            List<ResidentPrebillDetail> detailsList = await TalbeviaSmartApiService.GetResPrebillDetails(
                ActionItemHelpers.GetPropertyId(ActionItem), ActionItem.InstanceId, lowerBound, upperBound);

            foreach (var detail in detailsList)
            {
                // LastName is the last space-separated word of Name, so "Ana Maria Cruz" gives
                // "Cruz"; a name with no space is used whole.
                detail.LastName = detail.Name.Split(' ').LastOrDefault();
                // Charges of exactly zero are dropped from each detail before display.
                detail.Charges.RemoveAll(c => c.ChargeAmount == 0);
            }
            
            // A new collection is assigned rather than the old one being refilled, so a single
            // PropertyChanged replaces the whole list in the view.
            Details = new ObservableCollection<ResidentPrebillDetail>(detailsList);
            PropertyName = ActionItem.PropertyStr;
            if (ActionItem != null)
                DateAndProperty = string.Format("{0} Billing for {1}", BillDate, ActionItem.Property);
            // Both period properties are computed from ActionItem and have no setters, so their
            // changes must be raised by hand once the item is loaded.
            OnPropertyChanged("TalbeviaBillPeriod");
            OnPropertyChanged("BillPeriodString");
        }

        /// <summary>
        /// Prism calls this override as async void, so IsLoading is the only signal the view gets
        /// while the load is running.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
		{
			base.OnNavigatedTo (parameters);
            IsLoading = true;
            object tmp;
            if (parameters.TryGetValue("ActionItem", out tmp))
            {
                var item = tmp as ActionItem;
                // If an "ActionItem" parameter is present but is not an ActionItem, the page goes
                // back instead of loading.
                if (item == null)
                {
                    IsLoading = false;
                    await NavService.GoBack(null, null, true);
                    return;
                }
                else
                {
                    ActionItem = item;
                    PropertyName = ActionItem.PropertyStr;
                    BillDate = ActionItemHelpers.GetBillDate(ActionItem);
                }
            }
            // An optional band selection; a value of another type is ignored, and the existing
            // Data is kept.
            if (parameters.TryGetValue("data", out tmp))
            {
                var data = tmp as CategoricalData;
                if (data != null)
                    Data = data;
            }
            if (parameters.TryGetValue("date", out tmp))
                BillDate = tmp.ToString();

            await LoadData();

            IsLoading = false;
            // Sent only after LoadData has finished, so receivers see the refreshed Details.
            MessagingCenter.Send(this, "load");
		}
	}
}
