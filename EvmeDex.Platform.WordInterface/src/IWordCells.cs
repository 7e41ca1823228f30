using System.Collections.Generic;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// The table cells in a range.
	/// </summary>
	public interface IWordCells : IEnumerable<IWordCell> {
	}
}
