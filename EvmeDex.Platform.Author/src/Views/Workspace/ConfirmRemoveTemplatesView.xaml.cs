/*
 * A code-behind for the template-removal confirmation control that only loads its markup.
 */
using System.Windows.Controls;

namespace EvmeDex.Platform.Author.Views.Workspace
{
    /// <summary>
    /// Interaction logic for ConfirmRemoveTemplatesView.xaml
    /// </summary>
    public partial class ConfirmRemoveTemplatesView : UserControl
    {
        public ConfirmRemoveTemplatesView()
        {
            InitializeComponent();
        }
    }
}
