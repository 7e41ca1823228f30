#nullable enable
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.WorkspaceServices.Client;
using EvmeDex.Platform.WorkspaceServices.Client.Proxies;
using EvmeDex.Platform.WorkspaceServices.Contracts;
using EvmeDex.Platform.WorkspaceServices.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.ServiceModel;
using System.Collections.Immutable;
using System.IO;
using EvmeDex.Platform.Logging;
using System.Windows;
using System.Linq;

namespace EvmeDex.Platform.Views.Developer
{
    public sealed class TemplateTranslationService : ComponentTranslationService, ITemplateTranslationService
    {
        /// <summary>
        /// Both maps are keyed by template file path and ignore case, which matches the comparisons
        /// used when matching references.
        /// </summary>
        private readonly Dictionary<string, TemplateInfo> _templateInfo = new Dictionary<string, TemplateInfo>(StringComparer.OrdinalIgnoreCase);
        private ImmutableDictionary<string, TranslationMetadata>.Builder TranslationMetadataCache { get; }
            = ImmutableDictionary.CreateBuilder<string, TranslationMetadata>(StringComparer.OrdinalIgnoreCase);

        public TemplateTranslationService(IContentRepository contentRepository) : base(contentRepository)
        {
            // The handler subscribed here is removed in Dispose; without that, the singleton
            // manager would keep this service alive.
            TrackingDatabaseManager.Instance.ExternalTemplateChanged += OutOfProcessTemplateChanged;
        }
        
        #region ITemplateTranslationService implementation

        /// <summary>
        /// Add a template to the translation service.
        /// </summary>
        /// <param name="model">The translation model for the template being added.</param>
        /// <returns>The <see cref="TemplateTracker" /> created for the model.</returns>
        /// <exception cref="ArgumentNullException">Thrown when 'model' is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown when 'model' is already tracked in the translation service.</exception>
        public TemplateTracker Add(ITranslationTemplateModel model)
        {
            ThrowIfDisposed();
            ThrowIfNotUIThread();

            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            var templateRepositoryContext = model.TemplateRepositoryContext;
            var templateFilePath = templateRepositoryContext.FilePath;
            // A path can be registered only once; Remove must be called before the same template
            // is added again.
            if (_templateInfo.ContainsKey(templateFilePath))
            {
                throw new InvalidOperationException("TemplateTranslationService already has a model for " + templateFilePath);
            }

            var templateTracker = new TemplateTracker(
                templateRepositoryContext,
                TranslatePartToJavascriptParser.TranslateTemplateProperties,
                TranslatePartToJavascriptParser.TranslateTemplateField,
                TranslateToJavascriptParser.ComposeInterview,
                _usePrettyFormatting,
                GetComponentTracker(templateRepositoryContext.ComponentRepositoryContext));
            templateTracker.PropertyChanged += TemplateTracker_PropertyChanged;
            _componentReferenceManager.AddTemplateTracker(templateTracker);

            _templateInfo[templateFilePath] = new TemplateInfo(model, templateTracker);
            Logger.Log.AddTemplateToTranslationServices(templateFilePath);
            return templateTracker;
        }

        /// <summary>
        /// Remove a template from the translation service.
        /// </summary>
        /// <param name="model">The <see cref="ITranslationTemplateModel" /> to remove from the translation service.</param>
        /// <exception cref="ArgumentNullException">Thrown when 'model' is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown when 'model' is not tracked in the translation service.</exception>
        public void Remove(ITranslationTemplateModel model)
        {
            ThrowIfDisposed();
            ThrowIfNotUIThread();

            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            var templateRepositoryContext = model.TemplateRepositoryContext;
            var templateFilePath = templateRepositoryContext.FilePath;
            if (!_templateInfo.ContainsKey(templateFilePath))
            {
                throw new InvalidOperationException("TemplateTranslationService has no model for " + templateFilePath);
            }
            TemplateInfo templateInfo = _templateInfo[templateFilePath];
            TemplateTracker templateTracker = templateInfo.TemplateTracker;

            templateTracker.PropertyChanged -= TemplateTracker_PropertyChanged;
            _componentReferenceManager.RemoveTemplateTracker(templateTracker);
            // Disposing the info also disposes its tracker, so the PropertyChanged handler has to
            // be detached first.
            templateInfo.Dispose();

            ReleaseComponentTracker(templateRepositoryContext.ComponentRepositoryContext);
            _templateInfo.Remove(templateFilePath);
            // The cached metadata is dropped so later recursive updates cannot use a result for a
            // template that is no longer open.
            RemoveTranslationMetadataFromCache(templateFilePath);
            Logger.Log.RemoveTemplateFromTranslationServices(templateFilePath);
        }

        /// <summary>
        /// Perform an initial update of a template's metadata. The initial update includes sending the template metadata and any templates it references to the Workspace Services.
        /// </summary>
        /// <param name="templateFilePath">The path to the template to update.</param>
        /// <exception cref="ArgumentNullException">Thrown when 'templateFilePath' is null.</exception>
        /// <exception cref="ArgumentException">Thrown when 'templateFilePath' is white space.</exception>
        public async void DoInitialUpdate(string templateFilePath)
        {
            ThrowIfDisposed();
            ThrowIfNotUIThread();

            if (templateFilePath == null)
            {
                throw new ArgumentNullException("templateFilePath");
            }
            if (String.IsNullOrWhiteSpace(templateFilePath))
            {
                throw new ArgumentException("Template file path cannot be white space.", "templateFilePath");
            }

            var templateInfo = GetTemplateInfo(templateFilePath);

            try
            {
                var incrementallyTranslatedTemplate = await templateInfo.TemplateTracker.GetUpToDateInterviewAsync(templateInfo.Model.GetTemplateFieldSnapshot());
                // The continuation must resume on the UI thread, because the dictionary and cache
                // used below are not synchronized.
                ThrowIfNotUIThread();
                TranslationMetadata translationMetadata = new TranslationMetadata(Util.GetFileTimeStamp(templateFilePath), incrementallyTranslatedTemplate, templateInfo.GeneratedFiles);
                List<Task> tasks = new List<Task>();
                if (translationMetadata.HasErrors == false)
                {
                    // Save the interview file and store a new manifest.
                    tasks.Add(SaveInterviewAsync(templateInfo.InterviewFilePath, translationMetadata));
                    tasks.Add(SaveManifestAsync(templateInfo.ManifestFilePath, translationMetadata));
                }
                // Metadata is sent only when there is no previous send, or when the new
                // TranslationTime is later; a null TranslationTime becomes the default DateTime
                // and so never counts as newer. The last-sent value is set before the send
                // finishes, so a failed send is not retried by the next update.
                if (templateInfo.LastSentTranslationMetadata == null || translationMetadata.TranslationTime.GetValueOrDefault() > templateInfo.LastSentTranslationMetadata.TranslationTime)
                {
                    // The translation metadata has changed since the last time it was sent, so send the new value.
                    tasks.Add(SendMetadataToWorkspaceServicesAsync(translationMetadata));
                    templateInfo.LastSentTranslationMetadata = translationMetadata; // update last sent value
                }
                await Task.WhenAll(tasks);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }

        /// <summary>
        /// Begin updating a template's interview on a background thread.
        /// </summary>
        /// <param name="templateFilePath">The path to the template to update.</param>
        /// <exception cref="ArgumentNullException">Thrown when 'templateFilePath' is null.</exception>
        /// <exception cref="ArgumentException">Thrown when 'templateFilePath' is white space.</exception>
        public async void BeginUpdate(string templateFilePath)
        {
            ThrowIfDisposed();
            ThrowIfNotUIThread();

            if (templateFilePath == null)
            {
                throw new ArgumentNullException("templateFilePath");
            }
            if (String.IsNullOrWhiteSpace(templateFilePath))
            {
                throw new ArgumentException("Template file path cannot be white space.", "templateFilePath");
            }

            Logger.Log.BeginInterviewUpdate(templateFilePath);
            var templateInfo = GetTemplateInfo(templateFilePath);
            try
            {
                await templateInfo.TemplateTracker.GetUpToDateInterviewAsync(templateInfo.Model.GetTemplateFieldSnapshot());
                ThrowIfNotUIThread();
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }

        /// <summary>
        /// Save the template-related files (the template file, any related components, and the interview) for a template. The interview file is saved synchronously on the current thread.
        /// </summary>
        /// <param name="templateFilePath">The path to the template to save.</param>
        /// <exception cref="ArgumentNullException">Thrown when 'templateFilePath' is null.</exception>
        /// <exception cref="ArgumentException">Thrown when 'templateFilePath' is white space.</exception>
        public void SaveTemplateRelatedFiles(string templateFilePath)
        {
            ThrowIfDisposed();
            ThrowIfNotUIThread();

            if (templateFilePath == null)
            {
                throw new ArgumentNullException("templateFilePath");
            }
            if (String.IsNullOrWhiteSpace(templateFilePath))
            {
                throw new ArgumentException("Template file path cannot be white space.", "templateFilePath");
            }

            Logger.Log.SaveRelatedFilesSynchronously(templateFilePath);
            var templateInfo = GetTemplateInfo(templateFilePath);
            SaveComponents(templateInfo);
            var incrementallyTranslatedTemplate = templateInfo.TemplateTracker.GetUpToDateInterview(templateInfo.Model.GetTemplateFieldSnapshot());
            TranslationMetadata translationMetadata = new TranslationMetadata(Util.GetFileTimeStamp(templateFilePath), incrementallyTranslatedTemplate, templateInfo.GeneratedFiles);
            if (translationMetadata.HasErrors == false)
            {
                // Save the interview file and store a new manifest.
                SaveInterview(templateInfo.InterviewFilePath, translationMetadata);
                SaveManifest(templateInfo.ManifestFilePath, translationMetadata);
            }
        }

        /// <summary>
        /// Save the template-related files (the template file, any related components, and the interview) for a template asynchronously. The interview file is saved on a background thread.
        /// </summary>
        /// <param name="templateFilePath">The path to the template to save.</param>
        /// <exception cref="ArgumentNullException">Thrown when 'templateFilePath' is null.</exception>
        /// <exception cref="ArgumentException">Thrown when 'templateFilePath' is white space.</exception>
        /// <returns>Task - an awaitable object.</returns>
        public async Task SaveTemplateRelatedFilesAsync(string templateFilePath)
        {
            ThrowIfDisposed();
            ThrowIfNotUIThread();

            if (templateFilePath == null)
            {
                throw new ArgumentNullException("templateFilePath");
            }
            if (String.IsNullOrWhiteSpace(templateFilePath))
            {
                throw new ArgumentException("Template file path cannot be white space.", "templateFilePath");
            }

            Logger.Log.SaveRelatedFilesAsynchronously(templateFilePath);
            var templateInfo = GetTemplateInfo(templateFilePath);
            var translationTask = templateInfo.TemplateTracker.GetUpToDateInterviewAsync(templateInfo.Model.GetTemplateFieldSnapshot());
            await Task.WhenAll(SaveComponentsAsync(templateInfo.ComponentRepositoryContext), translationTask);
            ThrowIfNotUIThread();
            // A canceled or faulted translation makes the WhenAll above throw before this point,
            // so this check only guards the RanToCompletion case; anything else saves and sends
            // nothing.
            if (translationTask.Status == TaskStatus.RanToCompletion)
            {
                TranslationMetadata translationMetadata = new TranslationMetadata(Util.GetFileTimeStamp(templateFilePath), translationTask.Result, templateInfo.GeneratedFiles);

                List<Task> tasks = new List<Task>();
                if (translationMetadata.HasErrors == false)
                {
                    // Save the interview file and store a new manifest.
                    tasks.Add(SaveInterviewAsync(templateInfo.InterviewFilePath, translationMetadata));
                    tasks.Add(SaveManifestAsync(templateInfo.ManifestFilePath, translationMetadata));
                }
                if (templateInfo.LastSentTranslationMetadata == null || translationMetadata.TranslationTime.GetValueOrDefault() > templateInfo.LastSentTranslationMetadata.TranslationTime)
                {
                    // The translation metadata has changed since the last time it was sent, so send the new value.
                    tasks.Add(SendMetadataToWorkspaceServicesAsync(translationMetadata));
                    templateInfo.LastSentTranslationMetadata = translationMetadata; // update last sent value
                }
                await Task.WhenAll(tasks);
            }
        }

        /// <summary>
        /// Prepare template test files, saving the template, its components, and its interview, along with all of the templates and components that are referenced recursively. (This is the typical update used in preparation for generating a document.)
        /// </summary>
        /// <param name="templateFilePath">The path of the template to generate.</param>
        /// <exception cref="ArgumentNullException">Thrown when 'templateFilePath' is null.</exception>
        /// <exception cref="ArgumentException">Thrown when 'templateFilePath' is white space.</exception>
        /// <returns>True if the files were successfully prepared. Otherwise false.</returns>
        public async Task<bool> PrepareTestFilesAsync(string templateFilePath)
        {
            ThrowIfDisposed();
            ThrowIfNotUIThread();

            if (templateFilePath == null)
            {
                throw new ArgumentNullException("templateFilePath");
            }
            if (String.IsNullOrWhiteSpace(templateFilePath))
            {
                throw new ArgumentException("Template file path cannot be white space.", "templateFilePath");
            }

            Logger.Log.SaveTemplateAndRelatedFiles(templateFilePath);

            // Every tracked template is retranslated before the recursive walk, and its cached
            // metadata is dropped first so the walk cannot reuse a result from before this call.
            var translationTasks = _templateInfo.Values.Select(ti =>
            {
                RemoveTranslationMetadataFromCache(ti.FilePath);
                return ti.TemplateTracker.GetUpToDateInterviewAsync(ti.Model.GetTemplateFieldSnapshot());
            }).ToArray();
            // This blocks the calling UI thread until every tracked template has finished
            // translating; the results are then read through Result in the same order as
            // _templateInfo.Values.
            Task.WaitAll(translationTasks);

            var translationMetadataSnapshot = TranslationMetadataCache.ToImmutable();
            var translationInfoSnapshot = ImmutableDictionary.CreateRange(GetTranslationInfoSnapshot(translationTasks.Select(tt => tt.Result)));
            var visitedTemplates = ImmutableHashSet.Create(StringComparer.OrdinalIgnoreCase, templateFilePath);
            var translationMetadata = await UpdateMetadataRecursiveAsync(templateFilePath, translationMetadataSnapshot, translationInfoSnapshot, visitedTemplates);

            ThrowIfNotUIThread();
            bool saveSuccessful = true;
            // Files are written only when every template in the referenced tree translated without
            // errors; otherwise nothing is saved and the method still returns true.
            if (translationMetadata.All(tm => tm.HasErrors == false))
            {
                // Each open template is paired with its own entry in the recursive result,
                // matching paths case-insensitively. Templates in the tree that are not open here
                // are skipped.
                var controlTrackers = _templateInfo.Values
                    .SelectMany(ti => translationMetadata, (ti, tm) => new { ti, tm })
                    .Where(a => a.ti.FilePath.Equals(a.tm.TemplateFilePath, StringComparison.OrdinalIgnoreCase))
                    .Select(a => new { a.ti, a.tm });
                var saveTasks = new List<Task>();
                foreach (var ct in controlTrackers)
                {
                    // The first template file that fails to save stops the loop, but the save and
                    // send tasks queued for earlier templates are still awaited.
                    if (ct.ti.Model.SaveTemplateFile() == false)
                    {
                        saveSuccessful = false;
                        break;
                    }
                    await SaveComponentsAsync(ct.ti.ComponentRepositoryContext);
                    // Save the interview file and store a new manifest.
                    saveTasks.Add(SaveInterviewAsync(ct.ti.InterviewFilePath, ct.tm));
                    saveTasks.Add(SaveManifestAsync(ct.ti.ManifestFilePath, ct.tm));

                    if (ct.ti.LastSentTranslationMetadata == null || ct.tm.TranslationTime.GetValueOrDefault() > ct.ti.LastSentTranslationMetadata.TranslationTime)
                    {
                        // The translation metadata has changed since the last time it was sent, so send the new value.
                        var sendTranslationMetadata = UpdateLastModifiedTimes(ct.tm);
                        saveTasks.Add(SendMetadataToWorkspaceServicesAsync(sendTranslationMetadata));
                        ct.ti.LastSentTranslationMetadata = sendTranslationMetadata; // update last sent value
                    }
                }
                await Task.WhenAll(saveTasks);
            }
            return saveSuccessful;
        }

        /// <summary>
        /// Refresh the last modified times of the template, its configuration file and its component file when any of them is newer on disk.
        /// </summary>
        /// <param name="translationMetadata">The translation metadata to check.</param>
        /// <returns>The same translation metadata if nothing changed, otherwise a copy with the newer times.</returns>
        private TranslationMetadata UpdateLastModifiedTimes(TranslationMetadata translationMetadata)
        {
            DateTime? templateFileTime = Util.GetFileTimeStamp(translationMetadata.TemplateFilePath);
            DateTime? configFileTime = Util.GetFileTimeStamp(translationMetadata.TemplateFilePath + Util.GetFileExt(FileType.ConfigFile));
            DateTime? componentFileTime = Util.GetFileTimeStamp(translationMetadata.EffectiveCmpFilePath);
            // Each comparison is false when either side is null, so a missing file never triggers
            // a refresh on its own.
            if (templateFileTime > translationMetadata.TemplateFileLastModifiedTime
                || configFileTime > translationMetadata.ConfigFileLastModifiedTime
                || componentFileTime > translationMetadata.ComponentFileLastModifiedTime)
            {
                return new TranslationMetadata(translationMetadata, templateFileTime, configFileTime, componentFileTime);
            }
            return translationMetadata;
        }

        /// <summary>
        /// Find the <see cref="ITemplateRepositoryContext" /> for a single template, identified by its file path.
        /// </summary>
        /// <param name="templateFilePath">The path to the template for which to find an <see cref="ITemplateRepositoryContext" />.</param>
        /// <returns>The <see cref="ITemplateRepositoryContext" /> for the indicated template, or null if the translation service is not currently managing the template.</returns>
        public ITemplateRepositoryContext FindTemplateRepositoryContext(string templateFilePath)
        {
            ThrowIfDisposed();
            ThrowIfNotUIThread();

            if (templateFilePath == null)
            {
                throw new ArgumentNullException("templateFilePath");
            }
            TemplateInfo templateInfo;
            if (_templateInfo.TryGetValue(templateFilePath, out templateInfo) == false)
            {
                return null;
            }
            return templateInfo.TemplateRepositoryContext;
        }

        public TemplateTracker? FindTemplateTracker(string templateFilePath)
        {
            ThrowIfDisposed();
            ThrowIfNotUIThread();

            if (templateFilePath == null)
            {
                throw new ArgumentNullException("templateFilePath");
            }
            TemplateInfo templateInfo;
            if (_templateInfo.TryGetValue(templateFilePath, out templateInfo) == false)
            {
                return null;
            }
            return templateInfo.TemplateTracker;
        }

        #endregion // ITemplateTranslationService implementation

        #region ComponentTranslationService overrides

        #region Disposing functionality

        protected override void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing)
                {
                    // dispose managed resources
                    TrackingDatabaseManager.Instance.ExternalTemplateChanged -= OutOfProcessTemplateChanged;
                }

                // Call base class implementation
                base.Dispose(disposing);
            }
        }

        #endregion // Disposing functionality

        #endregion // ComponentTranslationService overrides

        #region Helper functions

        private TemplateInfo GetTemplateInfo(string templateFilePath)
        {
            TemplateInfo templateInfo;
            if (_templateInfo.TryGetValue(templateFilePath, out templateInfo) == false)
            {
                throw new ArgumentOutOfRangeException(
                    "The template file path '" + templateFilePath + "' is not being managed by the template translation service.",
                    "templateFilePath");
            }
            return templateInfo;
        }

        private IEnumerable<KeyValuePair<string, TranslationInfo>> GetTranslationInfoSnapshot(IEnumerable<IncrementallyTranslatedTemplate> translatedTemplates)
        {
            // Zip pairs the results with _templateInfo.Values by position, so the sequence passed
            // in must come from the same dictionary enumeration with no Add or Remove in between.
            // Zip also stops at the shorter of the two sequences.
            return _templateInfo.Values.Zip(translatedTemplates, (ti, tt) => new KeyValuePair<string, TranslationInfo>(ti.FilePath, new TranslationInfo(tt, ti.GeneratedFiles)));
        }

        private void SaveComponents(TemplateInfo templateInfo)
        {
            try
            {
                if (templateInfo.TemplateRepositoryContext.IsModified)
                {
                    templateInfo.TemplateRepositoryContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                throw new ComponentFileSaveException(templateInfo.ComponentRepositoryContext.FilePath, ex);
            }
        }

        private void SaveInterview(string interviewFilePath, TranslationMetadata translationMetadata)
        {
            // The write is skipped when the file on disk is as new as the translation or newer.
            // This comparison assumes TranslationTime is in UTC, the same as GetLastWriteTimeUtc.
            if (File.Exists(interviewFilePath) == false
                    || translationMetadata.TranslationTime.GetValueOrDefault() > File.GetLastWriteTimeUtc(interviewFilePath))
            {
                Logger.Log.SaveInterview(interviewFilePath);
                IncrementalTemplateTranslator.WriteInterviewJavaScript(interviewFilePath, translationMetadata.InterviewJavaScript);
            }
        }
        private void SaveManifest(string manifestFilePath, TranslationMetadata translationMetadata)
        {
            if (File.Exists(manifestFilePath) == false
                    || translationMetadata.TranslationTime.GetValueOrDefault() > File.GetLastWriteTimeUtc(manifestFilePath))
            {
                Logger.Log.SaveManifest(manifestFilePath);
                IncrementalTemplateTranslator.WriteTemplateManifest(manifestFilePath, translationMetadata);
            }
        }

        private async Task SendMetadataToWorkspaceServicesAsync(TranslationMetadata translationMetadata)
        {
            // Close runs only after a successful call. Any failure aborts the channel before
            // rethrowing, so that disposal does not throw a second error over the first one.
            using (TemplateComponentTrackingClient proxy = new TemplateComponentTrackingClient())
            {
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                try
                {
                    Logger.Log.SendingMetadata(translationMetadata.TemplateFilePath);
                    await proxy.AddOrUpdateTemplateMetadataAsync(Path.GetDirectoryName(translationMetadata.TemplateFilePath), translationMetadata.ToTranslationMetadataDTO(), false)
                               .ConfigureAwait(false);
                    proxy.Close();
                }
                catch
                {
                    proxy.Abort();
                    throw;
                }
                finally
                {
                    stopWatch.Stop();
                    // The elapsed time is turned into milliseconds: ticks times 1000 divided by
                    // the Stopwatch frequency. For example, 25,000,000 ticks at 10,000,000 per
                    // second gives "2,500.00".
                    Logger.Log.ReturnFromSendingMetadata(translationMetadata.TemplateFilePath, string.Format("{0:0,0.00}", (1000.0 * stopWatch.ElapsedTicks) / Stopwatch.Frequency));
                }
            }
        }

        private void TemplateTracker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IncrementallyTranslatedTemplate")
            {
                var tracker = (TemplateTracker)sender;
                Logger.Log.InProcessTemplateChange(tracker.FilePath);
                UpdateMetadataRecursive(tracker.FilePath);
            }
        }

        private void OutOfProcessTemplateChanged(string templateFilePath)
        {
            ThrowIfNotUIThread();
            // Changes reported for templates open in this process are skipped here because their
            // own tracker events already refresh them.
            bool isInThisProcess = _templateInfo.Values.Any(ti => ti.FilePath.Equals(templateFilePath, StringComparison.OrdinalIgnoreCase));
            // Only changes to a template that some open template references lead to an update; the
            // test reads each model's last stored metadata.
            bool isReferenced = _templateInfo.Values.Any(ti => ti.Model.TranslationMetadata.Any(tm => tm.TemplateFilePath.Equals(templateFilePath, StringComparison.OrdinalIgnoreCase)));
            if (!isInThisProcess && isReferenced)
            {
                Logger.Log.OutOfProcessTemplateChange(templateFilePath);
                UpdateMetadataRecursive(templateFilePath);
            }
        }

        /// <summary>
        /// This is async void, so every exception must be caught here; one that got out would be
        /// raised on the synchronization context and could not be observed by any caller.
        /// </summary>
        private async void UpdateMetadataRecursive(string templateFilePath)
        {
            try
            {
                RemoveTranslationMetadataFromCache(templateFilePath);
                // BackgroundWork is awaited for every tracked template, not just the changed one,
                // because the snapshot built below needs a finished result for each of them.
                var translationTasks = _templateInfo.Values.Select(ti => ti.TemplateTracker.BackgroundWork).ToArray();
                // This waits synchronously while still on the UI thread, before the first await of
                // this async void method.
                Task.WaitAll(translationTasks);

                var translationMetadataSnapshot = TranslationMetadataCache.ToImmutable();
                var translationInfoSnapshot = ImmutableDictionary.CreateRange(GetTranslationInfoSnapshot(translationTasks.Select(tt => tt.Result)));
                var visitedTemplates = ImmutableHashSet.Create(StringComparer.OrdinalIgnoreCase, templateFilePath);

                await UpdateMetadataRecursiveAsync(templateFilePath, translationMetadataSnapshot, translationInfoSnapshot, visitedTemplates);
            }
            catch (FaultException<ExceptionDetail> faultException)
            {
                // Note: I had to resort to hiding the messages in a log file because the List View needs to have
                //       a design time data source and there doesn't seem to be a good way to push the error information.
                Logger.Log.FaultException(faultException.Detail.Type, faultException.Detail.Message, faultException.Detail.StackTrace);
            }
            catch (Exception ex)
            {
                // Note: I had to resort to hiding the messages in a log file because the List View needs to have
                //       a design time data source and there doesn't seem to be a good way to push the error information.
                Logger.Log.Exception(ex);
            }
        }

        /// <summary>
        /// The bridge from the UI thread to the thread that does the work. 
        /// </summary>
        /// <param name="templateFilePath">The path to the template to update.</param>
        /// <param name="translationInfoSnapshot">The snapshot dictionary of the translation service's translation info snapshots, which are used in determining the number of templates that have already been translated.</param>
        /// <param name="visitedTemplates">The set of template file paths that have already been visited.</param>
        /// <returns>A task to complete when the work is done.</returns>
        private async Task<IEnumerable<TranslationMetadata>> UpdateMetadataRecursiveAsync(string templateFilePath,
            ImmutableDictionary<string, TranslationMetadata> translationMetadataSnapshot,
            ImmutableDictionary<string, TranslationInfo> translationInfoSnapshot,
            ImmutableHashSet<string> visitedTemplates,
            CancellationToken cancellationToken = default)
        {
            ThrowIfNotUIThread();

            Logger.Log.BeginMetadataUpdate(templateFilePath);
            // The updater awaits with ConfigureAwait(false), but this await resumes on the
            // captured context, and the check after it enforces that.
            var translationMetadata = await InterviewUpdater.UpdateAsync(templateFilePath, translationMetadataSnapshot, translationInfoSnapshot, cancellationToken);
            ThrowIfNotUIThread();

            foreach (var tm in translationMetadata)
            {
                AddTranslationMetadataToCache(tm);
            }

            TemplateInfo ti;
            if (_templateInfo.TryGetValue(templateFilePath, out ti))
            {
                // Only a template open in this process stores the result on its model. That stored
                // list is what the reference lookups below and in OutOfProcessTemplateChanged
                // read.
                ti.Model.TranslationMetadata = translationMetadata;
            }

            // This finds the open templates that are not yet visited and whose cached metadata
            // lists the changed template, so they refresh in turn. For example, if A references B
            // and B changes, A is found here and updated with a fresh cache snapshot.
            var referencedTemplateFilePaths = _templateInfo.Values
                    .Where(ti => !visitedTemplates.Contains(ti.FilePath))
                    .SelectMany(ti => ti.Model.TranslationMetadata, (ti, tm) => new { ti, tm })
                    .Where(a => a.tm.TemplateFilePath.Equals(templateFilePath, StringComparison.OrdinalIgnoreCase))
                    .Select(a => a.ti.FilePath).ToList();
            if(referencedTemplateFilePaths.Count > 0)
            {
                // The referencing templates are added to the visited set before the parallel calls
                // start, so sibling branches and cycles do not update the same template twice.
                visitedTemplates = visitedTemplates.Union(referencedTemplateFilePaths);
                // Each child gets a new ToImmutable snapshot, so it sees the metadata that was
                // just added for the changed template instead of the snapshot this call received.
                await Task.WhenAll(referencedTemplateFilePaths.Select(filePath => UpdateMetadataRecursiveAsync(filePath, TranslationMetadataCache.ToImmutable(), translationInfoSnapshot, visitedTemplates, cancellationToken)));
                ThrowIfNotUIThread();
            }

            Logger.Log.EndMetadataUpdate(templateFilePath);
            return translationMetadata;
        }

        private void AddTranslationMetadataToCache(TranslationMetadata translationMetadata)
        {
            ThrowIfNotUIThread();

            TranslationMetadata existingTranslationMetadata;
            if (TranslationMetadataCache.TryGetValue(translationMetadata.TemplateFilePath, out existingTranslationMetadata))
            {
                // An entry is replaced only by strictly newer metadata, so an older result that
                // finishes late does not overwrite a newer one. A null time counts as the default
                // DateTime.
                if (translationMetadata.TranslationTime.GetValueOrDefault()
                    > existingTranslationMetadata.TranslationTime.GetValueOrDefault())
                {
                    TranslationMetadataCache[translationMetadata.TemplateFilePath] = translationMetadata;
                }
            }
            else
            {
                TranslationMetadataCache.Add(translationMetadata.TemplateFilePath, translationMetadata);
            }
        }
        
        private void RemoveTranslationMetadataFromCache(string templateFilePath)
        {
            ThrowIfNotUIThread();

            TranslationMetadataCache.Remove(templateFilePath);
        }

        #endregion // Helper functions

        #region TemplateInfo class

        private sealed class TemplateInfo : IDisposable
        {
            public TemplateInfo(ITranslationTemplateModel model, TemplateTracker templateTracker)
            {
                if (model == null)
                {
                    throw new ArgumentNullException("model");
                }
                if (templateTracker == null)
                {
                    throw new ArgumentNullException("templateTracker");
                }
                Model = model;
                TemplateTracker = templateTracker;
                // The interview and manifest paths are derived from the template's directory, so
                // they stay fixed for the life of this info even if the model's path changes
                // later.
                var generatedFilesPath = AuthorWorkspaceUtilities.GetGeneratedFilesPath(Path.GetDirectoryName(FilePath));
                InterviewFilePath = IncrementalTemplateTranslator.GetInterviewFilePath(FilePath, generatedFilesPath, false);
                ManifestFilePath = IncrementalTemplateTranslator.GetManifestFilePath(FilePath, generatedFilesPath, false);
                GeneratedFiles = ImmutableArray.Create(
                    new FileDependency(InterviewFilePath, FileDependencyType.Interview),
                    new FileDependency(ManifestFilePath, FileDependencyType.Manifest));
            }

            #region IDisposable support

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool disposing)
            {
                if (_disposed == false)
                {
                    if (disposing)
                    {
                        // dispose managed resources
                        TemplateTracker.Dispose();
                    }
                    _disposed = true;
                }
            }

            #endregion // IDisposable support

            #region Helper stuff

            public string FilePath
            {
                get { return TemplateRepositoryContext.FilePath; }
            }

            public ITemplateRepositoryContext TemplateRepositoryContext
            {
                get { return Model.TemplateRepositoryContext; }
            }

            public IComponentRepositoryContext ComponentRepositoryContext
            {
                get { return Model.ComponentRepositoryContext; }
            }

            /// <summary>
            /// (Not always up-to-date) This object holds all of the info about this template.
            /// </summary>
            public ITranslationTemplateModel Model { get; }

            /// <summary>
            /// The tracker object that manages the incremental translation.
            /// </summary>
            public TemplateTracker TemplateTracker { get; }

            /// <summary>
            /// A copy of the last template translation that was sent to workspace services.
            /// </summary>
            public TranslationMetadata LastSentTranslationMetadata { get; set; }

            /// <summary>
            /// The path of the interview file.
            /// </summary>
            public string InterviewFilePath { get; }

            /// <summary>
            /// The path of the manifest file.
            /// </summary>
            public string ManifestFilePath { get; }

            /// <summary>
            /// The interview file and the other, related template artifacts.
            /// </summary>
            public IEnumerable<FileDependency> GeneratedFiles { get; }

            bool _disposed = false;

            /// <summary>
            /// The thread that creates this info is recorded as the UI thread for the checks below.
            /// </summary>
            private readonly int _tid = Thread.CurrentThread.ManagedThreadId;

            private bool IsUIThread()
            {
                return _tid == Thread.CurrentThread.ManagedThreadId;
            }

            private void ThrowIfNotUIThread()
            {
                if (IsUIThread() == false)
                {
                    throw new InvalidOperationException("This function must be called from the UI thread.");
                }
            }

            private void ThrowIfDisposed()
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("Attempt to use a Disposed() '" + this.GetType().FullName + "' for the template info of '" + FilePath + "'.");
                }
            }

            #endregion // Helper stuff
        }

        #endregion // TemplateInfo class

        private sealed class TranslationInfo
        {
            internal TranslationInfo(IncrementallyTranslatedTemplate translatedTemplate, IEnumerable<FileDependency> generatedFiles)
            {
                TranslatedTemplate = translatedTemplate;
                GeneratedFiles = generatedFiles;
            }

            internal IncrementallyTranslatedTemplate TranslatedTemplate { get; }
            internal IEnumerable<FileDependency> GeneratedFiles { get; }
        }

        private sealed class InterviewUpdater
        {
            /// <returns>The translation metadata for all of the templates that were referenced.</returns>
            /// <exception cref="ArgumentNullException">Thrown when 'templateFilePath' is null.</exception>
            /// <exception cref="ArgumentException">Thrown when 'templateFilePath' is white space.</exception>
            /// <exception cref="ArgumentNullException">Thrown when 'translationMetadataSnapshot' is null.</exception>
            /// <exception cref="ArgumentNullException">Thrown when 'translationInfoSnapshot' is null.</exception>
            internal static Task<IEnumerable<TranslationMetadata>> UpdateAsync(string templateFilePath,
                ImmutableDictionary<string, TranslationMetadata> translationMetadataSnapshot,
                ImmutableDictionary<string, TranslationInfo> translationInfoSnapshot,
                CancellationToken cancellationToken = default, IProgress<string> progress = null)
            {
                if (templateFilePath == null)
                {
                    throw new ArgumentNullException("templateFilePath");
                }
                if (String.IsNullOrWhiteSpace(templateFilePath))
                {
                    throw new ArgumentException("Template file path cannot be white space.", "templateFilePath");
                }
                if (translationMetadataSnapshot == null)
                {
                    throw new ArgumentNullException("translationMetadataSnapshot");
                }
                if (translationInfoSnapshot == null)
                {
                    throw new ArgumentNullException("translationInfoSnapshot");
                }

                var interviewUpdater = new InterviewUpdater(translationMetadataSnapshot, translationInfoSnapshot);
                // The root path starts out as visited, so a template that references itself is not
                // translated again.
                return interviewUpdater.UpdateInterviewAsync(templateFilePath, ImmutableHashSet.Create(StringComparer.OrdinalIgnoreCase, templateFilePath), cancellationToken, progress);
            }

            private InterviewUpdater(ImmutableDictionary<string, TranslationMetadata> translationMetadataSnapshot, ImmutableDictionary<string, TranslationInfo> translationInfoSnapshot)
            {
                _translationMetadataSnapshots = translationMetadataSnapshot;
                _translationInfoSnapshots = translationInfoSnapshot;
                // The per-run cache lets a template that is reached through several branches be
                // translated only once during one update.
                _translationMetadataCache = new AsyncCacheExt<string, TranslationMetadata, string>(StringComparer.OrdinalIgnoreCase, TranslateTemplateAsync);
            }

            /// <summary>
            /// Update the interview for an entire template.
            /// </summary>
            /// <param name="templateFilePath">The path to the template.</param>
            /// <param name="visitedTemplates">The template paths that have already been visited.</param>
            /// <param name="cancellationToken">The optional cancellation token for passing a cancellation signal.</param>
            /// <param name="progress">The optional progress reporter. This gets called on the non-UI thread.</param>
            /// <returns>The translation metadata for all of the templates that were referenced.</returns>
            private async Task<IEnumerable<TranslationMetadata>> UpdateInterviewAsync(string templateFilePath,
                ImmutableHashSet<string> visitedTemplates,
                CancellationToken cancellationToken, IProgress<string> progress)
            {
                TranslationMetadata translationMetadata;
                // Preset snapshot metadata is used as it is, so the service is not called for
                // templates that were already cached.
                if (_translationMetadataSnapshots.TryGetValue(templateFilePath, out translationMetadata))
                {
                    Logger.Log.UsingPresetTemplateMetadata(templateFilePath);
                }
                else
                {
                    // attempt to get the template by talking to the translation web service code
                    try
                    {
                        translationMetadata = await _translationMetadataCache[templateFilePath, cancellationToken, progress].ConfigureAwait(false);
                    }
                    catch (FaultException<InvalidTemplateFault>)
                    {
                        // An invalid template contributes nothing, and therefore neither do its
                        // references.
                        return Enumerable.Empty<TranslationMetadata>();
                    }
                    catch (FaultException<ExceptionDetail> faultException)
                    {
                        // Note: I had to resort to hiding the messages in a log file because the List View needs to have
                        //       a design time data source and there doesn't seem to be a good way to push the error information.
                        Logger.Log.FaultException(faultException.Detail.Type, faultException.Detail.Message, faultException.Detail.StackTrace);
                        // A fault becomes an error entry for that template, so the rest of the
                        // tree still updates.
                        return new TranslationMetadata[] { new TranslationMetadata(default, templateFilePath, "An error occurred while retrieving template details") };
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                }

                var referencedTemplateFilePaths = translationMetadata.ReferencedTemplateFilePaths.Where(filePath => !visitedTemplates.Contains(filePath)).ToList();
                if (referencedTemplateFilePaths.Count > 0)
                {
                    // Referenced paths are marked visited before the branches run in parallel,
                    // which stops cycles and sibling repeats; Distinct then removes duplicates
                    // that are the same instance.
                    visitedTemplates = visitedTemplates.Union(referencedTemplateFilePaths);
                    var subTranslationMetadata = await Task.WhenAll(referencedTemplateFilePaths.Select(filePath => UpdateInterviewAsync(filePath, visitedTemplates, cancellationToken, progress))).ConfigureAwait(false);
                    cancellationToken.ThrowIfCancellationRequested();
                    return new TranslationMetadata[] { translationMetadata }
                        .Concat(subTranslationMetadata.SelectMany(tm => tm)).Distinct();
                }

                return new TranslationMetadata[] { translationMetadata };
            }

            private Task<TranslationMetadata> TranslateTemplateAsync(string templateFilePath, CancellationToken cancellationToken, IProgress<string> progress, object factoryParam)
            {
                TranslationInfo info;
                // A template open in this process is translated from memory, which may differ from
                // the copy on disk.
                if (_translationInfoSnapshots.TryGetValue(templateFilePath, out info))
                {
                    // Template is being edited in this process, so we want to use the in-memory copy, which may be different than what's on disk.
                    return Task.FromResult(GetInProcessTranslation(templateFilePath, info));
                }
                
                // Nothing found in this AppDomain, so consult out-of-process sources (Workspace Services).
                return GetOutOfProcessTranslationAsync(templateFilePath, progress);
            }

            private TranslationMetadata GetInProcessTranslation(string templateFilePath, TranslationInfo translationInfo)
            {
                if (translationInfo == null)
                {
                    // A null entry yields metadata with a null time, so
                    // AddTranslationMetadataToCache treats it as older than any real result.
                    return new TranslationMetadata(null, templateFilePath, "Translation in progress");
                }
                return new TranslationMetadata(Util.GetFileTimeStamp(templateFilePath), translationInfo.TranslatedTemplate, translationInfo.GeneratedFiles);
            }

            private async Task<TranslationMetadata> GetOutOfProcessTranslationAsync(string templateFilePath, IProgress<string> progress)
            {
                // Use the translation service to get the metadata
                using (TemplateComponentTrackingClient proxy = new TemplateComponentTrackingClient())
                {
                    try
                    {
                        Logger.Log.ServiceCallToTranslateTemplate(templateFilePath);
                        var translationMetadataDTO = await proxy.GetTemplateMetadataAsync(Path.GetDirectoryName(templateFilePath), Path.GetFileName(templateFilePath)).ConfigureAwait(false);
                        proxy.Close();
                        Logger.Log.ReturnFromServiceCallToTranslateTemplate(templateFilePath);
                        // A null reply becomes an error entry stamped with the current UTC time
                        // instead of a null result.
                        return translationMetadataDTO != null
                            ? translationMetadataDTO.ToTranslationMetadata()
                            : new TranslationMetadata(DateTime.UtcNow, templateFilePath, "Failed to get translation metadata from developmemt services");
                    }
                    catch
                    {
                        proxy.Abort();
                        throw;
                    }
                }
            }

            private ImmutableDictionary<string, TranslationMetadata> _translationMetadataSnapshots;
            private ImmutableDictionary<string, TranslationInfo> _translationInfoSnapshots;
            private AsyncCacheExt<string, TranslationMetadata, string> _translationMetadataCache;
        }
    }
}
