/*
 * WPF user control whose code-behind only builds its markup-defined content when constructed.
 */
using System.Windows.Controls;

namespace EvmeDex.Platform.Author.Views.Authentication
{
    /// <summary>
    /// Interaction logic for HubAuthenticationView.xaml
    /// </summary>
    public partial class HubAuthenticationView : UserControl
    {
        public HubAuthenticationView()
        {
            // Loads the XAML markup, so its elements exist only after this call.
            InitializeComponent();
        }
    }
}
