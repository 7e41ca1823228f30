using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Options
{
    /// <summary>
    /// The "My Formats" options page: an editor per format kind and one for input masks.
    /// </summary>
    public partial class MyFormatsOptionsView : UserControl
    {
        public MyFormatsOptionsView()
        {
            InitializeComponent();
        }
    }
}
