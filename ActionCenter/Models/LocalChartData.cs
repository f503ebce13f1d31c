/*
 * Resident counts per pre-bill amount range, plus the count of all billable residents.
 */
namespace ActionCenter.Models
{
    public class LocalChartData
    {
        public int Count_0_10 { get; set; }
        public int Count_10_20 { get; set; }
        public int Count_20_30 { get; set; }
        public int Count_30_40 { get; set; }
        public int Count_40_50 { get; set; }
        public int Count_50_60 { get; set; }
        public int Count_GT60 { get; set; }
        public int BillableCount { get; set; }
    }
}
