using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// What a template model over a Word document shares: it registers with the template translation
	/// service, which keeps the interview up to date from the field snapshot; it forwards the document's
	/// selection changes (not while code moves the selection), the field events and the save and close
	/// events; and it answers the undo, story, table and paragraph questions from the document. The model
	/// supplies the fields: the snapshot, the parse item and what happens as fields are added, deleted
	/// and modified.
	/// </summary>
	public abstract class WordTemplateModelBase : ITranslationTemplateModel {
		protected bool _disposed;
		protected readonly ITemplateModelIncomingEventProxy _templateModelIncomingEventProxy;
		protected int _progSelChangeDepth;
		private readonly ITemplateTranslationService _templateTranslationService;
		private IImmutableList<TemplateField> _fieldSnapshot;
		private IEnumerable<TranslationMetadata> _translationMetadata = Enumerable.Empty<TranslationMetadata>();
		private int _fieldChangesDepth;
		private bool _fieldChangedDuringChanges;

		protected WordTemplateModelBase(IWordDocument hostDoc,
										ITemplateModelIncomingEventProxy templateModelIncomingEventProxy,
										ITemplateRepositoryContext templateRepositoryContext,
										ITemplateTranslationService templateTranslationService,
										ISchedulerProvider schedulerProvider) {
			Document = hostDoc ?? throw new ArgumentNullException(nameof(hostDoc));
			_templateModelIncomingEventProxy = templateModelIncomingEventProxy ?? throw new ArgumentNullException(nameof(templateModelIncomingEventProxy));
			TemplateRepositoryContext = templateRepositoryContext ?? throw new ArgumentNullException(nameof(templateRepositoryContext));
			_templateTranslationService = templateTranslationService ?? throw new ArgumentNullException(nameof(templateTranslationService));
			TemplateTracker = _templateTranslationService.Add(this);
			_templateModelIncomingEventProxy.WordThrottledSelectionChanged += IncomingEventProxy_SelectionChanged;
		}

		#region ITemplateModel events and properties

		public event EventHandler<IBeforeCloseEventArgs> BeforeClose;
		public event EventHandler<IBeforeSaveEventArgs> BeforeSave;
		public event EventHandler AfterSave;
		public event EventHandler BeginProgramaticSave;
		public event EventHandler EndProgramaticSave;
		public event EventHandler<TranslationMetadataEventArgs> TranslationMetadataUpdated;
		public event EventHandler IsReadOnlyChanged;

		protected IWordDocument Document { get; }

		public string TemplateFilePath => TemplateRepositoryContext.FilePath;

		/// <summary>
		/// A workspace holds its templates directly in its folder.
		/// </summary>
		public string WorkspaceFolderPath => Path.GetDirectoryName(TemplateFilePath);

		public ITemplateRepositoryContext TemplateRepositoryContext { get; }

		public IComponentRepositoryContext ComponentRepositoryContext => TemplateRepositoryContext.ComponentRepositoryContext;

		public TemplateTracker TemplateTracker { get; }

		/// <summary>
		/// Set by the translation service after each update; raises TranslationMetadataUpdated.
		/// </summary>
		public IEnumerable<TranslationMetadata> TranslationMetadata {
			get { return _translationMetadata; }
			set {
				_translationMetadata = value ?? Enumerable.Empty<TranslationMetadata>();
				TranslationMetadataUpdated?.Invoke(this, new TranslationMetadataEventArgs(TemplateFilePath, _translationMetadata));
			}
		}

		public abstract bool SupportsImages { get; }

		public abstract bool SupportsRichFormats { get; }

		public bool IsReadOnly => Document.IsReadOnly;

		public bool IsTemplateFileModified => !Document.IsSaved;

		#endregion

		#region ITextTemplateModel events

		public event EventHandler<EventArgs> SelectionChanged;
		public event EventHandler<EventArgs> EndProgrammaticSelChanges;
		public event EventHandler<FieldEventArg> FieldEntered;
		public event EventHandler<FieldEventArg> FieldExited;
		public event EventHandler<FieldReplacedEventArgs> FieldReplaced;
		public event EventHandler<FieldDisplayModifiedEventArgs> FieldDisplayModified;
		public event EventHandler<UnhandledExceptionEventArgs> ExceptionThrown;
		public event EventHandler<NotificationEventArgs> OnNotifyUser;

		protected void OnFieldEntered(Field field) { FieldEntered?.Invoke(this, new FieldEventArg(field)); }

		protected void OnFieldExited(Field field) { FieldExited?.Invoke(this, new FieldEventArg(field)); }

		protected void OnFieldReplaced(Field oldField, Field newField) { FieldReplaced?.Invoke(this, new FieldReplacedEventArgs(oldField, newField)); }

		protected void OnFieldDisplayModified(FieldEvent fieldEvent) { FieldDisplayModified?.Invoke(this, new FieldDisplayModifiedEventArgs(fieldEvent)); }

		protected void RaiseExceptionThrown(object sender, UnhandledExceptionEventArgs e) { ExceptionThrown?.Invoke(sender, e); }

		protected void RaiseUserRequest(object sender, NotificationEventArgs e) { OnNotifyUser?.Invoke(sender, e); }

		#endregion

		#region Save and close

		public void RaiseBeforeSave(IBeforeSaveEventArgs eventArgs) { OnBeforeSave(eventArgs); }

		public void RaiseAfterSave() { OnAfterSave(); }

		public void RaiseBeforeClose(IBeforeCloseEventArgs eventArgs) { OnBeforeClose(eventArgs); }

		protected virtual void OnBeforeSave(IBeforeSaveEventArgs eventArgs) { BeforeSave?.Invoke(this, eventArgs); }

		protected virtual void OnAfterSave() { AfterSave?.Invoke(this, EventArgs.Empty); }

		protected virtual void OnBeforeClose(IBeforeCloseEventArgs eventArgs) { BeforeClose?.Invoke(this, eventArgs); }

		/// <summary>
		/// Saves the document for the translation service, between BeginProgramaticSave and
		/// EndProgramaticSave; false when Word fails to save it.
		/// </summary>
		public bool SaveTemplateFile() {
			ThrowIfDisposed();
			BeginProgramaticSave?.Invoke(this, EventArgs.Empty);
			try {
				Document.Save();
				return true;
			} catch (Exception ex) {
				Logging.Logger.Log.Exception(ex);
				return false;
			} finally {
				EndProgramaticSave?.Invoke(this, EventArgs.Empty);
			}
		}

		public bool SaveTemplateAndRelatedFiles() {
			ThrowIfDisposed();
			var eventArgs = new BeforeSaveEventArgs();
			RaiseBeforeSave(eventArgs);
			if (eventArgs.Cancel || !SaveTemplateFile())
				return false;
			SaveTemplateRelatedFiles();
			RaiseAfterSave();
			return true;
		}

		public async Task<bool> SaveTemplateAndRelatedFilesAsync(IProgress<string> progress = null) {
			ThrowIfDisposed();
			var eventArgs = new BeforeSaveEventArgs();
			RaiseBeforeSave(eventArgs);
			if (eventArgs.Cancel || !SaveTemplateFile())
				return false;
			await SaveTemplateRelatedFilesAsync();
			RaiseAfterSave();
			return true;
		}

		public void SaveTemplateRelatedFiles() {
			ThrowIfDisposed();
			_templateTranslationService.SaveTemplateRelatedFiles(TemplateFilePath);
		}

		public Task SaveTemplateRelatedFilesAsync() {
			ThrowIfDisposed();
			return _templateTranslationService.SaveTemplateRelatedFilesAsync(TemplateFilePath);
		}

		public string WriteRecoveryComponentFile() {
			ThrowIfDisposed();
			return ComponentRepositoryContext.WriteRecoveryComponentFile();
		}

		#endregion

		#region Interview and fields

		public void DoInitialInterviewUpdate() {
			ThrowIfDisposed();
			_templateTranslationService.DoInitialUpdate(TemplateFilePath);
		}

		public Task<bool> PrepareTestFilesAsync() {
			ThrowIfDisposed();
			return _templateTranslationService.PrepareTestFilesAsync(TemplateFilePath);
		}

		public IImmutableList<TemplateField> GetTemplateFieldSnapshot() {
			ThrowIfDisposed();
			return _fieldSnapshot ?? (_fieldSnapshot = GetFieldSnapshot());
		}

		protected abstract IImmutableList<TemplateField> GetFieldSnapshot();

		protected abstract CParseItem CreateParseItem();

		/// <summary>
		/// The fields changed: the snapshot is taken again when next asked for, and the translation
		/// service starts updating the interview; between BeginFieldChanges and EndFieldChanges only
		/// once, at the end.
		/// </summary>
		protected void FieldChanged() {
			_fieldSnapshot = null;
			if (_fieldChangesDepth > 0) {
				_fieldChangedDuringChanges = true;
				return;
			}
			_templateTranslationService.BeginUpdate(TemplateFilePath);
		}

		protected virtual void OnFieldAdded(Field field, int index) { FieldChanged(); }

		protected virtual void OnFieldDeleted(Field field, int index) { FieldChanged(); }

		protected virtual void OnFieldModified(Field field, int index) { FieldChanged(); }

		/// <summary>
		/// Starts a run of field changes that undo as one step and update the interview once.
		/// Pair every call with EndFieldChanges.
		/// </summary>
		protected void BeginFieldChanges(string undoGroupName) {
			if (_fieldChangesDepth++ == 0)
				_fieldChangedDuringChanges = false;
			BeginUndoGroup(undoGroupName);
		}

		protected void EndFieldChanges() {
			EndUndoGroup();
			if (--_fieldChangesDepth == 0 && _fieldChangedDuringChanges) {
				_fieldChangedDuringChanges = false;
				FieldChanged();
			}
		}

		/// <summary>
		/// Finds (and unless read-only, replaces and saves) the names and template references in
		/// this template's parse item.
		/// </summary>
		public FindReplaceRefsResult FindReplaceReferences(FindReplaceNameList findReplaceNameList, FindReplaceTmplList findReplaceTmplList, string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly) {
			ThrowIfDisposed();
			var parser = new FindReplaceScanParser(!readOnly);
			if (!parser.FindReplaceRefs(CreateParseItem(), findReplaceNameList, false, findReplaceTmplList, false, parentComponentName, convertMultipleChoice, createTextVar, readOnly))
				return new FindReplaceRefsResult(TemplateFilePath, parser.GetParseErrorText());
			return new FindReplaceRefsResult(TemplateFilePath, parser.MCFormats);
		}

		public abstract bool HasInconsistentFieldAppearance();

		/// <summary>
		/// The field before the selection, without moving the selection; null when there is none.
		/// </summary>
		public Field PreviousField() {
			ThrowIfDisposed();
			return ((ITextTemplateModel)this).GetFieldsOutsideSelection(true).LastOrDefault();
		}

		/// <summary>
		/// The field after the selection, without moving the selection; null when there is none.
		/// </summary>
		public Field NextField() {
			ThrowIfDisposed();
			return ((ITextTemplateModel)this).GetFieldsOutsideSelection(false).FirstOrDefault();
		}

		#endregion

		#region Selection

		private void IncomingEventProxy_SelectionChanged() {
			if (_disposed || _progSelChangeDepth > 0)
				return;
			try {
				ProcessSelectionChanged();
			} catch (Exception ex) {
				RaiseExceptionThrown(this, new UnhandledExceptionEventArgs(ex, false));
			}
		}

		/// <summary>
		/// The user moved the selection.
		/// </summary>
		protected virtual void ProcessSelectionChanged() { SelectionChanged?.Invoke(this, EventArgs.Empty); }

		/// <summary>
		/// Code finished moving the selection (the outermost EndProgSelChange).
		/// </summary>
		protected virtual void OnProgSelChange() { EndProgrammaticSelChanges?.Invoke(this, EventArgs.Empty); }

		public virtual void BeginProgSelChange() {
			ThrowIfDisposed();
			_progSelChangeDepth++;
		}

		public virtual void EndProgSelChange() {
			ThrowIfDisposed();
			if (_progSelChangeDepth == 0)
				return;
			if (--_progSelChangeDepth == 0)
				OnProgSelChange();
		}

		/// <summary>
		/// Selects the next match of the text after the selection, up to endPos. Word's find is
		/// given the text only.
		/// </summary>
		public bool FindNext(string text, int endPos, FindFlags flags) {
			ThrowIfDisposed();
			IWordSelection selection = Document.Selection;
			return selection.Find(text, true) && selection.Range.End <= endPos;
		}

		public bool SelectionHasTable() {
			ThrowIfDisposed();
			return Document.Selection.Range.Tables.Count > 0;
		}

		/// <summary>
		/// The selection holds whole tables only: each table it touches lies inside it.
		/// </summary>
		public bool SelectionHasIntegralTableCount() {
			ThrowIfDisposed();
			IWordRange selection = Document.Selection.Range;
			IWordTables tables = selection.Tables;
			return tables.Count > 0 && tables.All(t => selection.Start <= t.Range.Start && t.Range.End <= selection.End);
		}

		/// <summary>
		/// The selection touches a table whose rows differ in their cells (merged or split cells).
		/// </summary>
		public bool SelectionInNonUniformTable() {
			ThrowIfDisposed();
			return Document.Selection.Range.Tables.Any(t => !t.Uniform || t.HasVerticallyMergedCells || t.HasHorizontallyMergedCells);
		}

		public void SetFocusToDoc() {
			ThrowIfDisposed();
			Document.SetFocusToDoc();
		}

		#endregion

		#region Undo

		public void BeginUndoGroup(string undoGroupName) {
			ThrowIfDisposed();
			Document.Application.UndoRecord.StartCustomRecord(undoGroupName);
		}

		public void EndUndoGroup() {
			ThrowIfDisposed();
			Document.Application.UndoRecord.EndCustomRecord();
		}

		public void Undo() {
			ThrowIfDisposed();
			Document.Undo();
		}

		public void Redo() {
			ThrowIfDisposed();
			Document.Redo();
		}

		public void UndoClear() {
			ThrowIfDisposed();
			Document.UndoClear();
		}

		#endregion

		#region Stories, tables and paragraphs

		/// <summary>
		/// The Word range under a range of this model.
		/// </summary>
		protected static IWordRange GetWordRange(ITextRange range) {
			if (!(range is RangeModelBase rangeModel))
				throw new ArgumentException("Not a range of a Word document.", nameof(range));
			return rangeModel.Range;
		}

		public int GetStoryEnd(ITextRange range) {
			return GetStoryEnd(GetWordRange(range));
		}

		protected int GetStoryEnd(IWordRange range) {
			return range.StoryLength;
		}

		public bool InTable(ITextRange pos) {
			ThrowIfDisposed();
			return GetWordRange(pos).Tables.Count > 0;
		}

		protected IWordTable GetTable(ITextRange pos) {
			return GetWordRange(pos).Tables.FirstOrDefault();
		}

		/// <summary>
		/// Word refuses the rows of a table with vertically merged cells: then there is no row.
		/// </summary>
		protected IWordRow GetTableRow(ITextRange pos) {
			IWordRange range = GetWordRange(pos);
			if (range.Tables.Count == 0)
				return null;
			try {
				return range.Rows.FirstOrDefault();
			} catch (Exception) {
				return null;
			}
		}

		protected IWordCell GetTableCell(ITextRange pos) {
			IWordRange range = GetWordRange(pos);
			if (range.Tables.Count == 0)
				return null;
			return range.Cells.FirstOrDefault();
		}

		protected IWordParagraph GetParagraph(ITextRange pos) {
			return GetWordRange(pos).Paragraphs.FirstOrDefault();
		}

		#endregion

		#region Dispose

		protected void ThrowIfDisposed() {
			if (_disposed)
				throw new ObjectDisposedException(GetType().Name);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			if (_disposed)
				return;
			if (disposing) {
				_templateModelIncomingEventProxy.WordThrottledSelectionChanged -= IncomingEventProxy_SelectionChanged;
				_templateTranslationService.Remove(this);
			}
			_disposed = true;
		}

		#endregion
	}
}
