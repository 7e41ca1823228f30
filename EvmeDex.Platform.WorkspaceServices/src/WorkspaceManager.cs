using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.WorkspaceServices
{
    /// <summary>
    /// The services of one workspace folder, kept by WorkspaceLocator (one per folder path): started on every
    /// request for the folder, stopped when the workspace is closed. Work begun for the workspace is tracked
    /// so that a close can wait for it. While it runs, a WorkspaceWatcher reports the folder's changes.
    /// </summary>
    internal sealed partial class WorkspaceManager
    {
        /// <summary>EvmeDex.Platform.Database's set-up keeps the connection string of the database it works on in one field for all workspaces.</summary>
        private static readonly object s_database = new object();
        private readonly object _sync = new object();
        private readonly List<Task> _inProgressTasks = new List<Task>();
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private bool _stopped;
        private Task _started;
        private WorkspaceWatcher _watcher;

        public WorkspaceManager(string workspaceFolderPath)
        {
            WorkspaceFolderPath = workspaceFolderPath ?? throw new ArgumentNullException(nameof(workspaceFolderPath));
        }

        public string WorkspaceFolderPath { get; }

        /// <summary>Cancelled when the manager stops.</summary>
        public CancellationToken CancellationToken => _cancellation.Token;

        /// <summary>
        /// Called on every request for the workspace: the first call sets up the workspace's database and then starts
        /// the watcher in a background task; repeated calls return that same start.
        /// </summary>
        public Task StartAsync()
        {
            lock (_sync)
            {
                if (_started == null)
                {
                    Logger.Log.WorkspaceServicesStartingWorkspaceManager(WorkspaceFolderPath);
                    _started = Task.Run(() =>
                    {
                        CopyVariableDictionary();
                        lock (s_database) Database.Database.SetUpAndStartDatabase(WorkspaceFolderPath);
                        TrackTask(StartWatcherAsync);
                    });
                }
                return _started;
            }
        }

        /// <summary>The variable dictionary set for the user (Locations\Variable Dictionary File) is copied into the workspace, where the field editor reads it.</summary>
        private void CopyVariableDictionary()
        {
            try
            {
                new VariableDictionaryFileProvider().CopyVariableDictionaryToWorkspace(WorkspaceFolderPath);
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                Program.DisplayErrorNotification(Properties.Resources.VariableDictionaryError_CouldNotCopyToWorkspace);
            }
        }

        /// <summary>
        /// The watcher reports the folder's changes from now on; then the templates changed while none watched are
        /// brought up to date.
        /// </summary>
        private async Task StartWatcherAsync(CancellationToken cancellation)
        {
            Logger.Log.WorkspaceServicesBeginStartWatcherBackgroundTask(WorkspaceFolderPath, AuthorWorkspaceUtilities.GetGeneratedFilesPath(WorkspaceFolderPath));
            try
            {
                var watcher = new WorkspaceWatcher(WorkspaceFolderPath, cancellation);
                watcher.EvmeDexFileChanged += OnEvmeDexFileChanged;
                watcher.EvmeDexFilesDeleted += OnEvmeDexFilesDeleted;
                lock (_sync)
                {
                    if (_stopped)
                    {
                        watcher.Dispose();
                        return;
                    }
                    _watcher = watcher;
                }
                watcher.StartWatcher();
                await UpdateTemplatesAsync(false, cancellation).ConfigureAwait(false);
                Logger.Log.WorkspaceServicesStartWatcherBackgroundTaskCompleted(WorkspaceFolderPath);
            }
            catch (OperationCanceledException)
            {
                Logger.Log.WorkspaceServicesStartWatcherBackgroundTaskCancelled(WorkspaceFolderPath);
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }

        /// <summary>Runs work for the workspace and keeps it until it ends, so that closing the workspace waits for it.</summary>
        public Task TrackTask(Func<CancellationToken, Task> work)
        {
            Task task;
            lock (_sync)
            {
                if (_stopped) throw new ObjectDisposedException(nameof(WorkspaceManager));
                task = Task.Run(() => work(_cancellation.Token));
                _inProgressTasks.Add(task);
            }
            task.ContinueWith(t => { lock (_sync) _inProgressTasks.Remove(t); }, TaskScheduler.Default);
            return task;
        }

        /// <summary>Waits until the work in progress now has ended; failures of that work are not this caller's.</summary>
        public async Task CompleteInProgressTasks()
        {
            Task[] tasks;
            lock (_sync) tasks = _inProgressTasks.ToArray();
            try
            {
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
            catch
            {
                // Each task's own caller sees its failure.
            }
        }

        /// <summary>Stops taking work, lets the work in progress end, then stops.</summary>
        public async Task StopAndCompleteInProgressTasks()
        {
            lock (_sync) _stopped = true;
            await CompleteInProgressTasks().ConfigureAwait(false);
            await StopAsync().ConfigureAwait(false);
        }

        /// <summary>Stops at once: the work in progress is cancelled and the watcher stops.</summary>
        public Task StopAsync()
        {
            WorkspaceWatcher watcher;
            lock (_sync)
            {
                _stopped = true;
                watcher = _watcher;
                _watcher = null;
            }
            Logger.Log.WorkspaceServicesStoppingWorkspaceManager(WorkspaceFolderPath);
            _cancellation.Cancel();
            watcher?.StopWatcher();
            watcher?.Dispose();
            return Task.CompletedTask;
        }
    }
}
