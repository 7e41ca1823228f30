using System;
using System.Linq;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.WordInterface {
	/// <summary>
	/// What a template model over a Word document adds to <see cref="TemplateModelBase"/>: the template file is the
	/// document, saved by Word; it forwards the document's selection changes (not while code moves the selection) and
	/// the field events; and it answers the undo, story, table and paragraph questions from the document. The model
	/// supplies the fields: the snapshot, the parse item and what happens as fields are added, deleted and modified.
	/// </summary>
	public abstract class WordTemplateModelBase : TemplateModelBase {
		protected readonly ITemplateModelIncomingEventProxy _templateModelIncomingEventProxy;
		protected int _progSelChangeDepth;

		protected WordTemplateModelBase(IWordDocument hostDoc,
										ITemplateModelIncomingEventProxy templateModelIncomingEventProxy,
										ITemplateRepositoryContext templateRepositoryContext,
										ITemplateTranslationService templateTranslationService,
										ISchedulerProvider schedulerProvider)
			: base(templateRepositoryContext, templateTranslationService, schedulerProvider) {
			Document = hostDoc ?? throw new ArgumentNullException(nameof(hostDoc));
			_templateModelIncomingEventProxy = templateModelIncomingEventProxy ?? throw new ArgumentNullException(nameof(templateModelIncomingEventProxy));
			_templateModelIncomingEventProxy.WordThrottledSelectionChanged += IncomingEventProxy_SelectionChanged;
		}

		protected IWordDocument Document { get; }

		public override bool IsReadOnly => Document.IsReadOnly;

		public override bool IsTemplateFileModified => !Document.IsSaved;

		protected override void WriteTemplateFile() { Document.Save(); }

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

		#region Fields

		protected virtual void OnFieldAdded(Field field, int index) { FieldChanged(); }

		protected virtual void OnFieldDeleted(Field field, int index) { FieldChanged(); }

		protected virtual void OnFieldModified(Field field, int index) { FieldChanged(); }

		/// <summary>
		/// Starts a run of field changes that undo as one step. Pair every call with EndFieldChanges.
		/// </summary>
		protected void BeginFieldChanges(string undoGroupName) { BeginUndoGroup(undoGroupName); }

		protected void EndFieldChanges() { EndUndoGroup(); }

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
		/// Selects the next match of the text after the selection, wrapping to the document start,
		/// up to endPos (the search ends there once it has wrapped or began before it). Word's find
		/// is given the text only.
		/// </summary>
		public bool FindNext(string text, int endPos, FindFlags flags) {
			ThrowIfDisposed();
			IWordSelection selection = Document.Selection;
			int from = selection.Range.End;
			if (!selection.Find(text, false))
				return false;
			IWordRange found = selection.Range;
			bool wrapped = found.Start < from;
			return from < endPos ? !wrapped && found.End <= endPos : !wrapped || found.End <= endPos;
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

		public override void BeginUndoGroup(string undoGroupName) {
			ThrowIfDisposed();
			Document.Application.UndoRecord.StartCustomRecord(undoGroupName);
		}

		public override void EndUndoGroup() {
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

		protected override void Dispose(bool disposing) {
			if (!_disposed && disposing)
				_templateModelIncomingEventProxy.WordThrottledSelectionChanged -= IncomingEventProxy_SelectionChanged;
			base.Dispose(disposing);
		}

		#endregion
	}
}
