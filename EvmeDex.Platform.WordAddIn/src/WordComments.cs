/*
 * Exposes Word's Comments collection as IWordComments, with each item typed as the WordComment
 * wrapper.
 */
using EvmeDex.Platform.WordInterface;

namespace EvmeDex.Platform.WordAddIn
{
	class WordComments : WordEnumerable<IWordComment, WordComment, Microsoft.Office.Interop.Word.Comment>, IWordComments
	{
		#region constructor

		public WordComments(Microsoft.Office.Interop.Word.Comments comments)
			: base(comments)
		{
		}

		#endregion
	}
}
