namespace EvmeDex.Platform.Components.DialogElements
{
	/// <summary>
	/// Specifies which views of this variable/link should show its display text. If unspecified, 
	/// the display text will show in all views.
	/// </summary>
	public enum DisplayTextIn
	{
		/// <summary>
		/// Show display text in all views.
		/// </summary>
		All,
		/// <summary>
		/// Show display text only when the variable appears in a spreadsheet. (Hide it in the edit row.)
		/// </summary>
		Spreadsheet,
		/// <summary>
		/// Show display text only when the variable appears in an edit row view. (Hide it in spreadsheets.)
		/// </summary>
		EditRow
	}
}
