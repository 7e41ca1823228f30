namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// What to do when the user will be prompted for an unanswered question.
	/// </summary>
	public enum AutoInterviewAction
	{
		/// <summary>
		/// Use server's default settings.
		/// </summary>
		Default = 0,
		/// <summary>
		/// The question should be grayed.
		/// </summary>
		Gray = 1,
		/// <summary>
		/// The question should be hidden.
		/// </summary>
		Hide = 2,
		/// <summary>
		/// The question should be ignored.
		/// </summary>
		Ignore = 3
	}
}
