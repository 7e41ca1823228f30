using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Options
{
    /// <summary>
    /// Interaction logic for GeneralOptionsView.xaml
    /// </summary>
    public partial class GeneralOptionsView : UserControl
    {
        public GeneralOptionsView() 
        {
            // InitializeComponent must run first; the named language box and two checkboxes are
            // null until it does.
            InitializeComponent();
        }
    }
}
