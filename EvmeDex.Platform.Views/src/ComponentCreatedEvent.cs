/*
 * Prism pub-sub event that delivers a ComponentCreatedEventArg payload to its subscribers.
 */
using Prism.Events;

using EvmeDex.Platform.Views.Common.EventArgs;

namespace EvmeDex.Platform.Views
{
	public class ComponentCreatedEvent : PubSubEvent<ComponentCreatedEventArg>
	{
	}
}
