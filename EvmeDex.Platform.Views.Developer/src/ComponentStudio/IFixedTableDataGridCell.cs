namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Describes a cell in a fixed table grid, typically bound to a WPF data grid.
	/// </summary>
	public interface IFixedTableDataGridCell
	{
		/// <summary>
		/// The contents of the cell.
		/// </summary>
		string Content { get; }
		/// <summary>
		/// Indicates whether or not the cell has variable replacement errors.
		/// </summary>
		bool FoundErrors { get; }
		/// <summary>
		/// Returns any variable replacement errors.
		/// </summary>
		string ErrorText { get; set; }
	}
}
