/*
 * Code-behind for a WPF checkout window: the close command just closes it, while the checkout
 * button marks the dialog as accepted.
 */
using System.Windows;
using System.Windows.Input;

namespace EvmeDex.Platform.SourceControl.SubversionPlugin
{
    /// <summary>
    /// Interaction logic for CheckoutExistingDialog.xaml
    /// </summary>
    public partial class CheckoutExistingDialog : Window
    {
        public CheckoutExistingDialog()
        {
            InitializeComponent();
        }

        private void CloseCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void Checkout_Click(object sender, RoutedEventArgs e)
        {
            // Setting this on a window opened with ShowDialog closes it and makes ShowDialog
            // return true; closing through the command returns false.
            this.DialogResult = true;
        }
    }
}
