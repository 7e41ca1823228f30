namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// Which items the script editor's completion list offers at the caret.
	/// </summary>
	public enum CompletionSessionItemCategory
	{
		Unknown,
		All,
		SelectionVariableValues
	}
}
