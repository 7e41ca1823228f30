using System.Collections.Generic;
using System.Collections;


namespace EvmeDex.Platform.WordAddIn
{
	/// <summary>
	/// Represents a WordEnumerable that provides a more limited and more client-friendly way to interact
	/// with _Word.* collection objects.
	/// </summary>
	/// <typeparam name = "IWrapperItemT">The Rule interface (IWordTextRun).</typeparam>
	/// <typeparam name = "WrapperItemT">The Rule implementation (eg. WordTextRun).</typeparam>
	/// <typeparam name = "CoreItemT">The raw _Word.* class (eg. WordTextRuns).</typeparam>
	/// <remarks>
	/// Important:  Work that is done on an IWordParagraph instance will affect the underlying _Word.Paragraph object and by extension
	///             the underlying _Word.Range object and possibly the _Word.Document object.  Keep this in mind and don't make assumptions
	///             regarding mutability.
	/// </remarks>
	internal class WordEnumerable<IWrapperItemT, WrapperItemT, CoreItemT> : IEnumerable<IWrapperItemT>
		where IWrapperItemT : class
		where WrapperItemT : class, IWrapperItemT, IWordEnumeratedItem<CoreItemT>, new()
		where CoreItemT : class
	{
		#region Private Data

		/// <summary>
		/// The thing that we're wrapping;  it contains an enumerator for us to use.
		/// </summary>
		private readonly IEnumerable _coreEnumerable;

        #endregion

        #region Construction

        /// <summary>
        /// Keeps the Word collection and gives each enumeration a fresh enumerator over it, so the
        /// collection's live state is what is read.
        /// </summary>
        public WordEnumerable( IEnumerable coreEnumerable )
		{
			_coreEnumerable = coreEnumerable;
		} // WordEnumerable

        #endregion

        #region IEnumerable<> Implementation

        public IEnumerator<IWrapperItemT> GetEnumerator()
		{
			return CreateEnumerator();
		} // GetEnumerator

		IEnumerator IEnumerable.GetEnumerator()
		{
			return CreateEnumerator();
		} // GetEnumerator

		#endregion

		/// <summary>
		/// Each call gets a new independent enumerator, so nested or repeated foreach loops do not
		/// interfere.
		/// </summary>
		private IEnumerator<IWrapperItemT> CreateEnumerator()
		{
			return new WordEnumerator<IWrapperItemT, WrapperItemT, CoreItemT>( _coreEnumerable );
		} // CreateEnumerator
	} // class WordEnumerable
} // namespace EvmeDex.Platform.WordAddIn
