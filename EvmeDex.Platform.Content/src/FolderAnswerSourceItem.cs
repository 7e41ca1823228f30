using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;

namespace EvmeDex.Platform.Content
{
    public class FolderAnswerSourceItem : AnswerSourceItem, IFolderAnswerSourceItem
    {
        private ObservableCollection<IAnswerSourceItem> _childItems;

        /// <summary>
        /// Dates are read from the file system only when no title was given; a titled folder keeps
        /// default dates.
        /// </summary>
        public FolderAnswerSourceItem(string fullPath, string title) : base(fullPath, title)
        {
            _childItems = null;
            if (string.IsNullOrEmpty(Name))
            {
                Name = Path.GetFileName(fullPath);
                // These calls require fullPath to be non-empty, so a folder built with neither
                // title nor path would throw here.
                LastUsedDateTime = Directory.GetLastAccessTime(fullPath);
                LastModifiedDateTime = Directory.GetLastWriteTime(fullPath);
            }
            // A new folder starts as a root; the caller sets ParentFolder when nesting it.
            ParentFolder = null;
        }

        /// <summary>
        /// The copy starts with a null ChildItems collection and default LastModifiedDateTime;
        /// children are not copied.
        /// </summary>
        protected FolderAnswerSourceItem(FolderAnswerSourceItem folderAnswerItem) : base(folderAnswerItem)
        {
        }

        /// <summary>
        /// The last modified date/time for the folder itself.
        /// </summary>
        public DateTime LastModifiedDateTime { get; set; }
        /// <summary>
        /// Creates a copy of this item.
        /// </summary>
        /// <returns></returns>
        public override AnswerSourceItem Copy()
        {
            return new FolderAnswerSourceItem(this);
        }

        /// <summary>
        /// An observable collection of items below this folder.
        /// </summary>
        public ObservableCollection<IAnswerSourceItem> ChildItems
        {
            get => _childItems;
            set
            {
                // Replacing the collection moves the CollectionChanged handler from the old
                // collection to the new one.
                if (value != _childItems)
                {
                    if (_childItems != null)
                        _childItems.CollectionChanged -= ChildItems_CollectionChanged;
                    _childItems = value;
                    if (_childItems != null)
                        _childItems.CollectionChanged += ChildItems_CollectionChanged;
                }
            }
        }
        
        /// <summary>
        /// Private event handler for changes to the ChildItems collection.
        /// </summary>
        private void ChildItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed or replaced items are detached from this folder so they no longer report
            // modifications upward. Every old item must be an AnswerSourceItem or the cast throws.
            if (e.OldItems != null)
            {
                foreach (AnswerSourceItem item in e.OldItems)
                {
                    item.ParentFolder = null;
                }
            }

            SetIsModified();
        }

        /// <summary>
        /// Passes the modification up to the parent folder, if it exists.
        /// </summary>
        protected virtual void SetIsModified()
        {
            // Recursion ends at the root folder, whose ParentFolder is null.
            if (ParentFolder != null)
            {
                ParentFolder.SetIsModified();
            }
        }
    }
}
