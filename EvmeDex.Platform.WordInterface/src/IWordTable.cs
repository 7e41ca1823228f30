/*
 * Table with its range and read-only flags about uniformity and merged cells.
 */
using System;

namespace EvmeDex.Platform.WordInterface {
	public interface IWordTable {
		IWordRange Range { get; }
		bool Uniform { get; }
		bool HasVerticallyMergedCells { get; }
		bool HasHorizontallyMergedCells { get; }
	}
}
