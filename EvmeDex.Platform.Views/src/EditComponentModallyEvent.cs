/*
 * Prism pub-sub event whose subscribers receive a Component instance as the payload.
 */
using EvmeDex.Platform.Components;
using Prism.Events;

namespace EvmeDex.Platform.Views
{
	public class EditComponentModallyEvent : PubSubEvent<Component>
	{
	}
}
