/*
 * Key for the IWordHeadersFooters indexer that picks which header or footer variant to read.
 */
namespace EvmeDex.Platform.WordInterface {
	public enum WordHeaderFooterIndex {
		EvenPages,
		FirstPage,
		Primary
	}
}
