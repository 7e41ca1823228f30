using System;
using _Word = Microsoft.Office.Interop.Word;
using hd = EvmeDex.Platform.WordInterface;


namespace EvmeDex.Platform.WordAddIn
{
	/// <summary>
	/// Represents a WordContentControls collection that provides a more limited and more client-friendly way to interact
	/// with _Word.ContentControls objects.
	/// </summary>
	/// <remarks>
	/// Important:  Work that is done on an IWordParagraph instance will affect the underlying _Word.Paragraph object and by extension
	///             the underlying _Word.Range object and possibly the _Word.Document object.  Keep this in mind and don't make assumptions
	///             regarding mutability.
	/// </remarks>
	internal class WordContentControls : WordEnumerable<hd.IWordContentControl, WordContentControl, _Word.ContentControl>, hd.IWordContentControls
	{
		private readonly _Word.ContentControls _coreContentControls;

		#region Construction

		public WordContentControls( _Word.ContentControls coreContentControls )
			: base( coreContentControls )
		{
			_coreContentControls = coreContentControls;
		} // WordContentControls

        #endregion

        /// <summary>
        /// Adds a content control of the given type over the range. Unknown is refused because it
        /// has no Word counterpart of its own.
        /// </summary>
        public hd.IWordContentControl Add( hd.WordContentControlType controlType, Platform.WordInterface.IWordRange range )
        {
	        if ( controlType == hd.WordContentControlType.Unknown )
		        throw new ArgumentException( "The control type cannot be unknown when it is added to the document", nameof(controlType) );
			// Only this assembly's WordRange carries the Word range needed, so other IWordRange
			// implementations are rejected.
			if ( !(range is WordRange r ) )
				throw new Exception( "Only a WordRange may be passed to the WordContentControls implementation of the IWordContentControls.Add method." );
	        object wordRange = r.CoreRange;

			_Word.WdContentControlType wordControlType = WordContentControlTypeMap.GetContentControlType( controlType );
			return new WordContentControl( _coreContentControls.Add( wordControlType, ref wordRange ) );
        } // Add
    } // class WordContentControls
} // namespace EvmeDex.Platform.WordAddIn
