using System.Windows.Controls;

namespace EvmeDex.Platform.Author.Views.Import
{
	/// <summary>
	/// Interaction logic for ImportTemplatesView.xaml
	/// </summary>
	public partial class ImportTemplatesView : UserControl
	{
		public ImportTemplatesView()
		{
			InitializeComponent();
		}
	}
}
