/*
 * Enumerable content controls, where a new control of a given type is added over a range.
 */
using System.Collections.Generic;

namespace EvmeDex.Platform.WordInterface {
	public interface IWordContentControls : IEnumerable<IWordContentControl> {
		IWordContentControl Add(WordContentControlType controlType, IWordRange range);
	}
}
