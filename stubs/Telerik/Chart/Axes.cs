// Stand-in for Telerik UI for Xamarin's chart axes.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Chart
{
    public abstract class AxisBase : BindableObject
    {
    }

    public class CategoricalAxis : AxisBase
    {
    }

    public class NumericalAxis : AxisBase
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; } = double.NaN;
    }
}
