/*
 * Confirmation dialog view model whose message names the variable being relinked and the dialog
 * that owns it now.
 */
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer.Common;
using System;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class ConfirmLinkedDialogChangeViewModel : DialogViewModelBase<ConfirmLinkedDialogChangeInteractionRequest>
	{
		private static ResourceAccessor s_resourceAccessor = new ResourceAccessor("ComponentManagerViewResources");

		/// <summary>
		/// The localized intro gets the variable name as the first format argument and the owner
		/// dialog name as the second.
		/// </summary>
		public string StatusMessage => Context == null ? String.Empty : string.Format(s_resourceAccessor.GetLocalizedString("LinkChange_Intro"), Context.VariableName, Context.CurrentOwnerDialogName);

		public override void OnDialogOpened(Prism.Services.Dialogs.IDialogParameters parameters)
		{
			base.OnDialogOpened(parameters);
			RaisePropertyChanged(nameof(StatusMessage));
		}
	}
}
