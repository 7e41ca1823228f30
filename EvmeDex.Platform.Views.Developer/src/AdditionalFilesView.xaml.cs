using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interaction logic for AdditionalFilesView.xaml
	/// </summary>
	public partial class AdditionalFilesView : UserControl
	{
		public AdditionalFilesView()
		{
			InitializeComponent();
		}
	}
}
