/*
 * Adapts a text template model to the field editor's interfaces, mostly by forwarding calls,
 * properties and event subscriptions unchanged. Its own logic answers questions about the
 * selection. A missing selection yields defaults: zero positions, empty text, an empty list, a
 * null field or false. When a story requires a trailing paragraph mark, a selection end at the
 * story end is pulled back by one, so that mark never counts as selected content. Table, row and
 * cell checks probe zero-width ranges at the selection start and just before its end, then compare
 * the containing ranges.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Controls;

namespace EvmeDex.Platform.Views.Developer
{
	public class FieldEditorTemplateModel : IFieldEditorTemplateModel, IFieldIDGenerator
	{
		ITextTemplateModel _templateModel;

		public FieldEditorTemplateModel(ITextTemplateModel templateModel)
		{
			_templateModel = templateModel;
		}

		public bool IsReadOnly
		{
			get { return _templateModel.IsReadOnly; }
		}

		public string WorkspaceFolderPath
		{
			get { return _templateModel.WorkspaceFolderPath; }
		}

		public void BeginUndoGroup(string undoRecordName)
		{
			_templateModel.BeginUndoGroup(undoRecordName);
		}

		public void EndUndoGroup()
		{
			_templateModel.EndUndoGroup();
		}

		public void BeginProgSelChange()
		{
			_templateModel.BeginProgSelChange();
		}

		public void EndProgSelChange()
		{
			_templateModel.EndProgSelChange();
		}

		/// <summary>
		/// With no selection both positions are 0, which callers cannot tell apart from a collapsed
		/// selection at the start.
		/// </summary>
		public void GetSelection(out int start, out int end)
		{
			ITextRange range = _templateModel.Selection;
			start = (range != null) ? range.Start : 0;
			end = (range != null) ? range.End : 0;
		}

		public void ReplaceSelectionWithField(Field field)
		{
			FieldEditorUtil.ReplaceSelectionWithField(field, _templateModel);
		}

		public string NewFieldId()
		{
			return _templateModel.NewFieldId();
		}

		public void UpdateFieldText(Field field)
		{
			_templateModel.UpdateFieldText(field);
		}

		public void MoveSelectionBeforeField(Field field)
		{
			_templateModel.MoveSelectionBeforeField(field);
		}

		public void InsertFieldAtSelection(Field field)
		{
			ITextRange range = _templateModel.Selection;
			_templateModel.InsertField(field, range);
		}

		public string GetSelectedText()
		{
			ITextRange range = _templateModel.Selection;
			return (range == null) ? string.Empty : range.Text;
		}

		public ITemplateContentLocation GetFieldContentLocation(Field field)
		{
			ITextRange range = _templateModel.GetFieldContentRange(field);
			return new TextTemplateContentLocation(range);
		}

		/// <summary>
		/// Only TextTemplateContentLocation is accepted; its Start bounds the case-sensitive
		/// search.
		/// </summary>
		public bool FindNextText(string textToFind, ITemplateContentLocation stoppingLocation)
		{
			if (!(stoppingLocation is TextTemplateContentLocation))
				throw new Exception("The parameter stoppingLocation must be of type TextTemplateContentLocation.");
			int end = ((TextTemplateContentLocation)stoppingLocation).Start;
			bool didFind;
			// Each pass searches again from the current selection. If a match leaves the selection
			// inside a field, the selection is collapsed to its end and the loop retries. It stops
			// once a match lands outside every field or nothing more is found.
			do
			{
				didFind = _templateModel.FindNext(textToFind, end, FindFlags.MatchCase);
				// Need to watch out if selection is sitting inside a field.  Move it forward a character until we get out.
				if (_templateModel.SelectedField != null)
				{
					// Collapsing to a zero-width range at the end moves the next search start past
					// the field's match.
					_templateModel.Selection.CreateNewRange(_templateModel.Selection.End, _templateModel.Selection.End).Select();
				}
			} while (_templateModel.SelectedField != null && didFind);

			return didFind;
		}

		public bool ScreenUpdating { get { return _templateModel.ScreenUpdating; } set { _templateModel.ScreenUpdating = value; } }

		public void SelectLocation(ITemplateContentLocation location)
		{
			if (!(location is TextTemplateContentLocation))
				throw new Exception("The parameter location must be of type TextTemplateContentLocation.");
			((TextTemplateContentLocation)location).Select();
		}

		public void Undo()
		{
			_templateModel.Undo();
		}

		public void Redo()
		{
			_templateModel.Redo();
		}

		public Task SaveTemplateAsync()
		{
			return _templateModel.SaveTemplateAndRelatedFilesAsync(null);
		}

		public void ReplaceField(Field oldField, Field newField)
		{
			_templateModel.ReplaceField(oldField, newField);
		}

		public void DeleteField(Field field)
		{
			_templateModel.DeleteField(field);
		}

		/// <summary>
		/// A missing selection returns a new empty list, so callers can iterate without a null
		/// check.
		/// </summary>
		public List<Field> GetSelectedFields()
		{
			return _templateModel.Selection?.Fields ?? new List<Field>();
		}

		public Field GetField(int index)
		{
			return _templateModel.GetField(index);
		}

		public int GetFieldCount()
		{
			return _templateModel.GetFieldCount();
		}

		public int GetFieldIndex(Field field)
		{
			return _templateModel.GetFieldIndex(field);
		}

		public IList<Field> GetFieldsPrecedingSelection()
		{
			return _templateModel.GetFieldsOutsideSelection(true);
		}

		public IList<Field> GetFieldsFollowingSelection()
		{
			return _templateModel.GetFieldsOutsideSelection(false);
		}

		/// <summary>
		/// Returns the last entry of the preceding-fields list, or null when that list is empty.
		/// </summary>
		public Field GetLastFieldPrecedingSelection()
		{
			IList<Field> precedingFields = GetFieldsPrecedingSelection();
			return precedingFields.Count > 0 ? precedingFields[precedingFields.Count - 1] : null;
		}

		public bool IsSelectionInsertableLocation
		{
			get { return _templateModel.IsRangeInsertableLocation(_templateModel.Selection); }
		}

		/// <summary>
		/// Subscriptions go directly to the wrapped model, so handlers receive whatever sender it
		/// passes.
		/// </summary>
		public event EventHandler<System.EventArgs> SelectionChanged
		{
			add { _templateModel.SelectionChanged += value; }
			remove { _templateModel.SelectionChanged -= value; }
		}

		public event EventHandler<System.EventArgs> EndProgrammaticSelChanges
		{
			add { _templateModel.EndProgrammaticSelChanges += value; }
			remove { _templateModel.EndProgrammaticSelChanges -= value; }
		}

		public event EventHandler<System.UnhandledExceptionEventArgs> ExceptionThrown
		{
			add { _templateModel.ExceptionThrown += value; }
			remove { _templateModel.ExceptionThrown -= value; }
		}

		public event EventHandler<FieldDisplayModifiedEventArgs> FieldDisplayModified
		{
			add { _templateModel.FieldDisplayModified += value; }
			remove { _templateModel.FieldDisplayModified -= value; }
		}

		public event EventHandler<IBeforeSaveEventArgs> BeforeSave
		{
			add { _templateModel.BeforeSave += value; }
			remove { _templateModel.BeforeSave -= value; }
		}

		public event EventHandler<FieldReplacedEventArgs> FieldReplaced
		{
			add { _templateModel.FieldReplaced += value; }
			remove { _templateModel.FieldReplaced -= value; }
		}

		public event EventHandler<NotificationEventArgs> OnNotifyUser
		{
			add { _templateModel.OnNotifyUser += value; }
			remove { _templateModel.OnNotifyUser -= value; }
		}

		public event EventHandler IsReadOnlyChanged
		{
			add { _templateModel.IsReadOnlyChanged += value; }
			remove { _templateModel.IsReadOnlyChanged -= value; }
		}

		public Field SelectedField
		{
			get { return _templateModel.SelectedField; }
		}

		/// <summary>
		/// Recomputed on every read; nothing about the selection is cached.
		/// </summary>
		public bool IsSelectionEmpty { get { return CalcIsSelectionEmpty(); } }

		/// <summary>
		/// Example: with a story end of 10 that requires a trailing mark, a selection of 9..10 has
		/// its end moved to 9. Then 9 - 9 = 0, so selecting only that mark counts as empty. The
		/// clamp to 0 covers a story end of 0.
		/// </summary>
		private bool CalcIsSelectionEmpty()
		{
			ITextRange selection = _templateModel.Selection;
			if (selection == null)
				return true;
			int storyEnd = _templateModel.GetStoryEnd(selection);
			int end = selection.End;
			if (_templateModel.StoryRequiresTrailingParagraphMark(selection) && end == storyEnd)
				end = storyEnd - 1;
			if (end < 0)
				end = 0;
			return (end - selection.Start <= 0);
		}

		public Field SelectionStartingField { get { return CalcSelectionStartingField(); } }

		/// <summary>
		/// Probes a zero-width range at the selection start and returns the field found there, if
		/// any.
		/// </summary>
		private Field CalcSelectionStartingField()
		{
			ITextRange selection = _templateModel.Selection;
			if (selection == null)
				return null;
			ITextRange beforeRange = selection.CreateNewRange(selection.Start, selection.Start);
			return _templateModel.FieldAtPosition(beforeRange);
		}

		public Field SelectionEndingField { get { return CalcSelectionEndingField(); } }

		private Field CalcSelectionEndingField()
		{
			ITextRange selection = _templateModel.Selection;
			if (selection == null)
				return null;
			int posAfter = GetSelectionEndBeforeRequiredEop(selection);
			ITextRange afterRange = selection.CreateNewRange(posAfter, posAfter);
			return _templateModel.FieldAtPosition(afterRange);
		}

		/// <summary>
		/// Only ends at or past the story end are changed. Example: end 12 with story end 10
		/// becomes 10, then 9 if the trailing mark is required. An end of 8 is returned as is.
		/// </summary>
		private int GetSelectionEndBeforeRequiredEop(ITextRange selection)
		{
			int end = selection.End;
			int storyEnd = _templateModel.GetStoryEnd(selection);
			if (end >= storyEnd)
			{
				end = storyEnd;
				if (_templateModel.StoryRequiresTrailingParagraphMark(selection))
					end--;
				if (end < 0)
					end = 0;
			}
			return end;
		}

		public bool SelectionStartsWithField { get { return CalcSelectionStartsWithField(); } }

		private bool CalcSelectionStartsWithField()
		{
			ITextRange selection = _templateModel.Selection;
			if (selection == null)
				return false;
			return selection.StartsWithField();
		}

		public bool IsSelectionInMainStory
		{
			get
			{
				ITextRange selection = _templateModel.Selection;
				return (_templateModel.IsRangeInMainStory(selection));
			}
		}

		public bool SupportsImages
		{
			get { return _templateModel.SupportsImages; }
		}

		public bool SupportsRichFormatMarkers
		{
			get { return _templateModel.SupportsRichFormats; }
		}

		public bool HasInconsistentFieldAppearance()
		{
			return _templateModel.HasInconsistentFieldAppearance();
		}

		public void GoToFieldLocation(int fieldNumber, int fieldPosition)
		{
			_templateModel.GoToFieldLocation(fieldNumber, fieldPosition);
		}

		public bool SelectionHasIntegralTableCount()
		{
			return _templateModel.SelectionHasIntegralTableCount();
		}

		/// <summary>
		/// A collapsed selection counts as in a table unless it sits at the table range's end. A
		/// non-empty selection needs both its start and its last character (end - 1) inside tables
		/// whose ranges overlap. Example: table 5..20 and selection 8..15 give the same table at 8
		/// and 14, and 20 &gt; 5, so the result is true.
		/// </summary>
		public bool IsSelectionInSingleTable()
		{
			ITextRange selection = _templateModel.Selection;
			if (selection == null)
				return false;
			int start = selection.Start;
			int end = selection.End;
			ITextRange range = selection.CreateNewRange(start, start);
			ITextRange tableRange = _templateModel.GetTableRange(range);
			if (tableRange == null)
				return false;
			if (start == end)
			{
				if (end == tableRange.End)
					return false;
				return true;
			}

			ITextRange range2 = selection.CreateNewRange(end - 1, end - 1);
			ITextRange tableRange2 = _templateModel.GetTableRange(range2);
			if (tableRange2 == null)
				return false;
			if (tableRange.End <= tableRange2.Start)
				return false;
			return true;
		}

		/// <summary>
		/// The selection must begin exactly at a row start and end exactly at a row end, and the
		/// rows at start and end - 1 must overlap. Example: row 10..18 selected as 10..18 yields
		/// true. Extending the selection to 10..26 over a next row 18..26 gives 18 &lt;= 18, which
		/// is false, so two rows never qualify.
		/// </summary>
		public bool IsWholeSingleRowSelected()
		{
			ITextRange selection = _templateModel.Selection;
			if (selection == null)
				return false;
			int start = selection.Start;
			int end = selection.End;
			if (start == end)
				return false;
			ITextRange startRowRange = GetRowRangeFromRangePosition(selection, start);
			if (startRowRange == null)
				return false;
			if (startRowRange.Start != start)
				return false;
			ITextRange endRowRange = GetRowRangeFromRangePosition(selection, end - 1);
			if (endRowRange == null)
				return false;
			if (endRowRange.End != end)
				return false;
			if (startRowRange.End <= endRowRange.Start)
				return false;
			return true;
		}

		private ITextRange GetRowRangeFromRangePosition(ITextRange range, int pos)
		{
			ITextRange pRange = range.CreateNewRange(pos, pos);
			return _templateModel.GetRowRange(pRange);
		}

		/// <summary>
		/// A collapsed selection inside a cell is true. Otherwise the cells at start and end - 1
		/// must overlap, which rejects selections spanning two cells.
		/// </summary>
		public bool IsSelectionInSingleCell()
		{
			ITextRange selection = _templateModel.Selection;
			if (selection == null)
				return false;
			int start = selection.Start;
			int end = selection.End;
			ITextRange startRange = GetCellRangeFromRangePosition(selection, start);
			if (startRange == null)
				return false;
			if (start == end)
				return true;
			ITextRange endRange = GetCellRangeFromRangePosition(selection, end - 1);
			if (endRange == null)
				return false;
			if (startRange.End <= endRange.Start)
				return false;
			return true;
		}

		private ITextRange GetCellRangeFromRangePosition(ITextRange range, int pos)
		{
			ITextRange cRange = range.CreateNewRange(pos, pos);
			return _templateModel.GetCellRange(cRange);
		}

		public bool SelectionHasTable()
		{
			return _templateModel.SelectionHasTable();
		}

		public bool SelectionInNonUniformTable()
		{
			return _templateModel.SelectionInNonUniformTable();
		}

		public void SetFocusToDoc()
		{
			_templateModel.SetFocusToDoc();
		}
	}
}
