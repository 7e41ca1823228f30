/*
 * Keeps one WorkspaceManager per workspace folder path in a process-wide concurrent dictionary,
 * creating it on first request and awaiting its start on each lookup. Closing removes the entries
 * first and then stops the managers. Keys use the default ordinal, case-sensitive string
 * comparison, so paths that differ only in case or a trailing separator get separate managers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.ServiceModel;
using System.Threading.Tasks;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using EvmeDex.Platform.WorkspaceServices.Properties;

namespace EvmeDex.Platform.WorkspaceServices
{
    internal static class WorkspaceLocator
    {
        public static async Task CreateWorkspaceManager(string workspaceFolderPath)
        {
            // The checks run in order: blank, then config missing, then length too long. Each
            // raises ArgumentException with its own message.
            if (string.IsNullOrWhiteSpace(workspaceFolderPath))
            {
                throw new ArgumentException(Resources.EmptyWorkspaceMessage);
            }
            if (!AuthorWorkspaceUtilities.WorkspaceConfigExists(workspaceFolderPath))
            {
                throw new ArgumentException(String.Format(Resources.InvalidWorkspaceMessage, workspaceFolderPath));
            }

            // validate the full workspace folder path length
            if (!AuthorWorkspaceUtilities.IsWorkspaceFolderPathLengthValid(workspaceFolderPath, out var invalidFileFolderMessage))
            {
                throw new ArgumentException(invalidFileFolderMessage);
            }

            // Under a race, GetOrAdd may run the factory more than once, but only one manager is
            // stored and returned; any extra instance is never started.
            var tm = s_workspaceManagers.GetOrAdd(
                workspaceFolderPath,
                path => new WorkspaceManager(path));
            await tm.StartAsync();
        }

        /// <summary>
        /// Performs no validation; TemplateService validates paths before calling this.
        /// </summary>
        public static async Task<WorkspaceManager> GetWorkspaceManagerAsync(string workspaceFolderPath)
        {
            var tm = s_workspaceManagers.GetOrAdd(
                workspaceFolderPath,
                path => new WorkspaceManager(path));
            await tm.StartAsync();
            return tm;
        }

        private static readonly ConcurrentDictionary<string, WorkspaceManager> s_workspaceManagers =
            new ConcurrentDictionary<string, WorkspaceManager>();

        private static async Task CloseWorkspaceAsync(string workspaceFolderPath)
        {
            // Removing the entry before stopping means a new lookup for the same path creates a
            // fresh manager while the old one finishes its tasks.
            if (s_workspaceManagers.TryRemove(workspaceFolderPath, out var tm))
            {
                await tm.StopAndCompleteInProgressTasks();
            }
        }

        public static async Task CloseAllWorkspacesAsync()
        {
            var tasks = new List<Task>();
            // Enumerating Keys takes a snapshot, and TryRemove skips paths that another caller
            // removed in the meantime. The managers then stop in parallel.
            foreach (var path in s_workspaceManagers.Keys)
            {
                if (s_workspaceManagers.TryRemove(path, out var tm))
                {
                    tasks.Add(tm.StopAndCompleteInProgressTasks());
                }
            }
            await Task.WhenAll(tasks);
        }

        public static void ForceCloseAllWorkspaces()
        {
            try
            {
                var tasks = new List<Task>();
                foreach (var path in s_workspaceManagers.Keys)
                {
                    if (s_workspaceManagers.TryRemove(path, out var tm))
                    {
                        // StopAsync is used without completing in-progress tasks. The method
                        // blocks until every stop ends, and all exceptions, including WaitAll's
                        // AggregateException, are swallowed.
                        tasks.Add(tm.StopAsync());
                    }
                }
                Task.WaitAll(tasks.ToArray());
            }
            catch
            {
                // Ignore exceptions
            }
        }

        public static Task WhenAllActiveWorkspaces()
        {
            // Managers are not removed. Only those present at the time of the call are awaited,
            // each for its in-progress tasks.
            return Task.WhenAll(s_workspaceManagers.Values.Select(l=>l.CompleteInProgressTasks()));
        }
    }
}
