/*
 * Bundles a package creation request's status record, its own cancellation source and its template
 * file names, checking the workspace path and job id at construction so the status always holds
 * non-blank values.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;

namespace EvmeDex.Platform.WorkspaceServices
{
    /// <summary>
    /// Holds information about a creation request.
    /// </summary>
    internal class PackageCreationJob
    {
        /// <summary>
        /// The job starts in the Started state with its own cancellation source; template names
        /// may be empty but not null.
        /// </summary>
        public PackageCreationJob(string workspaceFolderPath, string jobId, IEnumerable<string> templateFileNames)
        {
            // A null argument raises ArgumentNullException, while empty or blank text passes here
            // and is caught by the next check, so "  " raises ArgumentException.
            if (workspaceFolderPath == null)
            {
                throw new ArgumentNullException(nameof(workspaceFolderPath));
            }

            if (string.IsNullOrWhiteSpace(workspaceFolderPath))
            {
                throw new ArgumentException("Workspace path cannot be white space.", nameof(workspaceFolderPath));
            }

            if (jobId == null)
            {
                throw new ArgumentNullException(nameof(jobId));
            }

            if (string.IsNullOrWhiteSpace(jobId))
            {
                throw new ArgumentException("Job Id cannot be white space.", nameof(jobId));
            }

            Status = new PackageCreationStatus
            {
                JobId = jobId,
                WorkspaceFolderPath = workspaceFolderPath,
                CurrentState = PackageCreationState.Started
            };

            Cancellation = new CancellationTokenSource();
            // Templates are checked last, so a null list is reported only after the path and id
            // have passed.
            this.TemplateFileNames = templateFileNames ?? throw new ArgumentNullException(nameof(templateFileNames));
        }

        public PackageCreationStatus Status { get; }

        /// <summary>
        /// The constructor does not set this, so it stays null until a caller assigns the running
        /// task.
        /// </summary>
        public Task CreationTask { get; set; }

        public CancellationTokenSource Cancellation { get; }

        /// <summary>
        /// This is the token of the job's own source, so cancelling Cancellation signals every
        /// holder of this token.
        /// </summary>
        public CancellationToken CancellationToken => Cancellation.Token;

        public IEnumerable<string> TemplateFileNames { get; }
    }
}
