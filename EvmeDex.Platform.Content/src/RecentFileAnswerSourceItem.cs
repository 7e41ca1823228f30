/*
 * Adds a pinned flag to a recent-file entry, and Copy carries the flag over along with the base
 * fields.
 */
namespace EvmeDex.Platform.Content
{
    public class RecentFileAnswerSourceItem : FileAnswerSourceItem, IRecentFileAnswerSourceItem
    {
        /// <summary>
        /// No title is passed, so the name always comes from the file name.
        /// </summary>
        public RecentFileAnswerSourceItem(string fullPath, bool isPinned) : base(fullPath)
        {
            IsPinned = isPinned;
        }

        protected RecentFileAnswerSourceItem(RecentFileAnswerSourceItem item) : base(item)
        {
            IsPinned = item.IsPinned;
        }

        public override AnswerSourceItem Copy()
        {
            return new RecentFileAnswerSourceItem(this);
        }

        /// <summary>
        /// True if this item was pinned.
        /// </summary>
        public bool IsPinned { get; set; }
    }
}
