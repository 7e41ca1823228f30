/*
 * Text frame of a shape, giving its text range and whether it holds text.
 */
namespace EvmeDex.Platform.WordInterface {
	public interface IWordTextFrame {
		IWordRange TextRange { get; }
		bool HasText { get; }
	}
}
