/*
 * Exposes Word's Endnotes collection as IWordEndnotes, with each item typed as the WordEndnote
 * wrapper passed to the base class.
 */
using EvmeDex.Platform.WordInterface;

namespace EvmeDex.Platform.WordAddIn
{
	class WordEndnotes : WordEnumerable<IWordEndnote, WordEndnote, Microsoft.Office.Interop.Word.Endnote>, IWordEndnotes
	{
		#region constructor

		public WordEndnotes(Microsoft.Office.Interop.Word.Endnotes endnotes)
			: base(endnotes)
		{
			_coreEndnotes = endnotes;
		}

		#endregion

		#region properties

		Microsoft.Office.Interop.Word.Endnotes _coreEndnotes;
		#endregion
	}
}
