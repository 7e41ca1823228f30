/*
 * Prism event with no payload, published to expand the error list.
 */
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
	public class ExpandErrorListEvent : PubSubEvent
	{ }
}
