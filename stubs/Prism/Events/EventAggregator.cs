// Stand-in for Prism 7, which is not available here: the event aggregator and its events.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        /// <summary>
        /// Returns the one instance of the event type, created on first use.
        /// </summary>
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType();
                    _events.Add(typeof(TEventType), existing);
                }

                return (TEventType)existing;
            }
        }
    }

    /// <summary>
    /// Holds the subscribers of an event. They are held strongly, which is simplest: the
    /// program's subscribers are singletons or view models of views that stay for the program's
    /// lifetime, and none unsubscribes, so weak references would change nothing. Publishing calls
    /// them in order of subscription, synchronously on the publisher's thread.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<Delegate> _subscribers = new List<Delegate>();

        protected void AddSubscriber(Delegate subscriber)
        {
            lock (_subscribers)
            {
                _subscribers.Add(subscriber);
            }
        }

        protected Delegate[] GetSubscribers()
        {
            lock (_subscribers)
            {
                return _subscribers.ToArray();
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action)
        {
            AddSubscriber(action);
        }

        public void Publish()
        {
            foreach (Action subscriber in GetSubscribers())
            {
                subscriber();
            }
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action)
        {
            AddSubscriber(action);
        }

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> subscriber in GetSubscribers())
            {
                subscriber(payload);
            }
        }
    }
}
