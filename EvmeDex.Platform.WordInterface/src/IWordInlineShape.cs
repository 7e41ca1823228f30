/*
 * Inline shape that is resized by separate height and width scale factors.
 */
namespace EvmeDex.Platform.WordInterface {
	public interface IWordInlineShape {
		void ScaleHeight(float factor);
		void ScaleWidth(float factor);
	}
}
