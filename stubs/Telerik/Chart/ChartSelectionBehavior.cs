// Stand-in for Telerik UI for Xamarin's ChartBehavior and ChartSelectionBehavior.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Chart
{
    public abstract class ChartBehavior : BindableObject
    {
    }

    public class ChartSelectionBehavior : ChartBehavior
    {
        private readonly List<DataPoint> _selectedPoints = new List<DataPoint>();

        public event EventHandler SelectionChanged;

        public IEnumerable<DataPoint> SelectedPoints
        {
            get { return _selectedPoints; }
        }

        /// <summary>
        /// clearSeries is ignored here, while Telerik's also clears selected series when it is
        /// true.
        /// </summary>
        public void ClearSelection(bool clearSeries, bool clearDataPoints)
        {
            if (clearDataPoints)
            {
                _selectedPoints.Clear();
            }
        }

        internal void Select(DataPoint point)
        {
            _selectedPoints.Clear();
            _selectedPoints.Add(point);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
