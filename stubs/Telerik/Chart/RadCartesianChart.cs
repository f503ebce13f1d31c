// Stand-in for Telerik UI for Xamarin's RadCartesianChart.
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Chart
{
    /// <summary>
    /// Draws nothing, unlike Telerik's RadCartesianChart; it only keeps axes, series and behaviors
    /// and passes its BindingContext to them.
    /// </summary>
    public class RadCartesianChart : View
    {
        public static new readonly BindableProperty BehaviorsProperty = BindableProperty.Create(nameof(Behaviors), typeof(ObservableCollection<ChartBehavior>), typeof(RadCartesianChart), null, defaultValueCreator: CreateBehaviors);

        private AxisBase _horizontalAxis;
        private AxisBase _verticalAxis;

        public RadCartesianChart()
        {
            Series.CollectionChanged += (sender, e) => PassBindingContext();
        }

        public AxisBase HorizontalAxis
        {
            get { return _horizontalAxis; }
            set
            {
                _horizontalAxis = value;
                PassBindingContext();
            }
        }

        public AxisBase VerticalAxis
        {
            get { return _verticalAxis; }
            set
            {
                _verticalAxis = value;
                PassBindingContext();
            }
        }

        /// <summary>
        /// Only stored and never read here, whereas Telerik's chart colours its series from the
        /// entries.
        /// </summary>
        public ChartPalette Palette { get; set; }

        public ObservableCollection<BarSeries> Series { get; } = new ObservableCollection<BarSeries>();

        public new ObservableCollection<ChartBehavior> Behaviors
        {
            get { return (ObservableCollection<ChartBehavior>)GetValue(BehaviorsProperty); }
        }

        public void SelectDataPoint(DataPoint point)
        {
            foreach (var behavior in Behaviors.OfType<ChartSelectionBehavior>())
            {
                behavior.Select(point);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            PassBindingContext();
        }

        private static object CreateBehaviors(BindableObject bindable)
        {
            var behaviors = new ObservableCollection<ChartBehavior>();
            behaviors.CollectionChanged += (sender, e) => ((RadCartesianChart)bindable).PassBindingContext();
            return behaviors;
        }

        private void PassBindingContext()
        {
            foreach (var child in Series.Concat<BindableObject>(Behaviors).Append(HorizontalAxis).Append(VerticalAxis).Where(child => child != null))
            {
                SetInheritedBindingContext(child, BindingContext);
            }
        }
    }
}
