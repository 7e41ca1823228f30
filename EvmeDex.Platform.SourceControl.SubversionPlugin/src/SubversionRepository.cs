using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.SourceControl;

namespace EvmeDex.Platform.SourceControl.SubversionPlugin
{
    /// <summary>
    /// Exposes one Subversion working copy to the host. Each operation builds a new
    /// SubversionCommandSession around the caller's dialog invoker, so no session state is carried
    /// between calls.
    /// </summary>
    public class SubversionRepository : ISourceRepository
    {
        #region Data
        private LoggerHelper _logger;
        private string _localPath;
        private Uri _remotePath;
        #endregion

        #region Construction
        /// <summary>
        /// The local path is kept exactly as given; relative targets are later joined onto it with
        /// Path.Combine.
        /// </summary>
        internal SubversionRepository(LoggerHelper logger, string localPath, Uri remotePath)
        {
            _logger = logger;
            _localPath = localPath;
            _remotePath = remotePath;
        }
        #endregion

        #region ISourceRepository Members

        #region High-Level, Bulk Operations

        public string LocalWorkspacePath
        {
            get { return this._localPath; }
        }

        public string RemoteLocation
        {
            // Returns the URI text as Uri.ToString gives it, which may be unescaped compared with
            // the string the URI was built from.
            get { return this._remotePath.ToString(); }
        }

        /// <summary>
        /// Updates all elements within the local workspace.
        /// </summary>
        public CommandResult ExecuteUpdateAllToLatest(IDialogInvoker dialogExecutor)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.ExecuteSubversionUpdate(_localPath);
        }

        public CommandStatus UpdateAllToLatestStatus(IDialogInvoker dialogExecutor)
        {
            return CommandStatus.Enabled;
        }

        /// <summary>
        /// Updates specific items within the local workspace.        
        /// If a directory is included, everything within that directory is updated.
        /// This function does not check for any edits.
        /// </summary>
        public CommandResult ExecuteUpdateToLatest(IDialogInvoker dialogExecutor, string[] targetRelativePaths)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.ExecuteSubversionUpdate(FilterRelativePaths(targetRelativePaths).ToList());
        }

        public CommandStatus UpdateToLatestStatus(IDialogInvoker dialogExecutor, string[] targetRelativePaths)
        {
            return CommandStatus.Enabled;
        }

        /// <summary>
        /// Commits all changed files in the local workspace to the remote repository.
        /// </summary>
        public CommandResult ExecuteCommitAll(IDialogInvoker dialogExecutor)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.ExecuteSubversionCommit(_localPath);
        }

        /// <summary>
        /// The "All" status checks return Hidden rather than Disabled when there is nothing to do,
        /// so the bulk command is removed from view, while the per-path checks return Disabled.
        /// </summary>
        public CommandStatus CommitAllStatus(IDialogInvoker dialogExecutor)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.HasCommitableChanges(_localPath) ? CommandStatus.Enabled : CommandStatus.Unavailable;
        }

        /// <summary>
        /// Commits all changed files in the local target path(s) to the remote repository.
        /// This function does not check for conflicts.
        /// </summary>
        public CommandResult ExecuteCommit(IDialogInvoker dialogExecutor, string[] targetRelativePaths)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.ExecuteSubversionCommit(_localPath, FilterRelativePaths(targetRelativePaths));
        }

        /// <summary>
        /// With no usable paths, or none that have commitable changes, the command is Disabled.
        /// </summary>
        public CommandStatus CommitStatus(IDialogInvoker dialogExecutor, string[] targetRelativePaths)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.HasCommitableChanges(FilterRelativePaths(targetRelativePaths)) ? CommandStatus.Enabled : CommandStatus.Disabled;
        }

        /// <summary>
        /// Discards local changes made to all elements of the local working set.
        /// This reverts added and deleted items as well.
        /// </summary>
        public CommandResult ExecuteRevertAll(IDialogInvoker dialogExecutor)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.ExecuteSubversionRevert(_localPath);
        }

        /// <summary>
        /// Hidden when the whole workspace has nothing to revert; see CommitAllStatus for Hidden
        /// versus Disabled.
        /// </summary>
        public CommandStatus RevertAllStatus(IDialogInvoker dialogExecutor)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.HasRevertableChanges(_localPath) ? CommandStatus.Enabled : CommandStatus.Unavailable;
        }

        /// <summary>
        /// Discards local changes made to the specified files and directories
        /// This reverts added and deleted items as well.
        /// </summary>
        public CommandResult ExecuteRevert(IDialogInvoker dialogExecutor, string[] targetRelativePaths)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.ExecuteSubversionRevert(_localPath, FilterRelativePaths(targetRelativePaths));
        }

        /// <summary>
        /// Disabled when none of the filtered paths has a revertable change, including when every
        /// path is blank.
        /// </summary>
        public CommandStatus RevertStatus(IDialogInvoker dialogExecutor, string[] targetRelativePaths)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.HasRevertableChanges(FilterRelativePaths(targetRelativePaths)) ? CommandStatus.Enabled : CommandStatus.Disabled;
        }

        #endregion


        #region High-Level, Common Operations

        /// <summary>
        /// Resolves all known conflicts.
        /// </summary>
        public CommandResult ExecuteResolveConflicts(IDialogInvoker dialogExecutor)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.ExecuteSubversionResolve(_localPath);
        }

        /// <summary>
        /// Enabled only if conflicts exist in the workspace.
        /// </summary>
        public CommandStatus ResolveConflictsStatus(IDialogInvoker dialogExecutor)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.HasConflicts(_localPath) ? CommandStatus.Enabled : CommandStatus.Unavailable;
        }

        /// <summary>
        /// Updates a file or directory to the latest version and prepares it for editing.
        /// If a directory is included, everything within that directory is updated.
        /// This operation is destructive - edits made to the given object(s) since the last update/commit will be discarded.
        /// </summary>
        public CommandResult ExecuteCheckout(IDialogInvoker dialogExecutor, string[] targetRelativePaths)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.ExecuteSubversionUpdateAndLock(_localPath, FilterRelativePaths(targetRelativePaths));
        }

        /// <summary>
        /// Checkout is disabled if all of the specified paths will be reported as conflicting files.
        /// Managed paths that have been replaced will fail this check, as the current implementation checks the managed paths
        /// against the managed (existing) PC copies.
        /// </summary>
        public CommandStatus CheckoutStatus(IDialogInvoker dialogExecutor, string[] targetRelativePaths)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.CanCheckout(FilterRelativePaths(targetRelativePaths)) ? CommandStatus.Enabled : CommandStatus.Disabled;
        }

        /// <summary>
        /// The single-path overloads combine the path directly and skip the blank-path filter that
        /// the array overloads apply.
        /// </summary>
        public CommandResult Add(IDialogInvoker dialogExecutor, string targetRelativePath)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.ExecuteSubversionAdd(System.IO.Path.Combine(_localPath, targetRelativePath));
        }

        public CommandResult Add(IDialogInvoker dialogExecutor, string[] targetRelativePaths)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.ExecuteSubversionAdd(FilterRelativePaths(targetRelativePaths));
        }

        public CommandResult Delete(IDialogInvoker dialogExecutor, string targetRelativePath)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.ExecuteSubversionDelete(System.IO.Path.Combine(_localPath, targetRelativePath));
        }

        /// <summary>
        /// The filtered paths are materialised with ToList here, while the commit, revert and add
        /// overloads pass the lazy sequence.
        /// </summary>
        public CommandResult Delete(IDialogInvoker dialogExecutor, string[] targetRelativePaths)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.ExecuteSubversionDelete(FilterRelativePaths(targetRelativePaths).ToList());
        }

        /// <summary>
        /// Both the old and new relative paths are resolved against the workspace root before the
        /// move.
        /// </summary>
        public CommandResult MoveRename(IDialogInvoker dialogExecutor, MoveRenameArgs target)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.ExecuteSubversionMove(System.IO.Path.Combine(_localPath, target.OldTargetRelativePath), 
                System.IO.Path.Combine(_localPath, target.NewTargetRelativePath));
        }

        /// <summary>
        /// Every move is attempted even after one fails; the result is CompletedWithError if any
        /// move did not return CompletedSuccessfully, and CompletedSuccessfully for an empty array.
        /// </summary>
        public CommandResult MoveRename(IDialogInvoker dialogExecutor, MoveRenameArgs[] targets)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            var result = CommandResult.Success;
            foreach (var tgt in targets)
            {
                if (session.ExecuteSubversionMove(System.IO.Path.Combine(_localPath, tgt.OldTargetRelativePath),
                    System.IO.Path.Combine(_localPath, tgt.NewTargetRelativePath)) != CommandResult.Success)
                {
                    result = CommandResult.Error;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the session's boolean result rather than a CommandResult, unlike the other
        /// operations.
        /// </summary>
        public bool CheckoutForEdit(IDialogInvoker dialogExecutor, string targetRelativePath)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.ExecuteSubversionUpdateAndLock(System.IO.Path.Combine(_localPath, targetRelativePath));
        }
        #endregion

        #region File or Set Status

        public IEnumerable<KeyValuePair<string, SCFileStatus>> GetFileStatus(IDialogInvoker dialogExecutor, string[] targetRelativePaths)
        {
            var session = new SubversionCommandSession(_logger, dialogExecutor);
            return session.GetFileStatus(_localPath, FilterRelativePaths(targetRelativePaths));
        }

        /// <summary>
        /// Drops null, empty and whitespace-only entries, then makes each remaining path absolute
        /// under the workspace root. For example, "docs\a.xml" under "C:\ws" becomes
        /// "C:\ws\docs\a.xml". A rooted entry replaces the root, because Path.Combine returns the
        /// second path when it is rooted. The sequence is lazy and is re-evaluated each time it is
        /// enumerated.
        /// </summary>
        private IEnumerable<string> FilterRelativePaths(IEnumerable<string> relativePaths)
        {
            return relativePaths.Where(path => !string.IsNullOrWhiteSpace(path)).Select(path => System.IO.Path.Combine(_localPath, path));
        }
        #endregion

        #endregion
    }
}
