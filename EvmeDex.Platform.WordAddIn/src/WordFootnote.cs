/*
 * Wraps one enumerated Word footnote. ReferenceRange is its reference mark in the body text and
 * Range is the note text, each wrapped anew on every read.
 */
using EvmeDex.Platform.WordInterface;

using Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn
{
	class WordFootnote : WordEnumeratedItem<Footnote>, IWordFootnote
	{
		#region constructors

		public WordFootnote()
		{
		}

		#endregion

		#region methods

		public IWordRange ReferenceRange => new WordRange(CoreItem.Reference);
		public IWordRange Range => new WordRange(CoreItem.Range);

		#endregion
	}
}
