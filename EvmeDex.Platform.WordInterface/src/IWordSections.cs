using System.Collections.Generic;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// The document's sections.
	/// </summary>
	public interface IWordSections : IEnumerable<IWordSection> {
	}
}
