using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using EvmeDex.Platform.Views.Developer.Services;
using System;
using System.Linq;

namespace EvmeDex.Platform.Composer
{
    internal sealed class PlainTextTemplateViewModel : ComposerTemplateViewModel
    {
        private PlainTextTemplateModel _model;
        private bool _isFastFieldOpen;

        public FindInSetFocusRequest FindInSetFocusRequest { get; } = new FindInSetFocusRequest();

        #region Constructors
        internal PlainTextTemplateViewModel(IContentRepository contentRepository, PlainTextTemplateModel model, IDialogService dialogService, IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService, IComponentManagementService componentManagementService, IEventAggregator eventAggregator, IComposerCreateTemplateService createTemplateService, IEditTemplateService editTemplateService, ITemplateTranslationService templateTranslationService, ITestBrowserService testBrowserService) : base(contentRepository, model, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, createTemplateService, editTemplateService, templateTranslationService, testBrowserService)
        {
            _model = model;
            FieldEditorTemplateModel fieldEditorModel = new FieldEditorTemplateModel(model);
            FieldsViewModel = new FieldsViewModel(Model, fieldEditorModel, dialogService,
                                mergeTextService, EventAggregator, advancedMergeFieldService, TemplateTranslationService, TemplateTranslationService, TestBrowserService);
            ((IPlainTextDocument)_model.Document).TextChanged += Document_TextChanged;
            EventAggregator.GetEvent<DirectFieldEditorShowEvent>().Subscribe(ProcessDirectFieldEditorShowEvent);
            _model.IsReadOnlyChanged += Model_IsReadOnlyChanged;
            // Quick Field and Edit Field follow the caret; Undo and Redo follow the history the
            // editor writes into the document after each change.
            _model.SelectionChanged += Model_SelectionChanged;
            _model.FieldEntered += Model_SelectionChanged;
            _model.FieldExited += Model_SelectionChanged;
            Document.PropertyChanged += Document_PropertyChanged;

            // The stored choice is read back from the settings store, and HasFieldEditor is the
            // default when no value is saved. The backing field is assigned directly, so no
            // write-back happens here.
            IsFieldEditorVisible = Util.GetHDRegBool("Window", "PlainText Field Editor Visible", HasFieldEditor);
            GotoFieldEditorRequest = new GotoFieldEditorRequest();
            GotoFieldEditorCommand = new DelegateCommand(GotoFieldEditor);
            ToggleFieldEditorCommand = new DelegateCommand(ToggleFieldEditor);

            FastMergeField = new MergeFieldShortcutViewModel(_model);
            FastMergeField.RequestClose += CloseFastField;
            FastFieldOpenCommand = new DelegateCommand(OpenFastField, CanOpenFastField);

            DirectFieldEditCommand = new DelegateCommand(OpenDirectFieldEditor, CanOpenDirectFieldEditor);

            FindCommand = new DelegateCommand(Find);
            FindNextCommand = new DelegateCommand(() => FindNext(false), CanFindNext);
            // Find Previous stays permanently disabled; its no-op action can never run.
            FindPreviousCommand = new DelegateCommand(() => { }, () => false);  // Hid from menu for now: FindNextCommand includes functionality to search backwards via the Shift key.
            ReplaceCommand = new DelegateCommand(Replace);
            ReplaceNextCommand = new DelegateCommand(ReplaceNext, CanReplaceNextOrAll);
            ReplaceAllCommand = new DelegateCommand(ReplaceAll, CanReplaceNextOrAll);
            ClearFindTextCommand = new DelegateCommand(ClearFindText);
            CloseFindCommand = new DelegateCommand(() => { IsFindDialogVisible = false; Document?.SetFocus(); });
        }
        #endregion

        #region Properties
        /// <summary>
        /// The text document within which the user is editing the template.
        /// </summary>
        public PlainTextDocument Document =>
            _model.Document;

        /// <summary>
        /// View model for the Field Editor
        /// </summary>
        public FieldsViewModel FieldsViewModel { get; set; }

        /// <summary>
        /// If the Find Replace Dialog is visible.
        /// </summary>
        private bool _isFindDialogVisible = false;
        public bool IsFindDialogVisible
        {
            get =>
                _isFindDialogVisible;
            set
            {
                if (value != _isFindDialogVisible)
                {
                    _isFindDialogVisible = value;
                    RaisePropertyChanged(nameof(IsFindDialogVisible));
                }
            }
        }

        /// <summary>
        /// If the Replace options are shown on the Find Dialog.
        /// </summary>
        private bool _showReplaceOptions = false;
        public bool ShowReplaceOptions
        {
            get =>
                _showReplaceOptions;
            set
            {
                if (_showReplaceOptions != value)
                {
                    _showReplaceOptions = value;
                    RaisePropertyChanged(nameof(ShowReplaceOptions));
                }
            }
        }

        /// <summary>
        /// Gets or sets the find text.
        /// </summary>
        private string _findText = string.Empty;
        public string FindText
        {
            get =>
                _findText;
            set
            {
                if (_findText != value)
                {
                    _findText = value;
                    RaisePropertyChanged(nameof(FindText));
                    // The three find and replace commands depend on FindText, so their enabled
                    // state is refreshed on every change.
                    FindNextCommand.RaiseCanExecuteChanged();
                    ReplaceNextCommand.RaiseCanExecuteChanged();
                    ReplaceAllCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the replace text.
        /// </summary>
        private string _replaceText;
        public string ReplaceText
        {
            get =>
                _replaceText;
            set
            {
                if (_replaceText != value)
                {
                    _replaceText = value;
                    RaisePropertyChanged(nameof(ReplaceText));
                    // ReplaceText is assigned before these commands exist, so the null checks
                    // guard against construction order.
                    ReplaceNextCommand?.RaiseCanExecuteChanged();
                    ReplaceAllCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets if the case should be matched.
        /// </summary>
        private bool _matchCase = false;
        public bool MatchCase
        {
            get =>
                _matchCase;
            set
            {
                if (_matchCase != value)
                {
                    _matchCase = value;
                    RaisePropertyChanged(nameof(MatchCase));
                }
            }
        }

        /// <summary>
        /// Gets or sets if we should match whole words.
        /// </summary>
        private bool _wholeWord = false;
        public bool WholeWord
        {
            get =>
                _wholeWord;
            set
            {
                if (_wholeWord != value)
                {
                    _wholeWord = value;
                    RaisePropertyChanged(nameof(WholeWord));
                }
            }
        }

        /// <summary>
        /// Used to be displayed in the Find Replace window to show the results of the search 
        /// (ie: "Word Not Found" or "Completed the replacements")
        /// </summary>
        private string _searchResultMessage = string.Empty;
        public string SearchResultMessage
        {
            get =>
                _searchResultMessage;
            set
            {
                if (_searchResultMessage != value)
                {
                    _searchResultMessage = value;
                    RaisePropertyChanged(nameof(SearchResultMessage));
                }
            }
        }

        private bool _isFieldEditorVisible = true;

        /// <summary>
        /// Whether this template offers a field editor.
        /// </summary>
        public bool HasFieldEditor => true;

        /// <summary>
        /// Whether the field editor is shown. The setting is remembered between sessions.
        /// </summary>
        public bool IsFieldEditorVisible
        {
            get =>
                _isFieldEditorVisible;
            set
            {
                if (value != _isFieldEditorVisible)
                {
                    _isFieldEditorVisible = value;
                    // The new value is persisted on every change, so the next editor opened starts
                    // with the same pane state.
                    Util.WriteHDRegBool("Window", "PlainText Field Editor Visible", _isFieldEditorVisible);
                    RaisePropertyChanged(nameof(IsFieldEditorVisible));
                }
            }
        }

        public GotoFieldEditorRequest GotoFieldEditorRequest { get; }
        public DelegateCommand GotoFieldEditorCommand { get; }
        public DelegateCommand ToggleFieldEditorCommand { get; }

        /// <summary>
        /// Moves the focus to the field editor.
        /// </summary>
        private void GotoFieldEditor()
        {
            if (!HasFieldEditor)
                return;

            // Showing the pane first ensures that the focus request has a visible target.
            if (!IsFieldEditorVisible && HasFieldEditor)
                IsFieldEditorVisible = true;

            GotoFieldEditorRequest.Raise();
        }

        /// <summary>
        /// Toggles the visibility of the field editor.
        /// </summary>
        private void ToggleFieldEditor()
        {
            IsFieldEditorVisible = !IsFieldEditorVisible;
        }

        /// <summary>
        /// Provides the behavior for the field editor quick lookup
        /// </summary>
        public MergeFieldShortcutViewModel FastMergeField { get; }
        /// <summary>
        /// Determines if the quick lookup panel is active.  This panel is est to display
        /// along the top edge of the PlainText model, offset by the left edge of the
        /// open field.
        /// </summary>
        public bool IsFastFieldOpen
        {
            get =>
                _isFastFieldOpen;
            set
            {
                if(_isFastFieldOpen != value)
                {
                    _isFastFieldOpen = value;
                    RaisePropertyChanged(nameof(IsFastFieldOpen));
                }
            }
        }
        /// <summary>
        /// Command to establish and show the merge field shortcut panel
        /// </summary>
        /// <remarks>
        /// Reuses the same implementation that the field editor uses
        /// </remarks>
        public DelegateCommand FastFieldOpenCommand { get; }

        /// <summary>
        /// Determine if the command to create a merge field can be executed.
        /// </summary>
        /// <returns><c>true</c> if command is able to be exeucted.  <c>false</c> otherwise.</returns>
        private bool CanOpenFastField() =>
            Document?.IsReadOnly == false &&
            FastMergeField.CanOpenWindow;

        /// <summary>
        /// Perform the command to create a new instance of a merge field in the
        /// current open document.
        /// </summary>
        private void OpenFastField()
        {
            // The shortcut panel is seeded with the selected text before it opens, so the panel
            // never shows stale values from an earlier use.
            FastMergeField.SetInitialValues(Document.Selection.Text);
            IsFastFieldOpen = true;
        }
        /// <summary>
        /// Handle the event to close an open merge field shortcut.
        /// </summary>
        private void CloseFastField()
        {
            // Close/register the quick window to hide
            IsFastFieldOpen = false;
            // Set the text cursor
            
            Document.SetFocus();
        }

        /// <summary>
        /// Gets the field editor direct command.
        /// </summary>
        public DelegateCommand DirectFieldEditCommand { get; }

        /// <summary>
        /// Determines if the command to create a direct field editor is able to be executed.
        /// </summary>
        private bool CanOpenDirectFieldEditor()
        {
            // A null Document or a null selection disables the command, so the later checks can
            // dereference both.
            if (Document?.Selection is null || Document.IsReadOnly)
                return false;
            
            // When the caret is on an existing field, editing is always offered, even if the
            // selection would fail the checks below.
            if (Document.SelectedField != null)
                return true;

            // A new field is allowed only over a single-line selection that holds neither the
            // start nor the end of an existing field's inner range. This stops a new field from
            // splitting or nesting across another field.
            return !Document.Selection.Text.Contains("\r") &&
                !Document.Fields.Any(f => Document.Selection.Contains(f.InnerRange.Start) || Document.Selection.Contains(f.InnerRange.End));
        }

        /// <summary>The window's event aggregator, shared with PlainTextTemplateEditorView.</summary>
        internal IEventAggregator WindowEventAggregator => EventAggregator;

        private void ProcessDirectFieldEditorShowEvent(DirectFieldEditorRequestContext ctx)
        {
            // The original text is captured before the dialog opens so that the callback can tell
            // whether the author changed anything.
            var origFieldText = Document.SelectedField != null ? Document.SelectedField.FieldText : Document.Selection.Text;

            _dialogService.ShowDialog("DirectFieldEditorView", new DialogParametersDictionary(ctx), r =>
            {
                if (ctx.Confirmed)
                {
                    // If an existing field came back with its text unchanged, nothing is written,
                    // which keeps an empty undo step off the stack.
                    if (Document.SelectedField != null && ctx.FieldText == origFieldText)
                        return;  // short-circuit if the result of the editor didn't actually remove or change the original field.

                    FieldReader fReader = new FieldReader(new FieldComponentCollection(Model.ComponentRepositoryContext));
                    // Blank or whitespace-only text means no field should remain. For an existing
                    // field it is deleted; with no field selected, nothing happens.
                    if (!string.IsNullOrWhiteSpace(ctx.FieldText))
                    {
                        // A new id is drawn for the parse attempt. If parsing fails, the fallback
                        // below draws another id.
                        fReader.TryParseField(ctx.FieldText, _model.NewFieldId(), out Field field);
                        // Text that the field reader cannot parse is still kept, wrapped as an
                        // expression field holding the raw text.
                        if (field == null)
                            field = new ExpressionField(_model.NewFieldId()) { Statement = ctx.FieldText };

                        if (Document.SelectedField != null)
                        {
                            _model.ReplaceField(_model.SelectedField, field);
                        }
                        else
                        {
                            var fieldModel = new FieldEditorTemplateModel(_model);
                            // The undo group and the programmatic selection change are always
                            // closed in reverse order, even when the replace throws, so later
                            // edits are not merged into an open group.
                            try
                            {
                                fieldModel.BeginUndoGroup("Insert EvmeDex field(s).");
                                fieldModel.BeginProgSelChange();
                                fieldModel.ReplaceSelectionWithField(field);
                            }
                            finally
                            {
                                fieldModel.EndProgSelChange();
                                fieldModel.EndUndoGroup();
                            }
                        }
                        // In both the replace and the insert branch the caret is left just past
                        // the field, so typing continues after it rather than inside it.
                        _model.MoveSelectionAfterField(field);
                    }
                    else if (_model.SelectedField != null)
                    {
                        // delete the field.
                        var started = false;
                        try
                        {
                            _model.BeginUndoGroup("Delete field");
                            // The flag is set only after BeginUndoGroup returns, so EndUndoGroup
                            // is never called for a group that failed to open.
                            started = true;
                            _model.DeleteField(_model.SelectedField);
                        }
                        catch
                        {
                            throw;
                        }
                        finally
                        {
                            if (started)
                                _model.EndUndoGroup();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Perform the command to create a new instance of a direct field editor window.
        /// </summary>
        private void OpenDirectFieldEditor()
        {
            // This check is repeated here because the command can be invoked without a fresh
            // CanExecute check.
            if (CanOpenDirectFieldEditor() is false)
                return;

            // For a new field the selection text seeds the editor. For an existing field the
            // editor is seeded with the field's full text.
            var origFieldText = Document.SelectedField != null ? Document.SelectedField.FieldText : Document.Selection.Text;

            var fieldViewModel = new DirectFieldEditorRequestContext("DirectFieldEditorRequest");
            fieldViewModel.IsNewField = Document.SelectedField == null;
            fieldViewModel.FieldText = origFieldText;

            // Only a request is published here; the dialog itself is shown by
            // ProcessDirectFieldEditorShowEvent once a DirectFieldEditorShowEvent arrives with the
            // same context.
            EventAggregator.GetEvent<DirectFieldEditorManualPositionEvent>().Publish(fieldViewModel);
        }
        #endregion

        #region Find and Replace
        /// <summary>
        /// The command to show the Find and Replace toolbar.
        /// </summary>
        public DelegateCommand FindCommand { get; }
        /// <summary>
        /// The command to find the next instance of the text in the <see cref="FindText"/> property.
        /// </summary>
        public DelegateCommand FindNextCommand { get; }
        /// <summary>
        /// The command to find the previous instance of the text in the <see cref="FindText"/> property.
        /// </summary>
        public DelegateCommand FindPreviousCommand { get; }
        /// <summary>
        /// The command to show the Find and Replace toolbar with the "Show Options" expanded.
        /// </summary>
        public DelegateCommand ReplaceCommand { get; }
        /// <summary>
        /// The command to perform the replacing of the single found string with the one in 
        /// the <see cref="ReplaceText"/> property.
        /// </summary>
        public DelegateCommand ReplaceNextCommand { get; }
        /// <summary>
        /// The command to immediately perform the replace of all found instances without highlighting them.
        /// </summary>
        public DelegateCommand ReplaceAllCommand { get; }
        /// <summary>
        /// The command to clear the <see cref="FindText"/> property.
        /// </summary>
        public DelegateCommand ClearFindTextCommand { get; }
        public DelegateCommand CloseFindCommand { get; }

        /// <summary>
        /// Displays the Find and Replace dialog.
        /// </summary>
        private void Find()
        {
            Logger.Log.Debug(SubSystem.TemplateEditing, "Executing the Find command.");

            // Results and replace text are reset only when the dialog is opening. Invoking Find
            // while it is already open keeps what the author typed.
            if (_isFindDialogVisible == false) {
                SearchResultMessage = string.Empty;  // Clear any replace results from when the dialog is closed.
                ReplaceText = string.Empty;          // Clear out the replace text when opening the dialog to force explicit entry.
            }

            // The current selection seeds the search. With an empty selection the old search text
            // is cleared rather than kept.
            if (!Document.Selection.IsEmpty)
            {
                FindText = Document.Selection.Text;
            }
            else
            {
                FindText = string.Empty;
            }

            ShowReplaceOptions = false;
            IsFindDialogVisible = true;

            FindInSetFocusRequest.Raise();
        }

        /// <summary>
        /// Finds the next instance of the string in the <see cref="FindText"/> property.
        /// </summary>
        /// <param name="searchUp"><c>true</c> if the search should move up in the file; <c>false</c> if the search should move down in the file.</param>
        private void FindNext(bool searchUp)
        {
            // Only a downward search is performed; a request to search up does nothing.
            if (searchUp)
                return;

            if (!string.IsNullOrEmpty(FindText))
            {
                Document.SetFocus();
                // The search begins at the selection start, not its end, so the engine decides
                // whether the current match is skipped.
                Document.FindNext(FindText, Document.Selection.Start, MatchCase, WholeWord);
            }

            Logger.Log.Debug(SubSystem.TemplateEditing, "Executing the Find Next command.");
        }

        /// <summary>
        /// Used to determine if the FindNext command can be executed, which would be if called
        /// clicking the toolbar button.
        /// </summary>
        /// <returns><c>true</c> if able to be executed; <c>false</c> otherwise.</returns>
        private bool CanFindNext()
        {
            return !string.IsNullOrEmpty(FindText);
        }
        /// <summary>
        /// Displays the Find and Replace dialog with the "Show Options" expanded.
        /// </summary>
        private void Replace()
        {
            Logger.Log.Debug(SubSystem.TemplateEditing, "Executing the Replace command.");

            if (!IsFindDialogVisible)
            {
                SearchResultMessage = string.Empty;  // Clear any replace results from when the dialog is closed.
                ReplaceText = string.Empty;          // Clear out the replace text when opening the dialog to force explicit entry.
            }

            if (!Document.Selection.IsEmpty)
            {
                FindText = Document.Selection.Text;
            }
            else
            {
                FindText = string.Empty;
            }

            if (!string.IsNullOrEmpty(FindText))
            {
                Document.SetFocus();
                // Unlike Find, Replace first tries to match at the current position, so a selected
                // word becomes the first replacement candidate.
                Document.FindCurrentOrNext(FindText, Document.Selection.Start, MatchCase, WholeWord);
            }

            ShowReplaceOptions = true;
            IsFindDialogVisible = true;

            FindInSetFocusRequest.Raise();
        }

        /// <summary>
        /// Replaces the next instance of the string in <see cref="FindText"/> with the string in <see cref="ReplaceText"/>.
        /// </summary>
        private void ReplaceNext()
        {
            if (!IsFindDialogVisible)
                return;

            // ReplaceText may be empty, so a replace can delete the match, but a null value skips
            // the replace. The field starts out null until the dialog has been opened once through
            // Find or Replace.
            if (!string.IsNullOrEmpty(FindText) && ReplaceText != null)
            {
                Document.SetFocus();
                Document.ReplaceCurrentAndFindNext(FindText, ReplaceText, Document.Selection.Start, MatchCase, WholeWord);
            }

            Logger.Log.Debug(SubSystem.TemplateEditing, "Executing the ReplaceNext command.");
        }

        /// <summary>
        /// Used to determine if the Replace or ReplaceAll commands can be executed, which would be if called
        /// clicking the toolbar buttons.
        /// </summary>
        /// <returns><c>true</c> if able to be executed; <c>false</c> otherwise.</returns>
        private bool CanReplaceNextOrAll()
        {
            // Replace is refused on a read-only model even while the dialog is open. For that
            // reason Model_IsReadOnlyChanged raises CanExecuteChanged on both replace commands.
            return !_model.IsReadOnly && !string.IsNullOrEmpty(FindText) && ReplaceText != null;
        }

        /// <summary>
        /// Replaces all instances of the string in <see cref="FindText"/> with the string in <see cref="ReplaceText"/>.
        /// </summary>
        private void ReplaceAll()
        {
            if (!IsFindDialogVisible)
                return;

            if (!string.IsNullOrEmpty(FindText) && ReplaceText != null)
            {
                Document.SetFocus();
                var cursor = Document.Selection.Start;
                var last = cursor;
                bool wrapped = false;
                // Each call replaces the current match and reports whether a further match was
                // found. The search runs to the document end, then wraps once to the start
                // position. After the wrap, a match before the last one or at or after the start
                // position lies in replaced text, so the loop stops there.
                while (Document.ReplaceCurrentAndFindNext(FindText, ReplaceText, cursor, MatchCase, WholeWord))
                {
                    var start = Document.Selection.Start;
                    if (wrapped && (start.CompareTo(last) < 0 || start.CompareTo(cursor) >= 0))
                        break;
                    wrapped |= start.CompareTo(last) < 0;
                    last = start;
                }
            }

            Logger.Log.Debug(SubSystem.TemplateEditing, "Executing the Replace All command.");
        }
        /// <summary>
        /// Clears the find expression field.
        /// </summary>
        private void ClearFindText()
        {
            FindText = string.Empty;
        }
        #endregion

        #region Public Methods
        protected override void GoToTextTemplateErrorLocation(TextTemplateParserStackEntry parserStackEntry)
        {
            // Parser field numbers are 1-based: a value of 0, a negative value or one past the
            // field count points at no field, so the jump is skipped rather than passed to the
            // model.
            if (parserStackEntry.FieldNumber <= 0 || parserStackEntry.FieldNumber > _model.GetFieldCount())
            {
                return;
            }

            _model.GoToFieldLocation(parserStackEntry.FieldNumber, parserStackEntry.FieldPosition);
        }
        #endregion

        private void Document_TextChanged(object sender, EventArgs e)
        {
            // Call the CanExecuteChanged on the SaveTemplate and Undo/Redo commands
            // because the text has changed.
            SaveTemplateCommand?.RaiseCanExecuteChanged();
            // Undo and redo availability depend on document history, which changes with each edit.
            UndoCommand?.RaiseCanExecuteChanged();
            RedoCommand?.RaiseCanExecuteChanged();
        }

        private void Model_SelectionChanged(object sender, EventArgs e)
        {
            FastFieldOpenCommand.RaiseCanExecuteChanged();
            DirectFieldEditCommand.RaiseCanExecuteChanged();
        }

        private void Document_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PlainTextDocument.CanUndo))
                UndoCommand?.RaiseCanExecuteChanged();
            else if (e.PropertyName == nameof(PlainTextDocument.CanRedo))
                RedoCommand?.RaiseCanExecuteChanged();
        }

        private void Model_IsReadOnlyChanged(object sender, EventArgs e)
        {
            FastFieldOpenCommand.RaiseCanExecuteChanged();
            DirectFieldEditCommand.RaiseCanExecuteChanged();
            ReplaceNextCommand?.RaiseCanExecuteChanged();
            ReplaceAllCommand?.RaiseCanExecuteChanged();
        }

        protected override bool CanSaveTemplate()
        {
            // Saving is enabled while the repository context is modified or the document holds
            // unsaved text, but never after disposal.
            return (!_disposed && (Model.TemplateRepositoryContext.IsModified || !_model.Document.IsSaved));
        }

        #region IRefreshable implementation
        public override void Refresh()
        {
            base.Refresh();
            // The base refresh runs first, then the document reloads its own content.
            _model.Document.Refresh();
        }
        #endregion // IRefreshable implementation

        #region Dispose Implementation
        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls return early, so the handlers are never detached twice.
            if (_disposed)
                return;

            if (disposing)
            {
                // The text handler is detached so that the document, which may outlive this view
                // model, stops calling into it.
                if (_model?.Document != null)
                    ((IPlainTextDocument)_model.Document).TextChanged -= Document_TextChanged;

                // Without unsubscribing, a disposed view model would still show dialogs for
                // requests meant for another editor.
                EventAggregator.GetEvent<DirectFieldEditorShowEvent>().Unsubscribe(ProcessDirectFieldEditorShowEvent);
                FieldsViewModel?.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion // Dispose Implementation

        #region Undo/Redo
        /// <summary>
        /// Used to determine if the Undo command can be executed.
        /// </summary>
        /// <returns><c>true</c> if able to be executed; <c>false</c> otherwise.</returns>
        protected override bool CanUndo()
        {
            return Document?.CanUndo ?? false;
        }

        /// <summary>
        /// Perform the command to undo the last change.
        /// </summary>
        protected override void Undo()
        {
            Document?.Undo();
        }

        /// <summary>
        /// Used to determine if the Redo command can be executed.
        /// </summary>
        /// <returns><c>true</c> if able to be executed; <c>false</c> otherwise.</returns>
        protected override bool CanRedo()
        {
            return Document?.CanRedo ?? false;
        }

        /// <summary>
        /// Perform the command to redo the last undo-ed change.
        /// </summary>
        protected override void Redo()
        {
            Document?.Redo();
        }
        #endregion
        #region FindReplaceRefs
        internal FindReplaceRefsResult FindReplaceRefs(FindReplaceNameList findReplaceNameList, FindReplaceTmplList findReplaceTmplList, string parentComponentName, bool convertMultipleChoice, bool createTextVar, bool readOnly)
        {
            // This delegates straight to the model; the flags are passed through unchanged.
            return Model.FindReplaceReferences(findReplaceNameList, findReplaceTmplList, parentComponentName, convertMultipleChoice, createTextVar, readOnly);
        }
        #endregion
    }
}
