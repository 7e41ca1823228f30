using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// The item format and the list format of a multi-select merge field.
    /// </summary>
    public partial class MutliSelectPropertyFormatsView : UserControl
    {
        public MutliSelectPropertyFormatsView()
        {
            InitializeComponent();
        }
    }
}
