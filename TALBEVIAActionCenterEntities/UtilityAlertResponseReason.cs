/*
 * Pairs a reason text with its id; text conversion shows only the reason.
 */
namespace TALBEVIA.ActionCenter.Entities
{
    public class UtilityAlertResponseReason
    {
        public string Reason { get; set; }
        public string ReasonId { get; set; }

        public override string ToString()
        {
            return Reason;
        }
    }
}
