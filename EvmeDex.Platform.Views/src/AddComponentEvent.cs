/*
 * Prism pub-sub event whose subscribers receive an AddComponentEventArg payload when it is
 * published.
 */
using EvmeDex.Platform.Views.Common.EventArgs;
using Prism.Events;

namespace EvmeDex.Platform.Views
{
	public class AddComponentEvent : PubSubEvent<AddComponentEventArg>
	{
	}
}
