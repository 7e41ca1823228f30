/*
 * Window asking for credentials for the named realm; the caller can enable the save option, but it
 * always starts unchecked.
 */
using EvmeDex.Platform.SubversionPlugin.Controls.Resources;
using System.Windows;

namespace EvmeDex.Platform.SubversionPlugin.Controls
{
    /// <summary>
    /// Interaction logic for AuthenticationDialog.xaml
    /// </summary>
    public partial class AuthenticationDialog : Window
    {
        public AuthenticationDialog(string realm, bool maySave = false)
        {
            InitializeComponent();
            AuthenticationMessage.Text = string.Format(SubversionPluginControlsResources.ServerRequiresAuthenticationMessage, realm);
            SaveAuthentication.IsEnabled = maySave;
            SaveAuthentication.IsChecked = false;
        }

        public string Username
        {
            get => UsernameBox.Text;
            set => UsernameBox.Text = value;
        }

        public string Password => PasswordBox.Password;

        /// <summary>
        /// IsChecked is nullable, so only an explicit check counts.
        /// </summary>
        public bool Save => SaveAuthentication.IsChecked == true;

        void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            this.DialogResult = true;
        }
    }
}
