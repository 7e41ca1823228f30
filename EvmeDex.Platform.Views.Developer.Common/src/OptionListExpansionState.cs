namespace EvmeDex.Platform.Views.Developer.Common
{
	/// <summary>
	/// Tells whether an option list is expanded or collapsed; Expanded is the zero default.
	/// </summary>
	public enum OptionListExpansionState
	{
		Expanded,
		Collapsed
	}
}
