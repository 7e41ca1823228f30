// Stand-in for Prism.Core's Prism.Events (IEventAggregator, EventAggregator, EventBase, PubSubEvent, PubSubEvent<T>,
// SubscriptionToken): delivers each published payload to the current subscribers on the publisher's thread.
// Subscribers are held by strong references until they unsubscribe.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Events
{
	public interface IEventAggregator
	{
		TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
	}

	public class EventAggregator : IEventAggregator
	{
		readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

		/// <summary>One event instance per event type, made on first use.</summary>
		public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
		{
			lock (_events)
			{
				if (!_events.TryGetValue(typeof(TEventType), out var existing))
				{
					existing = new TEventType();
					_events[typeof(TEventType)] = existing;
				}
				return (TEventType)existing;
			}
		}
	}

	public sealed class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
	{
		readonly Guid _id = Guid.NewGuid();
		Action<SubscriptionToken> _unsubscribe;

		public SubscriptionToken(Action<SubscriptionToken> unsubscribe) => _unsubscribe = unsubscribe;

		/// <summary>Removes the subscription from the event that issued this token.</summary>
		public void Dispose()
		{
			_unsubscribe?.Invoke(this);
			_unsubscribe = null;
		}

		public bool Equals(SubscriptionToken other) => other != null && other._id == _id;

		public override bool Equals(object obj) => Equals(obj as SubscriptionToken);

		public override int GetHashCode() => _id.GetHashCode();
	}

	public abstract class EventBase
	{
		readonly List<KeyValuePair<SubscriptionToken, Delegate>> _subscriptions = new List<KeyValuePair<SubscriptionToken, Delegate>>();

		protected SubscriptionToken InternalSubscribe(Delegate action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));
			var token = new SubscriptionToken(Unsubscribe);
			lock (_subscriptions)
				_subscriptions.Add(new KeyValuePair<SubscriptionToken, Delegate>(token, action));
			return token;
		}

		protected void InternalUnsubscribe(Delegate action)
		{
			lock (_subscriptions)
			{
				int i = _subscriptions.FindIndex(s => Equals(s.Value, action));
				if (i >= 0)
					_subscriptions.RemoveAt(i);
			}
		}

		protected bool InternalContains(Delegate action)
		{
			lock (_subscriptions)
				return _subscriptions.Any(s => Equals(s.Value, action));
		}

		/// <summary>Calls each subscriber that was present when publishing began.</summary>
		protected void InternalPublish(Action<Delegate> invoke)
		{
			Delegate[] targets;
			lock (_subscriptions)
				targets = _subscriptions.Select(s => s.Value).ToArray();
			foreach (var target in targets)
				invoke(target);
		}

		public virtual void Unsubscribe(SubscriptionToken token)
		{
			lock (_subscriptions)
				_subscriptions.RemoveAll(s => s.Key.Equals(token));
		}

		public virtual bool Contains(SubscriptionToken token)
		{
			lock (_subscriptions)
				return _subscriptions.Any(s => s.Key.Equals(token));
		}
	}

	public class PubSubEvent : EventBase
	{
		public SubscriptionToken Subscribe(Action action) => InternalSubscribe(action);

		public virtual void Unsubscribe(Action subscriber) => InternalUnsubscribe(subscriber);

		public virtual bool Contains(Action subscriber) => InternalContains(subscriber);

		public virtual void Publish() => InternalPublish(d => ((Action)d)());
	}

	public class PubSubEvent<TPayload> : EventBase
	{
		/// <summary>
		/// Prism.Core also has Subscribe overloads taking a ThreadOption, a keep-alive flag and a
		/// filter; this stub has only the plain form.
		/// </summary>
		public SubscriptionToken Subscribe(Action<TPayload> action) => InternalSubscribe(action);

		public virtual void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);

		public virtual bool Contains(Action<TPayload> subscriber) => InternalContains(subscriber);

		public virtual void Publish(TPayload payload) => InternalPublish(d => ((Action<TPayload>)d)(payload));
	}
}
