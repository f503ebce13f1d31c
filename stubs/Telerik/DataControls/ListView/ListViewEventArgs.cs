// Stand-in for Telerik UI for Xamarin's RadListView event arguments.
using System;

namespace Telerik.XamarinForms.DataControls.ListView
{
    public class ItemTapEventArgs : EventArgs
    {
        public ItemTapEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }

    public class ItemSwipeStartingEventArgs : EventArgs
    {
        public ItemSwipeStartingEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }

    public class PullToRefreshRequestedEventArgs : EventArgs
    {
    }
}
