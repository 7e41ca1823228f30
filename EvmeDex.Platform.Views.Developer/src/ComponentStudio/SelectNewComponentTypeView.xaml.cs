/*
 * WPF user control code-behind whose only added behavior gives keyboard focus to whichever control
 * raises the Loaded event wired to this handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio {
    /// <summary>
    /// Interaction logic for SelectNewComponentTypeView.xaml
    /// </summary>
    public partial class SelectNewComponentTypeView : UserControl {
        public SelectNewComponentTypeView() {
            InitializeComponent();
        }

        /// <summary>
        /// Focusing on Loaded, not in the constructor, works because the element is then in the
        /// visual tree; the cast requires a Control sender.
        /// </summary>
        private void NameInput_Loaded(object sender, RoutedEventArgs e) {
            ((Control)sender).Focus();
        }
    }
}
