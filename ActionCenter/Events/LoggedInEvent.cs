/*
 * Prism pub-sub event that delivers a single string payload to its subscribers.
 */
namespace ActionCenter.Events
{
    public class LoggedInEvent : Prism.Events.PubSubEvent<string>
    {
        public LoggedInEvent()
        {
        }
    }
}
