/*
 * Groups UtilityAllocation records under one account number, with a defaulted flag and a total
 * that is stored, not computed here.
 */
using System.Collections.Generic;
using TALBEVIA.ActionCenter.Entities;

namespace ActionCenter.Models
{
    public class GroupedAccount
    {
        public string AccountNumber { get; set; }
        public bool IsDefaulted { get; set; }
        public List<UtilityAllocation> AccountDetails { get; set; }
        public decimal TotalAllocation { get; set; }
    }
}
