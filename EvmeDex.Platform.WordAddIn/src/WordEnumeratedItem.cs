using System;
using _Word = Microsoft.Office.Interop.Word;


namespace EvmeDex.Platform.WordAddIn
{
	internal class WordEnumeratedItem<CoreItemT> : IWordEnumeratedItem<CoreItemT>
		where CoreItemT : class
	{
		#region Private Data

		private CoreItemT _coreItem;

        #endregion

        #region Construction

        /// <summary>
        /// Constructs the object given the core item.
        /// </summary>
        /// <param name="coreItem">The core item to use.</param>
        public WordEnumeratedItem( CoreItemT coreItem )
		{
			CoreItem = coreItem;
		} // WordEnumeratedItem
        /// <summary>
        /// Use this constructor to default-initialize WordEnumeratedItems when used as a type parameter in generic code.
        /// </summary>
        public WordEnumeratedItem()
		{
		} // WordEnumeratedItem

        #endregion

        /// <summary>
        /// Reading before a value is set throws, as does setting null; wrappers built with the
        /// parameterless constructor must be assigned before use.
        /// </summary>
        public CoreItemT CoreItem
		{
			get
			{
				if ( _coreItem == null ) throw new Exception( "CoreItem is null. CoreItem must be set to a non-null value." );
				return _coreItem;
			} // get

			set
			{
				_coreItem = value ?? throw new Exception( "Null is not a valid value for CoreItem." );
			} // set
		} // CoreItem
	} // WordEnumeratedItem
} // namespace EvmeDex.Platform.WordAddIn
