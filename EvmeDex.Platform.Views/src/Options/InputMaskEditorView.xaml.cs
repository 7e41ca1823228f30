/*
 * Code-behind for the input-mask grid, built the same way as the format editor. It tracks the
 * InputMaskEditorViewModel in its DataContext. On BeginItemEdit it focuses InputMaskDataGrid,
 * makes the first column of CurrentItem the current cell, scrolls to it and begins editing.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Options
{
    /// <summary>
    /// Interaction logic for InputMaskEditorView.xaml
    /// </summary>
    public partial class InputMaskEditorView : UserControl
    {
        #region fields

        private InputMaskEditorViewModel _viewModel;

        #endregion

        #region construction

        /// <summary>
        /// Initializes a new instance of the InputMaskEditorView class.
        /// </summary>
        public InputMaskEditorView()
        {
            InitializeComponent();

            DataContextChanged += (s, e) =>
            {
                // Detaching before reattaching keeps exactly one subscription; a DataContext of
                // any other type makes the cast throw.
                if (_viewModel != null)
                    _viewModel.BeginItemEdit -= _viewModel_BeginItemEdit;
                _viewModel = (InputMaskEditorViewModel)e.NewValue;
                if (_viewModel != null)
                    _viewModel.BeginItemEdit += _viewModel_BeginItemEdit;
            };
        }

        #endregion

        #region private methods

        void _viewModel_BeginItemEdit(object sender, System.EventArgs e)
        {
            InputMaskDataGrid.Focus();
            var currentCell = new DataGridCellInfo(_viewModel.CurrentItem, InputMaskDataGrid.Columns[0]);
            InputMaskDataGrid.CurrentCell = currentCell;
            InputMaskDataGrid.ScrollIntoView(_viewModel.CurrentItem);
            InputMaskDataGrid.BeginEdit();
        }

        #endregion
    }
}
