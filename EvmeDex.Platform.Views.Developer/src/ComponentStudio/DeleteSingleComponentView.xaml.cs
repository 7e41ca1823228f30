using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Interaction logic for DeleteSingleComponentView.xaml
	/// </summary>
	public partial class DeleteSingleComponentView : UserControl
	{
		public DeleteSingleComponentView()
		{
			InitializeComponent();
		}
	}
}
