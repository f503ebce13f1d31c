/*
 * One bar of a chart: Category is an untyped label and Value is the bar's numeric height.
 */
using System;
using Xamarin.Forms;

namespace ActionCenter.Models
{
    /// <summary>
    /// categorical data - used for bar chart
    /// </summary>
    public class CategoricalData
    {
        public CategoricalData()
        {
        }

        public Object Category { get; set; }
        public double Value { get; set; }
    }
}
