using EvmeDex.Platform.SourceControl.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace EvmeDex.Platform.SourceControl
{
    public class SourceControlRepository : ISourceControlRepository
    {
        /// <summary>
        /// These names are both the operation Command values and the switch keys below; they must
        /// stay in sync.
        /// </summary>
        private const string UpdateToLatest = "UpdateToLatest";
        private const string Checkout = "Checkout";
        private const string Revert = "Revert";
        private const string Commit = "Commit";
        private const string Resolve = "Resolve";

        private ISourceRepository _repository;
        private SourceControlModule _module;

        public static readonly ISourceOperations Operations;

        /// <summary>
        /// GetActiveWindow only returns a window of the calling thread, so from a worker thread it
        /// returns zero and the fallback below applies.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern IntPtr GetActiveWindow();

        /// <summary>
        /// Builds the one operation list shared by all repositories; flags decide where each
        /// appears, so Checkout is file-only and Resolve repository-only.
        /// </summary>
        static SourceControlRepository()
        {
            var operations = new ISourceOperation[]
            {
                new SourceControlOperation(UpdateToLatest, SourceControlResources.UpdateOperationDisplayText, @"/EvmeDex.Platform.SourceControl;component/Images/update.png", OperationSupport.All),
                new SourceControlOperation(Checkout, SourceControlResources.CheckoutOperationDisplayText, @"/EvmeDex.Platform.SourceControl;component/Images/checkout.png", OperationSupport.AllFile),
                new SourceControlOperation(Revert, SourceControlResources.RevertOperationDisplayText, @"/EvmeDex.Platform.SourceControl;component/Images/revert.png", OperationSupport.All),
                new SourceControlOperation(Resolve, SourceControlResources.ResolveOperationDisplayText, "", OperationSupport.Repository),
                new SourceControlOperation(Commit, SourceControlResources.CommitOperationDisplayText, @"/EvmeDex.Platform.SourceControl;component/Images/commit.png", OperationSupport.All),
            };

            // No file statuses are declared, so the array is empty rather than null.
            Operations = new SourceControlOperations() { SupportedCommands = operations, SupportedFileStatuses = new int[] { } };
        }

        internal SourceControlRepository(SourceControlModule module, ISourceRepository repository)
        {
            _module = module ?? throw new ArgumentNullException("module", $"The parameter {nameof(module)} must not be null.");
            _repository = repository ?? throw new ArgumentNullException("repository", $"The parameter {nameof(repository)} must not be null.");
        }

        public string LocalWorkspacePath
        {
            get { return _repository.LocalWorkspacePath; }
        }

        /// <summary>
        /// Returns the SourceControlPluginIdentity of the SourceControlModule.
        /// </summary>
        public ISourceControlIdentity Identity
        {
            get { return _module.Identity; }
        }

        /// <summary>
        /// Returns supported commands.
        /// </summary>
        public ISourceOperations GetSourceControlOperations()
        {
            return Operations;
        }

        /// <summary>
        /// Executes the given command
        /// </summary>
        /// <param name="dialogOwner">IntPtr to the main window</param>
        /// <param name="command">Command to execute.</param>
        /// <returns>Success, HandledWithError, or Unknown</returns>
        public CommandResult ExecuteRepositoryCommand(IntPtr dialogOwner, string command)
        {
            // Execution uses the caller's owner handle; status queries below use the active window
            // instead.
            DialogInvoker invoker = new DialogInvoker(dialogOwner);

            switch (command)
            {
                case UpdateToLatest:
                    return _repository.ExecuteUpdateAllToLatest(invoker);
                case Commit:
                    return _repository.ExecuteCommitAll(invoker);
                case Resolve:
                    return _repository.ExecuteResolveConflicts(invoker);
                case Revert:
                    return _repository.ExecuteRevertAll(invoker);
                default:
                    // Checkout has no repository-level form, so requesting it here throws, as does
                    // any unknown name.
                    throw new InvalidOperationException($"The command {command} is not supported in this context.");
            }
        }

        /// <summary>
        /// Retrieves the status of the RepositoryCommands
        /// </summary>
        /// <param name="command">Command name</param>
        /// <returns>Available, NotAvailable, or Unsupported</returns>
        public CommandStatus RepositoryCommandStatus(string command)
        {
            // Status checks have no caller window, so the active or main window owns any dialog a
            // plugin raises.
            DialogInvoker invoker = new DialogInvoker(GetMainWindow());

            switch (command)
            {
                case UpdateToLatest:
                    return _repository.UpdateAllToLatestStatus(invoker);
                case Commit:
                    return _repository.CommitAllStatus(invoker);
                case Resolve:
                    return _repository.ResolveConflictsStatus(invoker);
                case Revert:
                    return _repository.RevertAllStatus(invoker);
                default:
                    // Unknown names map to Unsupported instead of throwing, so a status query
                    // alone just hides the command.
                    return CommandStatus.Unavailable;
            }
        }

        /// <summary>
        /// Executes a FileCommand with the given targets.
        /// </summary>
        /// <param name="dialogOwner">IntPtr to the main window</param>
        /// <param name="command">Command to execute</param>
        /// <param name="targets">Targets of the commmand.</param>
        /// <returns>Success, HandledWithError, or Unknown</returns>
        public CommandResult ExecuteFileCommand(IntPtr dialogOwner, string command, IEnumerable<string> targets)
        {
            DialogInvoker invoker = new DialogInvoker(dialogOwner);

            switch (command)
            {
                case Commit:
                    // targets is enumerated once per call and must not be null; an empty sequence
                    // is passed as an empty array.
                    return _repository.ExecuteCommit(invoker, targets.ToArray());
                case UpdateToLatest:
                    return _repository.ExecuteUpdateToLatest(invoker, targets.ToArray());
                case Revert:
                    return _repository.ExecuteRevert(invoker, targets.ToArray());
                case Checkout:
                    return _repository.ExecuteCheckout(invoker, targets.ToArray());
                default:
                    // Resolve is repository-only, so it throws here even though the repository
                    // switch accepts it.
                    throw new InvalidOperationException($"The command {command} is not supported in this context.");
            }
        }

        /// <summary>
        /// Retrieves the status of the given FileCommand with given targets.
        /// </summary>
        /// <param name="command">Command</param>
        /// <param name="targets">Files to get status</param>
        /// <returns>Available, NotAvailable, or Unsupported</returns>
        public CommandStatus FileCommandStatus(string command, IEnumerable<string> targets)
        {
            DialogInvoker invoker = new DialogInvoker(GetMainWindow());

            switch (command)
            {
                case Commit:
                    return _repository.CommitStatus(invoker, targets.ToArray());
                case UpdateToLatest:
                    return _repository.UpdateToLatestStatus(invoker, targets.ToArray());
                case Revert:
                    return _repository.RevertStatus(invoker, targets.ToArray());
                case Checkout:
                    return _repository.CheckoutStatus(invoker, targets.ToArray());
                default:
                    return CommandStatus.Unavailable;
            }
        }

        /// <summary>
        /// AddFile
        /// </summary>
        /// <param name="targetRelativePath"></param>
        /// <returns></returns>
        public CommandResult AddFile(string targetRelativePath)
        {
            return _repository.Add(new DialogInvoker(GetMainWindow()), targetRelativePath);
        }

        public CommandResult AddFiles(string[] targetRelativePaths)
        {
            return _repository.Add(new DialogInvoker(GetMainWindow()), targetRelativePaths);
        }

        /// <summary>
        /// DeleteFile
        /// </summary>
        /// <param name="targetRelativePath"></param>
        /// <returns></returns>
        public CommandResult DeleteFile(string targetRelativePath)
        {
            return _repository.Delete(new DialogInvoker(GetMainWindow()), targetRelativePath);
        }

        public CommandResult DeleteFiles(string[] targetRelativePaths)
        {
            return _repository.Delete(new DialogInvoker(GetMainWindow()), targetRelativePaths);
        }

        /// <summary>
        /// RenameFile
        /// </summary>
        /// <param name="oldTargetRelativePath"></param>
        /// <param name="newTargetRelativePath"></param>
        /// <returns></returns>
        public CommandResult RenameFile(string oldTargetRelativePath, string newTargetRelativePath)
        {
            return _repository.MoveRename(new DialogInvoker(GetMainWindow()), new MoveRenameArgs(oldTargetRelativePath, newTargetRelativePath));
        }

        /// <summary>
        /// RevertFiles
        /// </summary>
        /// <param name="targetRelativePaths"></param>
        /// <returns></returns>
        public CommandResult RevertFiles(string[] targetRelativePaths)
        {
            return _repository.ExecuteRevert(new DialogInvoker(GetMainWindow()), targetRelativePaths);
        }

        /// <summary>
        /// GetLatestVersion
        /// </summary>
        /// <param name="targetRelativePaths"></param>
        /// <returns></returns>
        public CommandResult GetLatestVersion(string[] targetRelativePaths)
        {
            return _repository.ExecuteUpdateToLatest(new DialogInvoker(GetMainWindow()), targetRelativePaths);
        }

        /// <summary>
        /// Gives source control an opportunity to update the status of a file just before the file is edited.
        /// This is especially helpful for pessimistic locking systems.
        /// </summary>
        /// <remarks>
        /// Used only in NSM to checkout pages for editing automatically after marking text and after marking and pasting an object.
        /// It would be preferable not to use it but there appears to be no practical way to find out when RevertFiles occurs. 
        /// If NSM does not performs a checkout before applying any changes it fails because the changes are reverted after 
        /// they have been made by the RevertFiles operations. 
        /// 
        /// It stinks but we could not come up with a better alternative.
        /// </remarks>
        public bool CheckoutForEdit(string targetRelativePath)
        {
            return _repository.CheckoutForEdit(new DialogInvoker(GetMainWindow()), targetRelativePath);
        }

        /// <summary>
        /// Gets the file status.
        /// </summary>
        /// <param name="targetRelativePath">The relative path.</param>
        /// <returns></returns>
        public SCFileStatus GetFileStatus(string targetRelativePath)
        {
            // Single throws unless the plugin returns exactly one entry for the one path.
            return GetFileStatus(new string[] { targetRelativePath }).Single().Value;
        }

        /// <summary>
        /// Gets the file status.
        /// </summary>
        /// <param name="targetRelativePaths">The relative paths.</param>
        /// <returns></returns>
        public IEnumerable<KeyValuePair<string, SCFileStatus>> GetFileStatus(string[] targetRelativePaths)
        {
            return _repository.GetFileStatus(new DialogInvoker(GetMainWindow()), targetRelativePaths);
        }

        /// <summary>
        /// Prefers this thread's active window; if there is none, falls back to the process main
        /// window, which can itself be zero when no window is shown.
        /// </summary>
        private IntPtr GetMainWindow()
        {
            IntPtr hWindow = GetActiveWindow();

            if (hWindow != IntPtr.Zero)
                return hWindow;

            // Process wraps an OS handle, so it is disposed immediately after reading the window
            // handle.
            using (Process currentProcess = Process.GetCurrentProcess())
            {
                return currentProcess.MainWindowHandle;
            }
        }
    }
}
