using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// The Advanced toggle of a field editor's leaf view, with the advanced properties it shows.
    /// </summary>
    public partial class AdvancedFieldPropsView : UserControl
    {
        public AdvancedFieldPropsView()
        {
            InitializeComponent();
        }
    }
}
