/*
 * Wraps a Word interop bookmark and tracks whether this wrapper deleted it. After Delete, reading
 * Name or calling Delete again throws InvalidOperationException, but the Bookmark property still
 * returns the interop object without that check.
 */
using System;

namespace EvmeDex.Platform.WordAddIn
{
	class BookmarkModelBase
	{
		#region constructor

		internal BookmarkModelBase(Microsoft.Office.Interop.Word.Bookmark bookmark)
		{
			_bookmark = bookmark ?? throw new ArgumentNullException(nameof(bookmark));
			_isDeleted = false;
		}

		#endregion

		#region properties

		Microsoft.Office.Interop.Word.Bookmark _bookmark = null;
		protected internal Microsoft.Office.Interop.Word.Bookmark Bookmark => _bookmark;
		protected internal void CheckIfDeleted()
		{
			if (_isDeleted)
			{
				throw new InvalidOperationException("Attempt to use a deleted bookmark.");
			}
		}

		bool _isDeleted = false;

		#endregion

		#region methods

		public string Name
		{
			get
			{
				CheckIfDeleted();
				return _bookmark.Name;
			}
		}

		public void Delete()
		{
			CheckIfDeleted();
			_bookmark.Delete();
			// Set only after the interop delete returns, so a delete that throws leaves the
			// wrapper still usable.
			_isDeleted = true;
		}

		#endregion
	}
}
