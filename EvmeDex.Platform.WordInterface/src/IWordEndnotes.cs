using System.Collections.Generic;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// The document's endnotes.
	/// </summary>
	public interface IWordEndnotes : IEnumerable<IWordEndnote> {
	}
}
