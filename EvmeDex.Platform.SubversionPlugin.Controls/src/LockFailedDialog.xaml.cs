/*
 * Code-behind for a lock-failure dialog whose only action, OK, closes it with a true result.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvmeDex.Platform.SubversionPlugin.Controls
{
  /// <summary>
  /// Interaction logic for LockFailedDialog.xaml
  /// </summary>
  public partial class LockFailedDialog : Window
  {
    public LockFailedDialog()
    {
      InitializeComponent();
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
      // Closes a dialog opened with ShowDialog and makes that call return true.
      DialogResult = true;
    }
  }
}
