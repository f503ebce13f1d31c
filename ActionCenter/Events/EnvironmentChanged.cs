using System;
using Prism.Events;

namespace ActionCenter.Events
{
    /// <summary>
    /// Environment changed.
    /// </summary>
    public class EnvironmentChanged : PubSubEvent<bool>
    {
    }
}
