using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SharpSvn;
using SharpSvn.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Collections.ObjectModel;
using EvmeDex.Platform.SourceControl.SubversionPlugin.Resources;
using EvmeDex.Platform.SubversionPlugin.Controls;
using System.Security.Cryptography;

namespace EvmeDex.Platform.SourceControl.SubversionPlugin
{
    /// <summary>
    /// Runs each Subversion operation on its own SvnClient, binds the credential and certificate
    /// prompts to it, and shows its errors and choices through the dialog invoker on the UI thread.
    /// Every public method catches its own exceptions and reports failure through its return value.
    /// </summary>
    internal class SubversionCommandSession
    {
        /// <summary>
        /// A workspace is recognised by this marker file directly under its root folder. Both
        /// validation and creation key on this name, so changing it orphans existing workspaces.
        /// </summary>
        public const string TemplateFolderConfigFileName = "AuthorWorkspace.hdw";

        private LoggerHelper _logger;
        private IDialogInvoker _dialogExecutor;

        public SubversionCommandSession(LoggerHelper logger, IDialogInvoker dialogExecutor)
        {
            this._logger = logger;
            this._dialogExecutor = dialogExecutor;
        }

        /// <summary>
        /// Returns true if the remote repository contains a valid EvmeDex Author Workspace.
        /// </summary>
        /// <param name="repositoryUri">The remote repository to check.</param>
        /// <returns></returns>
        public bool IsValidWorkspace(string repositoryUri)
        {
            using (var svnClient = new SvnClient())
            {
                try
                {
                    BindUIHandlers(svnClient);

                    SvnTarget target = new SvnUriTarget(repositoryUri);

                    SvnInfoEventArgs infoEventArgs = null;

                    // A valid workspace takes two checks. The URI must be a directory, and it must
                    // hold the marker file as a file node. A missing node makes Info throw or
                    // leave infoEventArgs null, and both cases are handled as invalid.
                    if (!svnClient.Info(target, (s, args) => infoEventArgs = args) || infoEventArgs?.NodeKind != SvnNodeKind.Directory)
                    {
                        ShowInvalidWorkspaceMessage(repositoryUri);
                        return false;
                    }

                    try
                    {
                        target = new SvnUriTarget(repositoryUri + '/' + TemplateFolderConfigFileName);
                        infoEventArgs = null;

                        if (!svnClient.Info(target, (s, args) => infoEventArgs = args) || infoEventArgs?.NodeKind != SvnNodeKind.File)
                        {
                            ShowInvalidWorkspaceMessage(repositoryUri);
                            return false;
                        }

                        return true;
                    }
                    catch (SvnRepositoryIOException er)
                    {
                        this._logger.LogException(er);
                        ShowInvalidWorkspaceMessage(repositoryUri);
                    }
                }
                catch (SvnException ex)
                {
                    this.HandleSvnException(ex);
                }
                catch (Exception ex)
                {
                    this._logger.LogException(ex);
                }

                return false;
            }
        }

        void ShowInvalidWorkspaceMessage(string repositoryUri)
        {
            this._dialogExecutor.ExecuteOnUIThread((IntPtr dialogOwner) =>
            {
                var exceptionDialog = new SvnExceptionDialog("InvalidWorkspace", string.Format(SubversionPluginResources.InvalidWorkspaceMessage, repositoryUri), null);
                SetOwnerOrStartUpLocation(exceptionDialog, dialogOwner);
                exceptionDialog.ShowDialog();
            });
        }

        public string CreateNewWorkspace(string repositoryUri, string localWorkspacePath, string workspaceName)
        {
            using (var svnClient = new SvnClient())
            {
                try
                {
                    BindUIHandlers(svnClient);

                    SvnTarget target = new SvnUriTarget(repositoryUri);
                    SvnInfoEventArgs infoEventArgs = null;

                    if (!svnClient.Info(target, (s, args) => infoEventArgs = args) || infoEventArgs?.NodeKind != SvnNodeKind.Directory)
                    {
                        ShowInvalidNewWorkspaceMessage(repositoryUri, workspaceName);
                        return string.Empty;
                    }

                    // Make sure the repository folder is not already inside an existing workspace.
                    var parentUri = repositoryUri;

                    while (infoEventArgs != null)
                    {
                        try
                        {
                            target = new SvnUriTarget(parentUri + '/' + TemplateFolderConfigFileName);
                            infoEventArgs = null;

                            if (svnClient.Info(target, (s, args) => infoEventArgs = args) && infoEventArgs?.NodeKind == SvnNodeKind.File)
                            {
                                ShowInvalidNewWorkspaceMessage(repositoryUri, workspaceName);
                                return string.Empty;
                            }
                        }
                        catch (SvnRepositoryIOException) { }

                        // Cleared before the parent lookup, so a parent that fails or throws
                        // leaves it null and ends the loop.
                        infoEventArgs = null;

                        try
                        {
                            parentUri = parentUri.Substring(0, parentUri.LastIndexOf("/"));
                            target = new SvnUriTarget(new Uri(parentUri));

                            if (!svnClient.Info(target, (s, args) => infoEventArgs = args) || infoEventArgs?.NodeKind != SvnNodeKind.Directory)
                            {
                                infoEventArgs = null;
                            }
                        }
                        catch (SvnRepositoryIOException) { }
                        catch (UriFormatException) { }
                    }

                    var templateLibraryUri = new Uri($"{repositoryUri}/{workspaceName}");

                    infoEventArgs = null;

                    try
                    {
                        target = new SvnUriTarget(templateLibraryUri);
                        // Any node already at the workspace name, file or folder, blocks creation.
                        // A missing node throws or reports nothing, and then creation proceeds.
                        if (svnClient.Info(target, (s, args) => infoEventArgs = args) || infoEventArgs != null)
                        {
                            ShowInvalidNewWorkspaceMessage(repositoryUri, workspaceName);
                            return string.Empty;
                        }
                    }
                    catch (SvnRepositoryIOException) { }

                    var svnCreateDirectoryArgs = new SvnCreateDirectoryArgs()
                    {
                        LogMessage = $"Initial creation of EvmeDex Author workspace {workspaceName}."
                    };

                    // The folder is created directly in the repository, then checked out, so the
                    // local copy starts as a working copy of the new folder.
                    if (!svnClient.RemoteCreateDirectory(templateLibraryUri, svnCreateDirectoryArgs))
                    {
                        ShowInvalidNewWorkspaceMessage(repositoryUri, workspaceName);
                        return string.Empty;
                    }

                    var checkoutTarget = new SvnUriTarget(templateLibraryUri);
                    var svnCheckOutArgs = new SvnCheckOutArgs();

                    if (!svnClient.CheckOut(checkoutTarget, localWorkspacePath, svnCheckOutArgs, out SvnUpdateResult updateResult))
                    {
                        return string.Empty;
                    }

                    var svnPathTarget = new SvnPathTarget(localWorkspacePath);

                    // The ignore and auto-props values are read first and merged, so entries
                    // already set on the folder are kept and the workspace entries are appended.
                    svnClient.GetProperty(svnPathTarget, SvnPropertyNames.SvnIgnore, out string ignoreProperties);
                    ignoreProperties = BuildIgnoreProperties(ignoreProperties);

                    if (!svnClient.SetProperty(localWorkspacePath, SvnPropertyNames.SvnIgnore, ignoreProperties))
                    {
                        return string.Empty;
                    }

                    svnClient.GetProperty(svnPathTarget, "svn:auto-props", out string autoProperties);
                    autoProperties = BuildAutoProperties(autoProperties);

                    if (!svnClient.SetProperty(localWorkspacePath, "svn:auto-props", autoProperties))
                    {
                        return string.Empty;
                    }

                    var configFilePath = Path.Combine(localWorkspacePath, TemplateFolderConfigFileName);
                    var svnAddArgs = new SvnAddArgs();

                    if (!svnClient.Add(configFilePath, svnAddArgs))
                    {
                        return string.Empty;
                    }

                    // Depth Empty commits only the workspace folder itself (its new properties)
                    // and the explicitly listed marker file. Other children of the folder are left
                    // out of this first commit.
                    var svnCommitArgs = new SvnCommitArgs()
                    {
                        LogMessage = $"Creating intial EvmeDex Author Workspace files for {workspaceName}",
                        Depth = SvnDepth.Empty
                    };

                    var targetFilePaths = new string[] { localWorkspacePath, configFilePath };
                    _logger.LogDebug($"Committing the following files to source control: {string.Join(", ", targetFilePaths)}");

                    if (!svnClient.Commit(targetFilePaths, svnCommitArgs, out SvnCommitResult commitResult))
                    {
                        return string.Empty;
                    }

                    // Files depth schedules only the immediate files of the folder. Force keeps
                    // files that are already versioned from failing the add.
                    svnAddArgs = new SvnAddArgs() { Depth = SvnDepth.Files, Force = true, };

                    if (!svnClient.Add(localWorkspacePath, svnAddArgs))
                    {
                        return string.Empty;
                    }

                    // The empty string is the failure value for every path through this method. A
                    // URI is returned only after every step succeeded.
                    return templateLibraryUri.ToString();
                }
                catch (SvnException ex)
                {
                    HandleSvnException(ex);
                }
                catch (Exception ex)
                {
                    this._logger.LogException(ex);
                }

                return string.Empty;
            }
        }

        void ShowInvalidNewWorkspaceMessage(string repositoryUri, string workspaceName)
        {
            this._dialogExecutor.ExecuteOnUIThread((IntPtr dialogOwner) =>
            {
                var exceptionDialog = new SvnExceptionDialog("InvalidWorkspace", string.Format(SubversionPluginResources.InvalidNewWorkspaceMessage, workspaceName, repositoryUri), null);
                SetOwnerOrStartUpLocation(exceptionDialog, dialogOwner);
                exceptionDialog.ShowDialog();
            });
        }

        /// <summary>
        /// Executes svn checkout command on the provided repository.
        /// </summary>
        /// <param name="repositoryUri">The repository URI of the remote source control repository.</param>
        /// <param name="localpath">The local destination of the checkout.</param>
        /// <returns>True if the command is successful</returns>
        public bool ExecuteSubversionCheckout(string repositoryUri, string localpath, long? revision = null)
        {
            using (var svnClient = new SvnClient())
            {
                try
                {
                    BindUIHandlers(svnClient);

                    var svnUriTarget = new SvnUriTarget(repositoryUri);

                    var svnCheckOutArgs = new SvnCheckOutArgs();

                    if (revision != null)
                    {
                        // When no revision is given the checkout uses the library default.
                        svnCheckOutArgs.Revision = (long)revision;
                    }

                    if (!svnClient.CheckOut(svnUriTarget, localpath, svnCheckOutArgs, out SvnUpdateResult updateResult))
                    {
                        return false;
                    }

                    var svnPathTarget = new SvnPathTarget(localpath);

                    svnClient.GetProperty(svnPathTarget, SvnPropertyNames.SvnIgnore, out string ignoreProperties);
                    ignoreProperties = BuildIgnoreProperties(ignoreProperties);

                    if (!svnClient.SetProperty(localpath, SvnPropertyNames.SvnIgnore, ignoreProperties))
                    {
                        // The checkout itself already succeeded at this point. A failure to set
                        // the workspace properties still reports the checkout as successful, and
                        // the remaining steps are skipped.
                        return true;
                    }

                    svnClient.GetProperty(svnPathTarget, "svn:auto-props", out string autoProperties);
                    autoProperties = BuildAutoProperties(autoProperties);

                    if (!svnClient.SetProperty(localpath, "svn:auto-props", autoProperties))
                    {
                        return true;
                    }

                    var svnAddArgs = new SvnAddArgs() { Depth = SvnDepth.Files, Force = true, };
                    svnClient.Add(localpath, svnAddArgs);

                    return true;
                }
                catch (SvnException ex)
                {
                    this.HandleSvnException(ex);
                }
                catch (Exception ex)
                {
                    this._logger.LogException(ex);
                }

                return false;
            }
        }

        /// <summary>
        /// An empty or whitespace value gets the full default list. Otherwise the value is split on
        /// CR and LF, and each required pattern is appended only if that exact line is missing. For
        /// example "bin\r\n*.lock" becomes "bin\n*.lock\n~$*\n.evmedex\n...", and existing lines
        /// keep their order. Matching is exact and case-sensitive, so "*.LOCK" or "*.lock " counts
        /// as missing and is added again.
        /// </summary>
        string BuildIgnoreProperties(string ignoreProperties)
        {
            if (string.IsNullOrWhiteSpace(ignoreProperties))
            {
                ignoreProperties = "~$*\n.evmedex\n*.mdf\n*.ldf\n*.docx.manifest.xml\n*.docx.js\n*.hdint.js\n*.hdint.manifest.xml\n*.lock\nTemplateLibrary.hdlx\n";
            }
            else
            {
                var ignoreList = ignoreProperties.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                if (!ignoreList.Contains("~$*"))
                {
                    ignoreList.Add("~$*");
                }

                if (!ignoreList.Contains(".evmedex"))
                {
                    ignoreList.Add(".evmedex");
                }

                if (!ignoreList.Contains("*.mdf"))
                {
                    ignoreList.Add("*.mdf");
                }

                if (!ignoreList.Contains("*.ldf"))
                {
                    ignoreList.Add("*.ldf");
                }

                if (!ignoreList.Contains("*.docx.manifest.xml"))
                {
                    ignoreList.Add("*.docx.manifest.xml");
                }

                if (!ignoreList.Contains("*.docx.js"))
                {
                    ignoreList.Add("*.docx.js");
                }

                if (!ignoreList.Contains("*.hdint.js"))
                {
                    ignoreList.Add("*.hdint.js");
                }

                if (!ignoreList.Contains("*.hdint.manifest.xml"))
                {
                    ignoreList.Add("*.hdint.manifest.xml");
                }

                if (!ignoreList.Contains("*.lock"))
                {
                    ignoreList.Add("*.lock");
                }

                ignoreProperties = string.Join("\n", ignoreList);
            }

            return ignoreProperties;
        }

        /// <summary>
        /// Same merge rule as the ignore list. Each "pattern = svn:needs-lock=*" line is compared
        /// as a whole string, so a line with different spacing is treated as missing. The
        /// needs-lock property makes these file types read-only until they are locked.
        /// </summary>
        string BuildAutoProperties(string autoProperties)
        {
            if (string.IsNullOrWhiteSpace(autoProperties))
            {
                autoProperties = "*.docx = svn:needs-lock=*\n*.hdint = svn:needs-lock=*\n*.ttx = svn:needs-lock=*\n*.hpt = svn:needs-lock=*\n*.config = svn:needs-lock=*\n*.cmp = svn:needs-lock=*\n*.hdw = svn:needs-lock=*";
            }
            else
            {
                var autoList = autoProperties.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                if (!autoList.Contains("*.docx = svn:needs-lock=*"))
                {
                    autoList.Add("*.docx = svn:needs-lock=*");
                }

                if (!autoList.Contains("*.hdint = svn:needs-lock=*"))
                {
                    autoList.Add("*.hdint = svn:needs-lock=*");
                }

                if (!autoList.Contains("*.ttx = svn:needs-lock=*"))
                {
                    autoList.Add("*.ttx = svn:needs-lock=*");
                }

                if (!autoList.Contains("*.hpt = svn:needs-lock=*"))
                {
                    autoList.Add("*.hpt = svn:needs-lock=*");
                }

                if (!autoList.Contains("*.config = svn:needs-lock=*"))
                {
                    autoList.Add("*.config = svn:needs-lock=*");
                }

                if (!autoList.Contains("*.cmp = svn:needs-lock=*"))
                {
                    autoList.Add("*.cmp = svn:needs-lock=*");
                }

                if (!autoList.Contains("*.hdw = svn:needs-lock=*"))
                {
                    autoList.Add("*.hdw = svn:needs-lock=*");
                }

                autoProperties = string.Join("\n", autoList);
            }

            return autoProperties;
        }


        /// <summary>
        /// Executes the svn commit command on the local repository for the specified local path.
        /// </summary>
        /// <param name="localpath">The local path to commit the file changes from.</param>
        /// <returns>True if the command is successful.</returns>
        public CommandResult ExecuteSubversionCommit(string localpath)
        {
            return ExecuteCommand((SvnClient client) =>
            {
                // The view model is seeded with the repository URL of the working copy for display
                // in the dialog.
                var commitVM = new CommitChangesViewModel(client.GetUriFromWorkingCopy(localpath))
                {
                    ChangeList = new ObservableCollection<ChangeViewModel>()
                };

                // Loop through all modified files with an status. If they have been
                // modified from the base working revision without being updated. WE wil
                // use these changes to show what should be commited.
                var statusAargs = new SvnStatusArgs();

                if (!client.GetStatus(localpath, statusAargs, out Collection<SvnStatusEventArgs> statuses))
                {
                    return CommandResult.Error;
                }
                else if (statuses.Count == 0)
                {
                    // Nothing to commit, early out.
                    return CommandResult.Cancelled;
                }

                foreach (SvnStatusEventArgs statusarg in statuses)
                {
                    // Versioned changes start selected. Unversioned files are listed but start
                    // unselected, so they must be chosen in the dialog.
                    SetStatuses(localpath, statusarg, commitVM.ChangeList, (s) => s.Versioned);
                }

                bool? dialogResult = null;
                this._dialogExecutor.ExecuteOnUIThread((IntPtr dialogOwner) =>
                {
                    var updateInSubversion = new CommitChangesDialog() { DataContext = commitVM };
                    var wilewrithelpr = new WindowInteropHelper(updateInSubversion);
                    wilewrithelpr.Owner = dialogOwner;
                    dialogResult = updateInSubversion.ShowDialog();
                });

                if (dialogResult == true)
                {
                    var commitArgs = new SvnCommitArgs() { LogMessage = commitVM.CommitMessage };

                    // AllSelected is tri-state. True means everything, null means a partial
                    // selection, and false means nothing is selected, which is treated as a
                    // cancel.
                    if (commitVM.AllSelected == false)
                    {
                        return CommandResult.Cancelled;
                    }

                    // First iterate over the current selection list and determine if there are new files that need to be
                    // added to the repository. If there are new files, the svn add command must be executed.
                    foreach (ChangeViewModel change in commitVM.ChangeList.Where(fi => fi.IsSelected && fi.ContentStatus == SvnStatus.NotVersioned.ToString()))
                    {
                        client.Add(Path.Combine(localpath, change.Name), new SvnAddArgs());
                    }

                    var isCommitSuccessful = false;

                    // When everything is selected, one recursive commit of the root is enough. A
                    // partial selection commits only the chosen paths at Empty depth, so
                    // unselected children of a chosen folder stay out.
                    if (commitVM.AllSelected == true)
                    {
                        commitArgs.Depth = SvnDepth.Infinity;
                        _logger.LogDebug($"Committing {localpath} to source control.");
                        isCommitSuccessful = client.Commit(localpath, commitArgs, out SvnCommitResult results);

                        if (isCommitSuccessful)
                        {
                            _logger.LogDebug($"Successfully Committed {localpath} to source control.");
                            return CommandResult.Success;
                        }
                    }
                    else
                    {
                        commitArgs.Depth = SvnDepth.Empty;

                        var targetFilePaths = commitVM.ChangeList.Where(c => c.IsSelected).Select(c => Path.Combine(localpath, c.Name)).ToList();
                        _logger.LogDebug($"Committing the following files to source control: {string.Join(", ", targetFilePaths)}");
                        isCommitSuccessful = client.Commit(targetFilePaths, commitArgs, out SvnCommitResult results);

                        if (isCommitSuccessful)
                        {
                            return CommandResult.Success;
                        }
                    }

                    return CommandResult.Error;
                }

                return CommandResult.Cancelled;

            });

        }

        /// <summary>
        /// Execute the svn commit command for changes in multiple files and folders within the local repository 
        /// for the specified local folder.
        /// </summary>
        /// <param name="localpath">The local folder to commit the file changes from.</param>
        /// <param name="targetlocalpaths">The local file and folder paths to specifically commit the changes from.</param>
        /// <returns>True  if the command is successful.</returns>
        public CommandResult ExecuteSubversionCommit(string localpath, IEnumerable<string> targetlocalpaths)
        {

            return ExecuteCommand((SvnClient client) =>
            {
                var commitVM = new CommitChangesViewModel(client.GetUriFromWorkingCopy(localpath))
                {
                    ChangeList = new ObservableCollection<ChangeViewModel>()
                };

                // Loop through all modified files with an status. If they have been
                // modified from the base working revision without being updated. WE wil
                // use these changes to show what should be commited.
                var statusAargs = new SvnStatusArgs();
                Collection<SvnStatusEventArgs> statuses;
                // Every target is listed relative to localpath, the common workspace root, so the
                // selected names can be joined back onto localpath at commit time.
                foreach (string targetLocalPath in targetlocalpaths)
                {
                    if (!client.GetStatus(targetLocalPath, statusAargs, out statuses))
                    {
                        return CommandResult.Error;
                    }
                    foreach (SvnStatusEventArgs statusarg in statuses)
                    {
                        SetStatuses(localpath, statusarg, commitVM.ChangeList, (s) => s.Versioned);
                    }
                }

                // Status returns nothing for unchanged targets, so an empty list means nothing to
                // commit, and the dialog is never shown.
                if (commitVM.ChangeList.Count == 0)
                {
                    // Nothing to commit; early out
                    return CommandResult.Cancelled;
                }

                bool? dialogResult = null;
                this._dialogExecutor.ExecuteOnUIThread((IntPtr dialogOwner) =>
                {
                    var updateInSubversion = new CommitChangesDialog() { DataContext = commitVM };
                    var wilewrithelpr = new WindowInteropHelper(updateInSubversion);
                    wilewrithelpr.Owner = dialogOwner;
                    dialogResult = updateInSubversion.ShowDialog();
                });

                if (dialogResult == true)
                {
                    var commitArgs = new SvnCommitArgs() { LogMessage = commitVM.CommitMessage };

                    if (commitVM.AllSelected == false)
                    {
                        return CommandResult.Cancelled;
                    }

                    foreach (ChangeViewModel change in commitVM.ChangeList.Where(fi => fi.IsSelected && fi.ContentStatus == SvnStatus.NotVersioned.ToString()))
                    {
                        client.Add(Path.Combine(localpath, change.Name), new SvnAddArgs());
                    }

                    // Only the paths chosen in the dialog are committed. Empty depth keeps
                    // unselected children of a selected folder out of the commit.
                    commitArgs.Depth = SvnDepth.Empty;

                    var targetFilePaths = commitVM.ChangeList.Where(c => c.IsSelected).Select(c => Path.Combine(localpath, c.Name)).ToList();
                    _logger.LogDebug($"Committing the following files to source control: {string.Join(", ", targetFilePaths)}");

                    if (!client.Commit(targetFilePaths, commitArgs, out SvnCommitResult results))
                    {
                        return CommandResult.Error;
                    }

                    return CommandResult.Success;
                }

                return CommandResult.Cancelled;
            });

        }


        /// <summary>
        /// Execute the svn update command against the specific repository. This will pull all
        /// of the outstanding changes from the remote repository that are not
        /// currently in the local repository.
        /// </summary>
        /// <param name="localpath">The local path of which to sync updates against the remote repository</param>
        public CommandResult ExecuteSubversionUpdate(string localpath, long? revision = null)
        {
            return ExecuteCommand((SvnClient client) =>
            {
                // Execute update command to bring changes from base to working copy directory
                var svnUpdateArgs = new SvnUpdateArgs();
                // The conflict handler runs for each conflict during the update and prompts the
                // user. If the user gives no choice, the library default resolution applies.
                svnUpdateArgs.Conflict += OnConflict;

                if (revision != null) svnUpdateArgs.Revision = (long)revision;

                if (client.Update(localpath, svnUpdateArgs, out SvnUpdateResult result))
                {
                    _logger.LogDebug($"Successfully Updated {localpath} from source control.");
                    return CommandResult.Success;
                }

                return CommandResult.Error;
            });
        }

        /// <summary>
        /// Execute the svn update command against the specific repository. This will pull all
        /// of the outstanding changes from the remote repository that are not
        /// currently in the local repository.
        /// </summary>
        /// <param name="targets">The local file and folder paths in which to sync updates against the remote repository</param>
        public CommandResult ExecuteSubversionUpdate(ICollection<string> targets, long? revision = null)
        {
            return ExecuteCommand((SvnClient client) =>
            {
                // Execute update command to bring changes from base to working copy directory
                var svnUpdateArgs = new SvnUpdateArgs();
                svnUpdateArgs.Conflict += OnConflict;

                if (revision != null) svnUpdateArgs.Revision = (long)revision;

                if (client.Update(targets, svnUpdateArgs, out SvnUpdateResult result))
                {
                    _logger.LogDebug($"Successfully Updated {string.Join(", ", targets)} from source control.");
                    return CommandResult.Success;
                }

                return CommandResult.Error;
            });
        }

        /// <summary>
        /// Execute the svn add operation for a file that is not currently a part of 
        /// the remote repository. Svn will look for files on the file that do not exist in 
        /// the remote repository and enable the user to add them to the working copy. 
        /// </summary>
        /// <param name="targetlocalpath">The file path to the local file that does not 
        /// currently reside in the repository</param>
        /// <returns>True if the svn add command is successful</returns>
        public CommandResult ExecuteSubversionAdd(string targetlocalpath)
        {
            return ExecuteRetryableCommand((SvnClient client) =>
            {
                var result = CommandResult.Success;

                var svnStatusArgs = new SvnStatusArgs();
                var svnAddArgs = new SvnAddArgs();

                // Status with no entries means the path is neither changed nor
                // unversioned-and-present. That counts as a failed add, not a success.
                if (!client.GetStatus(targetlocalpath, svnStatusArgs, out Collection<SvnStatusEventArgs> results) || results.Count == 0)
                {
                    return CommandResult.Failed;
                }

                if (!results[0].Versioned)
                {
                    _logger.LogDebug($"Adding {targetlocalpath} to source control.");

                    if (!client.Add(targetlocalpath, svnAddArgs))
                    {
                        result = CommandResult.Failed;
                    }
                }

                return result;
            });
        }

        public CommandResult ExecuteSubversionAdd(IEnumerable<string> targetlocalpaths)
        {
            return ExecuteRetryableCommand((SvnClient client) =>
            {
                var result = CommandResult.Success;

                var svnStatusArgs = new SvnStatusArgs();
                var svnAddArgs = new SvnAddArgs();

                foreach (string targetlocalpath in targetlocalpaths)
                {
                    // The first path without a status stops the loop. Paths already added in this
                    // call stay added.
                    if (!client.GetStatus(targetlocalpath, svnStatusArgs, out Collection<SvnStatusEventArgs> results) || results.Count == 0)
                    {
                        result = CommandResult.Failed;
                        break;
                    }

                    // Already versioned paths are skipped, so calling add twice on a path is not
                    // an error.
                    if (!results[0].Versioned)
                    {
                        _logger.LogDebug($"Adding {targetlocalpath} to source control.");
                        if (!client.Add(targetlocalpath, svnAddArgs))
                        {
                            result = CommandResult.Failed;
                        }
                    }
                }

                return result;
            });
        }

        /// <summary>
        /// Performs the svn delete command against the specified file path. This operations deletes
        /// files from the remote repository
        /// </summary>
        /// <param name="targetlocalpath">The file path to the local file that that needs to be deleted from the 
        /// remote repository.</param>
        /// <returns>True if the svn delete command is succcessful</returns>
        public CommandResult ExecuteSubversionDelete(string targetlocalpath)
        {
            return ExecuteRetryableCommand((SvnClient client) =>
            {
                // KeepLocal schedules removal from the repository but leaves the file on disk.
                SvnDeleteArgs svnDeleteArgs = new SvnDeleteArgs() { KeepLocal = true };

                if (!client.Delete(targetlocalpath, svnDeleteArgs))
                {
                    return CommandResult.Error;
                }

                return CommandResult.Success;
            });
        }

        /// <summary>
        /// Performs the svn delete command against the specified file path. This operations deletes
        /// files from the remote repository
        /// </summary>
        /// <param name="targetlocalpaths">The file paths to the local files that need to be deleted from the 
        /// remote repository.</param>
        /// <returns>True if the svn delete command is succcessful</returns>
        public CommandResult ExecuteSubversionDelete(ICollection<string> targetlocalpaths)
        {
            return ExecuteRetryableCommand((SvnClient client) =>
            {
                SvnDeleteArgs svnDeleteArgs = new SvnDeleteArgs() { KeepLocal = true };

                if (!client.Delete(targetlocalpaths, svnDeleteArgs))
                {
                    return CommandResult.Error;
                }

                return CommandResult.Success;
            });
        }

        /// <summary>
        /// Performs the svn move command against the specified file. This operation moves
        /// files witin the working copy.
        /// </summary>
        /// <param name="targetsourcepath">The sorce local file path to the local file that that needs to be moved from its current location.</param>
        /// <param name="targetdestinationpath">The destination local file path to the local file where the source file will be 
        /// moved to.</param>
        /// <returns>True if the svn move command is succcessful</returns>
        public CommandResult ExecuteSubversionMove(string targetsourcepath, string targetdestinationpath)
        {
            return ExecuteRetryableCommand((SvnClient client) =>
            {
                SvnMoveArgs svnMoveArgs = new SvnMoveArgs();

                if (!client.Move(targetsourcepath, targetdestinationpath, svnMoveArgs))
                {
                    return CommandResult.Error;
                }

                return CommandResult.Success;
            });
        }


        /// <summary>
        /// Performs the svn resolve command against the specified file path, prompting the user if no 
        /// conflict resolution preference is specified
        /// </summary>
        /// <param name="localpath">The path to the local file to be resolved</param>
        /// <returns>True if the resolve command is succesfully executed</returns>
        public CommandResult ExecuteSubversionResolve(string localpath)
        {
            return ExecuteCommand((SvnClient client) =>
            {
                // check existence of conflicts
                var svnStatusArgs = new SvnStatusArgs();

                // Without remote status, this lists only locally changed or conflicted items below
                // localpath.
                if (!client.GetStatus(localpath, svnStatusArgs, out Collection<SvnStatusEventArgs> results))
                {
                    return CommandResult.Error;
                }

                if (results.Count == 0)
                {
                    return CommandResult.Cancelled;
                }

                bool hasConflicts = results.Any((s) => s.Conflicted);

                if (!hasConflicts)
                {
                    return CommandResult.Cancelled;
                }

                var conflictsVM = new ResolveConflictViewModel()
                {
                    Conflicts = new ObservableCollection<ConflictViewModel>()
                };

                // One file can carry several conflicts (text, property, tree), and each becomes
                // its own row in the dialog.
                foreach (SvnStatusEventArgs conflictingFile in results.Where((s) => s.Conflicted))
                {
                    var svnPathTarget = new SvnPathTarget(conflictingFile.FullPath);
                    if (!client.GetInfo(svnPathTarget, out SvnInfoEventArgs infoEventArgs))
                    {
                        return CommandResult.Error;
                    }

                    foreach (SvnConflictData conflict in infoEventArgs.Conflicts)
                    {
                        conflictsVM.Conflicts.Add(new ConflictViewModel(
                            name: GetRelativePath(conflict.FullPath, localpath),
                            conflictType: conflict.ConflictType.ToString(),
                            conflictReason: conflict.ConflictReason.ToString(),
                            conflictAction: conflict.ConflictAction.ToString(),
                            nodeKind: conflict.NodeKind.ToString()
                            ));
                    }

                }

                bool? dialogResult = null;
                this._dialogExecutor.ExecuteOnUIThread((IntPtr dialogOwner) =>
                {
                    var conflictDialog = new ResolveConflictDialog() { DataContext = conflictsVM };
                    var wilewrithelpr = new WindowInteropHelper(conflictDialog);
                    wilewrithelpr.Owner = dialogOwner;
                    dialogResult = conflictDialog.ShowDialog();
                });

                if (dialogResult == true)
                {
                    // Empty depth resolves only the named path, never the items below it.
                    var resolveArgs = new SvnResolveArgs()
                    {
                        Depth = SvnDepth.Empty
                    };
                    foreach (var conflict in conflictsVM.Conflicts)
                    {
                        SvnAccept choice;
                        // A conflict the user left without a choice is skipped and stays
                        // conflicted.
                        if (conflict.Choice == ConflictViewModel.ConflictChoice_BaseCopy)
                        {
                            choice = SvnAccept.Base;
                        }
                        else if (conflict.Choice == ConflictViewModel.ConflictChoice_LocalCopy)
                        {
                            choice = SvnAccept.Mine;
                        }
                        else if (conflict.Choice == ConflictViewModel.ConflictChoice_RemoteCopy)
                        {
                            choice = SvnAccept.Theirs;
                        }
                        else
                        {
                            continue;
                        }

                        if (!client.Resolve(Path.Combine(localpath, conflict.Name), choice, resolveArgs))
                        {
                            return CommandResult.Error;
                        }

                    }

                    return CommandResult.Success;
                }

                return CommandResult.Cancelled;
            });

        }

        /// <summary>
        /// Performs the svn revert operation against the specified local path. This will
        /// discard files that need to be revereted. If the file is currently locked, the unlock
        /// command must be executed before the changes can be reverted.
        /// </summary>
        /// <param name="localpath">The local path to the folder or file.</param>
        /// <returns>True if the svn revert is successful.</returns>
        public CommandResult ExecuteSubversionRevert(string localpath)
        {
            return ExecuteCommand((SvnClient client) =>
            {
                var changesVM = new ChangeListViewModel()
                {
                    ChangeList = new ObservableCollection<ChangeViewModel>()
                };

                var svnStatusArgs = new SvnStatusArgs();

                var statuses = new List<SvnStatusEventArgs>();
                // Only versioned entries can be reverted, so unversioned files are left off the
                // list.
                if (!client.GetStatus(localpath, svnStatusArgs, out Collection<SvnStatusEventArgs> results))
                {
                    return CommandResult.Error;
                }

                foreach (SvnStatusEventArgs status in results)
                {
                    if (status.Versioned)
                    {
                        SetStatuses(localpath, status, changesVM.ChangeList, (s) => false);
                        statuses.Add(status);
                    }
                }

                if (changesVM.ChangeList.Count == 0)
                {
                    return CommandResult.Cancelled;
                }

                // When nothing is modified there is nothing to revert, and locks held on the
                // listed files are released instead.
                if (!statuses.Any((s) => s.Modified))
                {
                    var unlockArgs = new SvnUnlockArgs();
                    List<string> lockedPaths = statuses.Where(s => s.LocalLock != null).Select(s => s.FullPath).ToList();
                    if (lockedPaths.Count > 0)
                    {
                        if (!client.Unlock(lockedPaths, unlockArgs))
                        {
                            return CommandResult.Error;
                        }
                    }

                    return CommandResult.Success;
                }

                bool? dialogResult = null;
                this._dialogExecutor.ExecuteOnUIThread((IntPtr dialogOwner) =>
                {
                    var revertDialog = new RevertChangesDialog() { DataContext = changesVM };
                    var wilewrithelpr = new WindowInteropHelper(revertDialog);
                    wilewrithelpr.Owner = dialogOwner;
                    dialogResult = revertDialog.ShowDialog();
                });

                if (dialogResult == true)
                {
                    var revertArgs = new SvnRevertArgs();

                    if (changesVM.AllSelected == false)
                    {
                        return CommandResult.Cancelled;
                    }

                    if (changesVM.AllSelected == true)
                    {
                        revertArgs.Depth = SvnDepth.Infinity;
                        _logger.LogDebug($"Reverting all changes at {localpath}.");
                        if (client.Revert(localpath, revertArgs))
                        {
                            var unlockArgs = new SvnUnlockArgs();
                            // Only paths that held a lock at the time of the status call are
                            // unlocked. Unlocking an unlocked path is not attempted.
                            List<string> lockedPaths = changesVM.ChangeList
                                .Where(c => c.IsSelected)
                                .Select(c => Path.Combine(localpath, c.Name))
                                .Where(t => statuses.Exists(s => (s.FullPath == t) && (s.LocalLock != null)))
                                .ToList();

                            if (lockedPaths.Count > 0)
                            {
                                if (!client.Unlock(lockedPaths, unlockArgs))
                                {
                                    return CommandResult.Error;
                                }
                            }

                            return CommandResult.Success;
                        }
                    }

                    else
                    {
                        revertArgs.Depth = SvnDepth.Empty;
                        var targetFilePaths = changesVM.ChangeList.Where(c => c.IsSelected).Select(c => Path.Combine(localpath, c.Name)).ToList();
                        _logger.LogDebug($"Reverting the following files: {string.Join(", ", targetFilePaths)}");
                        if (client.Revert(targetFilePaths, revertArgs))
                        {
                            var unlockArgs = new SvnUnlockArgs();
                            // Revert does not release locks, so locked selected paths are unlocked
                            // after a successful revert.
                            List<string> lockedPaths = targetFilePaths.Where(t => statuses.Exists(s => (s.FullPath == t) && (s.LocalLock != null))).ToList();
                            if (lockedPaths.Count > 0)
                            {
                                if (!client.Unlock(lockedPaths, unlockArgs))
                                {
                                    return CommandResult.Error;
                                }
                            }

                            return CommandResult.Success;
                        }
                    }

                    return CommandResult.Error;
                }

                return CommandResult.Cancelled;
            });

        }

        public CommandResult ExecuteSubversionRevert(string localpath, IEnumerable<string> targetlocalpaths)
        {
            return ExecuteCommand((SvnClient client) =>
            {
                var changesVM = new ChangeListViewModel()
                {
                    ChangeList = new ObservableCollection<ChangeViewModel>()
                };

                var svnStatusArgs = new SvnStatusArgs();

                var statuses = new List<SvnStatusEventArgs>();

                foreach (string targetLocalPath in targetlocalpaths)
                {
                    if (!client.GetStatus(targetLocalPath, svnStatusArgs, out Collection<SvnStatusEventArgs> results))
                    {
                        return CommandResult.Error;
                    }
                    foreach (SvnStatusEventArgs status in results)
                    {
                        if (status.Versioned)
                        {
                            SetStatuses(localpath, status, changesVM.ChangeList, (s) => false);
                            statuses.Add(status);
                        }
                    }
                }

                if (changesVM.ChangeList.Count == 0)
                {
                    return CommandResult.Cancelled;
                }

                if (!statuses.Any((s) => s.Modified))
                {
                    var unlockArgs = new SvnUnlockArgs();
                    List<string> lockedPaths = statuses.Where(s => s.LocalLock != null).Select(s => s.FullPath).ToList();
                    if (lockedPaths.Count > 0)
                    {
                        if (!client.Unlock(lockedPaths, unlockArgs))
                        {
                            return CommandResult.Error;
                        }
                    }

                    return CommandResult.Success;
                }

                bool? dialogResult = null;
                this._dialogExecutor.ExecuteOnUIThread((IntPtr dialogOwner) =>
                {
                    var revertDialog = new RevertChangesDialog() { DataContext = changesVM };
                    var wilewrithelpr = new WindowInteropHelper(revertDialog);
                    wilewrithelpr.Owner = dialogOwner;
                    dialogResult = revertDialog.ShowDialog();
                });

                if (dialogResult == true)
                {
                    var revertArgs = new SvnRevertArgs();

                    if (changesVM.AllSelected == false)
                    {
                        return CommandResult.Cancelled;
                    }

                    // Only the selected paths are reverted, each at Empty depth.
                    revertArgs.Depth = SvnDepth.Empty;
                    var targetFilePaths = changesVM.ChangeList.Where(c => c.IsSelected).Select(c => Path.Combine(localpath, c.Name)).ToList();
                    _logger.LogDebug($"Reverting the following files: {string.Join(", ", targetFilePaths)}");

                    if (!client.Revert(targetFilePaths, revertArgs))
                    {
                        return CommandResult.Error;
                    }

                    var unlockArgs = new SvnUnlockArgs();
                    List<string> lockedPaths = targetFilePaths.Where(t => statuses.Exists(s => (s.FullPath == t) && (s.LocalLock != null))).ToList();
                    if (lockedPaths.Count > 0)
                    {
                        if (!client.Unlock(lockedPaths, unlockArgs))
                        {
                            return CommandResult.Error;
                        }
                    }

                    return CommandResult.Success;
                }

                return CommandResult.Cancelled;
            });

        }

        /// <summary>
        /// Performs the svn update and lock operation against the specified file paths. Out-of-date files
        /// are updated first; files locked by someone else are reported to the user.
        /// </summary>
        /// <param name="localpath">The local workspace folder.</param>
        /// <param name="targetlocalpaths">The paths to the local files that need to be updated and locked.</param>
        /// <returns>The result of the command.</returns>
        public CommandResult ExecuteSubversionUpdateAndLock(string localpath, IEnumerable<string> targetlocalpaths)
        {
            return ExecuteCommand((SvnClient client) =>
            {
                // Remote status is needed to see locks held by others and out-of-date files.
                var svnStatusArgs = new SvnStatusArgs() { RetrieveRemoteStatus = true };
                List<SvnStatusEventArgs> statusesToUpdate = new List<SvnStatusEventArgs>();
                var lockOwnerAndOutOfDateFiles = new Dictionary<string, List<SvnStatusEventArgs>>();
                var filesToLock = new List<string>();
                bool needsUpdate;

                // Get the statuses for all target local paths.
                foreach (string targetLocalPath in targetlocalpaths)
                {
                    // Check for potential warnings
                    if (!client.GetStatus(targetLocalPath, svnStatusArgs, out Collection<SvnStatusEventArgs> results))
                    {
                        return CommandResult.Error;
                    }
                    // A target is skipped entirely if any entry is already locked by us,
                    // unversioned or newly added. Such a file needs no lock, or cannot take one.
                    if (!results.Any(s => (s.LocalLock != null) || !s.Versioned || s.LocalNodeStatus == SvnStatus.Added))
                    {
                        // if there is a lock on the repo and it's not ours, we can't lock regardless of out-of-date status
                        if (results.Any(s => s.RemoteLock != null))
                        {
                            // Revised statuses are files that cannot be locked due to a lock on on the server by someone else.
                            // We bundle the info needed to relay a message to the user later on a per locker basis.
                            foreach (var revised in results.Where(s => (s.RemoteLock != null)))
                            {
                                // Files locked by others are grouped by lock owner so the dialog
                                // can list them under each owner.
                                if (!lockOwnerAndOutOfDateFiles.ContainsKey(revised.RemoteLock.Owner))
                                {
                                    lockOwnerAndOutOfDateFiles.Add(revised.RemoteLock.Owner, new List<SvnStatusEventArgs>());
                                }
                                lockOwnerAndOutOfDateFiles[revised.RemoteLock.Owner].Add(revised);
                            }
                        }
                        else
                        {
                            // Nothing is holding us up from locking so add file to the list.
                            filesToLock.Add(targetLocalPath);
                        }

                        // Remote modifications are collected across all targets so they can be
                        // updated in one call.
                        if (results.Any(s => s.RemoteNodeStatus == SvnStatus.Modified))
                        {
                            // the file is out-of-date, add to a list so we can update all files at once
                            statusesToUpdate.AddRange(results.Where(s => s.RemoteNodeStatus == SvnStatus.Modified));
                        }
                    }
                }

                needsUpdate = statusesToUpdate.Count > 0;

                if (needsUpdate)
                {
                    // Try to update to bring the working copy to the same revision as the remote file.
                    var targetFilePaths = statusesToUpdate.Select(ua => ua.FullPath).ToList();
                    SvnUpdateArgs svnUpdateArgs = new SvnUpdateArgs();
                    svnUpdateArgs.Conflict += OnConflict;
                    if (client.Update(targetFilePaths, svnUpdateArgs, out SvnUpdateResult result))
                    {
                        _logger.LogDebug($"Successfully Updated {string.Join(", ", targetFilePaths)} from source control.");

                        // There were files out-of-date, we've updated them now, mark the need to update as finished.
                        needsUpdate = false;

                        // statuses to update list is cleared so we don't have to deal with it later.
                        statusesToUpdate.Clear();
                    }
                    else
                    {
                        return CommandResult.Failed;
                    }
                }


                // combine any locked and out-of-date files
                // by this point, out of date files that still need updating should have been updated
                // there should not be an issue adding an out-of-date file to the list
                // we're just calling the method in the same loop instead of two separate ones to make the headers show up better
                // but it is not likely that both messages will show
                if (lockOwnerAndOutOfDateFiles.Count == 0 && !needsUpdate)
                {
                    CommandResult result = CommandResult.Success;
                    // Lock all the files that are ready to be.
                    var svnLockArgs = new SvnLockArgs();
                    // A failed lock does not stop the loop. The remaining files are still locked,
                    // and the result reports Failed.
                    foreach (var lockFilePath in filesToLock)
                    {
                        if (!client.Lock(lockFilePath, svnLockArgs))
                        {
                            result = CommandResult.Failed;
                        }
                    }
                    return result;
                }
                else
                {
                    var lockedFailedVM = new LockFailedViewModel()
                    {
                        LockedFiles = new ObservableCollection<LockedFilesViewModel>(lockOwnerAndOutOfDateFiles.Select(fl => new LockedFilesViewModel()
                        {
                            LockOwner = fl.Key,
                            Files = new ObservableCollection<string>(fl.Value.Select(s => GetRelativePath(s.FullPath, localpath)))
                        })),
                        OutOfDateFiles = new ObservableCollection<string>(statusesToUpdate.Select(s => GetRelativePath(s.FullPath, localpath))),
                    };

                    this._dialogExecutor.ExecuteOnUIThread((IntPtr dialogOwner) =>
                    {
                        var lockFailed = new LockFailedDialog() { DataContext = lockedFailedVM };
                        var wilewrithelpr = new WindowInteropHelper(lockFailed);
                        wilewrithelpr.Owner = dialogOwner;
                        lockFailed.ShowDialog();
                    });

                    return CommandResult.Error;
                }
            });
        }




        /// <summary>
        /// Performs the svn update and lock operation against the specified file path. An out-of-date
        /// file is updated before it is locked.
        /// </summary>
        /// <param name="targetlocalpath">The path to the local file that needs to be updated and locked.</param>
        /// <returns>True if the file is ready to be edited; false if the update or lock failed.</returns>
        public bool ExecuteSubversionUpdateAndLock(string targetlocalpath)
        {
            using (var svnClient = new SvnClient())
            {
                try
                {
                    BindUIHandlers(svnClient);

                    var svnStatusArgs = new SvnStatusArgs() { RetrieveRemoteStatus = true };

                    // Check for potential warnings
                    if (!svnClient.GetStatus(targetlocalpath, svnStatusArgs, out Collection<SvnStatusEventArgs> statuses))
                    {
                        return false;
                    }

                    // Files that are already locked by us, not versioned or newly added need no update or lock.
                    if (!statuses.Any((s) => (s.LocalLock != null) || !s.Versioned || s.LocalNodeStatus == SvnStatus.Added))
                    {
                        // We want to update wherever we can even if the file is locked. However, locked files
                        // will not be sucessfully updated so we need to pay attention to the update result. 
                        // If any resolution were to modify the working copy, do not unlock. Only lock if 
                        // the working copy still holds the same revision as the remote repository.
                        SvnStatusEventArgs revisedStatus = statuses.SingleOrDefault();
                        // The update runs only when the repository holds a newer version. Locking
                        // a stale file would leave the local copy out of date.
                        if (revisedStatus?.RemoteNodeStatus == SvnStatus.Modified)
                        {
                            // Execute update command to bring changes from base to working copy directory
                            var svnUpdateArgs = new SvnUpdateArgs();
                            svnUpdateArgs.Conflict += OnConflict;

                            if (!svnClient.Update(targetlocalpath, svnUpdateArgs, out SvnUpdateResult result))
                            {
                                // Most likely a merge conflict
                                ShowExceptionDialog("OutOfDate", $"The file {targetlocalpath} is out of date.", $"You will need to update your current working copy before this file can be edited.");
                                return false;
                            }
                        }

                        // Revised statuses are files that cannot be locked due to a lock on on the server by someone else.
                        if (revisedStatus?.RemoteLock != null)
                        {
                            ShowExceptionDialog("AlreadyLocked", $"The requested file {targetlocalpath} is currently being edited by {revisedStatus.RemoteLock.Owner}", null);
                            return false;
                        }


                        // At this point the file should have successfully updated.

                        var svnLockArgs = new SvnLockArgs();

                        // We should now have the same working copy and base copy revision so we can lock without worry.
                        if (!svnClient.Lock(targetlocalpath, svnLockArgs))
                        {
                            return false;
                        }

                        return true;
                    }

                    return true;
                }

                // Attempted to lock a locked file
                catch (SvnFileSystemLockException ex)
                {
                    // The lock can still be taken by someone else between the status check and the
                    // lock call. The status is queried again to name the new owner.
                    if (ex.SvnErrorCode == SvnErrorCode.SVN_ERR_FS_PATH_ALREADY_LOCKED)
                    {
                        // If this second status call fails, no dialog is shown and false is
                        // returned.
                        if (svnClient.GetStatus(targetlocalpath, new SvnStatusArgs() { RetrieveRemoteStatus = true }, out Collection<SvnStatusEventArgs> statuses))
                        {
                            if (statuses.SingleOrDefault()?.RemoteLock != null)
                            {
                                ShowExceptionDialog("AlreadyLocked", $"The requested file {targetlocalpath} is currently being edited by {statuses.SingleOrDefault()?.RemoteLock.Owner}", null);
                            }
                            else
                            {
                                ShowExceptionDialog("AlreadyLocked", $"The file {targetlocalpath} is currently being edited by another user.", null);
                            }
                        }
                        return false;
                    }

                    this.HandleSvnException(ex);
                }
                catch (SvnFileSystemOutOfDateException ex)
                {
                    if (ex.SvnErrorCode == SvnErrorCode.SVN_ERR_FS_OUT_OF_DATE)
                    {
                        ShowExceptionDialog("OutOfDate", $"The file {targetlocalpath} is out of date.", $"You will need to update your current working copy before this file can be edited.");
                        return false;
                    }

                    this.HandleSvnException(ex);
                }
                catch (SvnException ex)
                {
                    this.HandleSvnException(ex);
                }
                catch (Exception ex)
                {
                    this._logger.LogException(ex);
                }

                return false;
            }
        }

        public bool HasConflicts(string localpath)
        {
            return HasLocalChanges(localpath, (s) => s.Conflicted);
        }

        public bool HasRevertableChanges(string localpath)
        {
            return HasLocalChanges(localpath, (s) => s.Versioned);
        }

        public bool HasRevertableChanges(IEnumerable<string> targetlocalpaths)
        {
            return HasLocalChanges(targetlocalpaths, (s) => s.Versioned && !(s.LocalContentStatus == SvnStatus.Added));
        }

        public bool HasCommitableChanges(string localpath)
        {
            return HasLocalChanges(localpath, (s) => s.Modified || !s.Versioned);
        }

        public bool HasCommitableChanges(IEnumerable<string> targetlocalpaths)
        {
            return HasLocalChanges(targetlocalpaths, (s) => s.Modified || !s.Versioned);
        }

        /// <summary>
        /// Determines whether source control allows checkout for a folder that has one or
        /// more files are unlocked or not already in source control.
        /// </summary>
        /// <param name="targetlocalpaths">List of files to check if there are no locks.</param>
        /// <returns>True if checkout is allowed.</returns>
        public bool CanCheckout(IEnumerable<string> targetlocalpaths)
        {
            using (var client = new SvnClient())
            {
                try
                {
                    BindUIHandlers(client);

                    var svnStatusArgs = new SvnStatusArgs();

                    foreach (string targetLocalPath in targetlocalpaths)
                    {
                        if (!client.GetStatus(targetLocalPath, svnStatusArgs, out Collection<SvnStatusEventArgs> results))
                        {
                            return false;
                        }

                        // A path with no status entries is unchanged and lockable, so checkout is
                        // allowed at once.
                        if (results.Count == 0)
                        {
                            return true;
                        }

                        // we want to return false only if a filepath has a svn status
                        // and is locked by someone else
                        // don't want to consider locked status if the file is not in svn
                        if (results.Any((s) => s.Versioned && s.LocalLock == null && !(s.LocalNodeStatus == SvnStatus.Added)))
                        {
                            return true;
                        }
                    }
                }
                catch (SvnException ex)
                {
                    this.HandleSvnException(ex);
                }
                catch (Exception ex)
                {
                    this._logger.LogException(ex);
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the status of file or files in the source control repository.
        /// </summary>
        /// <param name="targetlocalpaths">List of files.</param>
        /// <returns>The status of the targets</returns>
        public IEnumerable<KeyValuePair<string, SCFileStatus>> GetFileStatus(string localpath, IEnumerable<string> targetlocalpaths)
        {
            // Keys are paths relative to localpath. Two targets with the same relative path make
            // Add throw, and the results gathered so far are returned.
            var result = new Dictionary<string, SCFileStatus>();

            using (var svnClient = new SvnClient())
            {
                try
                {
                    BindUIHandlers(svnClient);

                    var svnStatusArgs = new SvnStatusArgs();

                    foreach (string targetLocalPath in targetlocalpaths)
                    {
                        if (svnClient.GetStatus(targetLocalPath, svnStatusArgs, out Collection<SvnStatusEventArgs> statuses))
                        {
                            // No status entry means the file is versioned and unchanged, so it
                            // reports as unlocked.
                            if (statuses.Count == 0)
                            {
                                // No local changes reported for the file.
                                result.Add(GetRelativePath(targetLocalPath, localpath), SCFileStatus.Normal);
                            }
                            else
                            {
                                // status for a single file; add it to the list of results.
                                var status = statuses.SingleOrDefault();
                                if (status != null)
                                {
                                    // these conditions are somewhat arbitrary...  edge cases
                                    // precedence to modifications in the file over all other statuses
                                    if (status.Modified && status.LocalNodeStatus != SvnStatus.Added)
                                    {
                                        result.Add(GetRelativePath(targetLocalPath, localpath), SCFileStatus.Modified);
                                    }
                                    // precedence to locks over pristine status
                                    else if (status.LocalLock != null)
                                    {
                                        result.Add(GetRelativePath(targetLocalPath, localpath), SCFileStatus.CheckedOut);
                                    }
                                    else if (status.LocalNodeStatus == SvnStatus.Added)
                                    {
                                        result.Add(GetRelativePath(targetLocalPath, localpath), SCFileStatus.Added);
                                    }
                                    else if (status.Versioned)
                                    {
                                        result.Add(GetRelativePath(targetLocalPath, localpath), SCFileStatus.Normal);
                                    }
                                    else if (!status.Versioned)
                                    {
                                        result.Add(GetRelativePath(targetLocalPath, localpath), SCFileStatus.NotVersioned);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (SvnException ex)
                {
                    this.HandleSvnException(ex);
                }
                catch (Exception ex)
                {
                    this._logger.LogException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the status information to a change list
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="status"></param>
        /// <param name="changeList"></param>
        /// <param name="isSelected"></param>
        private void SetStatuses(string basePath, SvnStatusEventArgs status, ICollection<ChangeViewModel> changeList, Func<SvnStatusEventArgs, bool> isSelected)
        {
            var changesVM = new ChangeViewModel()
            {
                Name = GetRelativePath(status.FullPath, basePath),
                IsSelected = isSelected(status),
                ContentStatus = status.LocalContentStatus.ToString(),
            };

            // Property status is filled in only when properties changed, and stays unset
            // otherwise.
            if (status.LocalPropertyStatus != SvnStatus.None)
            {
                changesVM.PropertyStatus = status.LocalPropertyStatus.ToString();
            }

            changeList.Add(changesVM);
        }

        /// <summary>
        /// Gets the relative path from the local path of a file
        /// </summary>
        /// <param name="filespec"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        private string GetRelativePath(string filespec, string folder)
        {
            // Returns ".\\" when the file is the folder itself. Otherwise it builds a URI relative
            // path and converts it back to a file path. For example folder "C:\ws" and file
            // "C:\ws\a b\x.docx" give "a b\x.docx". The unescape turns "%20" back into a space.
            if (string.Equals(folder, filespec, StringComparison.OrdinalIgnoreCase))
            {
                return ".\\";
            }

            Uri pathUri = new Uri(filespec);
            // Folders must end in a slash
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // Without the trailing separator, MakeRelativeUri would treat the last folder
                // segment as a file and the result would start with that folder's name.
                folder += Path.DirectorySeparatorChar;
            }
            Uri folderUri = new Uri(folder);
            return Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString().Replace('/', Path.DirectorySeparatorChar));
        }


        /// <summary>
        /// Determines if the target local path has local Modifications
        /// </summary>
        /// <param name="localpath"></param>
        /// <returns></returns>
        private bool HasLocalChanges(string localpath, Func<SvnStatusEventArgs, bool> condition)
        {
            using (var svnClient = new SvnClient())
            {
                try
                {
                    BindUIHandlers(svnClient);

                    // Infinity depth makes the condition apply to every item below localpath, not
                    // just the top.
                    var svnStatusArgs = new SvnStatusArgs() { Depth = SvnDepth.Infinity };

                    if (!svnClient.GetStatus(localpath, svnStatusArgs, out Collection<SvnStatusEventArgs> statuses))
                    {
                        return false;
                    }

                    return statuses.Any(condition);

                }
                catch (SvnException ex)
                {
                    this.HandleSvnException(ex);
                }
                catch (Exception ex)
                {
                    this._logger.LogException(ex);
                }

                return false;
            }
        }

        private bool HasLocalChanges(IEnumerable<string> targetlocalpaths, Func<SvnStatusEventArgs, bool> condition)
        {
            using (var svnClient = new SvnClient())
            {
                try
                {
                    BindUIHandlers(svnClient);

                    var svnStatusArgs = new SvnStatusArgs();

                    foreach (string targetLocalPath in targetlocalpaths)
                    {
                        // A path whose status call fails ends the search as false, even if later
                        // paths would match.
                        if (!svnClient.GetStatus(targetLocalPath, svnStatusArgs, out Collection<SvnStatusEventArgs> statuses))
                        {
                            return false;
                        }

                        if (statuses.Any(condition))
                        {
                            return true;
                        }
                    }

                }
                catch (SvnException ex)
                {
                    this.HandleSvnException(ex);
                }
                catch (Exception ex)
                {
                    this._logger.LogException(ex);
                }

                return false;
            }
        }

        /// <summary>
        /// Wraps a command so every exception is reported to the user or the log and the method
        /// returns Error. Callers never see an exception.
        /// </summary>
        private CommandResult ExecuteCommand(Func<SvnClient, CommandResult> command)
        {
            using (var client = new SvnClient())
            {
                try
                {
                    BindUIHandlers(client);
                    return command(client);
                }
                catch (SvnException ex)
                {
                    HandleSvnException(ex);
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex);
                }

                return CommandResult.Error;
            }
        }

        /// <summary>
        /// A working-copy lock, usually held by another operation, is retried up to three attempts
        /// in all, with no delay between them. Only the third failure is shown. Any other exception
        /// ends the loop at once and returns Error. Authentication handlers are bound once and
        /// shared by all attempts.
        /// </summary>
        private CommandResult ExecuteRetryableCommand(Func<SvnClient, CommandResult> command)
        {
            using (var client = new SvnClient())
            {
                BindUIHandlers(client);

                var retryCounter = 0;
                var retry = false;
                const int MAX_RETRIES = 3;
                do
                {
                    try
                    {
                        retry = false;
                        return command(client);
                    }
                    catch (SvnWorkingCopyLockException ex)
                    {
                        if (++retryCounter < MAX_RETRIES)
                        {
                            retry = true;
                        }
                        else
                        {
                            HandleSvnException(ex);
                        }
                    }
                    catch (SvnException ex)
                    {
                        HandleSvnException(ex);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogException(ex);
                    }

                } while (retry);

                return CommandResult.Error;
            }
        }

        private void OnConflict(object sender, SvnConflictEventArgs e)
        {
            // With no dialog invoker the user cannot be asked, and the library default resolution
            // applies.
            if (_dialogExecutor == null) return;

            var conflictVM = new ConflictViewModel(e.Conflict.FullPath,
                e.ConflictType.ToString(),
                e.ConflictReason.ToString(),
                e.ConflictAction.ToString(),
                e.NodeKind.ToString());

            bool? dialogResult = null;
            _dialogExecutor.ExecuteOnUIThread((IntPtr dialogOwner) =>
            {
                var conflictDialog = new ConflictDialog() { DataContext = conflictVM };
                var wilewrithelpr = new WindowInteropHelper(conflictDialog);
                wilewrithelpr.Owner = dialogOwner;
                dialogResult = conflictDialog.ShowDialog();
            });
            // If the dialog is cancelled or no choice is made, e.Choice keeps the library default.
            if (dialogResult == true)
            {
                if (conflictVM.Choice == ConflictViewModel.ConflictChoice_BaseCopy)
                {
                    e.Choice = SvnAccept.Base;
                }
                if (conflictVM.Choice == ConflictViewModel.ConflictChoice_LocalCopy)
                {
                    e.Choice = SvnAccept.Mine;
                }
                if (conflictVM.Choice == ConflictViewModel.ConflictChoice_RemoteCopy)
                {
                    e.Choice = SvnAccept.Theirs;
                }
            }
        }

        /// <summary>
        /// Must run before the first network call on a client. Otherwise credential and certificate
        /// prompts have no handler.
        /// </summary>
        private void BindUIHandlers(SvnClient client)
        {
            client.Authentication.UserNameHandlers += Authentication_UserNameHandlers;
            client.Authentication.UserNamePasswordHandlers += Authentication_UserNamePasswordHandler;
            client.Authentication.SslServerTrustHandlers += Authentication_SslServerTrustHandler;
            client.Authentication.SshServerTrustHandlers += Authentication_SshServerTrustHandlers;
            client.Authentication.SslClientCertificateHandlers += Authentication_SslClientCertificateHandlers;
            client.Authentication.SslClientCertificatePasswordHandlers += Authentication_SslClientCertificatePasswordHandlers;
        }

        private void Authentication_SslClientCertificatePasswordHandlers(object sender, SvnSslClientCertificatePasswordEventArgs e)
        {
        }

        private void Authentication_SslClientCertificateHandlers(object sender, SvnSslClientCertificateEventArgs e)
        {
        }

        private void Authentication_SshServerTrustHandlers(object sender, SvnSshServerTrustEventArgs e)
        {
        }

        private void Authentication_UserNameHandlers(object sender, SvnUserNameEventArgs e)
        {
        }

        private void Authentication_UserNamePasswordHandler(object sender, SvnUserNamePasswordEventArgs e)
        {
            this._dialogExecutor.ExecuteOnUIThread((IntPtr dialogOwner) =>
            {
                var authDialog = new AuthenticationDialog(e.Realm, e.MaySave);
                SetOwnerOrStartUpLocation(authDialog, dialogOwner);
                authDialog.Username = e.InitialUserName;

                if (authDialog.ShowDialog() == true)
                {
                    e.UserName = authDialog.Username;
                    e.Password = authDialog.Password;
                    // Credentials are stored only when Subversion allows saving and the user opted
                    // in.
                    e.Save = e.MaySave && authDialog.Save;
                }
                else
                {
                    e.Cancel = true;
                }
            });
        }

        /// <summary>
        /// SSL Server trust handling only invoked if the certificate is not trusted by SVN OR if there are trust errors
        /// (e.g. Expired), OR if there are name mismatches
        /// </summary>
        private void Authentication_SslServerTrustHandler(object sender, SvnSslServerTrustEventArgs e)
        {
            try
            {
                var sslServerTrustVM = new SslServerTrustViewModel()
                {
                    Realm = e.Realm,
                    MaySave = e.MaySave,
                    HasCommonNameMismatch = e.Failures.HasFlag(SvnCertificateTrustFailures.CommonNameMismatch),
                    IsExpired = e.Failures.HasFlag(SvnCertificateTrustFailures.CertificateExpired),
                    IsNotYetValid = e.Failures.HasFlag(SvnCertificateTrustFailures.CertificateNotValidYet),
                    IsUnknownCA = e.Failures.HasFlag(SvnCertificateTrustFailures.UnknownCertificateAuthority),
                    Certificate = new X509Certificate2(Convert.FromBase64String(e.CertificateValue)),
                };

                this._dialogExecutor.ExecuteOnUIThread((IntPtr dialogOwner) =>
                {
                    var sslServerTrustDialog = new SslServerTrustDialog();
                    SetOwnerOrStartUpLocation(sslServerTrustDialog, dialogOwner);
                    sslServerTrustDialog.DataContext = sslServerTrustVM;

                    if (sslServerTrustDialog.ShowDialog() == true)
                    {
                        // Accepting means accepting every failure reported for this certificate.
                        e.AcceptedFailures = e.Failures;
                        // The certificate is stored only when saving is allowed and the user chose
                        // to save it.
                        e.Save = e.MaySave && sslServerTrustVM.SaveCert;
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                });

            }
            catch (Exception)
            {
            }
        }

        private void HandleSvnException(SvnException ex)
        {
            string title = "SvnException";
            if (ex is SvnRepositoryIOException)
            {
                // A repository error that wraps a cancellation comes from the user dismissing a
                // prompt, so no message is shown.
                if (ex.InnerException != null && ex.InnerException is SvnOperationCanceledException)
                {
                    // Don't show any message if the user simply canceled stuff.
                    return;
                }
                title = "SvnRepositoryIOException";
            }
            else if (ex is SvnWorkingCopyException)
            {
                title = "SvnWorkingCopyException";
            }

            // Out-of-date and conflict errors get user-facing titles and are not logged. All other
            // codes are logged before the dialog.
            switch (ex.SvnErrorCode)
            {
                case SvnErrorCode.SVN_ERR_WC_NOT_UP_TO_DATE:
                    {
                        title = "OutOfDate";
                        break;
                    }
                case SvnErrorCode.SVN_ERR_WC_FOUND_CONFLICT:
                    {
                        title = "ConflictFound";
                        break;
                    }
                default:
                    {
                        this._logger.LogException(ex);
                        break;
                    }
            }

            ShowExceptionDialog(title, ex.Message, ex.RootCause?.Message);
        }

        private void ShowExceptionDialog(string title, string errorMessage, string rootCauseMessage)
        {
            this._dialogExecutor.ExecuteOnUIThread((IntPtr dialogOwner) =>
             {
                 var exceptionDialog = new SvnExceptionDialog(title, errorMessage, rootCauseMessage);
                 SetOwnerOrStartUpLocation(exceptionDialog, dialogOwner);
                 exceptionDialog.ShowDialog();
             });
        }

        /// <summary>
        /// With no owner handle, centering the dialog on screen keeps it from opening at an
        /// arbitrary position.
        /// </summary>
        private static void SetOwnerOrStartUpLocation(Window dialog, IntPtr dialogOwner)
        {
            if (dialogOwner != IntPtr.Zero)
            {
                WindowInteropHelper wilewrithelpr = new WindowInteropHelper(dialog);
                wilewrithelpr.Owner = dialogOwner;
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
    }
}
