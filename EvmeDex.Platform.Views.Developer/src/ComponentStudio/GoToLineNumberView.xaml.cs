using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Interaction logic for GoToLineNumberView.xaml
	/// </summary>
	public partial class GoToLineNumberView : UserControl
	{
		public GoToLineNumberView()
		{
			InitializeComponent();
		}
	}
}
