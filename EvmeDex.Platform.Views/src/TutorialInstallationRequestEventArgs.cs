using System;

namespace EvmeDex.Platform.Views
{
	/// <summary>
	/// A request from the tutorial pane to copy a tutorial file (template or document) into the workspace.
	/// </summary>
	public class TutorialInstallationRequestEventArgs : EventArgs
	{
		public TutorialInstallationRequestEventArgs(string tutorialFileName)
		{
			TutorialFileName = tutorialFileName;
		}

		public string TutorialFileName { get; }
	}
}
