using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.FieldEditor
{
    /// <summary>
    /// The image variable of an image merge field.
    /// </summary>
    public partial class ImageVariableFieldPropertyEditorView : UserControl
    {
        public ImageVariableFieldPropertyEditorView()
        {
            InitializeComponent();
        }
    }
}
