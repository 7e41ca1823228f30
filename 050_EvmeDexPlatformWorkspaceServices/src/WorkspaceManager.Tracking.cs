using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Database.DataObjects;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.WorkspaceServices.TemplatePackaging;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;

namespace EvmeDex.Platform.WorkspaceServices
{
    /// <summary>
    /// The tracking jobs of a workspace that TemplateService asks for: file removal, template metadata
    /// (queued or written at once, one writer at a time), template translation, package creation jobs and
    /// reconciling the database with the folder.
    /// </summary>
    internal sealed partial class WorkspaceManager
    {
        /// <summary>The product version written with each template's metadata.</summary>
        public static string EvmeDexVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        private readonly SemaphoreSlim _dbWrite = new SemaphoreSlim(1, 1);
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _translations = new ConcurrentDictionary<string, CancellationTokenSource>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, bool> _translationDisabled = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, PackageCreationJob> _packageJobs = new ConcurrentDictionary<string, PackageCreationJob>();
        private TrackingDatabase _trackingDatabase;

        public TrackingDatabase TrackingDatabase => _trackingDatabase ?? (_trackingDatabase = new TrackingDatabase(WorkspaceFolderPath));

        /// <summary>Holds the single database writer until the handle is disposed.</summary>
        public async Task<IDisposable> WaitForDBWriteAsync()
        {
            await _dbWrite.WaitAsync(CancellationToken).ConfigureAwait(false);
            return new Releaser(_dbWrite);
        }

        private sealed class Releaser : IDisposable
        {
            private SemaphoreSlim _semaphore;
            public Releaser(SemaphoreSlim semaphore) { _semaphore = semaphore; }
            public void Dispose() => Interlocked.Exchange(ref _semaphore, null)?.Release();
        }

        /// <summary>Queues the write and returns before it reaches the database.</summary>
        public Task QueueTemplateMetadataWriteAsync(TranslationMetadataDTO templateDTO)
        {
            TrackTask(async cancellation =>
            {
                using (await WaitForDBWriteAsync().ConfigureAwait(false))
                    await TrackingDatabase.AddOrUpdateTemplateMetadataAsync(templateDTO, EvmeDexVersion, cancellation).ConfigureAwait(false);
            });
            return Task.CompletedTask;
        }

        public async Task<TranslationMetadataDTO> GetTemplateMetadataAsync(string templateFileName, bool skipTranslationCompleteness, CancellationToken cancellation)
        {
            // Unless asked not to, a translation running for the template is awaited first.
            if (!skipTranslationCompleteness)
                await CompleteInProgressTasks().ConfigureAwait(false);
            cancellation.ThrowIfCancellationRequested();
            return TrackingDatabase.GetTemplateMetadata(templateFileName);
        }

        /// <summary>Removes a file of the workspace folder; a file already gone is no error.</summary>
        public Task RemoveFileAsync(string fileName)
        {
            var path = Path.Combine(WorkspaceFolderPath, Path.GetFileName(fileName));
            if (File.Exists(path)) File.Delete(path);
            return Task.CompletedTask;
        }

        public void EnableTemplateTranslations(string[] templateFileNames, bool retranslate)
        {
            foreach (var name in templateFileNames ?? new string[0])
            {
                _translationDisabled.TryRemove(name, out _);
                if (retranslate || !_translations.ContainsKey(name))
                    StartTranslation(name);
            }
        }

        private void StartTranslation(string templateFileName)
        {
            var source = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken);
            _translations.AddOrUpdate(templateFileName, source, (_, old) => { old.Cancel(); return source; });
            TrackTask(async _ =>
            {
                var translator = new IncrementalTemplateTranslator(IncrementalTranslationOptions.WriteInterview,
                    AuthorWorkspaceUtilities.GetGeneratedFilesPath(WorkspaceFolderPath));
                var metadata = await translator.TranslateTemplateAsync(Path.Combine(WorkspaceFolderPath, templateFileName), source.Token).ConfigureAwait(false);
                using (await WaitForDBWriteAsync().ConfigureAwait(false))
                    await TrackingDatabase.AddOrUpdateTemplateMetadataAsync(metadata.ToTranslationMetadataDTO(), EvmeDexVersion, source.Token).ConfigureAwait(false);
            });
        }

        public Task CancelTemplateTranslationAsync(string templateFileName)
        {
            if (_translations.TryRemove(templateFileName, out var source)) source.Cancel();
            return Task.CompletedTask;
        }

        public Task DisableTemplateTranslationAsync(string templateFileName)
        {
            _translationDisabled[templateFileName] = true;
            return CancelTemplateTranslationAsync(templateFileName);
        }

        public PackageCreationStatus BeginPackageCreation(List<string> templateFileNames)
        {
            var job = new PackageCreationJob(WorkspaceFolderPath, Guid.NewGuid().ToString("N"), templateFileNames);
            _packageJobs[job.Status.JobId] = job;
            job.CreationTask = TrackTask(_ => CreatePackageAsync(job));
            return job.Status;
        }

        /// <summary>Walks each template's dependencies (DependencyVisitor over the tracked metadata) and reports the files of the package.</summary>
        private async Task CreatePackageAsync(PackageCreationJob job)
        {
            try
            {
                var visitor = new DependencyVisitor(GetPackageCreationMetadataAsync);
                var files = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var name in job.TemplateFileNames)
                {
                    job.Status.ReportInProgress(name);
                    var metadata = await visitor.VisitDependenciesAsync(Path.Combine(WorkspaceFolderPath, name), job.CancellationToken).ConfigureAwait(false);
                    files.UnionWith(metadata.Select(m => m.TemplateFileName));
                }
                job.Status.ReportCompleted(string.Join(";", files));
            }
            catch (OperationCanceledException)
            {
                job.Status.ReportCancelled(string.Empty);
            }
            catch (Exception ex)
            {
                job.Status.ReportFailed(ex.Message);
            }
        }

        private Task<PackageCreationMetadata> GetPackageCreationMetadataAsync(string templateFilePath, CancellationToken cancellation)
        {
            cancellation.ThrowIfCancellationRequested();
            var dto = TrackingDatabase.GetTemplateMetadata(Path.GetFileName(templateFilePath));
            return Task.FromResult(new PackageCreationMetadata(dto.TemplateId, dto.IsAuxiliaryOnly, templateFilePath, dto.Title, dto.Description,
                Path.GetFileName(dto.EffectiveCmpFilePath), dto.DependentFiles.Select(d => new FileDependency(d.FilePath, d.DependencyType)),
                dto.AdditionalFiles.Select(d => d.FilePath), dto.HasError));
        }

        private PackageCreationJob Job(string jobId) =>
            jobId != null && _packageJobs.TryGetValue(jobId, out var job) ? job : throw new ArgumentException($"No package creation job '{jobId}'.", nameof(jobId));

        public PackageCreationStatus GetPackageCreationStatus(string jobId) => Job(jobId).Status;

        public void CancelPackageCreation(string jobId) => Job(jobId).Cancellation.Cancel();

        /// <summary>Waits for the job's end and forgets it.</summary>
        public async Task EndPackageCreation(string jobId)
        {
            var job = Job(jobId);
            if (job.CreationTask != null) await job.CreationTask.ConfigureAwait(false);
            _packageJobs.TryRemove(jobId, out _);
        }

        /// <summary>Translates again the tracked templates still in the folder that are not disabled (all of them when forced).</summary>
        public async Task ReconcileWorkspaceAsync(bool forceDatabaseRebuild)
        {
            var names = (await TrackingDatabase.GetTemplateListAsync().ConfigureAwait(false)).Select(t => t.FileName)
                .Where(n => File.Exists(Path.Combine(WorkspaceFolderPath, n)) && (forceDatabaseRebuild || !_translationDisabled.ContainsKey(n))).ToArray();
            EnableTemplateTranslations(names, forceDatabaseRebuild);
            await CompleteInProgressTasks().ConfigureAwait(false);
        }
    }
}
