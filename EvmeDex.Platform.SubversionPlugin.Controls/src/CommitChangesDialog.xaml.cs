using System.Windows;

namespace EvmeDex.Platform.SubversionPlugin.Controls
{
  /// <summary>
  /// Interaction logic for CommitChangesDialog.xaml
  /// </summary>
  public partial class CommitChangesDialog : Window
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public CommitChangesDialog()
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
