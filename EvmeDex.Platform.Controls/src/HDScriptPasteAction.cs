namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// What a paste or drop into the script editor does with the text at the caret.
	/// </summary>
	public enum HDScriptPasteAction
	{
		RefuseDrop,
		ReplaceToken,
		InsertWithTrailingSpace,
		InsertWithLeadingSpace,
		InsertWithNoSpace
	}
}
