/*
 * Holds one resident's pre-bill figures: name, account and unit fields, a stored TotalCharges that
 * is not recomputed from Charges, and the Charge lines.
 */
using System.Collections.Generic;


namespace TALBEVIA.ActionCenter.Entities
{
    public class ResidentPrebillDetail
    {
        public string Name { get; set; }
        public string LastName { get; set; }
        public string AccountNumber { get; set; }
        public string BuildingNumber { get; set; }
        public string UnitNumber { get; set; }
        public decimal TotalCharges { get; set; }
        public List<Charge> Charges { get; set; }
        public bool IsEstimated { get; set; }

        /// <summary>
        /// Text conversion gives Name alone, without LastName.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
