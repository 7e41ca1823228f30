/*
 * Headers or footers of one section, looked up by a WordHeaderFooterIndex value.
 */
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.WordInterface {
	public interface IWordHeadersFooters {
		IWordHeaderFooter this[WordHeaderFooterIndex index] { get; }
	}
}
