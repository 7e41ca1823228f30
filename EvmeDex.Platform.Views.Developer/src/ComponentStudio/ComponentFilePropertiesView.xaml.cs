/*
 * Code-behind for a user control that removes the minimize and maximize buttons from its hosting
 * window once loaded.
 */
using EvmeDex.Platform.Views.Common;
using System.Windows;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    /// <summary>
    /// Interaction logic for ComponentFilePropertiesView.xaml
    /// </summary>
    public partial class ComponentFilePropertiesView : UserControl
    {
        public ComponentFilePropertiesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The Parent cast requires this control to be a Window's direct content; any other parent
        /// type throws InvalidCastException.
        /// </summary>
        private void ComponentFilePropertiesView_Loaded(object sender, RoutedEventArgs e)
        {
            // Hide minimize and maximize buttons
            ((Window)this.Parent).HideMinimizeAndMaximizeButtons();
        }
    }
}
