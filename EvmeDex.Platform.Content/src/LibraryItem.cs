using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Content
{
    /// <summary>
    /// EvmeDex Library item that describes an object, such as a template component, template, or a full document assembly.
    /// </summary>
    public abstract class LibraryItem
    {
        private string _title;
        private string _description;
        private bool _isFavorite;
        private IList<OtherAttribute> _otherAttributes;
        private IList<string> _otherElements;

        /// <summary>
        /// Returns a shallow copy of the current item.
        /// </summary>
        /// <returns>A copy of the current item.</returns>
        public abstract LibraryItem Copy();

        /// <summary>
        /// Initializes a new LibraryItem instance.
        /// </summary>
        /// <param name="title">The title of the item.</param>
        /// <param name="description">The description of the item.</param>
        /// <param name="isFavorite">Indicates whether the item is a favorite.</param>
        /// <param name="otherAttributes">Other attributes that belong to the item.</param>
        /// <param name="otherElements">Other elements that belong to the item.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="title"/> or <paramref name="description"/> is null.</exception>
        protected LibraryItem(string title, string description, bool isFavorite, IList<OtherAttribute> otherAttributes, IList<string> otherElements)
        {
            // An empty title is also rejected, though the exception type is ArgumentNullException.
            if (string.IsNullOrEmpty(title))
                throw new ArgumentNullException(nameof(title));

            // A new item always starts detached; only a folder's collection sets ParentFolder.
            ParentFolder = null;
            _title = title;
            _description = description ?? throw new ArgumentNullException(nameof(description));
            _isFavorite = isFavorite;
            // Items built from data always start unlocked; only the copy constructor carries a
            // lock over.
            IsLocked = false;
            // Null lists are kept as given; the getters below create empty lists on first read.
            _otherAttributes = otherAttributes;
            _otherElements = otherElements;
        }

        /// <summary>
        /// Shallow copy: the copy is detached and gets new lists, and each attribute is copied one
        /// by one so edits to the copy do not touch the source.
        /// </summary>
        protected LibraryItem(LibraryItem libraryItem)
        {
            if (libraryItem == null)
                throw new ArgumentNullException(nameof(libraryItem));

            ParentFolder = null;
            _title = libraryItem.Title;
            _description = libraryItem.Description;
            _isFavorite = libraryItem.IsFavorite;
            IsLocked = libraryItem.IsLocked;
            // Reading through the properties rather than the fields means a source with null lists
            // gets empty lists created on it.
            _otherAttributes = libraryItem.OtherAttributes.Select(a => new OtherAttribute(a)).ToList();
            _otherElements = libraryItem.OtherElements.ToList();
        }

        /// <summary>
        /// Internal method for updating HasChanges of the library root folder.
        /// </summary>
        protected virtual void SetIsModified()
        {
            // Each folder passes the call to its own parent, so the change climbs until it reaches
            // an item with no parent, normally the root, whose override is expected to record the
            // change.
            if (ParentFolder != null)
                ParentFolder.SetIsModified();
        }

        /// <summary>
        /// Gets the folder in which the item resides.
        /// </summary>
        public FolderLibraryItem ParentFolder { get; set; }

        /// <summary>
        /// Gets the index of the item within its parent folder.
        /// </summary>
        /// <value>The index.</value>
        public int Index
        {
            // Found by a search of the parent's list each time it is read, so it costs time in
            // proportion to the folder size; -1 means the item is detached.
            get { return ParentFolder == null ? -1 : ParentFolder.ChildItems.IndexOf(this); }
        }

        /// <summary>
        /// Attaches a LibraryItem to a folder, placing it at the specified 0-based position.
        /// </summary>
        /// <param name="parentFolder">The folder to which the item will be attached.</param>
        /// <param name="index">The 0-based index at which the item should be placed in the folder.</param>
        public void Attach(FolderLibraryItem parentFolder, int index)
        {
            if (parentFolder == null)
                throw new ArgumentNullException(nameof(parentFolder));

            // An index equal to Count is allowed and appends; for example, a folder with 3
            // children takes 0 to 3.
            if (index < 0 || index > parentFolder.ChildItems.Count)
                throw new ArgumentOutOfRangeException(nameof(index));

            // An item must be detached first; the folder's change handler would otherwise
            // overwrite the parent and leave the item listed in two folders.
            if (ParentFolder != null)
                throw new InvalidOperationException("Cannot add a LibraryItem to a folder that is already in another folder.");

            // The insert raises CollectionChanged, which sets ParentFolder and marks the root as
            // modified.
            parentFolder.ChildItems.Insert(index, this);
        }

        /// <summary>
        /// Detaches the item from its folder. Throws an exception if the item is not attached to a folder.
        /// </summary>
        public void Detach()
        {
            if (ParentFolder == null)
                throw new Exception("Cannot detach a LibraryItem that is not attached.");

            // Removing raises CollectionChanged, which clears ParentFolder.
            ParentFolder.ChildItems.Remove(this);
        }

        /// <summary>
        /// Raises an event when the title changes.
        /// </summary>
        public event EventHandler TitleChanged;

        /// <summary>
        /// Gets or sets the title of the item.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                // An ordinal compare means a change in case alone counts as a change. The setter
                // does not reject null, unlike the constructor.
                if (!string.Equals(value, _title, StringComparison.Ordinal))
                {
                    _title = value;
                    // The root is marked modified before listeners are told, so they see the item
                    // already flagged.
                    SetIsModified();
                    if (TitleChanged != null) TitleChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the description of the item.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                if (!string.Equals(value, _description, StringComparison.Ordinal))
                {
                    _description = value;
                    SetIsModified();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the item is a favorite.
        /// </summary>
        public bool IsFavorite
        {
            get { return _isFavorite; }
            set
            {
                if (value != _isFavorite)
                {
                    _isFavorite = value;
                    SetIsModified();
                }
            }
        }

        /// <summary>
        /// Unlike the other properties, changing this does not mark the root as modified.
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Gets whether there are any OtherAttributes defined for the LibraryItem.
        /// </summary>
        public bool HasOtherAttributes
        {
            // Reads the field directly so checking does not create an empty list.
            get { return _otherAttributes != null && _otherAttributes.Count > 0; }
        }

        public IList<OtherAttribute> OtherAttributes
        {
            get
            {
                // The list is created on first read, so the caller can add to it directly; such
                // adds do not mark the root as modified.
                _otherAttributes = _otherAttributes ?? new List<OtherAttribute>();
                return _otherAttributes;
            }
            set
            {
                // Compared by reference: giving a new list with the same contents still counts as
                // a change.
                if (value != _otherAttributes)
                {
                    _otherAttributes = value;
                    SetIsModified();
                }
            }
        }

        /// <summary>
        /// Gets whether the LibraryItem has any other non-EvmeDex elements defined for it.
        /// </summary>
        public bool HasOtherElements { get { return _otherElements != null && _otherElements.Count > 0; } }

        /// <summary>
        /// Gets or sets other elements associated with the LibraryItem.
        /// </summary>
        public IList<string> OtherElements
        {
            get
            {
                _otherElements = _otherElements ?? new List<string>();
                return _otherElements;
            }
            set
            {
                // Compared by reference, as with OtherAttributes.
                if (value != _otherElements)
                {
                    _otherElements = value;
                    SetIsModified();
                }
            }
        }
    }
}
