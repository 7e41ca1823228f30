/*
 * Prism event carrying component descriptors chosen for deletion.
 */
using EvmeDex.Platform.Content;
using Prism.Events;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer
{
	public class DeleteComponentsEvent : PubSubEvent<IEnumerable<IComponentDescriptor>>
	{ }
}
