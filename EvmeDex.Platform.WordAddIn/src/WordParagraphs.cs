/*
 * Exposes a Word Paragraphs collection through IWordParagraphs. Enumeration comes from the
 * WordEnumerable base, while Last and Add use the interop collection kept in CoreParagraphs. Last
 * wraps a new WordParagraph on every read.
 */
using System;
using System.Linq;
using EvmeDex.Platform.WordInterface;

namespace EvmeDex.Platform.WordAddIn
{
	internal class WordParagraphs : WordEnumerable<IWordParagraph, WordParagraph, Microsoft.Office.Interop.Word.Paragraph>, IWordParagraphs
	{
		private Microsoft.Office.Interop.Word.Paragraphs CoreParagraphs { get; }

		public WordParagraphs(Microsoft.Office.Interop.Word.Paragraphs coreParagraphs) : base(coreParagraphs)
		{
			this.CoreParagraphs = coreParagraphs;
		}

		public IWordParagraph Last
		{
			get
			{
				return new WordParagraph(this.CoreParagraphs.Last);
			}
		}

		public void Add(IWordRange range)
		{
			// The interop call needs the underlying Range, which only WordRange exposes here
			// through CoreRange, so any other IWordRange throws a plain Exception.
			if (!(range is WordRange))
			{
				throw new Exception("Only a WordRange may be passed to the WordParagraphs implementation of IWordParagraphs.Add.");
			}

			// Word's Add takes the range by ref as object, hence the boxed local.
			object rangeObj = (range as WordRange).CoreRange;
			this.CoreParagraphs.Add(ref rangeObj);
		}
	}
}
