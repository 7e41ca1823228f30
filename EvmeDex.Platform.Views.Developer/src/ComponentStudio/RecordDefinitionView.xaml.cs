/*
 * Routes focus requests to a cell of the RecordFields grid: the property name picks the column,
 * and the request's PropertyIndex picks the row. A property name taken from undo event data is
 * used in place of the request's own name. A cell that is found gets focus, either at once or
 * after it loads, and its row is selected; if no cell is found, the grid itself gets focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Common.Extensions;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Extensions;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Interaction logic for RecordDefinitionView.xaml
	/// </summary>
	public partial class RecordDefinitionView : UserControl, ISetFocusable
	{
	    private DataGridCell _cell;
	    private FocusedProperty _focusedProperty;
	    
		public RecordDefinitionView()
		{
			InitializeComponent();
		}

	    public bool RequestSetFocus(RequestSetFocusArgs args)
	    {
	        var property = string.Empty;
	        var focusProperty = args?.FocusProperty;
	        // When FocusData holds undo event args, their PropName names the field; for example,
	        // an undone IsKey change maps to column 2.
	        var undone = focusProperty?.FocusData as ComponentUndoneEventArgs;
	        if (undone != null)
	        {
	            property = undone.PropName;
	        }
	        else
	        {
	            property = focusProperty?.PropertyName;
	        }

	        // A null request or a negative PropertyIndex gives no row to target, so the request is
	        // declined with false.
	        if (focusProperty != null && focusProperty.PropertyIndex >= 0)
	        {
	            var columnIndex = -1;
	            if (property == "RecordFieldDef.Name")
	            {
	                columnIndex = 0;
	            }
	            else if (property == "Type")
	            {
	                columnIndex = 1;
	            }
	            else if (property == "IsKey")
	            {
	                columnIndex = 2;
	            }
	            else if (property == "IsOptional")
	            {
	                columnIndex = 3;
	            }

	            // Property names not listed above leave columnIndex at -1 and fall through to
	            // return false.
	            if (columnIndex >= 0)
	            {
	                var dataGridCell = RecordFields.GetDataGridCellByIndex(focusProperty.PropertyIndex, columnIndex);

	                if (dataGridCell != null)
	                {
	                    RequestSetFocusDataGridCell(dataGridCell, args.FocusProperty);
	                }
	                else
	                {
	                    // The request still counts as handled even when only the grid, not the
	                    // cell, can receive focus.
	                    RecordFields.Focus();
	                }

	                return true;
	            }
	        }
	         
	        return false;
	    }

	    private void RequestSetFocusDataGridCell(DataGridCell cell, FocusedProperty focusedProperty)
	    {
            if (cell.IsLoaded)
            {
                cell.SetFocus(focusedProperty);
            }
            else
            {
                // These fields keep the cell and property for Cell_Loaded; a later request made
                // before loading overwrites them.
                _cell = cell;
                _focusedProperty = focusedProperty;

                cell.Loaded += Cell_Loaded;
            }

            // The row is selected whether focus was applied now or deferred until the cell loads.
            RecordFields.SelectedIndex = focusedProperty.PropertyIndex;
	    }

	    private void Cell_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching before focusing keeps the deferred focus from running again on later
            // Loaded events.
            _cell.Loaded -= Cell_Loaded;
            _cell.SetFocus(_focusedProperty);
        }

	    private void ToggleButton_MouseDown(object sender, MouseButtonEventArgs e)
	    {
	        // Do not pass the mouse click to the datagrid cell and cause the row to be selected.
	        // This can cause problems with iterator buttons.
	        e.Handled = true;
	    }
	}
}
