/*
 * Prism event carrying component descriptors chosen for duplication.
 */
using EvmeDex.Platform.Content;
using Prism.Events;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer
{
	public class DuplicateComponentsEvent : PubSubEvent<IEnumerable<IComponentDescriptor>>
	{ }
}
