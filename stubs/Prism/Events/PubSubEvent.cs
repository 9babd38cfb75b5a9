// Stands in for Prism (Prism.Core): Prism.Events.EventBase, PubSubEvent and PubSubEvent<T>, written from this code's
// callers (Subscribe, Publish, Unsubscribe). As in Prism, a subscriber is held by a weak reference (the view models
// unsubscribe in their finalizers), and is called on the publisher's thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Prism.Events
{
    /// <summary>
    /// Subscribers are held weakly unless static, dropped once collected, and called on the
    /// publisher's thread in subscription order; Subscribe returns nothing, where Prism returns a
    /// SubscriptionToken.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        protected void InternalSubscribe(Delegate action)
        {
            lock (this.subscriptions)
            {
                this.subscriptions.Add(new Subscription(action));
            }
        }

        protected void InternalUnsubscribe(Delegate action)
        {
            lock (this.subscriptions)
            {
                // Every matching subscription is removed, while Prism's Unsubscribe removes only
                // the first match.
                this.subscriptions.RemoveAll(s => s.Matches(action));
            }
        }

        protected IEnumerable<Delegate> LiveSubscribers()
        {
            lock (this.subscriptions)
            {
                this.subscriptions.RemoveAll(s => s.GetAction() == null);
                return this.subscriptions.Select(s => s.GetAction()).Where(a => a != null).ToArray();
            }
        }

        private class Subscription
        {
            private readonly Delegate staticAction;
            private readonly WeakReference target;
            private readonly MethodInfo method;
            private readonly Type delegateType;

            public Subscription(Delegate action)
            {
                if (action.Target == null)
                {
                    this.staticAction = action;
                }
                else
                {
                    this.target = new WeakReference(action.Target);
                    this.method = action.Method;
                    this.delegateType = action.GetType();
                }
            }

            public Delegate GetAction()
            {
                if (this.staticAction != null)
                {
                    return this.staticAction;
                }

                var liveTarget = this.target.Target;
                return liveTarget == null ? null : this.method.CreateDelegate(this.delegateType, liveTarget);
            }

            public bool Matches(Delegate action)
            {
                return this.staticAction != null
                    ? this.staticAction.Equals(action)
                    : this.method == action.Method && ReferenceEquals(this.target.Target, action.Target);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        /// <summary>
        /// Only this overload exists here; Prism also takes a ThreadOption and a keep-alive flag.
        /// </summary>
        public void Subscribe(Action action) => this.InternalSubscribe(action);

        public void Unsubscribe(Action action) => this.InternalUnsubscribe(action);

        public void Publish()
        {
            foreach (Action action in this.LiveSubscribers())
            {
                action();
            }
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => this.InternalSubscribe(action);

        public void Unsubscribe(Action<TPayload> action) => this.InternalUnsubscribe(action);

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> action in this.LiveSubscribers())
            {
                action(payload);
            }
        }
    }
}
