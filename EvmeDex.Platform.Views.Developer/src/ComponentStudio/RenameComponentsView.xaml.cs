using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Interaction logic for RenameComponentsView.xaml
	/// </summary>
	public partial class RenameComponentsView : UserControl
	{
		public RenameComponentsView()
		{
			InitializeComponent();
		}
	}
}
