using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// The options list of a multiple-choice merge field: the shared options view bound to the
    /// field editor's OptionsVM.
    /// </summary>
    public partial class FieldEditorMultipleChoiceOptions : UserControl
    {
        public FieldEditorMultipleChoiceOptions()
        {
            InitializeComponent();
        }
    }
}
