/*
 * A WPF user control whose code-behind only builds its markup-defined visual tree when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace EvmeDex.Platform.Views.Options
{
    /// <summary>
    /// Interaction logic for FormOptionsView.xaml
    /// </summary>
    public partial class FormOptionsView : UserControl
    {
        public FormOptionsView()
        {
            // Without this call the markup content is never loaded and the control shows nothing.
            InitializeComponent();
        }
    }
}
