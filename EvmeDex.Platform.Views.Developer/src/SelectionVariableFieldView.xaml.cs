using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// The variable and option source of a single- or multi-select merge field.
    /// </summary>
    public partial class SelectionVariableFieldView : UserControl
    {
        public SelectionVariableFieldView()
        {
            InitializeComponent();
        }
    }
}
