/*
 * Enumerable tables that also report how many there are.
 */
using System.Collections;
using System.Collections.Generic;

namespace EvmeDex.Platform.WordInterface {
	public interface IWordTables : IEnumerable<IWordTable> {
		int Count { get; }
	}
}
