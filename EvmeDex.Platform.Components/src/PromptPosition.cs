namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// This enumeration is used to represent the positioning of a question's prompt.
	/// </summary>
	public enum PromptPosition
	{
		/// <summary>
		/// Prompt should be positioned above the associated edit control.
		/// </summary>
		Top = 0,
		/// <summary>
		/// Prompt should be positioned to the left of the associated edit control.
		/// </summary>
		Left = 1,
		/// <summary>
		/// Use server's default prompt position.
		/// </summary>
		Automatic = 2
	}
}
