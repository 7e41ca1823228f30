using System.Collections.Generic;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// The document's comments.
	/// </summary>
	public interface IWordComments : IEnumerable<IWordComment> {
	}
}
