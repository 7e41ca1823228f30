using System.Collections.Generic;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// The table rows in a range.
	/// </summary>
	public interface IWordRows : IEnumerable<IWordRow> {
	}
}
