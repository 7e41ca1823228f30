/*
 * Extends the base template model with text-editing operations. Fields are located, inserted,
 * replaced and deleted through ITextRange positions, and they can also be walked by index with
 * GetFieldCount and GetField. Table, paragraph and story queries each take a range as their
 * position. The contract also covers undo, bracketed programmatic selection changes and refreshing
 * field appearance. Events report selection changes, field entry and exit, field replacement,
 * display changes, thrown exceptions and user notifications.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

#endregion

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Template model for templates edited as text, giving access to fields, selection, tables and
	/// field appearance.
	/// </summary>
	public interface ITextTemplateModel : IFieldIDGenerator, ITemplateModel
	{
		#region Events

		event EventHandler<System.EventArgs> SelectionChanged;
		/// <summary>
		/// Pairs by name with BeginProgSelChange and EndProgSelChange further down.
		/// </summary>
		event EventHandler<System.EventArgs> EndProgrammaticSelChanges;
		event EventHandler<FieldEventArg> FieldEntered;
		event EventHandler<FieldEventArg> FieldExited;
		event EventHandler<FieldReplacedEventArgs> FieldReplaced;
		event EventHandler<FieldDisplayModifiedEventArgs> FieldDisplayModified;
		event EventHandler<UnhandledExceptionEventArgs> ExceptionThrown;
		event EventHandler<NotificationEventArgs> OnNotifyUser;

		#endregion

		#region Selection and fields

		bool FindNext(string text, int endPos, FindFlags flags);
		ITextRange Selection { get; }
		IList<Field> GetFieldsOutsideSelection(bool preceding);
		ITextRange GetFieldContentRange(Field field);
		ITextRange GetFieldRange(Field field);
		void MoveSelectionBeforeField(Field field);
		void MoveSelectionAfterField(Field field);
		void InsertField(Field field, ITextRange range);
		/// <summary>
		/// Both ends of a pair are inserted in one call against the same range, so neither end is
		/// placed on its own.
		/// </summary>
		void InsertPairedFields(Field startingField, Field endingField, ITextRange range);
		void InsertPairedMarkerFields(Field startingField, Field endingField, ITextRange range);
		void DeleteField(Field field);
		void Delete(ITextRange range);
		void DeleteColumns(ITextRange range);
		void UpdateFieldText(Field field);
		void ReplaceField(Field oldField, Field newField);
		Field SelectedField { get; }
		Field FieldAtPosition(ITextRange position);
		Field PreviousField();
		Field NextField();
		/// <summary>
		/// GetFieldIndex, GetFieldCount and GetField let callers move between fields by position
		/// instead of by range.
		/// </summary>
		int GetFieldIndex(Field field);
		int GetFieldCount();
		Field GetField(int index);
		Field PreviouslyEnteredField { get; }
		bool ScreenUpdating { get; set; }

		#endregion

		#region Undo

		void Undo();
		void Redo();
		void UndoClear();

		#endregion

		#region Tables and paragraphs

		bool InTable(ITextRange pos);
		ITextRange GetTableRange(ITextRange pos);
		ITextRange GetCellRange(ITextRange pos);
		ITextRange GetRowRange(ITextRange pos);
		ITextRange GetParagraphRange(ITextRange pos);
		void SplitTable(ITextRange pos);
		void AddEmptyParagraph(ITextRange pos);
		void CopyParagraphStyle(ITextRange source, ITextRange destination);
		void ClearParagraphStyle(ITextRange pos);
		/// <summary>
		/// Begin and End are named as a bracket around programmatic selection changes, so each
		/// Begin call is expected to have a matching End.
		/// </summary>
		void BeginProgSelChange();
		void EndProgSelChange();

		#endregion

		#region Field appearance

		IFieldAppearanceModel FieldAppearanceModel { get; set; }
		event EventHandler FieldAppearanceSettingChanged;
		bool IsFieldAppearanceUpToDate { get; }
		/// <summary>
		/// The force flag, cancellation token and progress reporter are all optional, and progress
		/// is reported as strings.
		/// </summary>
		Task UpdateFieldAppearanceAsync(bool force = false, CancellationToken ct = default, IProgress<string> reportProgress = null);

		#endregion

		#region Document

		/// <summary>
		/// Takes a field number and a position rather than a text range.
		/// </summary>
		void GoToFieldLocation(int fieldNumber, int fieldPosition);
		FileType[] GetAllowedInsertTemplateTypes();
		int GetStoryEnd(ITextRange range);
		bool StoryRequiresTrailingParagraphMark(ITextRange range);
		bool IsRangeInMainStory(ITextRange range);
		bool IsRangeInsertableLocation(ITextRange range);
		bool SelectionHasIntegralTableCount();
		bool SelectionHasTable();
		void DeleteCurrentField();
		void SetFocusToDoc();
		bool SelectionInNonUniformTable();
		bool HasInconsistentFieldAppearance();

		#endregion
	}
}
