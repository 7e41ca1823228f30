/*
 * Code-behind that connects the data grid to a FormatEditorViewModel. When the view model raises
 * BeginItemEdit, the grid takes focus, makes the first column of the view model's CurrentItem the
 * current cell, scrolls that row into view and starts editing it. The FormatTypeHeader dependency
 * property copies whatever value it is given onto the header of FormatColumn.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Options
{
    /// <summary>
    /// Interaction logic for FormatEditorView.xaml
    /// </summary>
    public partial class FormatEditorView : UserControl
    {
        #region fields

        /// <summary>
        /// Holds the view model that is currently subscribed, so its handler can be removed when
        /// the DataContext changes.
        /// </summary>
        FormatEditorViewModel _viewModel;

        #endregion

        #region construction

        /// <summary>
        /// Initializes a new instance of the FormatEditorView class.
        /// </summary>
        public FormatEditorView()
        {
            InitializeComponent();

            DataContextChanged += (s, e) =>
            {
                // Unsubscribing from the old view model first keeps a single live subscription;
                // otherwise a replaced view model would still drive this grid.
                if (_viewModel != null)
                    _viewModel.BeginItemEdit -= _viewModel_BeginItemEdit;
                // The cast throws if the DataContext is anything other than a
                // FormatEditorViewModel or null.
                _viewModel = (FormatEditorViewModel)e.NewValue;
                if (_viewModel != null)
                    _viewModel.BeginItemEdit += _viewModel_BeginItemEdit;
            };
        }

        #endregion

        #region private methods

        void _viewModel_BeginItemEdit(object sender, System.EventArgs e)
        {
            FormatDataGrid.Focus();
            var currentCell = new DataGridCellInfo(_viewModel.CurrentItem, FormatDataGrid.Columns[0]);
            // BeginEdit works on the current cell, so the cell must be set before it; Columns[0]
            // needs the grid to have at least one column.
            FormatDataGrid.CurrentCell = currentCell;
            FormatDataGrid.ScrollIntoView(_viewModel.CurrentItem);
            FormatDataGrid.BeginEdit();
        }

        #endregion


        #region properties

        // Dependency property used to bind the header of the only column in the control.
        public object FormatTypeHeader
        {
            get { return GetValue(FormatTypeHeaderProperty); }

            set { SetValue(FormatTypeHeaderProperty, value); }
        }

        #endregion

        #region dependency properties

        public static readonly DependencyProperty FormatTypeHeaderProperty =
            DependencyProperty.Register("FormatTypeHeader", typeof(object),
                typeof(FormatEditorView), new PropertyMetadata("Format", FormatTypeHeaderPropertyChanged));

        private static void FormatTypeHeaderPropertyChanged(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            var element = (FormatEditorView)d;
            // WPF does not run this callback for the default "Format", so the XAML header stays
            // until the property is set.
            element.FormatColumn.Header = e.NewValue;
        }

        #endregion
    }
}
