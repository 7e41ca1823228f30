/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-declared layout.
 */
namespace EvmeDex.Platform.Views.Developer {
    using System.Windows.Controls;

    public partial class ElseIfFieldEditorView : UserControl {
        public ElseIfFieldEditorView() {
            InitializeComponent();
        }
    }
}
