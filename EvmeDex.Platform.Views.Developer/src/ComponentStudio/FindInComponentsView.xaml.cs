using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Interaction logic for FindInComponentsView.xaml
	/// </summary>
	public partial class FindInComponentsView : UserControl
	{
		public FindInComponentsView()
		{
			InitializeComponent();
		}
	}
}
