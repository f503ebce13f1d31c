/*
 * Prism pub-sub event whose payload is a string-keyed dictionary of untyped values.
 */
using System.Collections.Generic;

namespace ActionCenter.Events
{
    public class PrebillingEvent : Prism.Events.PubSubEvent<Dictionary<string, object>>
    {
        public PrebillingEvent()
        {
        }
    }
}
