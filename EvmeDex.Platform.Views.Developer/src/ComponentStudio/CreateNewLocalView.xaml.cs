using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Interaction logic for CreateNewLocalView.xaml
	/// </summary>
	public partial class CreateNewLocalView : UserControl
	{
		public CreateNewLocalView()
		{
			InitializeComponent();
		}
	}
}
