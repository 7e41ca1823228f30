namespace EvmeDex.Platform.Views.Developer.Common
{
	/// <summary>
	/// Holds the kind of navigation read through ISelectionMonitor.CurrentNavigationType; None is
	/// the default.
	/// </summary>
	public enum NavigationType
	{
		None,
		RemainingOutsideField
	}
}
