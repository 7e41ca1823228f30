using System;
using System.Collections;
using System.Collections.Generic;
using _Word = Microsoft.Office.Interop.Word;


namespace EvmeDex.Platform.WordAddIn
{
	/// <summary>
	/// Represents a WordEnumerator that provides a more limited and more client-friendly way to interact
	/// with the _Word.*Enumerator* classes.
	/// </summary>
	/// <typeparam name = "IWrapperItemT">The Rule interface (e.g., IWordTextRun or IWordNumberedListRun).</typeparam>
	/// <typeparam name = "WrapperItemT">The Rule implementation (e.g., WordTextRun or WordNumberedListRun).</typeparam>
	/// <typeparam name = "CoreItemT">The raw _Word.* class (e.g., _Word.TextRuns or _Word.NumberedListRuns).</typeparam>
	/// <remarks>
	/// Important:  Work that is done on an IWordParagraph instance will affect the underlying _Word.Paragraph object and by extension
	///             the underlying _Word.Range object and possibly the _Word.Document object.  Keep this in mind and don't make assumptions
	///             regarding mutability.
	/// </remarks>
	internal class WordEnumerator<IWrapperItemT, WrapperItemT, CoreItemT> : IEnumerator<IWrapperItemT>
		where IWrapperItemT : class
		where WrapperItemT : class, IWrapperItemT, IWordEnumeratedItem<CoreItemT>, new()
		where CoreItemT : class
	{
		#region Private Data

		private IEnumerator _enumerator;
        private WrapperItemT _current;

        #endregion

        #region Construction

        public WordEnumerator( IEnumerable coreCollection )
		{
			// Takes the Word collection's own enumerator; items are wrapped one by one in
			// MoveNext.
			_enumerator = coreCollection.GetEnumerator();
		} // WordEnumerator

        #endregion

        public IWrapperItemT Current => GetCurrentImpl();

        object IEnumerator.Current => GetCurrentImpl();

        public void Dispose()
		{
			_enumerator = null;
			_current = null;
		} // Dispose

		public bool MoveNext()
		{
			if ( _enumerator.MoveNext() )
			{
				var o = _enumerator.Current as CoreItemT;
				// An item of the wrong type ends enumeration early, as if the collection were
				// exhausted; it is not skipped.
				if ( o == null )
				{
					_current = null;
					return false;
				} // if object isn't the right type
				// The new() constraint allows this object initializer; the CoreItem setter rejects
				// null, which the check above rules out.
				_current = new WrapperItemT {CoreItem = o};
				return true;
			} // if more data is found
			_current = null;
			return false;
		} // MoveNext

		public void Reset()
		{
			_enumerator.Reset();
			_current = null;
		} // Reset

		private IWrapperItemT GetCurrentImpl()
		{
			// Current throws before the first MoveNext, after the end and after Reset or Dispose.
			if ( _current == null ) throw new Exception( "Current is undefined." );
			return _current;
		} // GetCurrentImpl
	} // WordEnumerator
} // namespace EvmeDex.Platform.WordAddIn
