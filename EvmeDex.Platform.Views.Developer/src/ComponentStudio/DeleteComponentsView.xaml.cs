using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Interaction logic for DeleteComponentsView.xaml
	/// </summary>
	public partial class DeleteComponentsView : UserControl
	{
		public DeleteComponentsView()
		{
			InitializeComponent();
		}
	}
}
