/*
 * Upload progress snapshot: error flag, absolute count, a log line and an optional header.
 */
namespace EvmeDex.Platform.Author.Views.Publishing
{
    public struct UploadProgressReport
    {
        public bool HasError { get; set; }

        public int Count { get; set; }

        public string Message { get; set; }

        public string Header { get; set; }
    }
}
