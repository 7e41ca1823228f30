using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Subset of ITemplateModel that the Field Editor control needs to have access to
    /// </summary>
    public interface IFieldEditorTemplateModel : IFieldIDGenerator
    {
        #region Properties
        /// <summary>
        /// Gets a value indicating whether the template is read-only.
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// Folder of the workspace that holds the template.
        /// </summary>
        string WorkspaceFolderPath { get; }

        #endregion

        #region Events

        /// <summary>
        /// Raised whenever the selection changes, but programmatic selection changes will not raise event.
        /// </summary>
        event EventHandler<EventArgs> SelectionChanged;

        /// <summary>
        /// Raised when programmatic selection changes end.
        /// </summary>
        event EventHandler<EventArgs> EndProgrammaticSelChanges;

        /// <summary>
        /// Lets the editor report exceptions from the template model.
        /// </summary>
        event EventHandler<UnhandledExceptionEventArgs> ExceptionThrown;

        /// <summary>
        /// Asks the UI to show a notification to the user.
        /// </summary>
        event EventHandler<NotificationEventArgs> OnNotifyUser;

        /// <summary>
        /// Event raised when the content of a field has been modified and the UI needs to be updated.
        /// </summary>
        event EventHandler<FieldDisplayModifiedEventArgs> FieldDisplayModified;

        /// <summary>
        /// Raised before a save so the field editor can write pending edits.
        /// </summary>
        event EventHandler<IBeforeSaveEventArgs> BeforeSave;

        /// <summary>
        /// Raised when one field replaces another in the content.
        /// </summary>
        event EventHandler<FieldReplacedEventArgs> FieldReplaced;

        event EventHandler IsReadOnlyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Each BeginUndoGroup must be matched by EndUndoGroup, so all edits in between undo as one
        /// step.
        /// </summary>
        void BeginUndoGroup(string undoGroupName);

        void EndUndoGroup();

        /// <summary>
        /// Selection changes between BeginProgSelChange and EndProgSelChange do not raise
        /// SelectionChanged. EndProgrammaticSelChanges fires at the end instead.
        /// </summary>
        void BeginProgSelChange();

        void EndProgSelChange();

        /// <summary>
        /// Gets the selection bounds as start and end positions in the content.
        /// </summary>
        void GetSelection(out int start, out int end);

        string GetSelectedText();

        /// <summary>
        /// Replaces the current selection with the specified field (deleting anything that was in the selection).
        /// </summary>
        /// <param name="field">The field with which to replace the current selection.</param>
        void ReplaceSelectionWithField(Field field);

        /// <summary>
        /// Refreshes the content shown for the field after its properties change.
        /// </summary>
        void UpdateFieldText(Field field);

        /// <summary>
        /// Moves the selection to the position just before the field.
        /// </summary>
        void MoveSelectionBeforeField(Field field);

        /// <summary>
        /// Inserts the field at the selection.
        /// </summary>
        void InsertFieldAtSelection(Field field);

        /// <summary>
        /// Returns the location of the field, for use with SelectLocation or FindNextText.
        /// </summary>
        ITemplateContentLocation GetFieldContentLocation(Field field);

        /// <summary>
        /// Select the next instance of textToFind after the selection up to stopping position. 
        /// </summary>
        /// <param name="textToFind">The text to find in the template content.</param>
        /// <param name="stoppingLocation">The location to stop searching from the current selection.</param>
        /// <returns></returns>
        bool FindNextText(string textToFind, ITemplateContentLocation stoppingLocation);

        /// <summary>
        /// Turning this off stops screen redraws during bulk edits. Set it back afterwards.
        /// </summary>
        bool ScreenUpdating { get; set; }

        void SelectLocation(ITemplateContentLocation location);

        void Undo();
        void Redo();

        Task SaveTemplateAsync();

        /// <summary>
        /// Replaces oldField with newField in the content.
        /// </summary>
        void ReplaceField(Field oldField, Field newField);

        void DeleteField(Field field);

        List<Field> GetSelectedFields();

        /// <summary>
        /// The field that the selection is on.
        /// </summary>
        Field SelectedField { get; }

        bool IsSelectionEmpty { get; }

        /// <summary>
        /// Gets the starting field of the selection.
        /// Note: A field might not be fully selected -- includes fields that are partially selected.
        /// </summary>
        Field SelectionStartingField { get; }

        /// <summary>
        /// Gets the ending field of the selection.
        /// Note: A field might not be fully selected -- includes fields that are partially selected.
        /// </summary>
        Field SelectionEndingField { get; }

        /// <summary>
        /// Gets a value indicating whether the selection starts with a field (the selection and field might not be completely aligned).
        /// </summary>
        bool SelectionStartsWithField { get; }

        /// <summary>
        /// Gets a value indicating whether the selection is entirely within the main story of the content.
        /// If the selection is in an empty paragraph, we determine this by using the following logic:
        /// - If the paragraph is near the beginning or end of the content, we assume it resides in the main story
        /// - Otherwise, we approximate this by looking at fields and non-field characters to see if the empty para is in a sensible place for the main story
        /// </summary>
        bool IsSelectionInMainStory { get; }

        /// <summary>
        /// Whether a field may be inserted at the selection.
        /// </summary>
        bool IsSelectionInsertableLocation { get; }
        /// <summary>
        /// Fields are numbered from zero in content order, as used by GetField and GetFieldIndex.
        /// </summary>
        int GetFieldCount();
        Field GetField(int index);
        int GetFieldIndex(Field field);
        /// <summary>
        /// Returns the fields before and after the selection, in content order.
        /// </summary>
        IList<Field> GetFieldsPrecedingSelection();
        IList<Field> GetFieldsFollowingSelection();
        Field GetLastFieldPrecedingSelection();
        /// <summary>
        /// Table helpers that decide which field operations fit the selection.
        /// </summary>
        bool SelectionHasIntegralTableCount();
        bool IsSelectionInSingleTable();
        bool IsWholeSingleRowSelected();
        bool IsSelectionInSingleCell();
        bool SelectionHasTable();
        /// <summary>
        /// Returns keyboard focus to the document.
        /// </summary>
        void SetFocusToDoc();

        /// <summary>
        /// Determines whether the current selection intersects with a table in a non-uniform way.
        /// "Non-uniform" means that the selection starts in the middle of a table and/or ends in the middle of a table.
        /// Just starting or stopping at a row boundary is OK. (We haven't anticipated what all to do in this case yet.)
        /// </summary>
        /// <returns>True if the selection intersects with a table in a non-uniform way; otherwise, false.</returns>
        bool SelectionInNonUniformTable();

        /// <summary>
        /// What the content format supports, so features can be shown or hidden to match.
        /// </summary>
        bool SupportsImages { get; }

        bool SupportsRichFormatMarkers { get; }
        /// <summary>
        /// True when fields are shown in more than one way in the content.
        /// </summary>
        bool HasInconsistentFieldAppearance();
        /// <summary>
        /// Moves to the field with the given number, at the given position within it.
        /// </summary>
        void GoToFieldLocation(int fieldNumber, int fieldPosition);

        #endregion

    }
}
