using System.Windows.Controls;

namespace EvmeDex.Platform.Author.Views.Upload
{
	/// <summary>
	/// Interaction logic for ConfirmDiscardChangesView.xaml
	/// </summary>
	public partial class ConfirmDiscardChangesView : UserControl
	{
		public ConfirmDiscardChangesView()
		{
			InitializeComponent();
		}
	}
}
