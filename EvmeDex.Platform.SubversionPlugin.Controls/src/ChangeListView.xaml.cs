/*
 * Code-behind for a WPF user control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace EvmeDex.Platform.SubversionPlugin.Controls
{
    public partial class ChangeListView : UserControl
    {
        public ChangeListView()
        {
            InitializeComponent();
        }
    }
}
