namespace EvmeDex.Platform.SourceControl
{
    /// <summary>
    /// Plain container returned as the static operation list for every repository.
    /// </summary>
    internal class SourceControlOperations : ISourceOperations
    {
        /// <summary>
        /// Returns the supported commands in the plugin.
        /// </summary>
        public ISourceOperation[] SupportedCommands { get; set; }

        /// <summary>
        /// Returns the supported file statuses in the plugin.
        /// </summary>
        public int[] SupportedFileStatuses { get; set; }
    }
}
