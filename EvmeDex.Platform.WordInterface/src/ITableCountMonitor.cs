using System;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// Raises TableCountChanged when the number of tables in the document changes.
	/// </summary>
	public interface ITableCountMonitor {
		event EventHandler TableCountChanged;
	}
}
