/*
 * Prism pub-sub event whose subscribers receive a single string payload when it is published.
 */
namespace ActionCenter.Events
{
    public class PrebillingResidentsEvent : Prism.Events.PubSubEvent<string>
    {
        public PrebillingResidentsEvent()
        {
        }
    }
}
