using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Database;
using EvmeDex.Platform.Database.DataObjects;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.WorkspaceServices.Properties;
using EvmeDex.Platform.WorkspaceServices.TemplatePackaging;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;

namespace EvmeDex.Platform.WorkspaceServices
{
    /// <summary>
    /// The tracking jobs of a workspace that TemplateService and the watcher ask for: file removal, template
    /// metadata (queued or written at once, one writer at a time), template translation, package creation jobs
    /// and reconciling the database with the folder.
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

        /// <summary>Removes a file of the workspace folder (a file already gone is no error) and, if it was a template, its rows.</summary>
        public Task RemoveFileAsync(string fileName)
        {
            var path = Path.Combine(WorkspaceFolderPath, Path.GetFileName(fileName));
            if (File.Exists(path)) File.Delete(path);
            return RemoveTemplatesAsync(new[] { path });
        }

        /// <summary>
        /// Deleted files leave the database. Author is told of each template among them (TemplateDeleted) also when the
        /// database cannot be reached: the file is gone either way.
        /// </summary>
        private async Task RemoveTemplatesAsync(IEnumerable<string> filePaths)
        {
            var names = filePaths.Where(IsTemplateName).Select(Path.GetFileName).ToList();
            if (names.Count == 0) return;
            var notifier = new TrackingDatabaseChangeNotifier(WorkspaceFolderPath);
            foreach (var name in names)
            {
                Logger.Log.WorkspaceServicesProcessingDeletedFile(name);
                await CancelTemplateTranslationAsync(name).ConfigureAwait(false);
                notifier.AddTemplateDeletedEvent(name);
            }
            try
            {
                using (await WaitForDBWriteAsync().ConfigureAwait(false))
                    await TrackingDatabase.RemoveTemplatesAsync(names, notifier, CancellationToken).ConfigureAwait(false);
            }
            finally
            {
                await notifier.FireEventsAsync().ConfigureAwait(false);
            }
        }

        /// <summary>By its name alone (its configuration file may be gone with it): a template type, no component or library file, no temporary copy.</summary>
        private static bool IsTemplateName(string filePath)
        {
            var type = Util.GetTemplateType(filePath);
            return type != FileType.UnknownFileType && type != FileType.ComponentFile && type != FileType.LibraryFile
                && !Path.GetFileName(filePath).StartsWith("~TMP~");
        }

        /// <summary>The watcher's changed or new file: its template (a configuration file stands for its template) is translated again and recorded.</summary>
        private void OnEvmeDexFileChanged(string filePath)
        {
            try
            {
                if (WorkspaceUtilities.IsEvmeDexConfigFile(filePath)) filePath = Path.ChangeExtension(filePath, null);
                var name = Path.GetFileName(filePath);
                if (File.Exists(filePath) && WorkspaceUtilities.IsEvmeDexTemplate(filePath) && !_translationDisabled.ContainsKey(name))
                {
                    Logger.Log.WorkspaceServicesProcessingChangedFile(filePath);
                    StartTranslation(name);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }

        /// <summary>The watcher's deleted files: those still gone (a save that replaces a file also reports it deleted) leave the database.</summary>
        private void OnEvmeDexFilesDeleted(string[] filePaths)
        {
            try
            {
                var gone = filePaths.Where(p => !File.Exists(p)).ToList();
                TrackTask(async _ =>
                {
                    try
                    {
                        await RemoveTemplatesAsync(gone).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log.Exception(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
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
            job.Status.StatusChanged += (s, e) => _ = PostToAuthorAsync(IpcMessageType.PackageCreationStatusChanged, job.Status);
            job.CreationTask = TrackTask(_ => CreatePackageAsync(job));
            return job.Status;
        }

        /// <summary>
        /// Writes each template's package (PackageBuilder over the templates DependencyVisitor finds from the tracked
        /// metadata) and tells Author how each went. A template that cannot be packaged fails the job with its errors;
        /// a Word-only auxiliary template is skipped with a warning.
        /// </summary>
        private async Task CreatePackageAsync(PackageCreationJob job)
        {
            try
            {
                var visitor = new DependencyVisitor(GetPackageCreationMetadataAsync);
                var errors = new List<string>();
                foreach (var name in job.TemplateFileNames)
                {
                    job.CancellationToken.ThrowIfCancellationRequested();
                    job.Status.ReportInProgress(string.Format(Resources.PackagingProgress_RetrievingMetadata, name));
                    try
                    {
                        var templates = await visitor.VisitDependenciesAsync(Path.Combine(WorkspaceFolderPath, name), job.CancellationToken).ConfigureAwait(false);
                        if (templates[0].AuxiliaryTemplateOnly)
                        {
                            await PostPackageCreationProgressAsync(job, PackageCreationProgressType.PackageCreationWarning, name,
                                string.Format(Resources.PackagingError_TemplateIsAuxiliaryOnly, name)).ConfigureAwait(false);
                            continue;
                        }
                        job.Status.ReportInProgress(string.Format(Resources.PackagingProgress_CreatingPackageFile, name));
                        await PackageBuilder.WritePackageAsync(WorkspaceFolderPath, templates, job.CancellationToken).ConfigureAwait(false);
                        await PostPackageCreationProgressAsync(job, PackageCreationProgressType.PackageCreationSuccessful, name,
                            string.Format(Resources.PackagingProgress_TemplateSucceeded, name)).ConfigureAwait(false);
                    }
                    catch (PackageBuilderException ex)
                    {
                        errors.AddRange(ex.Errors);
                        await PostPackageCreationProgressAsync(job, PackageCreationProgressType.PackageCreationFailed, name,
                            string.Format(Resources.PackagingProgress_TemplateFailed, name), ex.Errors.ToList()).ConfigureAwait(false);
                    }
                }
                if (errors.Count > 0)
                    job.Status.ReportFailed(string.Join(Environment.NewLine, errors));
                else
                    job.Status.ReportCompleted(Resources.PackagingStatus_PackagingCompleted);
            }
            catch (OperationCanceledException)
            {
                job.Status.ReportCancelled(Resources.PackagingStatus_PackagingCancelled);
            }
            catch (Exception ex)
            {
                job.Status.ReportFailed(ex.Message);
            }
        }

        private Task PostPackageCreationProgressAsync(PackageCreationJob job, PackageCreationProgressType type, string templateFileName, string message, List<string> details = null) =>
            PostToAuthorAsync(IpcMessageType.PackageCreationProgressChanged, new PackageCreationProgress
            {
                WorkspaceFolderPath = WorkspaceFolderPath,
                JobId = job.Status.JobId,
                ProgressType = type,
                TemplateFileName = templateFileName,
                Message = message,
                MessageDetails = details
            });

        /// <summary>The package-creation status and progress Author registers for (the payload is written as it is now); nothing when no Author runs.</summary>
        private static async Task PostToAuthorAsync(IpcMessageType type, object payload)
        {
            var author = IpcProcess.FindRecent<AuthorProcess>();
            if (author == null) return;
            try
            {
                await author.PostAsync(type, payload).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                IpcProcess.RemoveRecent(author);
                Logger.Log.Error(SubSystem.WorkspaceServices, ex.Message);
            }
        }

        /// <summary>A template the database lacks, or one translated with errors, cannot be packaged.</summary>
        private Task<PackageCreationMetadata> GetPackageCreationMetadataAsync(string templateFilePath, CancellationToken cancellation)
        {
            cancellation.ThrowIfCancellationRequested();
            var name = Path.GetFileName(templateFilePath);
            var dto = TrackingDatabase.GetTemplateMetadata(name)
                ?? throw new PackageBuilderException(new[] { $"{name}: {Resources.PackagingError_NoDependencyInfo}" });
            if (dto.HasError)
                throw new PackageBuilderException(new[] { dto.TranslationError }.Concat(dto.ParserErrors.Select(e => e.Error))
                    .Where(e => !string.IsNullOrEmpty(e)).Select(e => $"{name}: {e}").ToList());
            // The component and configuration files are added by PackageCreationMetadata.ToTemplateInfo.
            return Task.FromResult(new PackageCreationMetadata(dto.TemplateId, dto.IsAuxiliaryOnly, templateFilePath, dto.Title, dto.Description,
                Path.GetFileName(dto.EffectiveCmpFilePath), dto.DependentFiles.Where(d => d.DependencyType != FileDependencyType.BaseCmpFile
                    && d.DependencyType != FileDependencyType.ConfigFile).Select(d => new FileDependency(d.FilePath, d.DependencyType)),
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

        /// <summary>Brings the database up to date with the folder (see UpdateTemplatesAsync) and waits for it.</summary>
        public async Task ReconcileWorkspaceAsync(bool forceDatabaseRebuild)
        {
            await UpdateTemplatesAsync(forceDatabaseRebuild, CancellationToken).ConfigureAwait(false);
            await CompleteInProgressTasks().ConfigureAwait(false);
        }

        /// <summary>
        /// Rows of templates no longer in the folder go; the folder's templates that the database lacks or holds from
        /// another version of the file are translated again, unless disabled. A rebuild empties the database first and
        /// translates them all.
        /// </summary>
        private async Task UpdateTemplatesAsync(bool rebuild, CancellationToken cancellation)
        {
            var inFolder = Directory.EnumerateFiles(WorkspaceFolderPath).Where(WorkspaceUtilities.IsEvmeDexTemplate)
                .ToDictionary(Path.GetFileName, File.GetLastWriteTimeUtc, StringComparer.OrdinalIgnoreCase);
            var tracked = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
            if (rebuild)
            {
                using (await WaitForDBWriteAsync().ConfigureAwait(false))
                    lock (s_database) Database.Database.CleanDatabase(WorkspaceFolderPath);
            }
            else
            {
                foreach (var template in TrackingDatabase.GetTemplateChangeInfo())
                    tracked[template.FileName] = template.LastModifiedTime;
            }
            cancellation.ThrowIfCancellationRequested();
            await RemoveTemplatesAsync(tracked.Keys.Where(n => !inFolder.ContainsKey(n)).Select(n => Path.Combine(WorkspaceFolderPath, n))).ConfigureAwait(false);
            var names = inFolder.Where(f => !tracked.TryGetValue(f.Key, out var time) || time != f.Value).Select(f => f.Key)
                .Where(n => rebuild || !_translationDisabled.ContainsKey(n)).ToArray();
            Logger.Log.WorkspaceServicesTemplatesNeedingUpdate(WorkspaceFolderPath, names.Length);
            EnableTemplateTranslations(names, true);
        }
    }
}
