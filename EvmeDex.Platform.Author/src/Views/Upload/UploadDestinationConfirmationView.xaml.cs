using System.Windows;
using System.Windows.Controls;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Author.Views.Upload
{
	/// <summary>
	/// Interaction logic for UploadDestinationConfirmationView.xaml. As in the destination editor, the
	/// context holds the secret encrypted, as a destination stores it; the box shows and takes it decrypted.
	/// </summary>
	public partial class UploadDestinationConfirmationView : UserControl
	{
		public UploadDestinationConfirmationView()
		{
			InitializeComponent();
		}

		private void UploadDestinationConfirmationView_Loaded(object sender, RoutedEventArgs e)
		{
			if (DataContext is UploadDestinationConfirmationViewModel vm)
				Application_Secret.Password = AesUtil.Decrypt(vm.ApplicationSecret);
		}

		private void Application_Secret_PasswordChanged(object sender, RoutedEventArgs e)
		{
			if (DataContext is UploadDestinationConfirmationViewModel vm)
				vm.ApplicationSecret = AesUtil.Encrypt(Application_Secret.Password);
		}
	}
}
