/*
 * Exposes the delete request's components and references to the dialog's bindings, giving null
 * while no request context is present.
 */
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class DeleteComponentsViewModel : DialogViewModelBase<DeleteComponentsInteractionRequest>
	{
		public IEnumerable<IComponentDescriptor> ComponentDescriptors => Context?.ComponentDescriptors;
		public IEnumerable<ComponentReference> ComponentReferences => Context?.ComponentReferences;
		public bool HasComponentReferences => Context?.ComponentReferences != null && Context?.ComponentReferences.Count() > 0;

		public override void OnDialogOpened(Prism.Services.Dialogs.IDialogParameters parameters)
		{
			base.OnDialogOpened(parameters);

			// These three properties are computed from Context and raise no notification of their
			// own, so they are announced after the base call to make bindings read them again.
			RaisePropertyChanged("ComponentDescriptors");
			RaisePropertyChanged("ComponentReferences");
			RaisePropertyChanged("HasComponentReferences");
		}
	}
}
