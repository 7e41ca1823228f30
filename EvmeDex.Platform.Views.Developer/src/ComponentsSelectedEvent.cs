/*
 * Prism event carrying the component descriptors that have just been selected.
 */
using System.Collections.Generic;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Prism.Events;

namespace EvmeDex.Platform.Views.Developer
{
	public class ComponentsSelectedEvent : PubSubEvent<IEnumerable<IComponentDescriptorEx>>
	{ }
}
