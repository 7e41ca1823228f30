using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// The Find Results tool window: the components found, opened on a double click or Enter.
	/// </summary>
	public partial class FindResultsView : UserControl
	{
		public FindResultsView()
		{
			InitializeComponent();
		}
	}
}
