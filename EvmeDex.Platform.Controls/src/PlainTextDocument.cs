using EvmeDex.Platform.Controls.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Documents;

namespace EvmeDex.Platform.Controls {
	/// <summary>
	/// Represents a flat text document that contains bracketed assembler field syntax
	/// </summary>
	public class PlainTextDocument : Prism.Mvvm.BindableBase, IPlainTextDocument {
		private bool _isReadOnly;
		private String _textContents;
		private TextSelection _selection;
		private ObservableCollection<FieldTextContent> _fields;
		private FieldTextContent _selectedField;
		private bool _disposed;
		private bool _notifySelectionChanged = true;

		public PlainTextDocument() {
			TextFormatter = new PlainTextDocumentFormatter();
			Fields = new ObservableCollection<FieldTextContent>();
		}

		/// <summary>
		/// Raised when the text has changed (but not for structural changes to fields)
		/// </summary>
		public event EventHandler TextChanged;

		/// <summary>
		/// Raised when the flat text selection changes
		/// </summary>
		public event EventHandler SelectionChanged;

		/// <summary>
		/// Raised when the selected field changes
		/// </summary>
		public event EventHandler<SelectedFieldChangedEventArgs> SelectedFieldChanged;

		/// <summary>
		/// Raised when the fields collection is modified
		/// </summary>
		public event NotifyCollectionChangedEventHandler FieldsCollectionChanged;

		/// <summary>
		/// Raised when the value of the IsReadOnly property changes
		/// </summary>
		public event EventHandler IsReadOnlyChanged;

		public Action UndoAction { get; set; }
		public Action RedoAction { get; set; }
		public Action BeginChangeAction { get; set; }
		public Action EndChangeAction { get; set; }
		public Action SetFocusAction { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the document is readonly or not
		/// </summary>
		public bool IsReadOnly {
			get { return _isReadOnly; }
			set {
				// Only IsReadOnlyChanged is raised, not PropertyChanged.
				if (_isReadOnly != value) {
					_isReadOnly = value;
					IsReadOnlyChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets the contents, including bracket characters, of the plain text component
		/// </summary>
		public virtual string TextContents {
			// Never returns null, so callers such as GoToCharacterOffset can use Length directly.
			get { return _textContents ?? String.Empty; }
			set {
				if (_textContents != value) {
					_textContents = value;
					// Both notifications fire only on an actual change, including a change to or
					// from null.
					RaisePropertyChanged("TextContents");
					TextChanged?.Invoke(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Represetns a formatter for plain text document contents
		/// </summary>
		public ITextTemplateFormatter TextFormatter { get; }

		/// <summary>
		/// Gets or sets the selection of the plan text component
		/// </summary>
		public TextSelection Selection {
			get { return _selection; }
			set {
				// The handler is moved from the old selection to the new one, so a replaced
				// selection no longer raises SelectionChanged here.
				if (_selection != value) {
					if (_selection != null) {
						_selection.Changed -= TextSelection_Changed;
					}
					_selection = value;
					if (_selection != null) {
						_selection.Changed += TextSelection_Changed;
					}
					RaisePropertyChanged("Selection");
					if (_notifySelectionChanged) {
						RaiseSelectionChanged();
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the collection of fields in this document
		/// </summary>
		public ObservableCollection<FieldTextContent> Fields {
			get { return _fields; }
			set {
				if (_fields != value) {
					if (_fields != null) {
						_fields.CollectionChanged -= Fields_CollectionChanged;
					}
					_fields = value;
					if (_fields != null) {
						_fields.CollectionChanged += Fields_CollectionChanged;
					}
					RaisePropertyChanged("Fields");
					// The whole collection was swapped, so listeners get a Reset rather than
					// item-level changes.
					RaiseFieldsChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the field whose text contents are currently selected in the text component
		/// </summary>
		public FieldTextContent SelectedField {
			get { return _selectedField; }
			set {
				if (_selectedField != value) {
					var oldField = _selectedField;
					_selectedField = value;
					RaisePropertyChanged("SelectedField");
					RaiseSelectedFieldChanged(oldField, _selectedField);
				}
			}
		}

		public void SelectFieldContent(FieldTextContent field) {
			Select(field.InnerRange);
		}

		public void SetFocus() {
			SetFocusAction?.Invoke();
		}

		public void Select(TextRange range) {
			Selection.Select(range.Start, range.End);
		}

		public TextRange ReplaceText(TextRange range, string text) {
			range.Text = text;
			return range;
		}

		/// <summary>
		/// Returns the field that contains the specified range of text, or null if the range is not within a field
		/// </summary>
		/// <param name="range"></param>
		/// <returns></returns>
		public FieldTextContent FieldAtPosition(TextRange range) {
			// Only range.Start is tested, and the first field in collection order that contains it
			// wins.
			return Fields.FirstOrDefault(f => f.ContainsTextPosition(range.Start));
		}

		/// <summary>
		/// Selects the specified field
		/// </summary>
		/// <param name="fieldNumber"></param>
		/// <param name="fieldPosition">The position within the field.</param>
		public void GoToFieldLocation(int fieldNumber, int fieldPosition) {
			// Special case: Some components (e.g. HTML viewer) have the habit of firing "go to source" events with the location
			// { 0, 0 }. We'll interpret that as meaning "Do nothing, except maybe grab focus". That makes brak.htm work.
			if (fieldNumber == 0 && fieldPosition == 0) {
				SetFocus();
				return;
			}

			if (fieldNumber < 1 || fieldNumber > Fields.Count) {
				throw new ArgumentOutOfRangeException("fieldNumber");
			}
			FieldTextContent field = Fields[fieldNumber - 1];
			SetFocus();
			Select(field.InnerRange);
		}

		/// <summary>
		/// Gets an enumerator for visiting all the fields preceding or following the current selection in the document.
		/// </summary>
		/// <param name="preceding">True for preceding fields, False for following fields</param>
		/// <returns></returns>
		public IEnumerable<FieldTextContent> GetFieldsOutsideSelection(bool preceding) {
			// With no selection, a list snapshot of all fields is returned. Otherwise the Where is
			// lazy and reads Selection when enumerated, not when this method is called.
			var fields = Fields ?? Enumerable.Empty<FieldTextContent>();
			if (null == Selection) {
				return fields.ToList();
			}
			if (preceding) {
				return fields.Where(f => f.AtOrBeforeTextPosition(Selection.Start));
			}
			return fields.Where(f => f.AtOrAfterTextPosition(Selection.End));
		}

		/// <summary>
		/// Deletes the specified field, merging its contents with the adjacent text fragments
		/// </summary>
		/// <param name="field"></param>
		public void DeleteField(FieldTextContent field) {
			// A field not in Fields is ignored.
			List<FieldTextContent> fieldRecord = Fields.Where(f => f == field).ToList();

			FieldTextContent found = fieldRecord.FirstOrDefault();
			if (null != found) {
				// If the deleted field is the selected one, the selection is first stretched over
				// its whole range.
				if (SelectedField == found) {
					Select(found.Range);
				}
				// The text is cleared before the field leaves Fields, so FieldsCollectionChanged
				// handlers already see the text gone.
				found.Range.Text = String.Empty;
				Fields.Remove(found);
			}
		}

		/// <summary>
		/// Inserts the specified field, replacing the range.
		/// </summary>
		/// <param name="fieldText">The text of the field to insert</param>
		/// <param name="range">The range of text to replace</param>
		/// <returns>The inserted field</returns>
		public FieldTextContent InsertField(string fieldText, TextRange range) {
			if (null == fieldText) {
				throw new ArgumentNullException("fieldText");
			}
			if (null == range) {
				throw new ArgumentNullException("range");
			}
			var newField = TextFormatter.CreateFieldTextContent(fieldText, range);
			// The new field goes right after the field with the latest end that is at or before
			// range.End, which keeps Fields in document order. If no such field exists the index
			// is -1, so the field is inserted at 0, or added when Fields is empty.
			var overlappingField = Fields.OrderBy(f => f, FieldTextContent.TextRangeEndComparer)
				.LastOrDefault(f => f.AtOrBeforeTextPosition(range.End));
			var index = overlappingField == null ? -1 : Fields.IndexOf(overlappingField);

			// When the preceding field is the last one, Add appends instead of inserting past the
			// end.
			if (index < (Fields.Count - 1)) {
				Fields.Insert(index + 1, newField);
			} else {
				Fields.Add(newField);
			}

			return newField;
		}

		/// <summary>
		/// Moves the selection just before the specified field
		/// </summary>
		/// <param name="field"></param>
		public void MoveSelectionBeforeField(FieldTextContent field) {
			var fieldRange = field.Range;
			var targetLocation = new TextRange(fieldRange.Start, fieldRange.Start);
			Select(targetLocation);
		}

		/// <summary>
		/// Moves the selection just after the specified field
		/// </summary>
		/// <param name="field"></param>
		public void MoveSelectionAfterField(FieldTextContent field) {
			var fieldRange = field.Range;
			var targetLocation = new TextRange(fieldRange.End, fieldRange.End);
			Select(targetLocation);
		}

		/// <summary>
		/// Offsets count flat text the way TextContents stores it, with each field taking its
		/// content length plus two bracket characters. Example: for "ab[xy]cd", offset 1 lands in
		/// the first gap, offset 3 becomes 1 after the 2-char gap and lands inside the 4-char
		/// field, and offset 6 becomes 0 and lands at the start of "cd". Selection must already be
		/// set.
		/// </summary>
		public void GoToCharacterOffset(Int32 offset) {
			if (offset < 0) {
				// Go to the very beginning
				Select(new TextRange(Selection.Start.DocumentStart, Selection.Start.DocumentStart));
				SetFocus();
				return;
			}
			if (offset >= TextContents.Length) {
				// Go to the very end
				Select(new TextRange(Selection.Start.DocumentEnd, Selection.Start.DocumentEnd));
				SetFocus();
				return;
			}
			// This walk assumes Fields is in document order.
			TextPointer currPosition = Selection.Start.DocumentStart;
			foreach (var field in Fields) {
				int gap = (new TextRange(currPosition, field.Range.Start)).Text.Length;
				if (gap > offset) {
					// The desired position lands in this gap. Select the point.
					TextPointer p = GetPoint(currPosition, offset);
					Select(new TextRange(p, p));
					SetFocus();
					return;
				}
				offset -= gap;
				gap = field.ContentRange.Text.Length + 2; // account for the brackets
				if (gap > offset) {
					// The desired position lands in this field contents. We'll settle for the field start.
					SelectFieldContent(field);
					SetFocus();
					return;
				}
				offset -= gap;
				currPosition = field.Range.End;
			}
			// If we get here, we're in the last gap or past it. We looked to the end in the check above,
			// so we know the offset won't take us past the end. So in the last gap it is.
			TextPointer p2 = GetPoint(currPosition, offset);
			Select(new TextRange(p2, p2));
			SetFocus();
		}

		/// <summary>
		/// Finds and selects the next occurrence of a string of text within a specified range
		/// </summary>
		/// <param name="text">The text to match</param>
		/// <param name="end">The end offset of the range of text to search</param>
		/// <param name="matchCase">Indicates whether the search should be case-sensitive</param>
		/// <param name="matchWholeWord">Indicates whether the search should match whole words only</param>
		/// <returns>True if a match was found</returns>
		public bool FindNext(string text, int end, bool matchCase, bool matchWholeWord) {
			if (string.IsNullOrEmpty(text)) {
				return false;
			}

			TextPointer endPosition;

			// end is a symbol offset as used by TextPointer, so element tags count too. It is not
			// a character index into TextContents.
			int offset = Selection.Start.DocumentStart.GetOffsetToPosition(Selection.End.DocumentEnd);
			if (end > offset) {
				throw new ArgumentOutOfRangeException("end");
			}
			endPosition = Selection.Start.DocumentStart.GetPositionAtOffset(end);
			return FindNext(text, endPosition, matchCase, matchWholeWord);
		}

		/// <summary>
		/// Finds and selects the next occurrence of a string of text within a specified range
		/// </summary>
		/// <param name="text">The text to match</param>
		/// <param name="endPosition">The end position of the range of text to search</param>
		/// <param name="matchCase">Indicates whether the search should be case-sensitive</param>
		/// <param name="matchWholeWord">Indicates whether the search should match whole words only</param>
		/// <returns>True if a match was found</returns>
		public bool FindNext(string text, TextPointer endPosition, bool matchCase, bool matchWholeWord) {
			if (string.IsNullOrEmpty(text)) {
				return false;
			}

			var currentSelection = Selection;
			TextPointer startPosition = currentSelection.End;

			// If the selection ends before the intended end position, search the first chunk.
			// Otherwise, search the first half, then search the second half.
			if (endPosition.CompareTo(startPosition) > 0) {
				return FindMatch(startPosition, endPosition, text, matchCase, matchWholeWord);
			}
			if (FindMatch(startPosition, Selection.End.DocumentEnd, text, matchCase, matchWholeWord)) {
				return true;
			}
			return FindMatch(Selection.Start.DocumentStart, endPosition, text, matchCase, matchWholeWord);
		}

		/// <summary>
		/// Finds and selects the current (if any) or next occurrence of a string of text in the document
		/// </summary>
		/// <param name="text">The text to search for</param>
		/// <param name="endPosition">The end position of the range of text to search</param>
		/// <param name="matchCase">Indicates whether the search should be case sensitive</param>
		/// <param name="matchWholeWord">Indicates whether the search should match entire words</param>
		/// <returns>True if a match was found</returns>
		public bool FindCurrentOrNext(string text, TextPointer endPosition, bool matchCase, bool matchWholeWord) {
			if (string.IsNullOrEmpty(text)) {
				return false;
			}

			// If the entire selection matches, we're done
			if (!Selection.IsEmpty) {
				var selectionText = Selection.Text;
				// A match anywhere inside the selected text is accepted, and the selection is left
				// unchanged.
				if (MatchText(selectionText, text, matchCase, matchWholeWord) != -1) {
					SetFocus();
					return true;
				}
			}

			return FindNext(text, endPosition, matchCase, matchWholeWord);
		}

		public bool ReplaceCurrentAndFindNext(string searchText, string replaceText, TextPointer endPosition, bool matchCase, bool matchWholeWord) {
			if (!Selection.IsEmpty) {
				var selectionText = Selection.Text;
				if (MatchText(selectionText, searchText, matchCase, matchWholeWord) != -1 && FindMatch(Selection.Start, Selection.End, searchText, matchCase, matchWholeWord)) {
					// The match within the selection is selected and replaced, not the rest of the
					// selection. FindNext then continues from the end of the new selection.
					Selection.Text = replaceText;
				}
			}
			return FindNext(searchText, endPosition, matchCase, matchWholeWord);
		}

		// Selects the first instance of the given text within the given range
		private bool FindMatch(TextPointer startPosition, TextPointer endPosition, string text, bool matchCase, bool matchWholeWord) {
			// Only the gaps between fields are searched, never text inside a field range. The
			// first loop skips fields that end before startPosition, which relies on Fields being
			// in document order.
			int i = 0;
			// Inside any field?
			foreach (var field in Fields) {
				if (field.Range.End.CompareTo(startPosition) >= 0) {
					break;
				}
				i++;
			}
			while (i < Fields.Count && Fields[i].Range.Start.CompareTo(endPosition) < 0) {
				TextPointer rangeEndBeforeField = Fields[i].Range.Start;
				if (startPosition.CompareTo(rangeEndBeforeField) < 0) {
					if (MatchText(startPosition, rangeEndBeforeField, text, matchCase, matchWholeWord)) {
						return true;
					}
				}
				startPosition = Fields[i].Range.End;
				i++;
			}
			if (startPosition.CompareTo(endPosition) < 0) {
				if (MatchText(startPosition, endPosition, text, matchCase, matchWholeWord)) {
					return true;
				}
			}
			return false;
		}

		private bool MatchText(TextPointer startPosition, TextPointer endPosition, string text, bool matchCase, bool matchWholeWord) {
			TextRange range = new TextRange(startPosition, endPosition);
			TextPointer p = range.Start.GetInsertionPosition(LogicalDirection.Forward);
			while (null != p && p.CompareTo(endPosition) < 0) {
				// Each text run is searched on its own, so the text has to lie within a single run
				// to be found there.
				string queryText = p.GetTextInRun(LogicalDirection.Forward);
				if (!string.IsNullOrEmpty(queryText)) {
					int index = MatchText(queryText, text, matchCase, matchWholeWord);
					if (-1 != index && p.GetOffsetToPosition(endPosition) >= index + text.Length) {
						TextPointer start = p.GetPositionAtOffset(index, LogicalDirection.Forward);
						TextPointer end = start.GetPositionAtOffset(text.Length, LogicalDirection.Forward);
						Selection.Select(start, end);
						SetFocus();
						return true;
					}
				}
				p = p.GetNextContextPosition(LogicalDirection.Forward);
			}
			return false;
		}

		/// <summary>
		/// Determines whether specified text matches a substring of a scan range
		/// </summary>
		/// <param name="scanText">The scan range</param>
		/// <param name="text">The text to match</param>
		/// <param name="matchCase">Indicates whether the search should be case-sensitive</param>
		/// <param name="matchWholeWord">Indicates whether the search should match whole words only</param>
		/// <returns>The 0-based offset of the match result, or -1 if no match is found</returns>
		private int MatchText(string scanText, string text, bool matchCase, bool matchWholeWord) {
			if (matchWholeWord) {
				// Regex.Escape makes the search text literal, and \b on each side requires word
				// boundaries around it.
				string pattern = @"\b" + System.Text.RegularExpressions.Regex.Escape(text) + @"\b"; // @"\b(search text)\b"
				var options = matchCase ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase;
				var match = System.Text.RegularExpressions.Regex.Match(scanText, pattern, options);
				if (!match.Success) {
					return -1;
				}
				return match.Index;
			}
			// The ordinal comparisons avoid culture rules. IndexOf returns the first match or -1,
			// the same contract as the regex branch.
			var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			return scanText.IndexOf(text, 0, comparison);
		}

		/// <summary>
		/// Only positions whose forward context is Text or None are counted, so element boundaries
		/// such as paragraph tags are stepped over for free. If the document ends before x
		/// characters are counted, the last position is returned.
		/// </summary>
		private static TextPointer GetPoint(TextPointer start, int x) {
			TextPointer p = start;
			for (int n = 0; n < x && null != p; p = p.GetPositionAtOffset(1, LogicalDirection.Forward)) {
				if (p.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text
					|| p.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.None) {
					n++;
				}
				if (null == p.GetPositionAtOffset(1, LogicalDirection.Forward)) {
					// reached the end
					return p;
				}
			}
			return p;
		}

		public int GetStoryEnd(TextRange range) {
			// This is a symbol count that includes element tags, not a character count.
			return range.Start.DocumentStart.GetOffsetToPosition(range.Start.DocumentEnd);
		}

		public TextRange GetParagraphRange(TextRange range) {
			var paragraph = range.Start.Paragraph;
			// Returns null when the range start is not inside a paragraph.
			if (null == paragraph) {
				return null;
			}
			return new TextRange(paragraph.ElementStart, paragraph.ElementEnd);
		}

		public TextPointer InsertEmptyParagraph(TextPointer position) {
			return position.InsertParagraphBreak();
		}

		/// <summary>
		/// Gets the contents of a range formatted as text in document content (including bracket characters)
		/// </summary>
		/// <param name="range"></param>
		/// <returns></returns>
		public string GetRangeTextContents(TextRange range) {
			if (null != TextFormatter) {
				return TextFormatter.GetTextFragment(range);
			}
			return range.Text;
		}

		public void BeginChange() {
			BeginChangeAction?.Invoke();
		}

		public void EndChange() {
			EndChangeAction?.Invoke();
		}

		/// <summary>
		/// This flag is set from outside and is not tied to UndoAction; a change is raised.
		/// </summary>
		public bool CanUndo { get => _canUndo; set => SetProperty(ref _canUndo, value); }
		private bool _canUndo;

		/// <summary>
		/// Does nothing when no UndoAction is set. The same holds for the other action-backed
		/// methods.
		/// </summary>
		public void Undo() {
			UndoAction?.Invoke();
		}

		public bool CanRedo { get => _canRedo; set => SetProperty(ref _canRedo, value); }
		private bool _canRedo;

		public void Redo() {
			RedoAction?.Invoke();
		}

		public void UndoClear() {
			// Always throws NotSupportedException.
			throw new NotSupportedException();
		}

		private void RaiseSelectionChanged() {
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		private void TextSelection_Changed(object sender, EventArgs e) {
			RaiseSelectionChanged();
		}

		private void RaiseFieldsChanged() {
			FieldsCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		private void Fields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			// The sender forwarded here is the collection, not this document.
			FieldsCollectionChanged?.Invoke(sender, e);
		}

		private void RaiseSelectedFieldChanged(FieldTextContent oldField, FieldTextContent newField) {
			SelectedFieldChanged?.Invoke(this, new SelectedFieldChangedEventArgs(oldField, newField));
		}

		/// <summary>
		/// Disposes of the Content component
		/// </summary>
		public void Dispose() {
			Dispose(true);
		}

		/// <summary>
		/// Disposes of managed and unmanaged resources
		/// </summary>
		/// <param name="disposing">Indicates whether the method was invoked from the IDisposable.Dispose implementation. If false then
		/// the method was invoked from within the finalizer.</param>
		protected virtual void Dispose(bool disposing) {
			if (_disposed) {
				return;
			}

			if (disposing) {
				// Handlers are detached only on the disposing path, because the finalizer must not
				// touch other managed objects.
				if (Fields != null) {
					Fields.CollectionChanged -= Fields_CollectionChanged;
				}
			}

			_disposed = true;
		}

		/// <summary>
		/// Finalizes the Content component and releases any outstanding resources
		/// </summary>
		~PlainTextDocument() {
			Dispose(false);
		}
	}
}
