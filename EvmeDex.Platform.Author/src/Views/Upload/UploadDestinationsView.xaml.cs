/*
 * Moves keyboard focus to the first cell of the selected grid row. Row loading or selection
 * records that row and hooks its LayoutUpdated event, and once its cells exist the first cell is
 * focused and the hook is dropped. Loading also expects Parent to be a Window, or the cast throws.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer;

namespace EvmeDex.Platform.Author.Views.Upload
{
    public partial class UploadDestinationsView : UserControl
    {
        /// <summary>
        /// The selected row still waiting for focus, or null when none is pending.
        /// </summary>
        private DataGridRow _currentRow;

        public UploadDestinationsView()
        {
            InitializeComponent();
        }

        private void UploadDestinationsView_Loaded(object sender, RoutedEventArgs e)
        {
            ((Window)Parent).HideMinimizeAndMaximizeButtons();
        }

        private DataGridRow CurrentRow
        {
            get { return _currentRow; }
            // Moves the LayoutUpdated hook from the old row to the new one, so at most one row is
            // watched at a time.
            set
            {
                if (_currentRow != value)
                {
                    if (_currentRow != null)
                        _currentRow.LayoutUpdated -= new EventHandler(CurrentRow_LayoutUpdated);
                    _currentRow = value;
                    if (_currentRow != null)
                        _currentRow.LayoutUpdated += new EventHandler(CurrentRow_LayoutUpdated);
                }
            }
        }

        private void SiteGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            DataGrid grid = sender as DataGrid;
            if (grid == null)
                throw new ArgumentNullException();
            // A selected row may not exist until it is generated, so it is caught here; for
            // example, SelectedIndex 5 matches when row 5 loads.
            if (e.Row.GetIndex() == grid.SelectedIndex)
                CurrentRow = e.Row;
        }

        private void SiteGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataGrid grid = sender as DataGrid;
            if (grid == null)
                throw new ArgumentNullException();
            // This is null if the row is not generated yet, and LoadingRow catches it later.
            CurrentRow = grid.ItemContainerGenerator.ContainerFromItem(grid.SelectedItem) as DataGridRow;
        }

        private void CurrentRow_LayoutUpdated(object sender, EventArgs e)
        {
            // Cells may not exist yet, so returning keeps the hook and the next layout pass
            // retries.
            DataGridCellsPresenter p = FocusUtilities.FindVisualChildren<DataGridCellsPresenter>(CurrentRow, null).FirstOrDefault();
            if (p == null)
                return;
            DataGridCell c = p.ItemContainerGenerator.ContainerFromIndex(0) as DataGridCell;
            if (c == null)
                return;
            // Clearing first unhooks the handler, so later layout passes don't refocus the cell.
            CurrentRow = null;
            c.Focus();
        }
    }
}
