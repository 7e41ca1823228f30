/*
 * Wraps a Word interop ParagraphFormat behind IWordParagraphFormat and forwards each call to it.
 * Duplicate wraps Word's own copy of the format. set_Style needs the name boxed into an object
 * passed by ref.
 */
using EvmeDex.Platform.WordInterface;

namespace EvmeDex.Platform.WordAddIn
{
	internal class WordParagraphFormat : IWordParagraphFormat
	{
		public WordParagraphFormat(Microsoft.Office.Interop.Word.ParagraphFormat coreFormat)
		{
			this.CoreFormat = coreFormat;
		}

		public Microsoft.Office.Interop.Word.ParagraphFormat CoreFormat { get; }

		public IWordParagraphFormat Duplicate
		{
			get
			{
				return new WordParagraphFormat(this.CoreFormat.Duplicate);
			}
		}

		public void Reset()
		{
			this.CoreFormat.Reset();
		}

		public void Set_Style(string styleName)
		{
			object style = styleName;
			this.CoreFormat.set_Style(ref style);
		}
	}
}
