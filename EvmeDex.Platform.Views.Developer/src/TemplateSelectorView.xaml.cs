/*
 * WPF user control whose constructor only loads its markup-defined content.
 */
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    public partial class TemplateSelectorView : UserControl
    {
        public TemplateSelectorView()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
