using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EvmeDex.Platform.Views.Developer.Common
{
    /// <summary>
    /// Keeps picker lists in step with a source list while an optional placeholder entry holds
    /// positions steady for the items after it.
    /// </summary>
    public static class ListSynchronizer
    {
        /// <summary>
        /// Replaces the contents of a destination variable-length list (which
        /// probably contains displayable text items) with those from a source
        /// fixed-length list.  <paramref name="keeper"/> is a required value
        /// (e.g. "[none]") that serves as a placeholder in a display list to
        /// indicate that a deliberately uncommitted value is present.  This
        /// value appears in the output only when it is needed to preserve the
        /// alignment of subsequent items, for instance to serve as a place
        /// holder between source items whose values are non-blank and which,
        /// as a result, need to be kept in alignment in their destination.
        /// </summary>
        public static void Copy(IList<string> src, ObservableCollection<string> dst, string keeper)
        {
            // A null keeper means there is no placeholder convention, so a plain clear-and-refill
            // is enough.
            if (keeper == null)
            {
                SimpleCopy(src, dst);
            }
            else
            {
                ComplexCopy(src, dst, keeper);
            }
        }

        private static void SimpleCopy(IList<string> src, ObservableCollection<string> dst)
        {
            dst.Clear();
            foreach (string text in src)
            {
                dst.Add(text);
            }
        }

        private static void ComplexCopy(IList<string> src, ObservableCollection<string> dst, string keeper)
        {
            // Once dst holds a keeper, a keeper met in src is skipped so a second copy is not
            // written.
            bool keeperPrevailsInDst = dst.Contains(keeper);

            int count = src.Count;
            int srcIndex = 0;
            int dstIndex = 0;
            while (srcIndex < count)
            {
                // If at keeper in src and dst already holds one, skip
                if (srcIndex < count && src[srcIndex] == keeper && keeperPrevailsInDst)
                {
                    srcIndex += 1;
                }

                // If at keeper, skip over it in dst
                if (dstIndex < dst.Count && dst[dstIndex] == keeper)
                {
                    dstIndex += 1;
                }

                if (srcIndex < count)
                {
                    // Update dst with src value
                    if (dstIndex < dst.Count)
                    {
                        // Items are overwritten in place rather than cleared, so bound views see
                        // replacements instead of a full reset.
                        dst[dstIndex] = src[srcIndex];
                    }
                    else
                    {
                        dst.Add(src[srcIndex]);
                    }
                }

                // Should truncate dst after the last line in src unless
                // the keeper is on that line
                if (srcIndex < count && src[srcIndex] == keeper)
                {
                    keeperPrevailsInDst = true;
                }

                srcIndex += 1;
                dstIndex += 1;
            }

            // Special case on truncation to account for the display
            // line placeholder convention (dst alignment)
            if (src.Count > 0 && dst.Count >= src.Count && src[src.Count - 1]==keeper && dstIndex>0)
            {
                dstIndex--;
            }

            // Delete dst values beginning with the first one not yet updated,
            // but remember to keep any keeper if that's the only value remaining.
            for (int j = dst.Count - 1; j >= dstIndex; j--)
            {
                if (dst[j] != keeper)
                {
                    dst.RemoveAt(j);
                }
            }
            // If neither list holds a keeper, one is added at the front, so the list always offers
            // the placeholder.
            if (!dst.Contains(keeper) && !src.Contains(keeper))
            {
                dst.Insert(0, keeper);
            }
        }

        /// <summary>
        /// Adds blank items until dst has count entries, and never shrinks it.
        /// </summary>
        private static void ExpandCollection(ObservableCollection<string> dst, int count)
        {
            for (int i = 0; i < count; i += 1)
            {
                if (i==dst.Count)
                {
                    dst.Add("");
                }
            }
        }

        /// <summary>
        /// Removes items from index count-1 downward until dst has count entries. A keeper at the
        /// current index is stepped over instead of removed.
        /// </summary>
        private static void TruncateDestination(ObservableCollection<string> dst, int count, string keeper)
        {
            int i = count - 1;
            while (dst.Count > count)
            {
                if (dst[i] == keeper)
                {
                    i -= 1;
                }
                if (dst.Count > count)
                {
                    dst.RemoveAt(i--);
                }
            }
        }
    }
}
