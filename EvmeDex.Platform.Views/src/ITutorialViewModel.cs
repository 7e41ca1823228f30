namespace EvmeDex.Platform.Views
{
	/// <summary>
	/// The view model of the tutorial pane, as the programs' workspaces hold it.
	/// </summary>
	public interface ITutorialViewModel
	{
		string TutorialStartUri { get; }

		bool ShowTutorialPaneHeader { get; }
	}
}
