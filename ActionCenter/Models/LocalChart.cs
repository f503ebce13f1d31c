/*
 * A pre-billing's resident counts and the chart's bars built from them, one per amount range.
 */
using System.Collections.Generic;

namespace ActionCenter.Models
{
    public class LocalChart
    {
        public LocalChartData Chart { get; set; }

        /// <summary>
        /// Builds a new list on each read, with one bar per range in fixed order from lowest to
        /// highest. Reading it while Chart is null throws a NullReferenceException.
        /// </summary>
        public List<CategoricalData> ChartData
        {
            get
            {
                return new List<CategoricalData>
                {
                    new CategoricalData { Category = "< $10", Value = Chart.Count_0_10 },
                    new CategoricalData { Category = "$10's", Value = Chart.Count_10_20 },
                    new CategoricalData { Category = "$20's", Value = Chart.Count_20_30 },
                    new CategoricalData { Category = "$30's", Value = Chart.Count_30_40 },
                    new CategoricalData { Category = "$40's", Value = Chart.Count_40_50 },
                    new CategoricalData { Category = "$50's", Value = Chart.Count_50_60 },
                    new CategoricalData { Category = " > $60", Value = Chart.Count_GT60 }
                };
            }
        }
    }
}
