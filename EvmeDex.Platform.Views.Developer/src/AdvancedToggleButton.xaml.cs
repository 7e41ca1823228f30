/*
 * Toggle button whose content and look come from its XAML, loaded by InitializeComponent.
 */
using System.Windows.Controls.Primitives;

namespace EvmeDex.Platform.Views.Developer
{
    public partial class AdvancedToggleButton : ToggleButton
    {
        public AdvancedToggleButton()
        {
            InitializeComponent();
        }
    }
}
