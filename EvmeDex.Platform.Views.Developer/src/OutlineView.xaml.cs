/*
 * A WPF user control that makes whatever view model is assigned to ViewModel its DataContext, so
 * its XAML bindings read from that object.
 */
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Interaction logic for OutlineView.xaml
    /// </summary>
    public partial class OutlineView : UserControl
    {
        OutlineViewModel _viewModel;

        public OutlineView()
        {
            InitializeComponent();
        }

        public OutlineViewModel ViewModel
        {
            get => _viewModel;

            set
            {
                // Assigning the instance already held is skipped, so DataContext is not set again.
                if (value != _viewModel)
                {
                    _viewModel = value;
                    DataContext = _viewModel;
                }
            }
        }
    }
}
