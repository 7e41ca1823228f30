using System.Windows;

namespace EvmeDex.Platform.SubversionPlugin.Controls
{
  /// <summary>
  /// Interaction logic for ResolveConflictDialog.xaml
  /// </summary>
  public partial class ResolveConflictDialog : Window
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public ResolveConflictDialog()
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
