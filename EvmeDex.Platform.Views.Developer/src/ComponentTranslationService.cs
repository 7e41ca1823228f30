/*
 * Keeps one shared ComponentTracker per component file path and, for paths registered through Add,
 * a ComponentInfo that records the generated interview and manifest paths. GetComponentTracker
 * creates and caches the trackers and registers them with a ComponentReferenceManager. Add layers
 * a registration on top of a tracker, and Remove deletes that registration's two generated files
 * before releasing the tracker. A save awaits the tracker's background work and builds
 * TranslationMetadata from it; only if it has no errors are the component, interview and manifest
 * written concurrently. Tracker and registration calls must run on the thread that constructed the
 * service.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer
{
    public class ComponentTranslationService : IComponentTranslationService, IDisposable
    {
        #region Protected Instance Fields
        protected readonly IContentRepository _contentRepository;
        protected readonly IComponentReferenceManager _componentReferenceManager;
        protected bool _disposed;
        /// <summary>
        /// Read once when the service is built and handed to every tracker it creates, so changing
        /// the setting later only affects services created afterwards.
        /// </summary>
        protected readonly bool _usePrettyFormatting = Util.GetHDRegBool("Internal", "Pretty JavaScript", false);
        /// <summary>
        /// Holds only paths registered through Add, matched ignoring case, so "A.cmp" and "a.cmp"
        /// are the same entry.
        /// </summary>
        protected readonly Dictionary<string, ComponentInfo> _componentInfo = new Dictionary<string, ComponentInfo>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Filled by GetComponentTracker and shared by every caller asking for the same path; a
        /// path can have a tracker here without any entry in _componentInfo.
        /// </summary>
        protected readonly Dictionary<string, ComponentTracker> _componentTrackers = new Dictionary<string, ComponentTracker>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Captured on the constructing thread, so the service must be created on the thread that
        /// ThrowIfNotUIThread is meant to accept.
        /// </summary>
        protected readonly int _tid = Thread.CurrentThread.ManagedThreadId;
        #endregion

        #region Public Instance Constructors
        public ComponentTranslationService(IContentRepository contentRepository)
        {
            _contentRepository = contentRepository;
            _componentReferenceManager = new ComponentReferenceManager();
        }
        #endregion

        #region Public Instance Methods

        public ComponentTracker GetComponentTracker(IComponentRepositoryContext componentContext)
        {
            ThrowIfDisposed();
            ThrowIfNotUIThread();

            var filePath = componentContext.FilePath;
            ComponentTracker componentTracker;
            // A repeat call returns the cached tracker even if a different context object is
            // passed, as long as its FilePath matches ignoring case.
            if (_componentTrackers.TryGetValue(filePath, out componentTracker))
            {
                return componentTracker;
            }

            componentTracker = new ComponentTracker(componentContext, new ComponentTranslator(TranslatePartToJavascriptParser.TranslateComponent), _usePrettyFormatting);
            _componentTrackers[filePath] = componentTracker;
            // Registered with the reference manager here; ReleaseComponentTracker unregisters it
            // again before disposing it.
            _componentReferenceManager.AddComponentTracker(componentTracker);
            return componentTracker;
        }

        public void ReleaseComponentTracker(IComponentRepositoryContext componentContext)
        {
            ThrowIfDisposed();
            ThrowIfNotUIThread();

            var filePath = componentContext.FilePath;
            ComponentTracker componentTracker;
            // The tracker is torn down only when the repository reports at most one reference to
            // this context, so a context still open elsewhere keeps it; a path with no tracker is
            // ignored silently.
            if (_componentTrackers.TryGetValue(filePath, out componentTracker) && _contentRepository.GetComponentRepositoryContextReferenceCount(componentContext) <= 1)
            {
                // Unregistering comes before Dispose so the reference manager never holds a
                // disposed tracker.
                _componentReferenceManager.RemoveComponentTracker(componentTracker);
                componentTracker.Dispose();
                _componentTrackers.Remove(filePath);
            }
        }

        public ComponentTracker Add(IComponentRepositoryContext model)
        {
            ThrowIfDisposed();
            ThrowIfNotUIThread();
            if (model == null) throw new ArgumentNullException(nameof(model));

            var filePath = model.FilePath;
            // A second Add for the same path throws, although GetComponentTracker alone may be
            // called for it any number of times.
            if (_componentInfo.ContainsKey(filePath))
            {
                throw new InvalidOperationException("ComponentTranslationService already has a model for " + filePath);
            }

            // Reuses a tracker already created through GetComponentTracker for this path, if there
            // is one.
            var componentTracker = GetComponentTracker(model);
            _componentInfo[filePath] = new ComponentInfo(model, componentTracker);
            return componentTracker;
        }

        public void Remove(IComponentRepositoryContext model)
        {
            ThrowIfDisposed();
            ThrowIfNotUIThread();
            if (model == null) throw new ArgumentNullException(nameof(model));

            var filePath = model.FilePath;
            ComponentInfo componentInfo;
            if (!_componentInfo.TryGetValue(filePath, out componentInfo))
            {
                throw new InvalidOperationException("ComponentTranslationService has no model for " + filePath);
            }

            // If either delete throws, the registration and tracker are left in place because the
            // later steps do not run.
            File.Delete(componentInfo.InterviewFilePath);
            File.Delete(componentInfo.ManifestFilePath);
            _componentInfo.Remove(filePath);
            // The tracker may survive this if the repository still counts other references to the
            // context.
            ReleaseComponentTracker(model);
        }

        public Task<TranslationMetadata> SaveComponentRelatedFilesAsync(string componentFilePath, string componentName)
        {
            ThrowIfDisposed();
            ThrowIfNotUIThread();
            if (componentFilePath == null) throw new ArgumentNullException(nameof(componentFilePath));
            if (string.IsNullOrWhiteSpace(componentFilePath)) throw new ArgumentException("Component file path cannot be white space.", nameof(componentFilePath));
            if (componentName == null) throw new ArgumentNullException(nameof(componentName));
            if (string.IsNullOrWhiteSpace(componentName)) throw new ArgumentException("Component name cannot be white space.", nameof(componentName));

            Logger.Log.SaveComponentRelatedFiles(componentFilePath);
            // Throws ArgumentOutOfRangeException for a path that was never registered through Add.
            var componentInfo = GetComponentInfo(componentFilePath);
            // The overload called here repeats the name checks but does not check disposal or the
            // calling thread.
            return SaveComponentRelatedFilesAsync(componentInfo.ComponentTracker, componentName);
        }

        public async Task<TranslationMetadata> SaveComponentRelatedFilesAsync(ComponentTracker componentTracker, string componentName)
        {
            if (componentTracker == null) throw new ArgumentNullException(nameof(componentTracker));
            if (componentName == null) throw new ArgumentNullException(nameof(componentName));
            if (string.IsNullOrWhiteSpace(componentName)) throw new ArgumentException("Component name cannot be white space.", nameof(componentName));

            var testFilePath = componentTracker.ComponentRepositoryContext.FilePath;
            // Waits for the tracker's background translation to finish and wraps its result as a
            // test interview named componentName.
            var incrementallyTranslatedTemplate = IncrementallyTranslatedTemplate.CreateComponentTestInterview(await componentTracker.BackgroundWork, componentName);
            // The generated-file list is the lazy GetGeneratedFiles sequence, naming the interview
            // and manifest paths for this test file.
            var translationMetadata = new TranslationMetadata(null, incrementallyTranslatedTemplate, GetGeneratedFiles(testFilePath));
            // With errors nothing is written, but the metadata is still returned so the caller can
            // report them.
            if (!translationMetadata.HasErrors)
            {
                // The three saves run concurrently; if one throws, WhenAll faults only after all
                // three finish, so the others may already have written their files.
                await Task.WhenAll(SaveComponentsAsync(componentTracker.ComponentRepositoryContext),
                    SaveInterviewAsync(GetInterviewFilePath(testFilePath), translationMetadata),
                    SaveManifestAsync(GetManifestFilePath(testFilePath), translationMetadata));
            }
            return translationMetadata;
        }

        public IComponentReferenceObserver GetComponentReferenceObserver(string componentFilePath, string componentName, string columnName = null)
        {
            ThrowIfDisposed();
            return _componentReferenceManager.GetComponentReferenceObserver(componentFilePath, componentName, columnName);
        }

        public void RenameComponentReferenceObserver(IComponentReferenceObserver referenceObserver, string newComponentName)
        {
            ThrowIfDisposed();
            _componentReferenceManager.RenameComponentReferenceObserver(referenceObserver, newComponentName);
        }

        public void ReleaseComponentReferenceObserver(IComponentReferenceObserver referenceObserver)
        {
            ThrowIfDisposed();
            _componentReferenceManager.ReleaseComponentReferenceObserver(referenceObserver);
        }

        public async Task<IEnumerable<ComponentReference>> GetUpToDateComponentReferencesAsync(string componentFilePath, string componentName, string columnName = null)
        {
            ThrowIfDisposed();
            return await _componentReferenceManager.GetUpToDateComponentReferencesAsync(componentFilePath, componentName, columnName);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Protected Static Methods

        /// <summary>
        /// Saves only when the context reports changes; a cancelled save is swallowed, and any
        /// other failure is rethrown as ComponentFileSaveException carrying the file path.
        /// </summary>
        protected static async Task SaveComponentsAsync(IComponentRepositoryContext context)
        {
            try
            {
                if (context.IsModified)
                {
                    await context.SaveChangesAsync();
                }
            }
            catch (OperationCanceledException)
            {
                // Don't treat this as an error
            }
            catch (Exception ex)
            {
                throw new ComponentFileSaveException(context.FilePath, ex);
            }
        }

        protected static Task SaveInterviewAsync(string interviewFilePath, TranslationMetadata translationMetadata)
        {
            if (translationMetadata.HasErrors)
            {
                throw new ArgumentException("A JavaScript interview for a template with an error cannot be saved.", nameof(translationMetadata));
            }

            // Only write the JavaScript if the file is new, or the translation time is greater than the file write time
            if (!File.Exists(interviewFilePath) || (translationMetadata.TranslationTime > File.GetLastWriteTimeUtc(interviewFilePath)))
            {
                Logger.Log.SaveInterview(interviewFilePath);
                return IncrementalTemplateTranslator.WriteInterviewJavaScriptAsync(interviewFilePath, translationMetadata.InterviewJavaScript);
            }
            return Task.CompletedTask;
        }

        protected static Task SaveManifestAsync(string manifestFilePath, TranslationMetadata translationMetadata)
        {
            if (translationMetadata.HasErrors)
            {
                throw new ArgumentException("A template manifest for a template with an error cannot be saved.", nameof(translationMetadata));
            }

            // Only write the manifest if the file is new, or the translation time is greater than the file write time
            if (!File.Exists(manifestFilePath) || (translationMetadata.TranslationTime > File.GetLastWriteTimeUtc(manifestFilePath)))
            {
                Logger.Log.SaveManifest(manifestFilePath);
                return IncrementalTemplateTranslator.WriteTemplateManifestAsync(manifestFilePath, translationMetadata);
            }
            return Task.CompletedTask;
        }

        protected static string GetInterviewFilePath(string testFilePath)
        {
            if (testFilePath == null) throw new ArgumentNullException(nameof(testFilePath));
            if (string.IsNullOrWhiteSpace(testFilePath)) throw new ArgumentException("Test file path cannot be white space.", nameof(testFilePath));

            // Generated files go into a folder that AuthorWorkspaceUtilities derives from the
            // directory of the test file.
            var directory = AuthorWorkspaceUtilities.GetGeneratedFilesPath(Path.GetDirectoryName(testFilePath));
            return IncrementalTemplateTranslator.GetInterviewFilePath(testFilePath, directory);                
        }

        protected static string GetManifestFilePath(string testFilePath)
        {
            if (testFilePath == null) throw new ArgumentNullException(nameof(testFilePath));
            if (string.IsNullOrWhiteSpace(testFilePath)) throw new ArgumentException("Test file path cannot be white space.", nameof(testFilePath));

            var directory = AuthorWorkspaceUtilities.GetGeneratedFilesPath(Path.GetDirectoryName(testFilePath));
            return IncrementalTemplateTranslator.GetManifestFilePath(testFilePath, directory);
        }

        /// <summary>
        /// As an iterator, its argument checks run only when the sequence is first enumerated, not
        /// when the method is called.
        /// </summary>
        protected static IEnumerable<FileDependency> GetGeneratedFiles(string testFilePath)
        {
            if (testFilePath == null) throw new ArgumentNullException(nameof(testFilePath));
            if (string.IsNullOrWhiteSpace(testFilePath)) throw new ArgumentException("Test file path cannot be white space.", nameof(testFilePath));

            yield return new FileDependency(GetInterviewFilePath(testFilePath), FileDependencyType.Interview);
            yield return new FileDependency(GetManifestFilePath(testFilePath), FileDependencyType.Manifest);
        }
        #endregion

        #region Protected Instance Methods

        /// <summary>
        /// Only marks the service disposed; every member that calls ThrowIfDisposed throws
        /// afterwards, and repeated calls do nothing more.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        protected bool IsUIThread()
        {
            // True only on the thread that constructed the service, because _tid is captured by a
            // field initializer.
            return _tid == Thread.CurrentThread.ManagedThreadId;
        }

        protected void ThrowIfNotUIThread()
        {
            if (!IsUIThread())
            {
                throw new InvalidOperationException("This function must be called from the UI thread.");
            }
        }

        protected void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("Attempt to use a Disposed() '" + GetType().FullName + "'.");
            }
        }
        #endregion

        #region Private Instance Methods

        private ComponentInfo GetComponentInfo(string componentFilePath)
        {
            ComponentInfo componentInfo;
            if (!_componentInfo.TryGetValue(componentFilePath, out componentInfo))
            {
                throw new ArgumentOutOfRangeException("The component file path '" + componentFilePath + "' is not being managed by the component translation service.", nameof(componentFilePath));
            }
            return componentInfo;
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Caches the generated file paths for one registered model so Remove can delete exactly
        /// those files.
        /// </summary>
        protected class ComponentInfo
        {
            public ComponentInfo(IComponentRepositoryContext model, ComponentTracker componentTracker)
            {
                if (model == null) throw new ArgumentNullException(nameof(model));
                if (componentTracker == null) throw new ArgumentNullException(nameof(componentTracker));

                Model = model;
                ComponentTracker = componentTracker;
                // These paths are computed once from the model's path at registration time, while
                // FilePath keeps reading the model live.
                InterviewFilePath = GetInterviewFilePath(FilePath);
                ManifestFilePath = GetManifestFilePath(FilePath);
                // Enumerating the lazy sequence here runs its path checks now and fixes the list
                // for the lifetime of this object.
                GeneratedFiles = ImmutableArray.CreateRange(GetGeneratedFiles(FilePath));
            }

            public string FilePath => Model.FilePath;

            public IComponentRepositoryContext Model { get; }

            public ComponentTracker ComponentTracker { get; }

            public string InterviewFilePath { get; }

            public string ManifestFilePath { get; }

            public IEnumerable<FileDependency> GeneratedFiles { get; }
        }
        #endregion
    }
}
