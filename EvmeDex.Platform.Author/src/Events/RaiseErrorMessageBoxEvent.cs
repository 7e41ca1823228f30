/*
 * Prism aggregator event that carries a single string payload to its subscribers.
 */
using Prism.Events;

namespace EvmeDex.Platform.Author.Events
{
	public class RaiseErrorMessageBoxEvent : PubSubEvent<string>
	{
	}
}
