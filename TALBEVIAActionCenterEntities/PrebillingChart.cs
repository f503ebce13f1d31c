/*
 * Holds chart data for one supplier and period end as nested lists of string-to-integer pairs.
 */
using System.Collections.Generic;

namespace TALBEVIA.ActionCenter.Entities
{
    public class PrebillingChart
    {
        public string SupplierId { get; set; }
        public string PerEndDt { get; set; }
        public List<List<KeyValuePair<string, int>>> Chart { get; set; }
    }
}
