/*
 * Holds a confirmation prompt's data: a title fixed at construction, plus owner dialog and
 * variable names that callers set afterwards.
 */
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	public class ConfirmLinkedDialogChangeInteractionRequest : RequestContextBase
	{
		public ConfirmLinkedDialogChangeInteractionRequest(string title)
		{
			Title = title;
		}

		public override string Title { get; }
		public string CurrentOwnerDialogName { get; set; }
		public string VariableName { get; set; }
	}
}
