/*
 * Describes one missing utility bill as text fields, with two read-only views derived from them:
 * the comma-separated service types as a list, and the text amount as a decimal.
 */
using System.Collections.Generic;
using System.Linq;

namespace TALBEVIA.ActionCenter.Entities
{
    public class MissingBill
    {
        public string Account { get; set; }
        public string Utility { get; set; }
        public string ServiceTypeList { get; set; }
        public bool IsSelected { get; set; }
        public List<string> ServiceTypes
        {
            get
            {
                // Splits on commas only and does not trim, so "Electric,Water" gives two items,
                // while "Electric, Water" keeps a leading space on "Water".
                return ServiceTypeList.Split(',').ToList();
            }
        }
        public string BillDt { get; set; }
        public string ServicePeriod { get; set; }
        public string Amount { get; set; }

        public decimal Amnt
        {
            get
            {
                decimal val;
                // Falls back to zero when Amount is null or does not parse under the current
                // culture, so "12.50" gives 12.50 and "n/a" gives 0.
                if (decimal.TryParse(Amount, out val))
                    return val;
                else
                    return decimal.Zero;
            }
        }

        public string BillFreq { get; set; }
        public int TalbeviaEstimates { get; set; }
        public string TalbeviaBillingMonth { get; set; }
        public string CanBeUsedThrough { get; set; }
        public string TalbeviaReceivedDate { get; set; }
    }
}
