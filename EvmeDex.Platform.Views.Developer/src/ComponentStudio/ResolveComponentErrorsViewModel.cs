/*
 * Shows the request's error text, or null without a context. It re-announces the text on opening
 * so the binding reads the new context.
 */
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class ResolveComponentErrorsViewModel : DialogViewModelBase<ResolveComponentErrorsInteractionRequest>
	{
		public string Errors => Context?.Errors;
		public override void OnDialogOpened(Prism.Services.Dialogs.IDialogParameters parameters)
		{
			base.OnDialogOpened(parameters);
			RaisePropertyChanged(nameof(Errors));
		}
	}
}
