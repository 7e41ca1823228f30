/*
 * Table row abstraction whose only member is the range it covers.
 */
using System;

namespace EvmeDex.Platform.WordInterface {
	public interface IWordRow {
		IWordRange Range { get; }
	}
}
