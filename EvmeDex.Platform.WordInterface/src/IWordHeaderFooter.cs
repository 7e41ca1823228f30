/*
 * Header or footer of a section, with its range and read-only existence and link-to-previous
 * flags.
 */
using System;

namespace EvmeDex.Platform.WordInterface {
	public interface IWordHeaderFooter {
		IWordRange Range { get; }
		bool Exists { get; }
		bool LinkToPrevious { get; }
	}
}
