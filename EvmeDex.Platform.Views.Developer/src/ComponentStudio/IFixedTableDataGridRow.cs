using System.Collections.ObjectModel;
namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Desribes a row in a fixed table grid, typically bound to a WPF data grid.
	/// </summary>
	public interface IFixedTableDataGridRow
	{
		/// <summary>
		/// This row's cells.
		/// </summary>
		ObservableCollection<FixedTableDataGridCell> Cells { get; }
	}
}
