/*
 * Prism pub-sub event with a string payload, using the implicit parameterless constructor.
 */
using Prism.Events;

namespace ActionCenter.Events
{
    public class LoggedInImplicitEvent : PubSubEvent<string>
    {
    }
}
