// Stand-in for Telerik UI for Xamarin's ChartPalette and PaletteEntry.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Chart
{
    public class ChartPalette
    {
        public List<PaletteEntry> Entries { get; } = new List<PaletteEntry>();
    }

    public class PaletteEntry
    {
        public Color FillColor { get; set; }

        public Color StrokeColor { get; set; }
    }
}
