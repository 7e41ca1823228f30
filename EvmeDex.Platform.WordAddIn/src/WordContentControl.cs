/*
 * Adapts a Word interop content control to the hd.IWordContentControl interface, passing most
 * property reads and writes straight to the wrapped control held by the base class. Ranges and
 * parent controls come back as new wrappers on each read, and the control type is translated
 * through WordContentControlTypeMap. An instance is built either around a core control or empty,
 * with CoreItem set afterwards during enumeration.
 */
using System;
using System.Diagnostics;
using _Word = Microsoft.Office.Interop.Word;
using hd = EvmeDex.Platform.WordInterface;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Logging;


namespace EvmeDex.Platform.WordAddIn
{
	internal class WordContentControl : WordEnumeratedItem<_Word.ContentControl>, hd.IWordContentControl
	{
		#region Construction

		public WordContentControl( _Word.ContentControl coreContentControl )
			: base( coreContentControl )
		{
		} // WordContentControl

		// Needed for Generics
		public WordContentControl()
		{
		} // WordContentControl

        #endregion

        #region IWordContentControl Implementation

        public Platform.WordInterface.IWordRange Range
        {
	        get
	        {
		        return new WordRange( CoreItem.Range );
	        } // get
        } // Range

        public hd.WordContentControlType Type
        {
			get
			{
				return GetContentControlType();
			}
        } // Type

		/// <summary>
		/// If reading the type from Word throws, the exception is traced and logged and the
		/// rich-text default is mapped instead, so Type yields RichText rather than passing the
		/// error on.
		/// </summary>
		private hd.WordContentControlType GetContentControlType()
		{
			var type = _Word.WdContentControlType.wdContentControlRichText;
			try
			{
				type = CoreItem.Type;
			}
			catch ( Exception e )
			{
				Trace.WriteLine( $"WordContentControl.GetContentControlType: an exception was thrown: {e.Message}" );
				Logger.Log.Exception( e );
			}

			return WordContentControlTypeMap.GetContentControlType( type );
		}

        public string Title
        {
	        get
	        {
		        return CoreItem.Title;
	        } // get

	        set
	        {
		        CoreItem.Title = value;
	        } // set
        } // Title

        public string Tag
        {
	        get
	        {
                return CoreItem.Tag;
	        } // get

	        set
	        {
		        CoreItem.Tag = value;
	        } // set
        } // Tag

        public bool LockContents
        {
	        get
	        {
		        return CoreItem.LockContents;
	        } // get

	        set
	        {
		        CoreItem.LockContents = value;
	        } // set
        } // LockContents

        public hd.IWordContentControl ParentContentControl
        {
	        get
	        {
                _Word.ContentControl c = CoreItem.ParentContentControl;
                // Word gives null for a control with no parent; that is returned as null, since
                // the constructor's CoreItem setter throws on null.
                if ( c == null ) return null;
                return new WordContentControl( c );
	        } // get
        } // ParentContentControl

        public void Delete()
        {
	        // Passing true asks Word to remove the control's contents along with the control.
	        CoreItem.Delete( true );
        } // Delete

        /// <summary>
        /// Returns the text used as placeholder text when there is no text entered in the content
        /// control, or an empty string if the control has no placeholder building block.
        /// </summary>
        public string PlaceholderText
        {
            get
            {
                _Word.BuildingBlock bb = CoreItem.PlaceholderText;
                if ( bb == null )
                    return "";
                return bb.Value;
            } // get
        } // PlaceholderText

        public bool ShowingPlaceholderText
        {
            get
            {
                return CoreItem.ShowingPlaceholderText;
            } // get
        } // ShowingPlaceholderText

        public string ID
        {
	        get
	        {
                return CoreItem.ID;
	        } // get
        } // ID

        public void SetPlaceholderText( string placeholderText )
        {
            // The building block and range arguments are null, so only the plain text becomes the
            // placeholder.
            CoreItem.SetPlaceholderText( null, null, placeholderText );
        } // SetPlaceholderText

        #endregion
    } // class WordContentControl
} // namespace EvmeDex.Platform.WordAddIn
