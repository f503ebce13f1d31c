/*
 * Prism pub-sub event whose payload is a Prism NavigationParameters collection.
 */
using Prism.Navigation;

namespace ActionCenter.Events
{
    public class UtilityAlertEvent : Prism.Events.PubSubEvent<NavigationParameters>
    {
        public UtilityAlertEvent()
        {
        }
    }
}
