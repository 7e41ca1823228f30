using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// The format of a variable merge field, with the commands that keep the own formats list.
    /// </summary>
    public partial class VariableFieldPropertyFormatsView : UserControl
    {
        public VariableFieldPropertyFormatsView()
        {
            InitializeComponent();
        }
    }
}
