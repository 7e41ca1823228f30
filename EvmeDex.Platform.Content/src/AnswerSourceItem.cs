using System;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Content
{
    /// <summary>
    /// Base class for items in an answer source list. Used for both content and local list providers.
    /// </summary>
    public abstract class AnswerSourceItem : IAnswerSourceItem
    {
        /// <summary>
        /// Abstract method to create a copy of this item.
        /// </summary>
        /// <returns></returns>
        public abstract AnswerSourceItem Copy();

        /// <summary>
        /// Name is set only when both inputs are empty or a title is given; a path without a title
        /// leaves Name null so derived classes can fill it from the path.
        /// </summary>
        protected AnswerSourceItem(string fullPath, string title = null)
        {
            if (string.IsNullOrEmpty(fullPath) && string.IsNullOrEmpty(title))
            {
                // With neither a path nor a title, both properties become empty strings rather
                // than null.
                Name = string.Empty;
                FullPath = string.Empty;
            }
            else if(!string.IsNullOrEmpty(title))
            {
                Name = title;
            }
            
            // FullPath is never left null: an empty or null path is stored as an empty string.
            if (string.IsNullOrEmpty(fullPath))
            {
                FullPath = string.Empty;
            }
            else
            {
                FullPath = fullPath;
            }
        }

        /// <summary>
        /// Copy constructor: the copy shares the same ParentFolder reference and is always marked
        /// as not new, whatever the source's IsNew was.
        /// </summary>
        protected AnswerSourceItem(AnswerSourceItem answerItem)
        {
            Name = answerItem.Name;
            FullPath = answerItem.FullPath;
            IsLocked = answerItem.IsLocked;
            ParentFolder = answerItem.ParentFolder;
            // LastUsedDateTime is not copied here, so a copy keeps the default value unless a
            // derived constructor sets it.
            IsNew = false;
        }

        /// <summary>
        /// The display name for the answer file.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The full path to the answer file. If the path is relative, this shows the full path.
        /// </summary>
        public string FullPath { get; set; }

        /// <summary>
        /// True if the answer file is locked. Used to determine if the file is read-only.
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// True if this is a new file. Used for file creation, both local and content.
        /// </summary>
        public bool IsNew { get; set; }
        
        /// <summary>
        /// The last access date/time for the file.
        /// </summary>
        public DateTime LastUsedDateTime { get; set; }

        /// <summary>
        /// The folder that contains this item. Used for setting the IsModified flag up the chain.
        /// </summary>
        public FolderAnswerSourceItem ParentFolder { get; set; }
    }
}
