/*
 * An immutable value that holds one progress update: a header, a message, a count and total, and
 * flags for an error, completion and the start of a new rename.
 */
namespace EvmeDex.Platform.Views.Developer.Common
{
    /// <summary>
    /// Represents a progress update during renaming of dependent components.
    /// </summary>
    public struct RenameComponentsProgressReport
    {
        /// <summary>
        /// Only the header and message are required. Counts default to 0 and flags to false, and
        /// default(struct) leaves both strings null.
        /// </summary>
        public RenameComponentsProgressReport(
            string header,
            string message,
            int count = 0,
            bool hasError = false,
            bool completed = false,
            bool startNewRename = false,
            int total = 0
        )
        {
            Header = header;
            Message = message;
            Count = count;
            HasError = hasError;
            Completed = completed;
            StartNewRename = startNewRename;
            Total = total;
        }

        // Properties
        public bool HasError { get; }
        public int Count { get; }
        public string Message { get; }
        public string Header { get; }
        public bool Completed { get; }
        public bool StartNewRename { get; }
        public int Total { get; }
    }
}
