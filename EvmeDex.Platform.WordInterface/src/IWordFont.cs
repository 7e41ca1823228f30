/*
 * Font of a range, with a read-only size and a writable integer position.
 */
namespace EvmeDex.Platform.WordInterface {
	public interface IWordFont {
		float Size { get; }
		int Position { get; set; }
	}
}
