namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Stored as the Format's Column Width property to describe how column width should be determined.
	/// </summary>
	public enum ColumnWidth
	{
		/// <summary>
		/// EvmeDex finds the longest answer to the column's variable in the answer file, and sets the colum width to that plus a little extra.
		/// </summary>
		Calculated = 0,
		/// <summary>
		/// EvmeDex only adjusts a column's width if the calculated width is bigger than this, in which case the calculated width wins.
		/// </summary>
		AtLeast
	}
}
