// Stand-in for Telerik UI for Xamarin's BarSeries, its data point bindings and data points.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Chart
{
    /// <summary>
    /// Draws nothing and has no colour or label settings, unlike Telerik's BarSeries; it only
    /// rebuilds DataPoints from ItemsSource through the two bindings whenever any of the three is
    /// set.
    /// </summary>
    public class BarSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(BarSeries), null, propertyChanged: (bindable, oldValue, newValue) => ((BarSeries)bindable).UpdateDataPoints());

        private PropertyNameDataPointBinding _categoryBinding;
        private PropertyNameDataPointBinding _valueBinding;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public PropertyNameDataPointBinding CategoryBinding
        {
            get { return _categoryBinding; }
            set
            {
                _categoryBinding = value;
                UpdateDataPoints();
            }
        }

        public PropertyNameDataPointBinding ValueBinding
        {
            get { return _valueBinding; }
            set
            {
                _valueBinding = value;
                UpdateDataPoints();
            }
        }

        public IReadOnlyList<DataPoint> DataPoints { get; private set; } = new DataPoint[0];

        private void UpdateDataPoints()
        {
            DataPoints = ItemsSource == null || CategoryBinding == null || ValueBinding == null
                ? new DataPoint[0]
                : ItemsSource.Cast<object>().Select(item => new DataPoint(CategoryBinding.GetValue(item), System.Convert.ToDouble(ValueBinding.GetValue(item), CultureInfo.InvariantCulture), item)).ToList();
        }
    }

    public class PropertyNameDataPointBinding
    {
        public string PropertyName { get; set; }

        internal object GetValue(object item)
        {
            return item.GetType().GetProperty(PropertyName)?.GetValue(item);
        }
    }

    public class DataPoint
    {
        public DataPoint(object category, double value, object dataItem)
        {
            Category = category;
            Value = value;
            DataItem = dataItem;
        }

        public object Category { get; }

        public double Value { get; }

        public object DataItem { get; }
    }
}
