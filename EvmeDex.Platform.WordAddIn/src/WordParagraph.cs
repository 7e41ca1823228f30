/*
 * Wraps a Word interop paragraph as IWordParagraph, returning its range and format as new wrappers
 * on each read.
 */
using System;
using _Word = Microsoft.Office.Interop.Word;
using EvmeDex.Platform.WordInterface;
using EvmeDex.Platform.Utility;


namespace EvmeDex.Platform.WordAddIn
{
	internal class WordParagraph : WordEnumeratedItem<_Word.Paragraph>, IWordParagraph
	{
        #region Construction

        public WordParagraph( _Word.Paragraph coreParagraph )
			: base( coreParagraph )
		{
		} // WordParagraph

		/// <summary>
		/// Used by generic enumeration, which sets CoreItem after construction.
		/// </summary>
		public WordParagraph()
		{
		} // WordParagraph

        #endregion

        public IWordRange Range
        {
	        get
	        {
                _Word.Range r = CoreItem.Range;
                return new WordRange(r);
	        } // get
        } // Range

        public IWordParagraphFormat Format
        {
	        get
	        {
                _Word.ParagraphFormat pf = CoreItem.Format;
		        return new WordParagraphFormat( pf );
	        } // get

	        set
	        {
		        // Only a WordParagraphFormat carries a CoreFormat to hand back to Word, so any
		        // other IWordParagraphFormat implementation is rejected with an exception instead
		        // of a failed cast.
		        if ( !( value is WordParagraphFormat ) )
			        throw new Exception( "WordParagraph.Format may only be set to a WordParagraphFormat object." );
		        _Word.ParagraphFormat pf = ( (WordParagraphFormat)value ).CoreFormat;
		        CoreItem.Format = pf;
	        } // set
        } // Format
	} // WordParagraph
} // namespace EvmeDex.Platform.WordAddIn
