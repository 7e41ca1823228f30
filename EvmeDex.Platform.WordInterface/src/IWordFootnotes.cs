using System.Collections.Generic;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// The document's footnotes.
	/// </summary>
	public interface IWordFootnotes : IEnumerable<IWordFootnote> {
	}
}
