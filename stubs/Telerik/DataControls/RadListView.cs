// Stand-in for Telerik UI for Xamarin's RadListView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls
{
    /// <summary>
    /// Draws nothing, unlike Telerik's RadListView; it computes the filtered, sorted and grouped
    /// items and makes their views from ItemTemplate, and TapItem, SwipeItem and RequestRefresh
    /// take the place of touch.
    /// </summary>
    public class RadListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadListView), null, propertyChanged: OnItemsSourceChanged);

        private readonly Dictionary<object, View> _itemViews = new Dictionary<object, View>(ReferenceEqualityComparer.Instance);
        private readonly List<BindableObject> _descriptors = new List<BindableObject>();
        private DataTemplate _itemTemplate;

        public RadListView()
        {
            GroupDescriptors.CollectionChanged += OnDescriptorsChanged;
            SortDescriptors.CollectionChanged += OnDescriptorsChanged;
            FilterDescriptors.CollectionChanged += OnDescriptorsChanged;
        }

        public event EventHandler<ItemTapEventArgs> ItemTapped;

        public event EventHandler<ItemSwipeStartingEventArgs> ItemSwipeStarting;

        public event EventHandler<PullToRefreshRequestedEventArgs> RefreshRequested;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return _itemTemplate; }
            set
            {
                _itemTemplate = value;
                foreach (var view in _itemViews.Values)
                {
                    view.Parent = null;
                }
                _itemViews.Clear();
                Refresh();
            }
        }

        public DataTemplate ItemSwipeContentTemplate { get; set; }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public ObservableCollection<GroupDescriptorBase> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptorBase>();

        public ObservableCollection<SortDescriptorBase> SortDescriptors { get; } = new ObservableCollection<SortDescriptorBase>();

        public ObservableCollection<FilterDescriptorBase> FilterDescriptors { get; } = new ObservableCollection<FilterDescriptorBase>();

        public IReadOnlyList<ShownGroup> ShownGroups { get; private set; } = new ShownGroup[0];

        public IReadOnlyList<object> ShownItems { get; private set; } = new object[0];

        public IReadOnlyList<View> ItemViews { get; private set; } = new View[0];

        public object SwipedItem { get; private set; }

        public View SwipeView { get; private set; }

        public bool IsRefreshing { get; private set; }

        public void TapItem(int index)
        {
            var item = ShownItems[index];
            EndItemSwipe(false);
            SelectedItems.Clear();
            SelectedItems.Add(item);
            ItemTapped?.Invoke(this, new ItemTapEventArgs(item));
        }

        public void SwipeItem(int index)
        {
            var item = ShownItems[index];
            EndItemSwipe(false);
            ItemSwipeStarting?.Invoke(this, new ItemSwipeStartingEventArgs(item));
            SwipedItem = item;
            SwipeView = (View)ItemSwipeContentTemplate?.CreateContent();
            if (SwipeView != null)
            {
                SwipeView.Parent = this;
                SwipeView.BindingContext = item;
            }
            ItemTapped?.Invoke(this, new ItemTapEventArgs(item));
        }

        public void RequestRefresh()
        {
            IsRefreshing = true;
            RefreshRequested?.Invoke(this, new PullToRefreshRequestedEventArgs());
        }

        public void EndRefresh(bool shouldUpdate)
        {
            IsRefreshing = false;
        }

        /// <summary>
        /// animate is ignored and the swipe view is detached at once, where Telerik's RadListView
        /// animates the closing when it is true.
        /// </summary>
        public void EndItemSwipe(bool animate)
        {
            if (SwipeView != null)
            {
                SwipeView.Parent = null;
            }
            SwipeView = null;
            SwipedItem = null;
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (RadListView)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= list.OnSourceCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += list.OnSourceCollectionChanged;
            }
            list.Refresh();
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        private void OnDescriptorsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var descriptor in _descriptors)
            {
                descriptor.PropertyChanged -= OnDescriptorPropertyChanged;
            }
            _descriptors.Clear();
            _descriptors.AddRange(GroupDescriptors.Concat<BindableObject>(SortDescriptors).Concat(FilterDescriptors));
            foreach (var descriptor in _descriptors)
            {
                descriptor.PropertyChanged += OnDescriptorPropertyChanged;
            }
            Refresh();
        }

        private void OnDescriptorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            var items = (ItemsSource?.Cast<object>() ?? new object[0]).Where(item => FilterDescriptors.All(filter => filter.PassesFilter(item)));
            foreach (var sort in SortDescriptors.Reverse())
            {
                items = items.OrderBy(item => item, sort);
            }
            ShownGroups = GroupDescriptors.Count == 0
                ? new[] { new ShownGroup(null, items.ToList()) }
                : items.GroupBy(item => string.Join(" / ", GroupDescriptors.Select(group => group.GetKey(item))))
                    .OrderBy(group => group.Key, StringComparer.CurrentCulture)
                    .Select(group => new ShownGroup(group.Key, group.ToList()))
                    .ToList();
            ShownItems = ShownGroups.SelectMany(group => group.Items).ToList();

            foreach (var item in _itemViews.Keys.Except(ShownItems, ReferenceEqualityComparer.Instance).ToList())
            {
                _itemViews[item].Parent = null;
                _itemViews.Remove(item);
            }
            ItemViews = ShownItems.Select(GetItemView).ToList();

            if (SwipedItem != null && !ShownItems.Contains(SwipedItem))
            {
                EndItemSwipe(false);
            }
        }

        private View GetItemView(object item)
        {
            if (ItemTemplate == null)
            {
                return null;
            }
            if (!_itemViews.TryGetValue(item, out var view))
            {
                view = ((ViewCell)ItemTemplate.CreateContent()).View;
                view.Parent = this;
                view.BindingContext = item;
                _itemViews[item] = view;
            }
            return view;
        }
    }
}
