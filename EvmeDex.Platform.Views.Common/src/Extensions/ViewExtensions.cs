using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Controls.Extensions;

namespace EvmeDex.Platform.Views.Common.Extensions
{
	/// <summary>
	/// Helpers the views call on their own controls: finding a data grid cell and letting go of triggers and behaviors.
	/// </summary>
	public static class ViewExtensions
	{
		/// <summary>
		/// The cell at <paramref name="rowIndex"/>, <paramref name="columnIndex"/>; rows and cells not generated yet are scrolled
		/// into view first. Null when an index is out of range or the cell cannot be generated.
		/// </summary>
		public static DataGridCell GetDataGridCellByIndex(this DataGrid dataGrid, int rowIndex, int columnIndex)
		{
			if (dataGrid == null || rowIndex < 0 || rowIndex >= dataGrid.Items.Count || columnIndex < 0 || columnIndex >= dataGrid.Columns.Count)
				return null;

			var row = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
			if (row == null)
			{
				dataGrid.UpdateLayout();
				dataGrid.ScrollIntoView(dataGrid.Items[rowIndex]);
				row = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
			}
			if (row == null)
				return null;

			var presenter = row.GetFirstVisualChild<DataGridCellsPresenter>();
			if (presenter == null)
			{
				row.ApplyTemplate();
				presenter = row.GetFirstVisualChild<DataGridCellsPresenter>();
			}
			if (presenter == null)
				return null;

			var cell = presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
			if (cell == null)
			{
				dataGrid.ScrollIntoView(row.Item, dataGrid.Columns[columnIndex]);
				cell = presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
			}
			return cell;
		}

		/// <summary>
		/// Clears the element's triggers, behaviors and bindings (see <see cref="ViewUtility.RemoveTriggersAndBehaviors"/>).
		/// </summary>
		public static void RemoveTriggersAndBehaviors(this DependencyObject element)
		{
			ViewUtility.RemoveTriggersAndBehaviors(element);
		}
	}
}
