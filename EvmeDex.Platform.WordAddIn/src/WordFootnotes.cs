/*
 * Exposes Word's Footnotes collection as IWordFootnotes, with each item typed as the WordFootnote
 * wrapper passed to the base class.
 */
using EvmeDex.Platform.WordInterface;

namespace EvmeDex.Platform.WordAddIn
{
	class WordFootnotes : WordEnumerable<IWordFootnote, WordFootnote, Microsoft.Office.Interop.Word.Footnote>, IWordFootnotes
	{
		#region constructor

		public WordFootnotes(Microsoft.Office.Interop.Word.Footnotes footnotes)
			: base(footnotes)
		{
			_coreFootnotes = footnotes;
		}

		#endregion

		#region properties

		Microsoft.Office.Interop.Word.Footnotes _coreFootnotes;
		#endregion
	}
}
