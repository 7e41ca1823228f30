using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Interaction logic for ConfirmationView.xaml
	/// </summary>
	public partial class ConfirmationView : UserControl
	{
		public ConfirmationView()
		{
			InitializeComponent();
		}
	}
}
