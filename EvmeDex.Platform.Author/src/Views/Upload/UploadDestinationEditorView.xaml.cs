/*
 * Keeps the view model's ApplicationSecret in encrypted form while the password box shows plain
 * text. On load, the stored value is decrypted into the box, and each password change is encrypted
 * back into the view model. Both handlers do nothing unless DataContext is the editor view model.
 */
using System.Windows;
using System.Windows.Controls;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Author.Views.Upload
{
    public partial class UploadDestinationEditorView : UserControl
    {
        public UploadDestinationEditorView()
        {
            InitializeComponent();
        }

        private void UploadDestinationEditorView_Loaded(object sender, RoutedEventArgs e)
        {
            UploadDestinationEditorViewModel vm = this.DataContext as UploadDestinationEditorViewModel;
            if (vm != null)
            {
                Application_Secret.Password = AesUtil.Decrypt(vm.ApplicationSecret);
            }
        }

        private void Application_Secret_PasswordChanged(object sender, RoutedEventArgs e)
        {
            UploadDestinationEditorViewModel vm = this.DataContext as UploadDestinationEditorViewModel;
            if (vm != null)
            {
                vm.ApplicationSecret = AesUtil.Encrypt(Application_Secret.Password);
            }
        }
    }
}
