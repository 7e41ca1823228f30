/*
 * Declares the operations a source control repository offers for one local workspace, with targets
 * given as relative paths. Eight commands come in pairs: an Execute method that returns a
 * CommandResult, and a Status method that takes the same arguments and returns a CommandStatus.
 * Every method takes an IDialogInvoker, so an implementation can show dialogs on the UI thread.
 */
using System.Collections.Generic;

// CA1716:IdentifiersShouldNotMatchKeywords - "Module" and "module" are too common in names to have to avoid them in names in EvmeDex.
#pragma warning disable CA1716

namespace EvmeDex.Platform.SourceControl
{
    public interface ISourceRepository
    {
        string LocalWorkspacePath { get;  }

        CommandResult ExecuteUpdateAllToLatest(IDialogInvoker dialogExecutor);
        CommandStatus UpdateAllToLatestStatus(IDialogInvoker dialogExecutor);
        CommandResult ExecuteUpdateToLatest(IDialogInvoker dialogExecutor, string[] targetRelativePaths);
        CommandStatus UpdateToLatestStatus(IDialogInvoker dialogExecutor, string[] targetRelativePaths);
        CommandResult ExecuteCommitAll(IDialogInvoker dialogExecutor);
        CommandStatus CommitAllStatus(IDialogInvoker dialogExecutor);
        CommandResult ExecuteCommit(IDialogInvoker dialogExecutor, string[] targetRelativePaths);
        CommandStatus CommitStatus(IDialogInvoker dialogExecutor, string[] targetRelativePaths);
        CommandResult ExecuteRevertAll(IDialogInvoker dialogExecutor);
        CommandStatus RevertAllStatus(IDialogInvoker dialogExecutor);
        CommandResult ExecuteRevert(IDialogInvoker dialogExecutor, string[] targetRelativePaths);
        CommandStatus RevertStatus(IDialogInvoker dialogExecutor, string[] targetRelativePaths);
        CommandResult ExecuteResolveConflicts(IDialogInvoker dialogExecutor);
        CommandStatus ResolveConflictsStatus(IDialogInvoker dialogExecutor);
        CommandResult ExecuteCheckout(IDialogInvoker dialogExecutor, string[] targetRelativePaths);
        CommandStatus CheckoutStatus(IDialogInvoker dialogExecutor, string[] targetRelativePaths);
        /// <summary>
        /// Add, Delete and MoveRename each have a single-item overload beside an array overload,
        /// and none of them has a Status counterpart.
        /// </summary>
        CommandResult Add(IDialogInvoker dialogExecutor, string targetRelativePath);
        CommandResult Add(IDialogInvoker dialogExecutor, string[] targetRelativePaths);
        CommandResult Delete(IDialogInvoker dialogExecutor, string targetRelativePath);
        CommandResult Delete(IDialogInvoker dialogExecutor, string[] targetRelativePaths);
        CommandResult MoveRename(IDialogInvoker dialogExecutor, MoveRenameArgs target);
        CommandResult MoveRename(IDialogInvoker dialogExecutor, MoveRenameArgs[] target);
        /// <summary>
        /// Returns a bool instead of a CommandResult, so callers get only success or failure, not a
        /// Warning or Cancelled outcome.
        /// </summary>
        bool CheckoutForEdit(IDialogInvoker dialogExecutor, string targetRelativePath);
        /// <summary>
        /// Results come as path and SCFileStatus pairs in an enumerable rather than a dictionary,
        /// and the interface does not promise one pair per requested path.
        /// </summary>
        IEnumerable<KeyValuePair<string, SCFileStatus>> GetFileStatus(IDialogInvoker dialogExecutor, string[] targetRelativePaths);
    }
}
