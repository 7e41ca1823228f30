namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// How a component editor window is shown in Component Studio: as a tab, as the single preview tab
	/// (replaced by the next previewed component), or laid out horizontally.
	/// </summary>
	public enum TabLayoutKind
	{
		AsTab,
		AsPreviewTab,
		Horizontal
	}
}
