using System;
using _Word = Microsoft.Office.Interop.Word;
using EvmeDex.Platform.WordInterface;


namespace EvmeDex.Platform.WordAddIn
{
	/// <summary>
	/// Represents a WordCells collection that provides a more limited and more client-friendly way to interact
	/// with _Word.Cells objects.
	/// </summary>
	/// <remarks>
	/// Important:  Work that is done on an IWordParagraph instance will affect the underlying _Word.Paragraph object and by extension
	///             the underlying _Word.Range object and possibly the _Word.Document object.  Keep this in mind and don't make assumptions
	///             regarding mutability.
	/// </remarks>
	internal class WordCells : WordEnumerable<IWordCell, WordCell, _Word.Cell>, IWordCells
	{
		#region Construction

		/// <summary>
		/// Cells are enumerated through the base class; CoreCells also exposes the raw collection
		/// for callers that need the Word object directly.
		/// </summary>
		public WordCells( _Word.Cells coreCells )
			: base( coreCells )
		{
			CoreCells = coreCells;
		} // WordCells

        #endregion

        public _Word.Cells CoreCells { get; }
    }// class WordCells
} // namespace EvmeDex.Platform.WordAddIn
