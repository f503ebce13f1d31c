/*
 * Holds one utility bill's allocation to a pre-billing: its account, service, amounts, billed days
 * and a link to the bill.
 */
namespace TALBEVIA.ActionCenter.Entities
{
    public class UtilityAllocation
    {
        public string UtlBillAcctNo { get; set; }
        public string OfferingDesc { get; set; }
        public bool IsDefaulted { get; set; }
        public decimal ProratedAmt { get; set; }
        public decimal ChargeAmt { get; set; }
        public decimal DnaLwdAmt { get; set; }
        public int TalbeviaDays { get; set; }
        public string BillUrl { get; set; }
    }
}
