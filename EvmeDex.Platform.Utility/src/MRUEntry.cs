/*
 * Holds one recently used file: its path, when it was last opened and whether it is pinned, all
 * set once in the constructor.
 */
using System;

namespace EvmeDex.Platform.Utility
{
    public class MRUEntry
    {
        public MRUEntry(string filePath, DateTime lastOpened, bool isPinned)
        {
            // An empty path is rejected too and reported as ArgumentNullException.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            FilePath = filePath;
            LastOpened = lastOpened;
            IsPinned = isPinned;
        }

        public string FilePath { get; private set; }
        public DateTime LastOpened { get; private set; }
        public bool IsPinned { get; private set; }
    }
}
