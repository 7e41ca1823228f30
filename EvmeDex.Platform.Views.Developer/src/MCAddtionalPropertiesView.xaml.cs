using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// The merge text settings of a multiple-choice merge field (the field editor's OptionsVM).
    /// </summary>
    public partial class MCAddtionalPropertiesView : UserControl
    {
        public MCAddtionalPropertiesView()
        {
            InitializeComponent();
        }
    }
}
