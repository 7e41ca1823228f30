/*
 * Represents a file in an answer source list, taking its name from the file name when no title is
 * given and its last-used time from the file's last access time on disk.
 */
using System;
using System.IO;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Content
{
    public class FileAnswerSourceItem : AnswerSourceItem, IFileAnswerSourceItem
    {
        public FileAnswerSourceItem(string fullPath, string title = null) : base(fullPath, title)
        {
            // With no title, the file name of the path is used, so "C:\a\b.txt" gives "b.txt".
            if (string.IsNullOrEmpty(Name))
            {
                Name = Path.GetFileName(fullPath);
            }
            
            IsNew = false;
            if (string.IsNullOrEmpty(fullPath))
            {
                LastUsedDateTime = DateTime.MinValue;
            }
            else
            {
                LastUsedDateTime = File.GetLastAccessTime(fullPath);
            }
        }

        /// <summary>
        /// Copies the fields without reading the file system again.
        /// </summary>
        protected FileAnswerSourceItem(FileAnswerSourceItem fileAnswerItem) : base(fileAnswerItem)
        {
        }

        /// <summary>
        /// Creates a copy of this item.
        /// </summary>
        /// <returns></returns>
        public override AnswerSourceItem Copy()
        {
            return new FileAnswerSourceItem(this);
        }
    }
}
