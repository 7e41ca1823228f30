/*
 * A Prism pub-sub event whose payload is a string.
 */
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
	public class RepeatedVariableItemChanged : PubSubEvent<string>
	{
	}
}
