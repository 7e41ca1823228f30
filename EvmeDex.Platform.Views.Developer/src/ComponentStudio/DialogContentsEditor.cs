namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Editor of a dialog's Contents and Layout tabs: the dialog-items list box, whose items panel,
	/// item template and container style BaseComponentEditorView sets per tab.
	/// </summary>
	public class DialogContentsEditor : DialogContentsListBox
	{
	}
}
