namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// AnswerSuggestionStyle determines how the answer suggestion list is displayed in I2 interviews.
	/// </summary>
	public enum AnswerSuggestionStyle
	{
		/// <summary>
		/// Numeric values are fixed, so stored settings keep their meaning.
		/// </summary>
		None = 0,
		Combobox = 1,
		RadioButtons = 2,
		RadioButtonGrid = 3,
	}
}
