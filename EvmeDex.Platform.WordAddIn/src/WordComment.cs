/*
 * Wraps one enumerated Word comment. ReferenceRange is its reference mark in the document and
 * Range is the comment text, each returned as a new WordRange.
 */
using EvmeDex.Platform.WordInterface;

using Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn
{
	class WordComment : WordEnumeratedItem<Comment>, IWordComment
	{
		#region constructors

		public WordComment() { }

		#endregion

		#region methods

		public IWordRange ReferenceRange => new WordRange(CoreItem.Reference);

		public IWordRange Range => new WordRange(CoreItem.Range);

		#endregion
	}
}
