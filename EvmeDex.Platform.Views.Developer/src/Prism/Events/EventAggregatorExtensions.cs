using System;
using Prism;
using Prism.Events;

namespace Prism.Events
{
  /// <summary>
  /// Thin wrappers over Prism's event aggregator. The overloads taking a refCount let a caller keep
  /// its own tally of live subscriptions: subscribing adds one and unsubscribing subtracts one.
  /// </summary>
  public static class EventAggregatorExtensions
  {
    /// <summary>
    /// Publishes a payload-less event; GetEvent creates the event instance on first use, which is
    /// why TEventType needs a parameterless constructor.
    /// </summary>
    public static void PublishEvent<TEventType>(this IEventAggregator eventAggregator) where TEventType : PubSubEvent, new()
    {
      eventAggregator.GetEvent<TEventType>().Publish();
    }

    public static void PublishEvent<TEventType, TPayload>(this IEventAggregator eventAggregator, TPayload payload) where TEventType : PubSubEvent<TPayload>, new()
    {
      eventAggregator.GetEvent<TEventType>().Publish(payload);
    }

    /// <summary>
    /// Subscribes to a <see cref="PubSubEvent"/> from the <see cref="IEventAggregator"/>.
    /// </summary>
    /// <typeparam name="TEventType">The <see cref="PubSubEvent"/> type.</typeparam>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="action">The action to invoke whe the <see cref="PubSubEvent"/> gets published.</param>
    /// <returns>The <see cref="SubscriptionToken"/>.</returns>
    public static SubscriptionToken SubscribeToEvent<TEventType>(this IEventAggregator eventAggregator, Action action) where TEventType : PubSubEvent, new()
    {
      // Checked here so a null handler fails at the call site with the parameter name, not deeper
      // inside Prism.
      if (action == null)
        throw new ArgumentNullException("action");

      return eventAggregator.GetEvent<TEventType>().Subscribe(action);
    }

    /// <summary>
    /// Subscribes to a <see cref="PubSubEvent"/> from the <see cref="IEventAggregator"/>.
    /// </summary>
    /// <typeparam name="TEventType">The <see cref="PubSubEvent"/> type.</typeparam>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="action">The action to invoke whe the <see cref="PubSubEvent"/> gets published.</param>
    /// <returns>The <see cref="SubscriptionToken"/>.</returns>
    public static SubscriptionToken SubscribeToEvent<TEventType>(this IEventAggregator eventAggregator, Action action, ref int refCount) where TEventType : PubSubEvent, new()
    {
      if (action == null)
        throw new ArgumentNullException("action");

      var subscriptionToken = eventAggregator.GetEvent<TEventType>().Subscribe(action);
      // The count goes up only after Subscribe returns, so a throwing Subscribe leaves the
      // caller's tally unchanged.
      ++refCount;
      return subscriptionToken;
    }

    /// <summary>
    /// Subscribes to a <see cref="PubSubEvent{TPayload}"/> from the <see cref="IEventAggregator"/>.
    /// </summary>
    /// <typeparam name="TEventType">The <see cref="PubSubEvent{TPayload}"/> type.</typeparam>
    /// <typeparam name="TPayload">The payload type.</typeparam>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="action">The action to invoke whe the <see cref="PubSubEvent{TPayload}"/> gets published.</param>
    /// <returns>The <see cref="SubscriptionToken"/>.</returns>
    public static SubscriptionToken SubscribeToEvent<TEventType, TPayload>(this IEventAggregator eventAggregator, Action<TPayload> action) where TEventType : PubSubEvent<TPayload>, new()
    {
      if (action == null)
        throw new ArgumentNullException("action");

      return eventAggregator.GetEvent<TEventType>().Subscribe(action);
    }

    /// <summary>
    /// Subscribes to a <see cref="PubSubEvent{TPayload}"/> from the <see cref="IEventAggregator"/>.
    /// </summary>
    /// <typeparam name="TEventType">The <see cref="PubSubEvent{TPayload}"/> type.</typeparam>
    /// <typeparam name="TPayload">The payload type.</typeparam>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="action">The action to invoke whe the <see cref="PubSubEvent{TPayload}"/> gets published.</param>
    /// <returns>The <see cref="SubscriptionToken"/>.</returns>
    public static SubscriptionToken SubscribeToEvent<TEventType, TPayload>(this IEventAggregator eventAggregator, Action<TPayload> action, ref int refCount) where TEventType : PubSubEvent<TPayload>, new()
    {
      if (action == null)
        throw new ArgumentNullException("action");

      var subscriptionToken = eventAggregator.GetEvent<TEventType>().Subscribe(action);
      // Same rule as the payload-less overload: the count rises only once the subscription exists.
      ++refCount;
      return subscriptionToken;
    }

    /// <summary>
    /// Unsubscribes from a <see cref="PubSubEvent{TPayload}"/> using the subscriber's <paramref name="action"/>.
    /// </summary>
    /// <typeparam name="TEventType">The <see cref="PubSubEvent{TPayload}"/> type.</typeparam>
    /// <typeparam name="TPayload">The payload type.</typeparam>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="action">The action to invoke when the <see cref="PubSubEvent{TPayload}"/> gets published.</param>
    public static void UnSubscribeFromEvent<TEventType, TPayload>(this IEventAggregator eventAggregator, Action<TPayload> action) where TEventType : PubSubEvent<TPayload>, new()
    {
      if (action == null)
        throw new ArgumentNullException("action");

      // TEventType must be the event class the handler was subscribed on: each event type is its
      // own event instance, so another type removes nothing.
      eventAggregator.GetEvent<TEventType>().Unsubscribe(action);
    }

    /// <summary>
    /// Unsubscribes from a <see cref="PubSubEvent{TPayload}"/> using the subscriber's <paramref name="action"/>.
    /// </summary>
    /// <typeparam name="TEventType">The <see cref="PubSubEvent{TPayload}"/> type.</typeparam>
    /// <typeparam name="TPayload">The payload type.</typeparam>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="action">The action to invoke when the <see cref="PubSubEvent{TPayload}"/> gets published.</param>
    public static void UnSubscribeFromEvent<TEventType, TPayload>(this IEventAggregator eventAggregator, Action<TPayload> action, ref int refCount) where TEventType : PubSubEvent<TPayload>, new()
    {
      if (action == null)
        throw new ArgumentNullException("action");

      eventAggregator.GetEvent<TEventType>().Unsubscribe(action);
      // The count drops even when the action was never subscribed, so the caller must pair each
      // call with a successful subscribe to keep the tally in step.
      --refCount;
    }

    /// <summary>
    /// Unsubscribes from a <see cref="PubSubEvent"/> using the subscriber's <paramref name="action"/>.
    /// </summary>
    /// <typeparam name="TEventType">The <see cref="PubSubEvent"/> type.</typeparam>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="action">The action to invoke when the <see cref="PubSubEvent"/> gets published.</param>
    public static void UnSubscribeFromEvent<TEventType>(this IEventAggregator eventAggregator, Action action) where TEventType : PubSubEvent, new()
    {
      if (action == null)
        throw new ArgumentNullException("action");

      // As with the payload overloads, TEventType must be the event class used to subscribe.
      eventAggregator.GetEvent<TEventType>().Unsubscribe(action);
    }

    /// <summary>
    /// Unsubscribes from a <see cref="PubSubEvent"/> using the subscriber's <paramref name="action"/>.
    /// </summary>
    /// <typeparam name="TEventType">The <see cref="PubSubEvent"/> type.</typeparam>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="action">The action to invoke when the <see cref="PubSubEvent"/> gets published.</param>
    public static void UnSubscribeFromEvent<TEventType>(this IEventAggregator eventAggregator, Action action, ref int refCount) where TEventType : PubSubEvent, new()
    {
      if (action == null)
        throw new ArgumentNullException("action");

      eventAggregator.GetEvent<TEventType>().Unsubscribe(action);
      // Decremented without checking whether anything was removed; the count can go below zero on
      // unmatched calls.
      --refCount;
    }

    /// <summary>
    /// Unsubscribes from a <see cref="PubSubEvent"/> using the <see cref="SubscriptionToken"/> returned when subscribing to that event.
    /// </summary>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="token">The token returned by <see cref="PubSubEvent.Subscribe(System.Action)"/> when subscribing to that Event.</param>
    public static void UnSubscribeFromEvent(this IEventAggregator eventAggregator, SubscriptionToken token)
    {
      if (token == null)
        throw new ArgumentNullException("token");

      // The token removes itself from the event instance that issued it.
      token.Dispose();
    }

    /// <summary>
    /// Unsubscribes from a <see cref="PubSubEvent"/> using the <see cref="SubscriptionToken"/> returned when subscribing to that event.
    /// </summary>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="token">The token returned by <see cref="PubSubEvent.Subscribe(System.Action)"/> when subscribing to that Event.</param>
    public static void UnSubscribeFromEvent(this IEventAggregator eventAggregator, SubscriptionToken token, ref int refCount)
    {
      if (token == null)
        throw new ArgumentNullException("token");

      token.Dispose();
      // As with the action overloads, the decrement happens whether or not the token matched a
      // subscription.
      --refCount;
    }
  }
}
