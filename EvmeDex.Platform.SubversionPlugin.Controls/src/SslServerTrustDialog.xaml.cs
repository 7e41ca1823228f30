/*
 * Code-behind for a server-certificate dialog that opens the data context's certificate in the
 * system viewer and closes with true on OK.
 */
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Interop;

namespace EvmeDex.Platform.SubversionPlugin.Controls
{
  /// <summary>
  /// Interaction logic for SslServerTrustDialog.xaml
  /// </summary>
  public partial class SslServerTrustDialog : Window
  {
    public SslServerTrustDialog()
    {
      InitializeComponent();
    }

    private void ViewCert_Click(object sender, RoutedEventArgs e)
    {
      SslServerTrustViewModel viewModel = DataContext as SslServerTrustViewModel;
      // Nothing opens when the data context isn't that view model or has no certificate.
      if (viewModel?.Certificate == null)
        return;

      // Supplies this window's native handle so the viewer is owned by it.
      var owner = new WindowInteropHelper(this);
      X509Certificate2UI.DisplayCertificate(viewModel.Certificate, owner.Handle);
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }
  }
}
