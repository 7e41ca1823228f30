/*
 * Indexes a Word headers-or-footers collection by WordHeaderFooterIndex. Each value is mapped to
 * Word's WdHeaderFooterIndex before lookup, and the result is wrapped.
 */
using System;

using EvmeDex.Platform.WordInterface;

namespace EvmeDex.Platform.WordAddIn
{
	class WordHeadersFooters : IWordHeadersFooters
	{
		private Microsoft.Office.Interop.Word.HeadersFooters _coreHeadersFooters;

		#region constructors

		public WordHeadersFooters(Microsoft.Office.Interop.Word.HeadersFooters coreHeadersFooters)
		{
			_coreHeadersFooters = coreHeadersFooters;
		}

		#endregion

		#region methods

		public IWordHeaderFooter this[WordHeaderFooterIndex index]
		{
			get
			{
				var coreIndex = GetCoreHeaderFooterIndex(index);
				// A new wrapper is created on each access, so two reads of the same index give
				// distinct objects over the same Word header or footer.
				var result = new WordHeaderFooter(_coreHeadersFooters[coreIndex]);

				return result;
			}
		}

		static Microsoft.Office.Interop.Word.WdHeaderFooterIndex GetCoreHeaderFooterIndex(WordHeaderFooterIndex index)
		{
			switch (index)
			{
				case WordHeaderFooterIndex.EvenPages:
					return Microsoft.Office.Interop.Word.WdHeaderFooterIndex.wdHeaderFooterEvenPages;
				case WordHeaderFooterIndex.FirstPage:
					return Microsoft.Office.Interop.Word.WdHeaderFooterIndex.wdHeaderFooterFirstPage;
				case WordHeaderFooterIndex.Primary:
					return Microsoft.Office.Interop.Word.WdHeaderFooterIndex.wdHeaderFooterPrimary;
				// Only EvenPages, FirstPage and Primary are mapped. Any other value, such as an
				// integer cast to the enum, throws ArgumentOutOfRangeException.
				default:
					throw new ArgumentOutOfRangeException(nameof(index));
			}
		}

		#endregion
	}
}
