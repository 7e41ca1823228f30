/*
 * WPF user control that builds its XAML-defined content and hands any focus request straight to
 * its MCOptionsView child element.
 */
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer {
    /// <summary>
    /// Interaction logic for ComponentEditorMultipleChoiceOptions.xaml
    /// </summary>
    public partial class ComponentEditorMultipleChoiceOptions : UserControl, ISetFocusable {
        public ComponentEditorMultipleChoiceOptions() {
            InitializeComponent();
        }

        /// <summary>
        /// The result is whatever MCOptionsView returns, with the args passed through unchanged.
        /// </summary>
        public bool RequestSetFocus(RequestSetFocusArgs args) {
            return MCOptionsView.RequestSetFocus(args);
        }
    }
}
