using EvmeDex.Platform.Controls.Extensions;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Common.Extensions;
using EvmeDex.Platform.Views.Developer.Extensions;
using System.Windows.Input;
using System.Windows.Controls;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    /// <summary>
    /// Interaction logic for MergeTextEditorView.xaml
    /// </summary>
    public partial class MergeTextEditorView : UserControl, ISetFocusable
    {
        private DataGridCell _cell;
        private FocusedProperty _focusedProperty;

        /// <summary>
        /// Constructor
        /// </summary>
        public MergeTextEditorView()
        {
            InitializeComponent();
            DataContextChanged += MergeTextEditorView_DataContextChanged;
        }

        private void MergeTextEditorView_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            MergeTextComponentViewModel vm = e.NewValue as MergeTextComponentViewModel;
            if (null != vm)
            {
                // Adding <DataGrid.ContextMenu> to the XAML causes the DataContext of the Context Menu to be set to null.
                // But adding it to the code behind seems to work and it automatically gets inherited from the DataGrid.
                FormatGrid.ContextMenu.DataContext = vm.OptionsPresenter;
            }
        }

        /// <summary>
        /// Set focus within the view to the specified element
        /// </summary>
        /// <param name="args">The focus object</param>
        /// <returns>True if focus object is supported by the view</returns>
        public bool RequestSetFocus(RequestSetFocusArgs args)
        {
            if (args.FocusProperty.PropertyName == nameof(MergeTextComponentViewModel.WrappedChoices))
            {
                int index = 0;
                // After an undo the row to focus comes from the undo event, not from the property
                // index.
                if (args.FocusProperty.FocusData is ComponentUndoneEventArgs changeArgs)
                {
                    index = changeArgs.Index;
                }
                else
                {
                    index = args.FocusProperty.PropertyIndex;
                }

                // An index outside the grid's items, such as a row removed by undo, falls back to
                // focusing the grid itself.
                if (index < 0 || index >= FormatGrid.ItemContainerGenerator.Items.Count)
                {
                    FormatGrid.Focus();
                    return true;
                }

                // Column 0 is always the target; the cell can be null when its row has no
                // generated container.
                DataGridCell dgcell = FormatGrid.GetDataGridCellByIndex(index, 0);
                if (null != dgcell)
                {
                    RequestSetFocusDataGridCell(dgcell, args.FocusProperty);
                }
                else
                {
                    // Default to setting focus on the data grid
                    FormatGrid.Focus();
                }

                // The request is reported as handled even when only the grid received focus.
                return true;
            }
            return false;
        }

        private void RequestSetFocusDataGridCell(DataGridCell cell, FocusedProperty focusedProperty)
        {
            // A cell that is not yet loaded cannot take focus, so focusing is deferred until its
            // Loaded event.
            if (cell.IsLoaded)
            {
                cell.SetFocus(focusedProperty);
            }
            else
            {
                // Only one pending cell is kept; a second unloaded request before the first loads
                // replaces it, and the earlier cell's handler then acts on the newer cell.
                _cell = cell;
                _focusedProperty = focusedProperty;
                cell.Loaded += Cell_Loaded;
            }
        }

        private void Cell_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unsubscribe first so the handler runs once per request even if the cell is loaded
            // again later.
            _cell.Loaded -= Cell_Loaded;
            _cell.SetFocus(_focusedProperty);
        }

        private void DataGridCell_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When we gain keyboard focus on an editable data grid cell set the keyboard focus to the rich text box within the cell.
            if (e.OriginalSource is DataGridCell dgc)
            {
                // Focus moves to the first rich text box in the cell so typing starts in the
                // editor; cells without one keep focus.
                RichTextBox rtb = dgc.GetFirstVisualChild<RichTextBox>();
                if (null != rtb)
                    rtb.Focus();
            }
        }
    }
}
