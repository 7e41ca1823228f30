/*
 * Document section with its range and separate header and footer collections.
 */
using System;

namespace EvmeDex.Platform.WordInterface {
	public interface IWordSection {
		IWordRange Range { get; }
		IWordHeadersFooters Headers { get; }
		IWordHeadersFooters Footers { get; }
	}
}
