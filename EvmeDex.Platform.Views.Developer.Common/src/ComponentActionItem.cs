using System.Windows.Input;

namespace EvmeDex.Platform.Views.Developer.Common
{
	/// <summary>
	/// One pending action a component name selector offers: the text explaining it, the caption of
	/// its button and the command the button (or PerformComponentActionsAsync) runs.
	/// </summary>
	public class ComponentActionItem
	{
		public string InformationText { get; set; }

		public string ButtonText { get; set; }

		public ICommand ButtonCommand { get; set; }
	}
}
