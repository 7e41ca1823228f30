using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace EvmeDex.Platform.Content
{
    /// <summary>
    /// Represents a custom folder in a EvmeDex Library.
    /// </summary>
    public class FolderLibraryItem : LibraryItem
    {
        private ObservableCollection<LibraryItem> _childItems;

        /// <summary>
        /// Initializes a new FolderLibraryItem instance.
        /// </summary>
        /// <param name="title">The title of the folder.</param>
        public FolderLibraryItem(string title) : this(title, string.Empty) { }

        /// <summary>
        /// Initializes a new FolderLibraryItem instance.
        /// </summary>
        /// <param name="title">The title of the folder.</param>
        /// <param name="description">The description of the folder.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="title"/> or <paramref name="description"/> is null.</exception>
        public FolderLibraryItem(string title, string description) : this(title, description, false, null, null, null) { }

        /// <summary>
        /// Initializes a new FolderLibraryItem instance.
        /// </summary>
        /// <param name="title">The title of the folder.</param>
        /// <param name="childItems">Child items that belong to the folder.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="title"/> is null.</exception>
        public FolderLibraryItem(string title, IEnumerable<LibraryItem> childItems) : this(title, string.Empty, false, childItems, null, null) { }

        /// <summary>
        /// Initializes a new FolderLibraryItem instance.
        /// </summary>
        /// <param name="title">The title of the folder.</param>
        /// <param name="description">The description of the folder.</param>
        /// <param name="childItems">Child items that belong to the folder.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="title"/> or <paramref name="description"/> is null.</exception>
        public FolderLibraryItem(string title, string description, IEnumerable<LibraryItem> childItems) : this(title, description, false, childItems, null, null) { }

        /// <summary>
        /// Initializes a new FolderLibraryItem instance.
        /// </summary>
        /// <param name="title">The title of the folder.</param>
        /// <param name="description">The description of the folder.</param>
        /// <param name="isFavorite">Indicates whether the folder is a favorite.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="title"/> or <paramref name="description"/> is null.</exception>
        public FolderLibraryItem(string title, string description, bool isFavorite) : this(title, description, isFavorite, null, null, null) { }

        /// <summary>
        /// Initializes a new FolderLibraryItem instance.
        /// </summary>
        /// <param name="title">The title of the folder.</param>
        /// <param name="description">The description of the folder.</param>
        /// <param name="isFavorite">Indicates whether the folder is a favorite.</param>
        /// <param name="childItems">Child items that belong to the folder.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="title"/> or <paramref name="description"/> is null.</exception>
        public FolderLibraryItem(string title, string description, bool isFavorite, IEnumerable<LibraryItem> childItems) : this(title, description, isFavorite, childItems, null, null) { }

        /// <summary>
        /// Initializes a new FolderLibraryItem instance.
        /// </summary>
        /// <param name="title">The title of the folder.</param>
        /// <param name="description">The description of the folder.</param>
        /// <param name="isFavorite">Indicates whether the folder is a favorite.</param>
        /// <param name="childItems">Child items that belong to the folder.</param>
        /// <param name="otherAttributes">Other attributes that belong to the folder.</param>
        /// <param name="otherElements">Other elements that belong to the folder.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="title"/> or <paramref name="description"/> is null.</exception>
        public FolderLibraryItem(string title, string description, bool isFavorite, IEnumerable<LibraryItem> childItems, IList<OtherAttribute> otherAttributes, IList<string> otherElements) : base(title, description, isFavorite, otherAttributes, otherElements)
        {
            // The incoming sequence is copied, so later changes to the caller's collection are not
            // seen by the folder.
            _childItems = childItems != null ? new ObservableCollection<LibraryItem>(childItems) : new ObservableCollection<LibraryItem>();
            // Parents are set by hand here because the change handler is not yet subscribed and
            // would not see these initial items.
            foreach (LibraryItem childItem in _childItems) { childItem.ParentFolder = this; }
            // Subscribing only after the initial fill means building a folder never calls
            // SetIsModified.
            _childItems.CollectionChanged += ChildItems_CollectionChanged;
        }

        /// <summary>
        /// Copies the folder's own title, description, favourite flag and extra markup, but starts
        /// with no children, so the copy is shallow.
        /// </summary>
        public FolderLibraryItem(FolderLibraryItem folderLibraryItem) : base(folderLibraryItem)
        {
            // A fresh empty collection keeps the copy from sharing children with the source, whose
            // items would otherwise end up with two parents.
            _childItems = new ObservableCollection<LibraryItem>();
            _childItems.CollectionChanged += ChildItems_CollectionChanged;
        }

        /// <summary>
        /// Returns a shallow copy of the current item.
        /// </summary>
        /// <returns>A copy of the current item.</returns>
        public override LibraryItem Copy()
        {
            return new FolderLibraryItem(this);
        }

        /// <summary>
        /// Gets the child items that belong to the folder.
        /// </summary>
        public ObservableCollection<LibraryItem> ChildItems { get { return _childItems; } }

        /// <summary>
        /// Keeps every child's ParentFolder in step with the collection, so items know their folder
        /// and changes reach the root.
        /// </summary>
        private void ChildItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // On Replace both OldItems and NewItems are set; clearing the old parents first means
            // an item replaced by itself still ends up with this folder as parent.
            if (e.OldItems != null)
            {
                // A Reset from Clear() carries no OldItems, so the parents of items removed that
                // way are left set.
                foreach (LibraryItem childItem in e.OldItems) { childItem.ParentFolder = null; }
            }
            if (e.NewItems != null)
            {
                foreach (LibraryItem childItem in e.NewItems)
                {
                    // The item is already in the collection when this throws, and earlier items in
                    // the same batch have already been given this folder as parent.
                    if (childItem is Library) { throw new Exception("A Library cannot be added to a library folder."); }
                    childItem.ParentFolder = this;
                }
            }

            // Runs for every kind of collection change, including Move, so reordering also counts
            // as a change.
            SetIsModified();
        }
    }
}
