/*
 * Prism event for a component conversion, carrying rename parameters as payload.
 */
using EvmeDex.Platform.Views.Developer.Common;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
	public class ConvertComponentEvent : PubSubEvent<RenameComponentsEventParam>
    { }
}
