/*
 * Supplies a chart palette built from the app's brand colors for Telerik charts.
 */
using ActionCenter.Views;
using Telerik.XamarinForms.Chart;

namespace ActionCenter
{
    public class TalbeviaChartPalettes
    {

        public static ChartPalette TalbeviaTemplate1
        {
            // Builds a new ChartPalette on every read, so a caller that changes its entries does
            // not affect other charts. Seven entries are added in a fixed order, and each uses one
            // color for both fill and stroke, so series outlines match their fill; the order of
            // the Add calls below decides which color the first, second and later series get.
            get
            {
                var palette = new ChartPalette();
                palette.Entries.Add(new PaletteEntry
                {
                    FillColor = TALBEVIAColors.Graph_Other2Green,
                    StrokeColor = TALBEVIAColors.Graph_Other2Green
                });
                palette.Entries.Add(new PaletteEntry
                {
                    FillColor = TALBEVIAColors.MainLogoBlue,
                    StrokeColor = TALBEVIAColors.MainLogoBlue
                });
                palette.Entries.Add(new PaletteEntry
                {
                    FillColor = TALBEVIAColors.Graph_ElectricYellow,
                    StrokeColor = TALBEVIAColors.Graph_ElectricYellow
                });
                palette.Entries.Add(new PaletteEntry
                {
                    FillColor = TALBEVIAColors.Graph_DeepPurple,
                    StrokeColor = TALBEVIAColors.Graph_DeepPurple
                });
                palette.Entries.Add(new PaletteEntry
                {
                    FillColor = TALBEVIAColors.Graph_OtherDarkBlue,
                    StrokeColor = TALBEVIAColors.Graph_OtherDarkBlue
                });
                palette.Entries.Add(new PaletteEntry
                {
                    FillColor = TALBEVIAColors.Graph_Orange,
                    StrokeColor = TALBEVIAColors.Graph_Orange
                });
                palette.Entries.Add(new PaletteEntry
                {
                    FillColor = TALBEVIAColors.Graph_EmergencyRed,
                    StrokeColor = TALBEVIAColors.Graph_EmergencyRed
                });

                return palette;
            }
        }
    }
}
