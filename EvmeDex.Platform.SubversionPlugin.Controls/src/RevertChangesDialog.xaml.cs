using System.Windows;

namespace EvmeDex.Platform.SubversionPlugin.Controls
{
  /// <summary>
  /// Interaction logic for RevertChangesDialog.xaml
  /// </summary>
  public partial class RevertChangesDialog : Window
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public RevertChangesDialog()
    {
      InitializeComponent();
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
      // Setting DialogResult closes the window and makes ShowDialog return true; Cancel is an
      // IsCancel button, so it returns false.
      DialogResult = true;
    }
  }
}
