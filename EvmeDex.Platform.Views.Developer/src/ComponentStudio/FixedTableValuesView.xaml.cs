/*
 * Code-behind for a WPF user control that hosts a DataGrid named OptionData and passes its events
 * to a FixedTableVM taken from DataContext. Before header commands run, the context-menu and
 * column-reordering handlers store the affected column position in the view model's
 * ColumnDisplayIndex. RequestSetFocus moves focus to a grid cell chosen by two indices, waiting
 * for the cell to load if needed. A Tab/Return preview handler commits pending text edits, then
 * replays the key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Views.Common.Extensions;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Extensions;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public partial class FixedTableValuesView : UserControl, ISetFocusable, IDisposable
    {
        /// <summary>
        /// Set once by Dispose(bool) so cleanup runs at most once.
        /// </summary>
        private bool _disposed;

        public FixedTableValuesView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Does nothing unless the menu was opened from inside a FixedTableDataGridHeader. It
        /// stores that header's ColumnIndex before refreshing command availability, so the menu
        /// commands target that column.
        /// </summary>
        private void ContextMenu_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            if (!(this.DataContext is FixedTableVM vm))
                return;

            var columnHeader = this.FindColumnHeader(e.OriginalSource);
            if (columnHeader == null)
                return;

            vm.ColumnDisplayIndex = columnHeader.ColumnIndex;
            vm.RaiseSelectedCommandsCanExecuteChanged();
        }

        /// <summary>
        /// Walks logical parents from the event source upward. Returns the first header's
        /// DataContext as a header view model, or null if no header is found or its DataContext is
        /// another type.
        /// </summary>
        private FixedTableDataGridHeaderVM FindColumnHeader(object target)
        {
            for (DependencyObject dependencyObject = target as DependencyObject; dependencyObject != null; dependencyObject = LogicalTreeHelper.GetParent(dependencyObject))
            {
                if (dependencyObject is FixedTableDataGridHeader dataGridHeader)
                    return dataGridHeader.DataContext as FixedTableDataGridHeaderVM;
            }
            return null;
        }

        /// <summary>
        /// Holds a single pending focus request until the cell raises Loaded; a newer request
        /// overwrites it.
        /// </summary>
        private DataGridCell _cell;
        private FocusedProperty _focusedProperty;

        public bool RequestSetFocus(RequestSetFocusArgs args)
        {
            FocusedProperty focusProperty = args.FocusProperty;
            if (focusProperty == null)
                return false;

            // Only "Cells" requests are handled. A null FocusProperty or any other name returns
            // false.
            if (focusProperty.PropertyName == "Cells")
            {
                DataGridCell dataGridCell = null;
                // Both indices must be non-negative. Otherwise, or when no cell is found, the grid
                // itself takes focus and true is still returned.
                if (args.FocusProperty.PropertyIndex >= 0 && args.FocusProperty.PropertyIndex2 >= 0)
                    dataGridCell = this.OptionData.GetDataGridCellByIndex(args.FocusProperty.PropertyIndex, args.FocusProperty.PropertyIndex2);

                if (dataGridCell != null)
                {
                    this.RequestSetFocusDataGridCell(dataGridCell, args.FocusProperty);
                }
                else
                {
                    this.OptionData.Focus();
                }
                return true;
            }
                       
            return false;
        }

        private void RequestSetFocusDataGridCell(DataGridCell cell, FocusedProperty focusedProperty)
        {
            // An unloaded cell cannot take focus yet, so the request is stored and replayed from
            // Cell_Loaded.
            if (cell.IsLoaded)
            {
                cell.SetFocus(focusedProperty);
            }
            else
            {
                _cell = cell;
                _focusedProperty = focusedProperty;
                cell.Loaded += Cell_Loaded;
            }
        }

        private void Cell_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unsubscribes first so the stored request is applied once.
            _cell.Loaded -= Cell_Loaded;
            _cell.SetFocus(_focusedProperty);
        }

        private void OptionData_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Tab and Return are intercepted. Other keys pass through untouched.
            if (e.Key != Key.Tab && e.Key != Key.Return)
                return;

            if (e.OriginalSource is TextBox textBox)
            {
                BindingExpression bindingExpression = textBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
                // Pushes the TextBox text to its source only when it differs from the editor's
                // ExpressionText, so unchanged text leaves the key unhandled.
                if (bindingExpression?.ResolvedSource is ExpressionOrTextEditor resolvedSource && resolvedSource.ExpressionText != textBox.Text)
                {
                    bindingExpression.UpdateSource();
                    e.Handled = true;
                }
            }
            else if (e.OriginalSource is HDRichTextBox richTextBox && richTextBox.DataContext is TemplatableTextPropertyViewModel dataContext && !dataContext.IsTextUpToDate)
            {
                dataContext.SynchronizeToProperty();
                e.Handled = true;
            }
            // A key that committed nothing keeps its normal routing.
            if (!e.Handled)
                return;

            object osrc = e.OriginalSource;
            if (!(osrc is UIElement elem))
                return;

            // The swallowed key is re-raised as a plain KeyDown at Render priority, so navigation
            // happens after the commit. Because only KeyDown is raised, this preview handler does
            // not see the replay and cannot loop.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, new System.Action(() =>
            {
                KeyEventArgs keyEventArgs = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key)
                {
                    RoutedEvent = Keyboard.KeyDownEvent
                };
                elem.RaiseEvent(keyEventArgs);
            } ));
        }

        private void OptionData_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is FixedTableVM dataContext))
                return;
            // Validates rows once the grid has loaded.
            dataContext.RowValidate();
        }

        private void OptionData_ColumnReordering(object sender, DataGridColumnReorderingEventArgs e)
        {
            if (!(this.DataContext is FixedTableVM dataContext))
                return;

            // Raised when the header drag starts: records the dragged column's position.
            dataContext.ColumnDisplayIndex = e.Column.DisplayIndex;
            // Runs after ColumnDisplayIndex holds the dragged column's starting position.
            dataContext.ReorderingColumnCommand.Execute();
        }

        private void OptionData_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            if (!(this.DataContext is FixedTableVM dataContext))
                return;

            // With the first column fixed, a drop at position 0 is undone by restoring the view
            // model's ReorderStartIndex, and no reorder command runs.
            if (dataContext.IsFirstColumnFixed && e.Column.DisplayIndex == 0)
            {
                e.Column.DisplayIndex = dataContext.ReorderStartIndex;
            }
            else
            {
                // Any other drop records the new position before ReorderColumnCommand executes.
                dataContext.ColumnDisplayIndex = e.Column.DisplayIndex;
                dataContext.ReorderColumnCommand.Execute();
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Applies standard dispose pattern.
        /// </summary>
        /// <param name="disposing">Specifies whether the <see cref="Dispose()"/> method was called.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Only the explicit Dispose path removes triggers and behaviors; the finalizer
                // path skips managed cleanup.
                this.RemoveTriggersAndBehaviors();
            }

            _disposed = true;
        }

        /// <summary>
        /// Runs Dispose(false), which only sets the disposed flag.
        /// </summary>
        ~FixedTableValuesView()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool).
            this.Dispose(false);
        }
        #endregion
    }
}
