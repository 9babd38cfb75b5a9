// Stands in for Prism (Prism.Core): Prism.Events.IEventAggregator/EventAggregator, written from this code's callers
// (GetEvent<T>(): one event instance per type).
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (this.events)
            {
                if (!this.events.TryGetValue(typeof(TEventType), out var existing))
                {
                    // Unlike Prism, which also gives each new event the aggregator's captured
                    // synchronization context, this stub sets none.
                    existing = new TEventType();
                    this.events[typeof(TEventType)] = existing;
                }

                return (TEventType)existing;
            }
        }
    }
}
