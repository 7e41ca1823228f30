using System.Windows.Controls;

namespace EvmeDex.Platform.Author.Views.Upload
{
	/// <summary>
	/// Interaction logic for UploadDestinationConfirmationView.xaml
	/// </summary>
	public partial class UploadDestinationConfirmationView : UserControl
	{
		public UploadDestinationConfirmationView()
		{
			InitializeComponent();
		}
	}
}
