using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// The Component Errors tool window: one row per error, double click goes to it.
	/// </summary>
	public partial class ComponentErrorsView : UserControl
	{
		public ComponentErrorsView()
		{
			InitializeComponent();
		}
	}
}
