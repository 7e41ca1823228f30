using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// The image file of an insert-image field.
    /// </summary>
    public partial class InsertImageFieldView : UserControl
    {
        public InsertImageFieldView()
        {
            InitializeComponent();
        }
    }
}
