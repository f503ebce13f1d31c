/*
 * Prism pub-sub event whose payload is the ActionItem delivered to subscribers.
 */
using TALBEVIA.ActionCenter.Entities;

namespace ActionCenter.Events
{
    public class KnockedActionItemEvent : Prism.Events.PubSubEvent<ActionItem>
    {
        public KnockedActionItemEvent()
        {
        }
    }
}
