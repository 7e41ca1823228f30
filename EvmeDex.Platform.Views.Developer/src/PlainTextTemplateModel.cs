/*
 * Adapts a TextDocument to the template-model interfaces. Ranges pass in and out as PlainTextRange
 * wrappers around the document's TextRange, and fields are turned into parser Field objects
 * through a PlainTextFieldMap. The constructor subscribes to five document events and Dispose
 * removes the same five before disposing the document. Text and field-collection changes call the
 * base FieldChanged, while selection and selected-field changes are re-raised as this model's own
 * events. Table, paragraph-style and field-appearance members return fixed answers or do nothing,
 * and saving and parsing both work from TemplateFilePath.
 */
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Documents;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// The template model of a plain text template (Composer's editor): the text and its bracketed
    /// fields live in a <see cref="TextDocument"/>, whose field contents are read as parser fields.
    /// Plain text has no images, rich formats, tables or paragraph styles.
    /// </summary>
    public sealed class PlainTextTemplateModel : TemplateModelBase, ITextTemplateModel
    {
        /// <summary>
        /// GetAllowedInsertTemplateTypes returns this same static array on every call, so only
        /// plain text templates are offered for insertion.
        /// </summary>
        private static readonly FileType[] s_allowedInsertTemplateTypes = new FileType[] { FileType.PlainTextTemplate };

        /// <summary>
        /// Converts between the document's FieldTextContent entries and Field objects.
        /// Document_FieldsCollectionChanged hands it the current field list after every collection
        /// change.
        /// </summary>
        private readonly PlainTextFieldMap _fields = new PlainTextFieldMap();
        /// <summary>
        /// Nesting depth of programmatic selection changes. For example, Begin, Begin, End, End
        /// moves it 1, 2, 1, 0, and EndProgrammaticSelChanges fires once, at the final End.
        /// </summary>
        private int _progSelChangeDepth;

        public PlainTextTemplateModel(TextDocument document, ITemplateRepositoryContext templateRepositoryContext, ITemplateTranslationService templateTranslationService, ISchedulerProvider schedulerProvider)
            : base(templateRepositoryContext, templateTranslationService, schedulerProvider)
        {
            // A null document throws here, before any event handler is attached.
            Document = document ?? throw new ArgumentNullException(nameof(document));
            Document.TextChanged += Document_TextChanged;
            Document.FieldsCollectionChanged += Document_FieldsCollectionChanged;
            Document.SelectionChanged += Document_SelectionChanged;
            Document.SelectedFieldChanged += Document_SelectedFieldChanged;
            Document.IsReadOnlyChanged += Document_IsReadOnlyChanged;
        }

        public event EventHandler<System.EventArgs> SelectionChanged;
        public event EventHandler<System.EventArgs> EndProgrammaticSelChanges;
        public event EventHandler<FieldEventArg> FieldEntered;
        public event EventHandler<FieldEventArg> FieldExited;
        public event EventHandler<FieldReplacedEventArgs> FieldReplaced;
        /// <summary>
        /// These three events have empty add and remove accessors, so attached handlers are dropped
        /// and never called.
        /// </summary>
        public event EventHandler<FieldDisplayModifiedEventArgs> FieldDisplayModified { add { } remove { } }
        public event EventHandler<UnhandledExceptionEventArgs> ExceptionThrown { add { } remove { } }
        public event EventHandler<NotificationEventArgs> OnNotifyUser { add { } remove { } }
        public event EventHandler FieldAppearanceSettingChanged;

        /// <summary>
        /// The document holding the template's text and fields.
        /// </summary>
        public TextDocument Document { get; }

        public override bool SupportsImages => false;

        public override bool SupportsRichFormats => false;

        public override bool IsReadOnly => Document.IsReadOnly;

        /// <summary>
        /// The template counts as modified for as long as the document reports itself unsaved.
        /// </summary>
        public override bool IsTemplateFileModified => !Document.IsSaved;

        public bool ScreenUpdating { get; set; } = true;

        public string NewFieldId() => _fields.NewFieldId();

        #region Text and fields

        /// <summary>
        /// The text of the range as the file stores it, fields with their brackets.
        /// </summary>
        public string GetText(ITextRange range) => Document.GetRangeTextContents(ToTextRange(range));

        /// <summary>
        /// Returns null when the document has no selection; otherwise it builds a new range from
        /// the selection's start and end.
        /// </summary>
        public ITextRange Selection => Document.Selection == null ? null : CreateRange(new TextRange(Document.Selection.Start, Document.Selection.End));

        /// <summary>
        /// The fields lying wholly within the range.
        /// </summary>
        public List<Field> GetFieldsInRange(PlainTextRange range) => _fields.FieldsInRange(Document, range.Range, ComponentRepositoryContext);

        /// <summary>
        /// Returns null when no field is selected.
        /// </summary>
        public Field SelectedField => Document.SelectedField == null ? null : ToField(Document.SelectedField);

        public Field PreviouslyEnteredField { get; private set; }

        public Field FieldAtPosition(ITextRange position)
        {
            // A position that is not inside a field gives null.
            FieldTextContent content = Document.FieldAtPosition(ToTextRange(position));
            return content == null ? null : ToField(content);
        }

        public IList<Field> GetFieldsOutsideSelection(bool preceding) => Document.GetFieldsOutsideSelection(preceding).Select(ToField).ToList();

        /// <summary>
        /// PreviousField takes the last entry of the preceding list and NextField the first entry
        /// of the following list. Each returns null when its list is empty.
        /// </summary>
        public Field PreviousField() => GetFieldsOutsideSelection(true).LastOrDefault();

        public Field NextField() => GetFieldsOutsideSelection(false).FirstOrDefault();

        /// <summary>
        /// List.IndexOf gives -1 when the content is not found in Document.Fields.
        /// </summary>
        public int GetFieldIndex(Field field) => Document.Fields.IndexOf(FindContent(field));

        public int GetFieldCount() => Document.Fields.Count;

        public Field GetField(int index) => ToField(Document.Fields[index]);

        public ITextRange GetFieldContentRange(Field field) => CreateRange(GetContent(field).ContentRange);

        public ITextRange GetFieldRange(Field field) => CreateRange(GetContent(field).Range);

        public void MoveSelectionBeforeField(Field field) => Document.MoveSelectionBeforeField(GetContent(field));

        public void MoveSelectionAfterField(Field field) => Document.MoveSelectionAfterField(GetContent(field));

        public void GoToFieldLocation(int fieldNumber, int fieldPosition) => Document.GoToFieldLocation(fieldNumber, fieldPosition);

        public void InsertField(Field field, ITextRange range)
        {
            ThrowIfDisposed();
            _fields.Insert(Document, field, ToTextRange(range));
        }

        public void InsertPairedFields(Field startingField, Field endingField, ITextRange range)
        {
            ThrowIfDisposed();
            _fields.InsertPaired(Document, startingField, endingField, ToTextRange(range));
        }

        /// <summary>
        /// Plain text has no separate marker form, so marker pairs go through the ordinary paired
        /// insertion.
        /// </summary>
        public void InsertPairedMarkerFields(Field startingField, Field endingField, ITextRange range) => InsertPairedFields(startingField, endingField, range);

        public void DeleteField(Field field)
        {
            ThrowIfDisposed();
            Document.DeleteField(GetContent(field));
        }

        public void DeleteCurrentField()
        {
            // Does nothing when no field is selected.
            if (Document.SelectedField != null)
                Document.DeleteField(Document.SelectedField);
        }

        /// <summary>
        /// The deletion is done by the range itself rather than through the document.
        /// </summary>
        public void Delete(ITextRange range) => range.Delete();

        public void UpdateFieldText(Field field)
        {
            ThrowIfDisposed();
            _fields.UpdateText(Document, field);
        }

        public void ReplaceField(Field oldField, Field newField)
        {
            ThrowIfDisposed();
            // The event is raised only after the map has replaced the field, so handlers see the
            // document already holding the new field.
            _fields.Replace(Document, oldField, newField);
            FieldReplaced?.Invoke(this, new FieldReplacedEventArgs(oldField, newField));
        }

        /// <summary>
        /// Of the FindFlags, only MatchCase and WholeWordOnly are passed on, each as a separate
        /// boolean.
        /// </summary>
        public bool FindNext(string text, int endPos, FindFlags flags) =>
            Document.FindNext(text, endPos, flags.HasFlag(FindFlags.MatchCase), flags.HasFlag(FindFlags.WholeWordOnly));

        public void SetFocusToDoc() => Document.SetFocus();

        #endregion

        #region Undo

        public void Undo() => Document.Undo();

        public void Redo() => Document.Redo();

        public void UndoClear() => Document.UndoClear();

        /// <summary>
        /// Undo groups map onto Document.BeginChange and EndChange, so every BeginUndoGroup needs a
        /// matching EndUndoGroup.
        /// </summary>
        public override void BeginUndoGroup(string undoGroupName)
        {
            ThrowIfDisposed();
            Document.BeginChange();
        }

        public override void EndUndoGroup()
        {
            ThrowIfDisposed();
            Document.EndChange();
        }

        #endregion

        #region Tables and paragraphs (plain text has no tables or styles)

        public bool InTable(ITextRange pos) => false;

        public ITextRange GetTableRange(ITextRange pos) => null;

        public ITextRange GetCellRange(ITextRange pos) => null;

        public ITextRange GetRowRange(ITextRange pos) => null;

        public ITextRange GetParagraphRange(ITextRange pos)
        {
            TextRange paragraph = Document.GetParagraphRange(ToTextRange(pos));
            // Returns null when the document finds no paragraph at the position.
            return paragraph == null ? null : CreateRange(paragraph);
        }

        public void SplitTable(ITextRange pos) { }

        /// <summary>
        /// The empty paragraph goes in at the start of the given range.
        /// </summary>
        public void AddEmptyParagraph(ITextRange pos) => Document.InsertEmptyParagraph(ToTextRange(pos).Start);

        public void CopyParagraphStyle(ITextRange source, ITextRange destination) { }

        public void ClearParagraphStyle(ITextRange pos) { }

        public void DeleteColumns(ITextRange range) { }

        /// <summary>
        /// With no tables in plain text, the table checks give fixed answers: the integral count is
        /// always true and the other two are always false.
        /// </summary>
        public bool SelectionHasIntegralTableCount() => true;

        public bool SelectionHasTable() => false;

        public bool SelectionInNonUniformTable() => false;

        public void BeginProgSelChange() => _progSelChangeDepth++;

        public void EndProgSelChange()
        {
            // An End with no open Begin is ignored, so the depth never drops below zero.
            if (_progSelChangeDepth > 0 && --_progSelChangeDepth == 0)
                EndProgrammaticSelChanges?.Invoke(this, System.EventArgs.Empty);
        }

        #endregion

        #region Field appearance (plain text shows fields as their text)

        public IFieldAppearanceModel FieldAppearanceModel { get; set; }

        /// <summary>
        /// Fields are shown as their text, so appearance is always reported up to date and an
        /// update completes at once.
        /// </summary>
        public bool IsFieldAppearanceUpToDate => true;

        public Task UpdateFieldAppearanceAsync(bool force = false, CancellationToken ct = default, IProgress<string> reportProgress = null) => Task.CompletedTask;

        public bool HasInconsistentFieldAppearance() => false;

        #endregion

        #region Document

        public FileType[] GetAllowedInsertTemplateTypes() => s_allowedInsertTemplateTypes;

        public int GetStoryEnd(ITextRange range) => Document.GetStoryEnd(ToTextRange(range));

        public bool StoryRequiresTrailingParagraphMark(ITextRange range) => false;

        public bool IsRangeInMainStory(ITextRange range) => true;

        /// <summary>
        /// Text can go anywhere except inside a field.
        /// </summary>
        public bool IsRangeInsertableLocation(ITextRange range) => Document.FieldAtPosition(ToTextRange(range)) == null;

        #endregion

        #region TemplateModelBase Members

        protected override void WriteTemplateFile()
        {
            ThrowIfDisposed();
            Document.Save();
        }

        /// <summary>
        /// Each snapshot entry holds only the field's text, taken in Document.Fields order.
        /// </summary>
        protected override IImmutableList<TemplateField> GetFieldSnapshot() =>
            Document.Fields.Select(f => new TemplateField(f.FieldText)).ToImmutableList();

        /// <summary>
        /// The parse item reads the template file through a text form processor opened in template
        /// read-write mode.
        /// </summary>
        protected override CParseItem CreateParseItem() =>
            new TextTmplParseItem(TemplateFilePath, TemplateRepositoryContext, new CTxtFormProc(TemplateFilePath, FormProcMode.TEMPLATE_READ_WRITE));

        protected override void Dispose(bool disposing)
        {
            // Repeated calls return at once.
            if (_disposed)
                return;
            if (disposing)
            {
                // The handlers are detached before the document is disposed, so the document holds
                // no references back into this model.
                Document.TextChanged -= Document_TextChanged;
                Document.FieldsCollectionChanged -= Document_FieldsCollectionChanged;
                Document.SelectionChanged -= Document_SelectionChanged;
                Document.SelectedFieldChanged -= Document_SelectedFieldChanged;
                Document.IsReadOnlyChanged -= Document_IsReadOnlyChanged;
                Document.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Helpers

        private PlainTextRange CreateRange(TextRange range) => new PlainTextRange(range, this);

        /// <summary>
        /// Throws InvalidCastException for any range that is not a PlainTextRange, and
        /// NullReferenceException for a null range.
        /// </summary>
        private static TextRange ToTextRange(ITextRange range) => ((PlainTextRange)range).Range;

        private Field ToField(FieldTextContent content) => _fields.ToField(content, ComponentRepositoryContext);

        private FieldTextContent FindContent(Field field) => _fields.Find(field, Document.Fields);

        private FieldTextContent GetContent(Field field) => _fields.Get(field, Document.Fields);

        private void Document_TextChanged(object sender, System.EventArgs e) => FieldChanged();

        private void Document_FieldsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The map is updated before FieldChanged runs, so handling of the change starts from
            // the current field list.
            _fields.RemoveMissing(Document.Fields);
            FieldChanged();
        }

        private void Document_SelectionChanged(object sender, System.EventArgs e) => SelectionChanged?.Invoke(this, e);

        private void Document_SelectedFieldChanged(object sender, SelectedFieldChangedEventArgs e)
        {
            // The exit event is raised before the enter event. PreviouslyEnteredField changes only
            // on exit, so it keeps the last exited field while no field is selected.
            if (e.OldField != null)
            {
                PreviouslyEnteredField = ToField(e.OldField);
                FieldExited?.Invoke(this, new FieldEventArg(PreviouslyEnteredField));
            }
            if (e.NewField != null)
                FieldEntered?.Invoke(this, new FieldEventArg(ToField(e.NewField)));
        }

        /// <summary>
        /// Re-raised through the base class so listeners re-read IsReadOnly, which reads straight
        /// from the document.
        /// </summary>
        private void Document_IsReadOnlyChanged(object sender, System.EventArgs e) => RaiseIsReadOnlyChanged();

        #endregion
    }
}
