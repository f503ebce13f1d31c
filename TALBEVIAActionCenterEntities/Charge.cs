/*
 * Holds one service-type charge line, as listed in a resident's pre-bill Charges.
 */
namespace TALBEVIA.ActionCenter.Entities
{
    public class Charge
    {
        public string ServiceType { get; set; }
        public string Description { get; set; }
        public decimal ChargeAmount { get; set; }
    }
}
