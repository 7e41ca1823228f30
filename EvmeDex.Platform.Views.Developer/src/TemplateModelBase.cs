/*
 * Keeps a template model in step with the template translation service and runs its save sequence.
 * The model registers with the service on construction and unregisters on dispose. It caches a
 * field snapshot that FieldChanged clears before asking the service to update. A save raises
 * BeforeSave, stops if a handler cancels or the file write fails, then saves the related files
 * through the service and raises AfterSave. Subclasses supply the writing, the snapshot, the parse
 * item and undo grouping.
 */
using EvmeDex.Platform.Content;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// What every template model shares: it registers with the template translation service (which
    /// keeps its interview up to date from the field snapshot), raises the save and close events, and
    /// saves the template file with its related files. A model supplies the file writing, the field
    /// snapshot and the parse item.
    /// </summary>
    public abstract class TemplateModelBase : ITemplateModel, ITranslationTemplateModel
    {
        /// <summary>
        /// Set once by Dispose(bool); ThrowIfDisposed reads it.
        /// </summary>
        protected bool _disposed;
        private readonly ITemplateTranslationService _templateTranslationService;
        /// <summary>
        /// Null means stale: FieldChanged clears it and GetTemplateFieldSnapshot rebuilds it on the
        /// next read.
        /// </summary>
        private IImmutableList<TemplateField> _fieldSnapshot;
        /// <summary>
        /// Never null, because the setter stores an empty sequence in place of null.
        /// </summary>
        private IEnumerable<TranslationMetadata> _translationMetadata = Enumerable.Empty<TranslationMetadata>();

        protected TemplateModelBase(ITemplateRepositoryContext templateRepositoryContext, ITemplateTranslationService templateTranslationService, ISchedulerProvider schedulerProvider)
        {
            TemplateRepositoryContext = templateRepositoryContext ?? throw new ArgumentNullException(nameof(templateRepositoryContext));
            _templateTranslationService = templateTranslationService ?? throw new ArgumentNullException(nameof(templateTranslationService));
            SchedulerProvider = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            // The tracker returned on registration is kept for the model's lifetime; Dispose
            // removes the model from the service.
            TemplateTracker = _templateTranslationService.Add(this);
        }

        public event EventHandler<IBeforeCloseEventArgs> BeforeClose;
        public event EventHandler<IBeforeSaveEventArgs> BeforeSave;
        public event EventHandler AfterSave;
        public event EventHandler BeginProgramaticSave;
        public event EventHandler EndProgramaticSave;
        public event EventHandler<TranslationMetadataEventArgs> TranslationMetadataUpdated;
        public event EventHandler IsReadOnlyChanged;

        protected ISchedulerProvider SchedulerProvider { get; }

        public string TemplateFilePath => TemplateRepositoryContext.FilePath;

        /// <summary>
        /// Path.GetDirectoryName returns null when the template path is a root or is null.
        /// </summary>
        public string WorkspaceFolderPath => Path.GetDirectoryName(TemplateFilePath);

        public ITemplateRepositoryContext TemplateRepositoryContext { get; }

        public IComponentRepositoryContext ComponentRepositoryContext => TemplateRepositoryContext.ComponentRepositoryContext;

        public TemplateTracker TemplateTracker { get; }

        /// <summary>
        /// Set by the translation service after each update; raises TranslationMetadataUpdated.
        /// </summary>
        public IEnumerable<TranslationMetadata> TranslationMetadata
        {
            get { return _translationMetadata; }
            set {
                // A null value is stored as empty, so readers and handlers never see null. The
                // event fires on every set, even when the value is unchanged.
                _translationMetadata = value ?? Enumerable.Empty<TranslationMetadata>();
                TranslationMetadataUpdated?.Invoke(this, new TranslationMetadataEventArgs(TemplateFilePath, _translationMetadata));
            }
        }

        public abstract bool SupportsImages { get; }

        public abstract bool SupportsRichFormats { get; }

        public abstract bool IsReadOnly { get; }

        public abstract bool IsTemplateFileModified { get; }

        protected abstract void WriteTemplateFile();

        protected abstract IImmutableList<TemplateField> GetFieldSnapshot();

        protected abstract CParseItem CreateParseItem();

        public abstract void BeginUndoGroup(string undoGroupName);

        public abstract void EndUndoGroup();

        /// <summary>
        /// These public raisers go through the protected virtual On methods, so a subclass override
        /// also runs when outside callers raise the events.
        /// </summary>
        public void RaiseBeforeSave(IBeforeSaveEventArgs eventArgs) { OnBeforeSave(eventArgs); }

        public void RaiseAfterSave() { OnAfterSave(); }

        public void RaiseBeforeClose(IBeforeCloseEventArgs eventArgs) { OnBeforeClose(eventArgs); }

        protected virtual void OnBeforeSave(IBeforeSaveEventArgs eventArgs) { BeforeSave?.Invoke(this, eventArgs); }

        protected virtual void OnAfterSave() { AfterSave?.Invoke(this, EventArgs.Empty); }

        protected virtual void OnBeforeClose(IBeforeCloseEventArgs eventArgs) { BeforeClose?.Invoke(this, eventArgs); }

        protected void RaiseIsReadOnlyChanged() { IsReadOnlyChanged?.Invoke(this, EventArgs.Empty); }

        public void DoInitialInterviewUpdate()
        {
            ThrowIfDisposed();
            _templateTranslationService.DoInitialUpdate(TemplateFilePath);
        }

        public Task<bool> PrepareTestFilesAsync()
        {
            ThrowIfDisposed();
            return _templateTranslationService.PrepareTestFilesAsync(TemplateFilePath);
        }

        /// <summary>
        /// The fields changed: the snapshot is taken again when next asked for, and the
        /// translation service starts updating the interview.
        /// </summary>
        protected void FieldChanged()
        {
            // The snapshot is cleared before the update starts, so any read from this point
            // rebuilds it from the current fields.
            _fieldSnapshot = null;
            _templateTranslationService.BeginUpdate(TemplateFilePath);
        }

        public IImmutableList<TemplateField> GetTemplateFieldSnapshot()
        {
            ThrowIfDisposed();
            // The snapshot is built lazily and reused until FieldChanged clears it; if
            // GetFieldSnapshot returns null, every call builds it again.
            return _fieldSnapshot ?? (_fieldSnapshot = GetFieldSnapshot());
        }

        /// <summary>
        /// Writes the template file for the translation service; false when the write fails.
        /// </summary>
        public bool SaveTemplateFile()
        {
            ThrowIfDisposed();
            try {
                // Raising BeginProgramaticSave inside the try means the finally pairs
                // EndProgramaticSave with it, whether the write succeeds or throws.
                BeginProgramaticSave?.Invoke(this, EventArgs.Empty);
                WriteTemplateFile();
                return true;
            } catch (Exception ex) {
                // Any exception, one from a BeginProgramaticSave handler included, is logged and
                // turned into false instead of being thrown.
                Logging.Logger.Log.Exception(ex);
                return false;
            } finally {
                EndProgramaticSave?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool SaveTemplateAndRelatedFiles()
        {
            ThrowIfDisposed();
            var eventArgs = new BeforeSaveEventArgs();
            RaiseBeforeSave(eventArgs);
            // A cancelled save writes nothing and raises no AfterSave. A failed template write
            // also skips the related files.
            if (eventArgs.Cancel || !SaveTemplateFile())
                return false;
            // Unlike the template write, a failure here is not caught: it propagates and AfterSave
            // is not raised.
            SaveTemplateRelatedFiles();
            RaiseAfterSave();
            return true;
        }

        public async Task<bool> SaveTemplateAndRelatedFilesAsync(IProgress<string> progress = null)
        {
            ThrowIfDisposed();
            var eventArgs = new BeforeSaveEventArgs();
            RaiseBeforeSave(eventArgs);
            if (eventArgs.Cancel || !SaveTemplateFile())
                return false;
            // Same sequence as the synchronous save, with the related files saved through the
            // service's asynchronous call.
            await SaveTemplateRelatedFilesAsync();
            RaiseAfterSave();
            return true;
        }

        public void SaveTemplateRelatedFiles()
        {
            ThrowIfDisposed();
            _templateTranslationService.SaveTemplateRelatedFiles(TemplateFilePath);
        }

        public Task SaveTemplateRelatedFilesAsync()
        {
            ThrowIfDisposed();
            return _templateTranslationService.SaveTemplateRelatedFilesAsync(TemplateFilePath);
        }

        public string WriteRecoveryComponentFile()
        {
            ThrowIfDisposed();
            return ComponentRepositoryContext.WriteRecoveryComponentFile();
        }

        /// <summary>
        /// Finds (and unless read-only, replaces and saves) the names and template references in
        /// this template's parse item.
        /// </summary>
        public FindReplaceRefsResult FindReplaceReferences(FindReplaceNameList findReplaceNameList, FindReplaceTmplList findReplaceTmplList, string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly)
        {
            ThrowIfDisposed();
            // The parser is told to replace only when readOnly is false, so read-only mode finds
            // references without changing them.
            var parser = new FindReplaceScanParser(!readOnly);
            // On failure the result carries the parser's error text; on success it carries the
            // multiple-choice formats the parser collected.
            if (!parser.FindReplaceRefs(CreateParseItem(), findReplaceNameList, false, findReplaceTmplList, false, parentComponentName, convertMultipleChoice, createTextVar, readOnly))
                return new FindReplaceRefsResult(TemplateFilePath, parser.GetParseErrorText());
            return new FindReplaceRefsResult(TemplateFilePath, parser.MCFormats);
        }

        protected void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize has effect only when a subclass declares a finalizer.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Every call after the first does nothing.
            if (_disposed)
                return;
            if (disposing)
            {
                // The model is removed from the service before its repository context is disposed,
                // so the service drops it before the context goes away.
                _templateTranslationService.Remove(this);
                // The model holds the context its program opened for it (FormDocument.CloseComponents drops its own reference).
                TemplateRepositoryContext.Dispose();
            }
            // The flag is set even when disposing is false, so the checked methods throw
            // ObjectDisposedException afterwards.
            _disposed = true;
        }
    }
}
