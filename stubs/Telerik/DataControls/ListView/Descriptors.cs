// Stand-in for Telerik UI for Xamarin's RadListView group, sort and filter descriptors.
using System;
using System.Collections.Generic;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls.ListView
{
    public abstract class GroupDescriptorBase : BindableObject
    {
        internal abstract string GetKey(object item);
    }

    public class PropertyGroupDescriptor : GroupDescriptorBase
    {
        private string _propertyName;

        public string PropertyName
        {
            get { return _propertyName; }
            set
            {
                _propertyName = value;
                OnPropertyChanged();
            }
        }

        internal override string GetKey(object item)
        {
            return item.GetType().GetProperty(PropertyName)?.GetValue(item)?.ToString() ?? "";
        }
    }

    public abstract class SortDescriptorBase : BindableObject, IComparer<object>
    {
        public abstract int Compare(object x, object y);
    }

    public class PropertySortDescriptor : SortDescriptorBase
    {
        private string _propertyName;
        private SortOrder _sortOrder;

        public string PropertyName
        {
            get { return _propertyName; }
            set
            {
                _propertyName = value;
                OnPropertyChanged();
            }
        }

        public SortOrder SortOrder
        {
            get { return _sortOrder; }
            set
            {
                _sortOrder = value;
                OnPropertyChanged();
            }
        }

        public override int Compare(object x, object y)
        {
            var result = Comparer<object>.Default.Compare(Read(x), Read(y));
            return SortOrder == SortOrder.Descending ? -result : result;
        }

        private object Read(object item)
        {
            return item.GetType().GetProperty(PropertyName)?.GetValue(item);
        }
    }

    public abstract class FilterDescriptorBase : BindableObject
    {
        internal abstract bool PassesFilter(object item);
    }

    public class DelegateFilterDescriptor : FilterDescriptorBase
    {
        private Func<object, bool> _filter;

        public Func<object, bool> Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                OnPropertyChanged();
            }
        }

        internal override bool PassesFilter(object item)
        {
            return Filter == null || Filter(item);
        }
    }
}
