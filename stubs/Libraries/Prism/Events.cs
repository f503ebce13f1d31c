// Stand-in for Prism.Events: one event aggregator whose pub-sub events hold their subscribers weakly.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> _events = new Dictionary<Type, object>();

        public TEvent GetEvent<TEvent>() where TEvent : new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out var found))
                {
                    found = new TEvent();
                    _events.Add(typeof(TEvent), found);
                }
                return (TEvent)found;
            }
        }
    }

    public class PubSubEvent<TPayload>
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>
        /// Unlike Prism, Subscribe returns no token and there is no Unsubscribe or thread option. A
        /// subscription ends only when its target is collected.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            lock (_subscriptions)
            {
                _subscriptions.Add(new Subscription(action));
            }
        }

        public void Publish(TPayload payload)
        {
            var actions = new List<Action<TPayload>>();
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s =>
                {
                    var action = s.GetAction();
                    if (action != null)
                        actions.Add(action);
                    return action == null;
                });
            }
            foreach (var action in actions)
                action(payload);
        }

        private class Subscription
        {
            private readonly Action<TPayload> _static;
            private readonly WeakReference _target;
            private readonly MethodInfo _method;

            public Subscription(Action<TPayload> action)
            {
                if (action.Target == null)
                {
                    _static = action;
                    return;
                }
                _target = new WeakReference(action.Target);
                _method = action.Method;
            }

            public Action<TPayload> GetAction()
            {
                if (_static != null)
                    return _static;
                var target = _target.Target;
                return target == null ? null : (Action<TPayload>)_method.CreateDelegate(typeof(Action<TPayload>), target);
            }
        }
    }
}
