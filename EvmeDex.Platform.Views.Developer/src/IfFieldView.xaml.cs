/*
 * Backs a WPF user control that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    public partial class IfFieldView : UserControl
    {
        public IfFieldView()
        {
            // Builds the XAML-declared elements; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
