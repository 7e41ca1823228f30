namespace EvmeDex.Platform.SourceControl
{
    /// <summary>
    /// Entry point of a provider: finds, creates or fetches repositories for local folders.
    /// </summary>
    public interface ISourceModule
    {
        /// <summary>
        /// Determine if a directory is under source control
        /// </summary>
        /// <param name="directoryPath">Path of a directory</param>
        /// <returns>True if the directory is under source control</returns>
        bool IsUnderSourceControl(string directoryPath);

        /// <summary>
        /// Add a local file to source control
        /// </summary>
        /// <param name="dialogInvoker">Called to get a UI window to be an owner of a UI dialog presented from this method</param>
        /// <param name="localWorkspacePath">Absolute path of local folder on disk</param>
        /// <returns>Source control repository (or null if localWorkspacePath is not under source control)</returns>
        ISourceRepository AddToSourceControl(IDialogInvoker dialogInvoker, string localWorkspacePath);

        /// <summary>
        /// Retrieve a local copy of files from source control
        /// </summary>
        /// <param name="dialogInvoker">Called to get a UI window to be an owner of a UI dialog presented from this method</param>
        /// <param name="validateIsValidNewWorkspaceCallback">Source control module calls this when the local folder path value changes, if it can validate the workspace.</param>
        /// <param name="initialLocalFolderPath">Local folder path to offer initially as the folder path on disk where files are being retrieved to</param>
        ISourceRepository RetrieveFromSourceControl(IDialogInvoker dialogInvoker, ValidateLocalPathCallback validateIsValidNewWorkspaceCallback, string initialLocalFolderPath);

        /// <summary>
        /// Obtain a source control repository object for a local directory path
        /// </summary>
        /// <param name="directoryPath">Path of a directory</param>
        /// <returns>Source control repository (or null if directoryPath is not under source control or does not contain a source control repository)</returns>
        ISourceRepository GetSourceControlRepository(string directoryPath);
    }
}
