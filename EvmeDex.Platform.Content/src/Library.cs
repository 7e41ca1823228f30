/*
 * Defines the root folder of a library item tree, which requires a namespace URI and tracks
 * modification in a settable IsModified flag. Static visitor methods walk the tree depth-first in
 * post-order, visiting a folder's children before the folder itself. When the visitor returns
 * false, the walk stops at once and false propagates up through every caller.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.Content
{
	public sealed class Library : FolderLibraryItem
	{
		public Library(string title, string namespaceUri)
			: this(title, string.Empty, namespaceUri)
		{
		}

		public Library(string title, string description, string namespaceUri)
			: this(title, description, namespaceUri, null)
		{
		}

		public Library(string title, string namespaceUri, IEnumerable<LibraryItem> childItems)
			: this(title, string.Empty, namespaceUri, childItems)
		{
		}

		public Library(string title, string description, string namespaceUri, IEnumerable<LibraryItem> childItems)
			: this(title, description, namespaceUri, childItems, null, null)
		{
		}
		public Library(string title, string description, string namespaceUri, IEnumerable<LibraryItem> childItems, IList<OtherAttribute> otherAttributes, IList<string> otherElements)
			: base(title, description, false, childItems, otherAttributes, otherElements)
		{
			// A null or empty URI throws ArgumentNullException.
			if (string.IsNullOrEmpty(namespaceUri))
			{
				throw new ArgumentNullException("namespaceUri");
			}

			this.NamespaceUri = namespaceUri;
		}

		/// <summary>
		/// Sets the public flag, which callers can read and reset.
		/// </summary>
		protected override void SetIsModified()
		{
			this.IsModified = true;
		}

		#region properties

		public bool IsModified { get; set; }

		public string NamespaceUri { get; private set; }

		#endregion properties

		#region Static Methods
		#region VisitLibrary
		public static void VisitLibrary(Library library, LibraryItemVisitor libraryItemVisitor, object userState)
		{
			if (library == null)
			{
				throw new ArgumentNullException("library");
			}
			if (libraryItemVisitor == null)
			{
				throw new ArgumentNullException("libraryItemVisitor");
			}

			VisitLibraryItem(library, libraryItemVisitor, userState);
		}
		#endregion VisitLibrary
		#region VisitLibraryItem
		/// <summary>
		/// Descends into a folder's children before calling the visitor on the folder itself. For a
		/// library L holding folder F with items A and B, the visit order is A, B, F, L. If the
		/// visitor returns false on B, then F and L are never visited and false is returned.
		/// </summary>
		public static bool VisitLibraryItem(LibraryItem libraryItem, LibraryItemVisitor visitor, object userState)
		{
			if (libraryItem == null)
			{
				throw new ArgumentNullException("libraryItem");
			}
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}

			FolderLibraryItem folderLibraryItem = libraryItem as FolderLibraryItem;
			if (folderLibraryItem != null)
			{
				// An empty folder skips the recursion but is still passed to the visitor.
				if (folderLibraryItem.ChildItems.Count > 0)
				{
					if (!VisitLibraryItems(folderLibraryItem.ChildItems, visitor, userState))
					{
						return false;
					}
				}
			}
			if (!visitor(libraryItem, userState))
			{
				return false;
			}
			return true;
		}
		#endregion VisitLibraryItem
		#region VisitLibraryItems
		/// <summary>
		/// Visits the items in enumeration order and stops at the first one whose subtree walk
		/// returns false. A null element throws from VisitLibraryItem.
		/// </summary>
		public static bool VisitLibraryItems(IEnumerable<LibraryItem> libraryItems, LibraryItemVisitor visitor, object userState)
		{
			if (libraryItems == null)
			{
				throw new ArgumentNullException("libraryItems");
			}
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}

			foreach (LibraryItem item in libraryItems)
			{
				if (!VisitLibraryItem(item, visitor, userState))
				{
					return false;
				}
			}
			return true;
		}
		#endregion
		#endregion Static Methods
	}
}
