namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Event subscription management interface. Prism doesn't handle multiple subscriptions very well.
	/// This provides a way to add or remove ones as needed.
	/// </summary>
	public interface IManageEventAggregatorSubscriptions
	{
		#region properties
		/// <summary>
		/// The current reference count. This relates to the number of event subscriptions underway.
		/// </summary>
		int RefCount { get; }
		#endregion

		#region functions

		/// <summary>
		/// Call this function to update the local event reference count when a new subscription is created.
		/// It will call any and all functions to subscribe to prism events and make sure that any local events
		/// have subscribers.
		/// </summary>
		/// <param name="eventRefCount">The total number of subscribers to the previously called
		/// prism event.</param>
		void CheckEventSubscriptionRefCount(int eventRefCount);

		/// <summary>
		/// Triggers event boxes that aren't already subscribed to prism events.
		/// </summary>
		void SubscribeToEvents();

		/// <summary>
		/// Triggers event boxes that are subscribed to prism events to unsubscribe.
		/// </summary>
		void UnSubscribeFromEvents();

		#endregion
	}
}
