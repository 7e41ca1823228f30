/*
 * Request context for a delete-components dialog that carries its title, the components to delete
 * and the references found to them. The title is fixed at construction, while both collections can
 * be replaced later through their setters.
 */
using System.Collections.Generic;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public sealed class DeleteComponentsInteractionRequest : RequestContextBase
	{
		public DeleteComponentsInteractionRequest(
			string title,
			IEnumerable<IComponentDescriptor> componentDescriptors,
			IEnumerable<ComponentReference> componentReferences)
		{
			Title = title;
			ComponentDescriptors = componentDescriptors;
			ComponentReferences = componentReferences;
		}

		public override string Title { get; }
		public IEnumerable<IComponentDescriptor> ComponentDescriptors { get; set; }
		public IEnumerable<ComponentReference> ComponentReferences { get; set; }
	}
}
