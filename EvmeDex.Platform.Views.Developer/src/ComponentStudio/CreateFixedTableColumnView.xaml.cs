using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Interaction logic for CreateFixedTableColumnView.xaml
	/// </summary>
	public partial class CreateFixedTableColumnView : UserControl
	{
		public CreateFixedTableColumnView()
		{
			InitializeComponent();
		}
	}
}
