/*
 * Paragraph formatting that can be copied through Duplicate, reset, or given a style by name.
 */
namespace EvmeDex.Platform.WordInterface {
	public interface IWordParagraphFormat {
		IWordParagraphFormat Duplicate { get; }
		void Reset();
		void Set_Style(string styleName);
	}
}
