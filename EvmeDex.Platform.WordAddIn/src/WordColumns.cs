using System;
using _Word = Microsoft.Office.Interop.Word;
using EvmeDex.Platform.WordInterface;


namespace EvmeDex.Platform.WordAddIn
{
	/// <summary>
	/// Represents a WordColumns collection that provides a more limited and more client-friendly way to interact
	/// with _Word.Columns objects.
	/// </summary>
	/// <remarks>
	/// Important:  Work that is done on an IWordParagraph instance will affect the underlying _Word.Paragraph object and by extension
	///             the underlying _Word.Range object and possibly the _Word.Document object.  Keep this in mind and don't make assumptions
	///             regarding mutability.
	/// </remarks>
	internal class WordColumns : WordEnumerable<IWordColumn, WordColumn, _Word.Column>, IWordColumns
	{
        private readonly _Word.Columns _coreColumns;

        #region Construction

        /// <summary>
        /// The same Word collection serves both enumeration in the base class and Delete here.
        /// </summary>
        public WordColumns( _Word.Columns coreColumns )
			: base( coreColumns )
		{
			_coreColumns = coreColumns;
		} // WordColumns

        #endregion

		public void Delete()
		{
			// Deletes every column in the wrapped collection from its table at once, not a single
			// column.
			_coreColumns.Delete();
		} // Delete

	}// class WordColumns
} // namespace EvmeDex.Platform.WordAddIn
