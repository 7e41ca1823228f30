using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeDex.Platform.WorkspaceServices
{
    /// <summary>
    /// The services of one workspace folder, kept by WorkspaceLocator (one per folder path): started on every
    /// request for the folder, stopped when the workspace is closed. Work begun for the workspace is tracked
    /// so that a close can wait for it.
    /// </summary>
    internal sealed partial class WorkspaceManager
    {
        private readonly object _sync = new object();
        private readonly List<Task> _inProgressTasks = new List<Task>();
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private bool _stopped;

        public WorkspaceManager(string workspaceFolderPath)
        {
            WorkspaceFolderPath = workspaceFolderPath ?? throw new ArgumentNullException(nameof(workspaceFolderPath));
        }

        public string WorkspaceFolderPath { get; }

        /// <summary>Cancelled when the manager stops.</summary>
        public CancellationToken CancellationToken => _cancellation.Token;

        /// <summary>Called on every request for the workspace, so repeated calls do nothing more.</summary>
        public Task StartAsync() => Task.CompletedTask;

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

        /// <summary>Stops at once: the work in progress is cancelled.</summary>
        public Task StopAsync()
        {
            lock (_sync) _stopped = true;
            _cancellation.Cancel();
            return Task.CompletedTask;
        }
    }
}
