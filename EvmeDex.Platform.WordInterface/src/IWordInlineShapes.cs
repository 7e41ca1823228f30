/*
 * Inline shapes of a range, where a picture is inserted from a file path.
 */
namespace EvmeDex.Platform.WordInterface {
	public interface IWordInlineShapes {
		IWordInlineShape AddPicture(string filePath);
	}
}
