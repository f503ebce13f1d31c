/*
 * Prism pub-sub event that carries one string payload from publisher to subscribers.
 */
namespace ActionCenter.Events
{
    public class LoggedOutEvent : Prism.Events.PubSubEvent<string>
    {
        public LoggedOutEvent()
        {
        }
    }
}
