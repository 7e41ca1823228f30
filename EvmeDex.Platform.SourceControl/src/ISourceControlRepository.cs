using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.SourceControl
{
    public interface ISourceControlRepository
    {
        /// <summary>
        /// ISourceControlIdentity that references this repository.
        /// Always points to secure provider so credentials can brokered
        /// as needed.
        /// </summary>
        ISourceControlIdentity Identity { get; }
        /// <summary>
        /// Local folder (absolute path) that's the root of the repository on a client machine.
        /// Contents are kept in sync with SourceControlIdentity by configuring Workspace in
        /// supported source control systems (Teamprise Team Explorer).
        /// </summary>
        string LocalWorkspacePath { get; }
        /// <summary>
        /// Add the specified file to the source control repository.
        /// </summary>
        /// <param name="targetRelativePath">relative path from LocalWorkspacePath to the file</param>
        CommandResult AddFile(string targetRelativePath);
        /// <summary>
        /// Add the specified files to the the source control repository with a single command.
        /// </summary>
        /// <param name="targetRelativePaths">array of relative paths; path elements are delimited by '/' characters and are relative to LocalWorkspacePath</param>
        CommandResult AddFiles(string[] targetRelativePaths);
        /// <summary>
        /// Check-out a file for edit, taking exclusive control of the file.
        /// </summary>
        /// <param name="targetRelativePath">Relative path of the file to check out for edit</param>
        bool CheckoutForEdit(string targetRelativePath);
        /// <summary>
        /// delete the specified file from the source control repository
        /// </summary>
        /// <param name="targetRelativePath">relative path from LocalWorkspacePath to the file</param>
        CommandResult DeleteFile(string targetRelativePath);
        /// <summary>
        /// delete the specified files from the the source control repository with a single command.
        /// </summary>
        /// <param name="targetRelativePaths">array of relative paths; path elements are delimited by '/' characters and are relative to LocalWorkspacePath</param>
        CommandResult DeleteFiles(string[] targetRelativePaths);
        /// <summary>
        /// Execute source control command that operates on one or more selected files and/or folders.
        /// </summary>
        /// <param name="dialogOwner">handle of UI window that will own any modal dialogs produced by the command</param>
        /// <param name="command">command name</param>
        /// <param name="targets">paths relative to "local workspace" of items on which the command should be performed</param>
        CommandResult ExecuteFileCommand(IntPtr dialogOwner, string command, IEnumerable<string> targets);
        /// <summary>
        /// Execute source control command that operates on entire source control repository (or project branch or subset as defined by by <see cref="ISourceControlIdentity"/>). 
        /// </summary>
        /// <param name="dialogOwner">handle of UI window that will own any modal dialogs produced by the command</param>
        /// <param name="command">command name</param>
        CommandResult ExecuteRepositoryCommand(IntPtr dialogOwner, string command);
        /// <summary>
        /// Return status of source control command as it would affect selected file(s)/folder(s)
        /// </summary>
        CommandStatus FileCommandStatus(string command, IEnumerable<string> targets);
        /// <summary>
        /// Get the status of source files with respect to version of the file stored in the source control repository.
        /// For query efficiency, compute status for multiple files with a single call. Result is an enumeration of 
        /// key value pairs; key is the path passed in targetRelativePaths array element, value is the status flag for the identified file.
        /// If no pending changes exist for the file that corresponds to an element in targetRelativePaths array, 
        /// and element will not be included in the result. As a consequence the result may or may not have the same number of elements as targetRelativePaths array.
        /// </summary>
        /// <returns>enumeration of name/value pairs for each file in targetRelativePaths that has a status other than SCFileStatus.NoChanges</returns>
        IEnumerable<KeyValuePair<string,SCFileStatus>> GetFileStatus(string[] targetRelativePaths);
        /// <summary>
        /// If there is a single KeyValuePair in the array of results, return its value.
        /// If there are no KeyValuePair values, return SCFileStatus.NoChanges
        /// Otherwise return SCFileStatus.Unknown
        /// </summary>
        SCFileStatus GetFileStatus(string targetRelativePath);
        /// <summary>
        /// Update source files to latest version in source control repository.
        /// </summary>
        /// <param name="targetRelativePaths">array of relative paths; path elements are delimited by '/' characters and are relative to LocalWorkspacePath</param>
        /// <returns>result of the command</returns>
        /// <seealso cref="CommandResult"/>
        CommandResult GetLatestVersion(string[] targetRelativePaths);
        /// <summary>
        /// Return provider object that reports the kind of source control operations that are supported
        /// for the connected repository.
        /// </summary>
        ISourceOperations GetSourceControlOperations();
        /// <summary>
        /// Rename (move) the specified file in the source control repository.
        /// Fails if the target file name already exists.
        /// </summary>
        /// <param name="oldTargetRelativePath">path of the file to be renamed; path elements are delimited by '/' characters and are relative to LocalWorkspacePath</param>
        /// <param name="newTargetRelativePath">new path of the file; path elements are delimited by '/' characters and are relative to LocalWorkspacePath</param>
        /// <returns>value of CommandResult enum</returns>
        CommandResult RenameFile(string oldTargetRelativePath, string newTargetRelativePath);
        /// <summary>
        /// Return status of source control command as it would affect overall repository
        /// </summary>
        CommandStatus RepositoryCommandStatus(string command);
        /// <summary>
        /// Undo changes to specified files.
        /// </summary>
        /// <param name="targetRelativePaths">array of relative paths; path elements are delimited by '/' characters and are relative to LocalWorkspacePath</param>
        CommandResult RevertFiles(string[] targetRelativePaths);
    }
}
