// Stand-in for a group that Telerik UI for Xamarin's RadListView shows (its key and items).
using System.Collections.Generic;

namespace Telerik.XamarinForms.DataControls.ListView
{
    public class ShownGroup
    {
        public ShownGroup(string key, IReadOnlyList<object> items)
        {
            Key = key;
            Items = items;
        }

        public string Key { get; }

        public IReadOnlyList<object> Items { get; }
    }
}
