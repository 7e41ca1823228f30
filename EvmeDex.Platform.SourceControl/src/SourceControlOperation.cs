namespace EvmeDex.Platform.SourceControl
{
    /// <summary>
    /// Implements ISourceOperation to define information about a source operation.
    /// </summary>
    public class SourceControlOperation : ISourceOperation
    {
        /// <summary>
        /// Internal so only this assembly defines the operation set the repository dispatches on.
        /// </summary>
        internal SourceControlOperation(string name, string displayName, string icon, OperationSupport supportedOperations)
        {
            this.Command = name;
            this.DisplayName = displayName;
            this.CommandIcon = icon;
            this.SupportedOperations = supportedOperations;
        }

        /// <summary>
        /// Returns the display name to use for the command.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Returns a string that corresponds to a resource in the Plugin assembly
        /// that will provide an icon for the command, looking like "/MyPlugin;component/Images/myicon.jpg"
        /// </summary>
        public string CommandIcon { get; private set; }

        /// <summary>
        /// Returns a name that the plugin can use to identify the command.
        /// </summary>
        public string Command { get; private set; }

        /// <summary>
        /// Returns the operation type supported by this command.
        /// </summary>
        public OperationSupport SupportedOperations { get; private set; }

        /// <summary>
        /// Getter to determine if the command is a repository command.
        /// </summary>
        public bool IsGlobal
        {
            // SupportedOperations is a flag set; one operation can be global and file-level at
            // once.
            get { return SupportedOperations.HasFlag(OperationSupport.Repository); }
        }

        public bool IsMultipleFile
        {
            get { return SupportedOperations.HasFlag(OperationSupport.MultipleFile); }
        }

        public bool IsSingleFile
        {
            get { return SupportedOperations.HasFlag(OperationSupport.SingleFile); }
        }
    }
}
