/*
 * Wraps whichever PlainTextDocument is handed in and translates between the editor's Field objects
 * and the document's FieldTextContent through one PlainTextFieldMap, which outlives any single
 * document. Document events are re-raised as model events, and members that only make sense for a
 * template file answer with fixed values, nulls or no-ops. Members written with _document?.
 * tolerate a missing document and return defaults. Members that go through Document directly, such
 * as FieldAtPosition, GetField, InsertField and ReplaceField, throw NullReferenceException until a
 * document is set. Every ITextRange passed in must be one this model created.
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
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Documents;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// The template model of a component's text property (title, prompt, resource, option texts)
    /// edited with fields in Component Studio. One model serves all text properties of a
    /// component: the property being edited hands its <see cref="PlainTextDocument"/> in and takes it
    /// out again, so <see cref="Document"/> may be null. The text is saved with its component, so the
    /// model has no template file and no interview translation (unlike <see cref="TemplateModelBase"/>).
    /// </summary>
    public class ComponentPropertyTemplateModel : IComponentPropertyTemplateModel
    {
        /// <summary>
        /// One shared empty array, returned on each call to GetAllowedInsertTemplateTypes.
        /// </summary>
        private static readonly FileType[] s_noInsertTemplateTypes = new FileType[0];

        private readonly IEditorComponentContext _editorContext;
        /// <summary>
        /// Maps fields across all documents this model has held; it is pruned against the current
        /// document's fields on each hand-in and on each change of its field collection.
        /// </summary>
        private readonly PlainTextFieldMap _fields = new PlainTextFieldMap();
        private PlainTextDocument _document;
        /// <summary>
        /// Nesting depth of BeginProgSelChange/EndProgSelChange pairs.
        /// </summary>
        private int _progSelChangeDepth;
        private bool _disposed;

        public ComponentPropertyTemplateModel(IEditorComponentContext editorContext)
        {
            // Throws ArgumentNullException at once, since the workspace path, repository context
            // and recovery file all forward to this context.
            _editorContext = editorContext ?? throw new ArgumentNullException(nameof(editorContext));
        }

        /// <summary>
        /// BeforeClose, BeforeSave and AfterSave are raised only through the Raise methods below,
        /// by whoever runs the close or save.
        /// </summary>
        public event EventHandler<IBeforeCloseEventArgs> BeforeClose;
        public event EventHandler<IBeforeSaveEventArgs> BeforeSave;
        public event EventHandler AfterSave;
        /// <summary>
        /// Empty accessors: subscribing does nothing and these events never fire, because there is
        /// no template file to save programmatically or translate.
        /// </summary>
        public event EventHandler BeginProgramaticSave { add { } remove { } }
        public event EventHandler EndProgramaticSave { add { } remove { } }
        public event EventHandler<TranslationMetadataEventArgs> TranslationMetadataUpdated { add { } remove { } }
        public event EventHandler IsReadOnlyChanged;
        public event EventHandler<System.EventArgs> SelectionChanged;
        public event EventHandler<System.EventArgs> EndProgrammaticSelChanges;
        public event EventHandler<FieldEventArg> FieldEntered;
        public event EventHandler<FieldEventArg> FieldExited;
        public event EventHandler<FieldReplacedEventArgs> FieldReplaced;
        /// <summary>
        /// Likewise these never fire, since a text property has no field display, appearance
        /// setting, exception or notification path here.
        /// </summary>
        public event EventHandler<FieldDisplayModifiedEventArgs> FieldDisplayModified { add { } remove { } }
        public event EventHandler<UnhandledExceptionEventArgs> ExceptionThrown { add { } remove { } }
        public event EventHandler<NotificationEventArgs> OnNotifyUser { add { } remove { } }
        public event EventHandler FieldAppearanceSettingChanged { add { } remove { } }

        /// <summary>
        /// Raised when another property's document is handed in, or the document taken out.
        /// </summary>
        public event EventHandler DocumentChanged;

        /// <summary>
        /// The document of the text property being edited; null when none is.
        /// </summary>
        public PlainTextDocument Document
        {
            get { return _document; }
            set {
                // Handing in the same document again neither resubscribes nor raises any event.
                if (_document == value)
                    return;
                // Unsubscribing first keeps the previous document from still driving this model's
                // events after the swap.
                if (_document != null)
                {
                    _document.FieldsCollectionChanged -= Document_FieldsCollectionChanged;
                    _document.SelectionChanged -= Document_SelectionChanged;
                    _document.SelectedFieldChanged -= Document_SelectedFieldChanged;
                    _document.IsReadOnlyChanged -= Document_IsReadOnlyChanged;
                }
                _document = value;
                if (_document != null)
                {
                    // The map is pruned against the new document's fields before handlers are
                    // attached, so lookups start from that document's fields.
                    _fields.RemoveMissing(_document.Fields);
                    _document.FieldsCollectionChanged += Document_FieldsCollectionChanged;
                    _document.SelectionChanged += Document_SelectionChanged;
                    _document.SelectedFieldChanged += Document_SelectedFieldChanged;
                    _document.IsReadOnlyChanged += Document_IsReadOnlyChanged;
                }
                DocumentChanged?.Invoke(this, System.EventArgs.Empty);
                // Raised on every swap because IsReadOnly depends on which document is held; with
                // none, it is true.
                IsReadOnlyChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        #region The component file in place of a template file

        /// <summary>
        /// No template file, template repository or tracker exists here, so callers must accept
        /// null from these three.
        /// </summary>
        public string TemplateFilePath => null;

        public string WorkspaceFolderPath => _editorContext.WorkspaceFolderPath;

        public ITemplateRepositoryContext TemplateRepositoryContext => null;

        public IComponentRepositoryContext ComponentRepositoryContext => _editorContext.ComponentRepositoryContext;

        public IEnumerable<TranslationMetadata> TranslationMetadata => Enumerable.Empty<TranslationMetadata>();

        public TemplateTracker TemplateTracker => null;

        public bool SupportsImages => false;

        public bool SupportsRichFormats => false;

        /// <summary>
        /// Read-only while no document is handed in.
        /// </summary>
        public bool IsReadOnly => _document?.IsReadOnly ?? true;

        /// <summary>
        /// The text goes into the component, which its view model saves.
        /// </summary>
        public bool IsTemplateFileModified => false;

        public void RaiseBeforeSave(IBeforeSaveEventArgs eventArgs) => BeforeSave?.Invoke(this, eventArgs);

        public void RaiseAfterSave() => AfterSave?.Invoke(this, System.EventArgs.Empty);

        public void RaiseBeforeClose(IBeforeCloseEventArgs eventArgs) => BeforeClose?.Invoke(this, eventArgs);

        /// <summary>
        /// The file-oriented operations below do nothing. Saving reports true so save flows treat
        /// the text as saved, and test-file preparation reports false.
        /// </summary>
        public void DoInitialInterviewUpdate() { }

        public Task<bool> PrepareTestFilesAsync() => Task.FromResult(false);

        public bool SaveTemplateAndRelatedFiles() => true;

        public Task<bool> SaveTemplateAndRelatedFilesAsync(IProgress<string> progress = null) => Task.FromResult(true);

        public void SaveTemplateRelatedFiles() { }

        public Task SaveTemplateRelatedFilesAsync() => Task.CompletedTask;

        /// <summary>
        /// Forwards to the component repository context, so it is the component that gets a
        /// recovery file.
        /// </summary>
        public string WriteRecoveryComponentFile() => ComponentRepositoryContext.WriteRecoveryComponentFile();

        /// <summary>
        /// References in component properties are found and replaced with the components, not here.
        /// </summary>
        public FindReplaceRefsResult FindReplaceReferences(FindReplaceNameList findReplaceNameList, FindReplaceTmplList findReplaceTmplList, string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly)
        {
            // Every call throws, whatever the arguments.
            throw new NotSupportedException();
        }

        #endregion

        #region Text and fields

        public string NewFieldId() => _fields.NewFieldId();

        /// <summary>
        /// Only stored; nothing in this class reads it.
        /// </summary>
        public bool ScreenUpdating { get; set; } = true;

        /// <summary>
        /// Each read wraps a new TextRange over the document selection's current Start and End, so
        /// later selection moves do not change a range already returned.
        /// </summary>
        public ITextRange Selection => _document?.Selection == null ? null : CreateRange(new TextRange(_document.Selection.Start, _document.Selection.End));

        /// <summary>
        /// The fields lying wholly within the range.
        /// </summary>
        public List<Field> GetFieldsInRange(ComponentPropertyTextRange range) => _fields.FieldsInRange(Document, range.Range, ComponentRepositoryContext);

        public Field SelectedField => _document?.SelectedField == null ? null : ToField(_document.SelectedField);

        /// <summary>
        /// Set only when the caret leaves a field, just before FieldExited is raised.
        /// </summary>
        public Field PreviouslyEnteredField { get; private set; }

        public Field FieldAtPosition(ITextRange position)
        {
            // Goes through Document directly, so a document must be held.
            FieldTextContent content = Document.FieldAtPosition(ToTextRange(position));
            return content == null ? null : ToField(content);
        }

        public IList<Field> GetFieldsOutsideSelection(bool preceding) => Document.GetFieldsOutsideSelection(preceding).Select(ToField).ToList();

        /// <summary>
        /// The last field before the selection is the nearest one, and likewise the first after it
        /// for NextField; both give null when there is none.
        /// </summary>
        public Field PreviousField() => GetFieldsOutsideSelection(true).LastOrDefault();

        public Field NextField() => GetFieldsOutsideSelection(false).FirstOrDefault();

        /// <summary>
        /// Returns -1 when no document is held.
        /// </summary>
        public int GetFieldIndex(Field field) => _document == null ? -1 : _document.Fields.IndexOf(_fields.Find(field, _document.Fields));

        public int GetFieldCount() => _document?.Fields.Count ?? 0;

        /// <summary>
        /// The index counts into the current document's fields, 0 up to GetFieldCount() - 1.
        /// </summary>
        public Field GetField(int index) => ToField(Document.Fields[index]);

        public ITextRange GetFieldContentRange(Field field) => CreateRange(GetContent(field).ContentRange);

        public ITextRange GetFieldRange(Field field) => CreateRange(GetContent(field).Range);

        public void MoveSelectionBeforeField(Field field) => Document.MoveSelectionBeforeField(GetContent(field));

        public void MoveSelectionAfterField(Field field) => Document.MoveSelectionAfterField(GetContent(field));

        public void GoToFieldLocation(int fieldNumber, int fieldPosition) => Document.GoToFieldLocation(fieldNumber, fieldPosition);

        /// <summary>
        /// Insertion goes through the map so the new field content is recorded against the Field
        /// passed in.
        /// </summary>
        public void InsertField(Field field, ITextRange range) => _fields.Insert(Document, field, ToTextRange(range));

        public void InsertPairedFields(Field startingField, Field endingField, ITextRange range) => _fields.InsertPaired(Document, startingField, endingField, ToTextRange(range));

        /// <summary>
        /// Marker pairs are inserted exactly like ordinary paired fields.
        /// </summary>
        public void InsertPairedMarkerFields(Field startingField, Field endingField, ITextRange range) => InsertPairedFields(startingField, endingField, range);

        public void DeleteField(Field field) => Document.DeleteField(GetContent(field));

        public void DeleteCurrentField()
        {
            // Does nothing when there is no document or no field is selected.
            if (_document?.SelectedField != null)
                _document.DeleteField(_document.SelectedField);
        }

        /// <summary>
        /// Acts on the range itself; no document is consulted.
        /// </summary>
        public void Delete(ITextRange range) => range.Delete();

        public void UpdateFieldText(Field field) => _fields.UpdateText(Document, field);

        public void ReplaceField(Field oldField, Field newField)
        {
            _fields.Replace(Document, oldField, newField);
            // Raised only after the map and document hold the new field, so handlers can already
            // look it up.
            FieldReplaced?.Invoke(this, new FieldReplacedEventArgs(oldField, newField));
        }

        public bool FindNext(string text, int endPos, FindFlags flags) =>
            Document.FindNext(text, endPos, flags.HasFlag(FindFlags.MatchCase), flags.HasFlag(FindFlags.WholeWordOnly));

        public void SetFocusToDoc() => _document?.SetFocus();

        #endregion

        #region Undo (the property's own editor holds the undo record)

        public void Undo() => _document?.Undo();

        public void Redo() => _document?.Redo();

        public void UndoClear() => _document?.UndoClear();

        /// <summary>
        /// Groups map onto the document's BeginChange/EndChange; the group name is dropped, and
        /// each Begin needs its matching End.
        /// </summary>
        public void BeginUndoGroup(string undoGroupName) => _document?.BeginChange();

        public void EndUndoGroup() => _document?.EndChange();

        #endregion

        #region Tables, paragraphs and field appearance (a text property has none)

        /// <summary>
        /// A text property has no tables, so table queries report none and table edits do nothing;
        /// the integral-table-count check is true vacuously.
        /// </summary>
        public bool InTable(ITextRange pos) => false;

        public ITextRange GetTableRange(ITextRange pos) => null;

        public ITextRange GetCellRange(ITextRange pos) => null;

        public ITextRange GetRowRange(ITextRange pos) => null;

        public ITextRange GetParagraphRange(ITextRange pos)
        {
            TextRange paragraph = Document.GetParagraphRange(ToTextRange(pos));
            return paragraph == null ? null : CreateRange(paragraph);
        }

        public void SplitTable(ITextRange pos) { }

        public void AddEmptyParagraph(ITextRange pos) => Document.InsertEmptyParagraph(ToTextRange(pos).Start);

        public void CopyParagraphStyle(ITextRange source, ITextRange destination) { }

        public void ClearParagraphStyle(ITextRange pos) { }

        public void DeleteColumns(ITextRange range) { }

        public bool SelectionHasIntegralTableCount() => true;

        public bool SelectionHasTable() => false;

        public bool SelectionInNonUniformTable() => false;

        public void BeginProgSelChange() => _progSelChangeDepth++;

        public void EndProgSelChange()
        {
            // Only the outermost End raises the event. For example, Begin, Begin, End, End gives
            // depths 1, 2, 1 and 0, raising once at 0. An End at depth 0 is ignored, so the depth
            // never goes negative.
            if (_progSelChangeDepth > 0 && --_progSelChangeDepth == 0)
                EndProgrammaticSelChanges?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Stored for callers; this class never reads it.
        /// </summary>
        public IFieldAppearanceModel FieldAppearanceModel { get; set; }

        /// <summary>
        /// Appearance is always reported up to date, and updating completes at once without work.
        /// </summary>
        public bool IsFieldAppearanceUpToDate => true;

        public Task UpdateFieldAppearanceAsync(bool force = false, CancellationToken ct = default, IProgress<string> reportProgress = null) => Task.CompletedTask;

        public bool HasInconsistentFieldAppearance() => false;

        /// <summary>
        /// No template can be inserted into a component's text.
        /// </summary>
        public FileType[] GetAllowedInsertTemplateTypes() => s_noInsertTemplateTypes;

        public int GetStoryEnd(ITextRange range) => Document.GetStoryEnd(ToTextRange(range));

        public bool StoryRequiresTrailingParagraphMark(ITextRange range) => false;

        public bool IsRangeInMainStory(ITextRange range) => true;

        /// <summary>
        /// Text can go anywhere except inside a field.
        /// </summary>
        public bool IsRangeInsertableLocation(ITextRange range) => Document.FieldAtPosition(ToTextRange(range)) == null;

        #endregion

        public void Dispose()
        {
            // A second Dispose returns here with no effect.
            if (_disposed)
                return;
            // Clearing the document unsubscribes from it and raises DocumentChanged and
            // IsReadOnlyChanged one last time.
            Document = null;
            _disposed = true;
        }

        #region Helpers

        private ComponentPropertyTextRange CreateRange(TextRange range) => new ComponentPropertyTextRange(range, this);

        /// <summary>
        /// Casts without checking, so a range not created by CreateRange throws
        /// InvalidCastException.
        /// </summary>
        private static TextRange ToTextRange(ITextRange range) => ((ComponentPropertyTextRange)range).Range;

        private Field ToField(FieldTextContent content) => _fields.ToField(content, ComponentRepositoryContext);

        /// <summary>
        /// Dereferences Document, so every caller needs a document held.
        /// </summary>
        private FieldTextContent GetContent(Field field) => _fields.Get(field, Document.Fields);

        /// <summary>
        /// Subscribed only on the held document, so _document is the sender here and is not null.
        /// </summary>
        private void Document_FieldsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => _fields.RemoveMissing(_document.Fields);

        private void Document_SelectionChanged(object sender, System.EventArgs e) => SelectionChanged?.Invoke(this, e);

        private void Document_SelectedFieldChanged(object sender, SelectedFieldChangedEventArgs e)
        {
            // Exit is handled before entry, and PreviouslyEnteredField is updated before
            // FieldExited, so exit handlers can read it.
            if (e.OldField != null)
            {
                PreviouslyEnteredField = ToField(e.OldField);
                FieldExited?.Invoke(this, new FieldEventArg(PreviouslyEnteredField));
            }
            if (e.NewField != null)
                FieldEntered?.Invoke(this, new FieldEventArg(ToField(e.NewField)));
        }

        private void Document_IsReadOnlyChanged(object sender, System.EventArgs e) => IsReadOnlyChanged?.Invoke(this, e);

        #endregion
    }
}
