/*
 * Groups UtilityAllocation records by service type, with a bill count and total that are stored,
 * not computed, here.
 */
using System.Collections.Generic;
using TALBEVIA.ActionCenter.Entities;

namespace ActionCenter.Models
{
    public class GroupedService
    {
        public string ServiceType { get; set; }
        public List<UtilityAllocation> ServiceDetails { get; set; }
        public int BillCount { get; set; }
        public decimal TotalAllocation { get; set; }
    }
}
