using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interaction logic for AboutDialogView.xaml
	/// </summary>
	public partial class AboutDialogView : UserControl
	{
		public AboutDialogView()
		{
			InitializeComponent();
		}
	}
}
