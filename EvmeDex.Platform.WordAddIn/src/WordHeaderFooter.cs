/*
 * Read-only view of one Word header or footer. Exists and LinkToPrevious pass straight through,
 * and Range returns a new WordRange over its content on each read.
 */
using EvmeDex.Platform.WordInterface;

namespace EvmeDex.Platform.WordAddIn
{
	class WordHeaderFooter : IWordHeaderFooter
	{
		private Microsoft.Office.Interop.Word.HeaderFooter _coreHeaderFooter;

		#region constructors

		public WordHeaderFooter(Microsoft.Office.Interop.Word.HeaderFooter coreHeaderFooter)
		{
			_coreHeaderFooter = coreHeaderFooter;
		}

		#endregion

		#region methods

		public bool Exists { get { return _coreHeaderFooter.Exists; } }
		public bool LinkToPrevious { get { return _coreHeaderFooter.LinkToPrevious; } }
		public IWordRange Range { get { return new WordRange(_coreHeaderFooter.Range); } }

		#endregion
	}
}
