/*
 * Enumerable table columns, with a single Delete call on the whole collection.
 */
using System.Collections;
using System.Collections.Generic;

namespace EvmeDex.Platform.WordInterface {
	public interface IWordColumns : IEnumerable<IWordColumn> {
		void Delete();
	}
}
