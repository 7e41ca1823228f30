using System.Windows.Input;

namespace EvmeDex.Platform.Views.Developer.Common
{
	/// <summary>
	/// An action that a component name selector offers for the name typed in: a line of information
	/// and a button that runs the command.
	/// </summary>
	public class ComponentActionItem
	{
		public string InformationText { get; set; }

		public string ButtonText { get; set; }

		public ICommand ButtonCommand { get; set; }
	}
}
