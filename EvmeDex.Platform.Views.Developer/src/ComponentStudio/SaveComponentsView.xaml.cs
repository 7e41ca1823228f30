using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Interaction logic for SaveComponentsView.xaml
	/// </summary>
	public partial class SaveComponentsView : UserControl
	{
		public SaveComponentsView()
		{
			InitializeComponent();
		}
	}
}
