/*
 * Exposes a field editor dialog's new-field flag and editable text by reading and writing through
 * to the request context, falling back to false or null while no context is set.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using MvvmValidation;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace EvmeDex.Platform.Views.Developer
{
	public class DirectFieldEditorViewModel : DialogViewModelBase<DirectFieldEditorRequestContext>
	{
		public bool IsNewField
		{
			get { return Context?.IsNewField ?? false; }
		}

		public string FieldText
		{
			get { return Context?.FieldText; }
			set
			{
				if (Context != null)
					Context.FieldText = value;
			}
		}

		public override void OnDialogOpened(IDialogParameters parameters)
		{
			base.OnDialogOpened(parameters);

			// Raised after the base handler runs so that bindings re-read FieldText, which only
			// reads through Context.
			base.RaisePropertyChanged(nameof(FieldText));
		}
	}
}
