/*
 * Contract for turning templates into packages and uploading them. Packaging is asynchronous,
 * reports through status and progress events, and can be cancelled by job id. Uploads report
 * progress and take a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Author.Views.Publishing;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;

namespace EvmeDex.Platform.Author.Models
{
    public interface IPackageTemplatesModel
    {
        string WorkspaceFolderPath { get; }
        event EventHandler<PackageCreationStatus> PackageCreationStatusUpdate;
        event EventHandler<PackageCreationProgress> PackageCreationProgressUpdate; 
        Task<PackageCreationStatus> PackageTemplatesAsync(IEnumerable<string> templateFileNames);
        Task CancelTemplatePackagingAsync(string jobId);
        Task<string> UploadPackagesAsync(IEnumerable<string> packageFilePaths, UploadDestination destination, IProgress<UploadProgressReport> progress, CancellationToken cancellationToken);
        /// <summary>
        /// This variant also takes an authorization source and a comment alongside the upload.
        /// </summary>
        Task<string> UploadPackagesToAdvanceAsync(IEnumerable<string> packageFilePaths, UploadDestination destination, IProgress<UploadProgressReport> progress, IAdvanceAuthorization advanceAuthorization, string comment, CancellationToken cancellationToken);
    }
}
