/*
 * Prism pub-sub event that delivers a ComponentCollectionChangedEventArgs payload to its
 * subscribers.
 */
using EvmeDex.Platform.Components;
using Prism.Events;

namespace EvmeDex.Platform.Views
{
	public class ComponentCollectionChangedEvent : PubSubEvent<ComponentCollectionChangedEventArgs>
	{
	}
}
