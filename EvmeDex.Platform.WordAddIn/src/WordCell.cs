/*
 * Wraps a Word interop table cell as IWordCell, exposing its range as a new WordRange on each
 * read.
 */
using System;
using _Word = Microsoft.Office.Interop.Word;
using EvmeDex.Platform.WordInterface;
using EvmeDex.Platform.Utility;


namespace EvmeDex.Platform.WordAddIn
{
	internal class WordCell : WordEnumeratedItem<_Word.Cell>, IWordCell
	{
		#region Construction

		public WordCell( _Word.Cell coreCell )
			: base( coreCell )
		{
		} // WordCell

		/// <summary>
		/// Lets generic enumeration create the wrapper and then set CoreItem.
		/// </summary>
		public WordCell()
		{

	    } // WordCell

        #endregion

		public IWordRange Range
		{
			get
			{
				return new WordRange( CoreItem.Range );
			} // get
		} // Range
	} // class WordCell
} // namespace EvmeDex.Platform.WordAddIn
