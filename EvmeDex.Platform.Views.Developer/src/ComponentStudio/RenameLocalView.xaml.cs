using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Interaction logic for RenameLocalView.xaml
	/// </summary>
	public partial class RenameLocalView : UserControl
	{
		public RenameLocalView()
		{
			InitializeComponent();
		}
	}
}
