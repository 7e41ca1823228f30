// Stand-in for the Actipro SyntaxEditor's view (ActiproSoftware.Windows.Controls.SyntaxEditor.IEditorView):
// the selection and caret over the document's current snapshot, a scroller and a find/replace searcher.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Searching;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
	internal class EditorView : IEditorView, IEditorViewSelection, IEditorViewScroller, IEditorSearcher
	{
		private int _anchor;
		private int _caret;

		public EditorView(SyntaxEditor editor) { SyntaxEditor = editor; }

		public SyntaxEditor SyntaxEditor { get; }
		public IEditorViewSelection Selection => this;
		public IEditorViewScroller Scroller => this;
		public IEditorSearcher Searcher => this;
		public IEditorSearchOptions HighlightedResultSearchOptions { get; set; }
		public ITextSnapshot CurrentSnapshot => SyntaxEditor.Document.CurrentSnapshot;
		public ITextSnapshotLine CurrentSnapshotLine => CurrentSnapshot.Lines[CaretPosition.Line];
		public string SelectedText => CurrentSnapshot.GetSubstring(TextRange);

		public int PositionToOffset(TextPosition position) => CurrentSnapshot.PositionToOffset(position);
		public TextPosition OffsetToPosition(int offset) => CurrentSnapshot.OffsetToPosition(offset);

		/// <summary>
		/// Only the editor's padding is subtracted here; scroll position and margins are not taken
		/// into account, as SyntaxEditor does.
		/// </summary>
		public Point TransformToTextArea(Point location) => new Point(location.X - SyntaxEditor.Padding.Left, location.Y - SyntaxEditor.Padding.Top);

		/// <summary>Maps a text-area point to a position: the line by the line height, the character nearest the point.</summary>
		public TextPosition LocationToPosition(Point location, LocationToPositionAlgorithm algorithm)
		{
			// The algorithm argument is ignored in this stub and every point maps to the character
			// whose midpoint lies nearest, unlike SyntaxEditor, where the algorithm chooses the
			// mapping rule.
			int line = Math.Max(0, Math.Min((int)(location.Y / SyntaxEditor.LineHeight), CurrentSnapshot.Lines.Count - 1));
			string text = CurrentSnapshot.Lines[line].Text;
			var formatted = SyntaxEditor.FormatLine(text);
			int character = 0;
			while (character < text.Length && (SyntaxEditor.CharacterX(formatted, character) + SyntaxEditor.CharacterX(formatted, character + 1)) / 2 < location.X)
				character++;
			return new TextPosition(line, character);
		}

		#region Selection
		public int StartOffset => _anchor;
		public int EndOffset => _caret;
		public int FirstOffset => Math.Min(_anchor, _caret);
		public int LastOffset => Math.Max(_anchor, _caret);
		public TextPosition StartPosition => OffsetToPosition(_anchor);
		public TextPosition EndPosition => OffsetToPosition(_caret);
		public TextPosition CaretPosition => OffsetToPosition(_caret);
		public int CaretOffset => _caret;
		public bool IsZeroLength => _anchor == _caret;
		public TextRange TextRange => new TextRange(_anchor, _caret);
		public TextSnapshotRange SnapshotRange => new TextSnapshotRange(CurrentSnapshot, TextRange);

		public void SelectRange(int startOffset, int length) => Select(startOffset, startOffset + length);
		public void SelectAll() => Select(0, CurrentSnapshot.Length);

		internal void Select(int anchor, int caret)
		{
			int length = CurrentSnapshot.Length;
			anchor = Math.Max(0, Math.Min(anchor, length));
			caret = Math.Max(0, Math.Min(caret, length));
			var lastCaret = CaretPosition;
			_anchor = anchor;
			_caret = caret;
			SyntaxEditor.RaiseViewSelectionChanged(new EditorViewSelectionEventArgs(this, CaretPosition, lastCaret));
		}
		#endregion

		#region Scroller
		/// <summary>
		/// Both scroll methods only bring the whole editor control into view in this stub, unlike
		/// SyntaxEditor, which scrolls its text so the caret line becomes visible or, for
		/// ScrollLineToVisibleMiddle, centred.
		/// </summary>
		public void ScrollToCaret() => SyntaxEditor.BringIntoView();
		public void ScrollLineToVisibleMiddle() => SyntaxEditor.BringIntoView();
		#endregion

		#region Searcher
		public ISearchResultSet FindNext(IEditorSearchOptions options) => Find(options, options != null && options.SearchUp ? FirstOffset - 1 : LastOffset);

		public ISearchResultSet FindCurrentOrNext(IEditorSearchOptions options) => Find(options, options != null && options.SearchUp ? LastOffset - 1 : FirstOffset);

		public ISearchResultSet ReplaceNext(IEditorSearchOptions options)
		{
			var results = new List<ISearchResult>();
			if (!IsZeroLength && IsMatch(CurrentSnapshot.GetText(LineTerminator.Newline), FirstOffset, options) && LastOffset - FirstOffset == options.FindText.Length)
			{
				int start = FirstOffset;
				string replacement = options.ReplaceText ?? string.Empty;
				SyntaxEditor.Document.ReplaceText(TextChangeTypes.Custom, TextRange, replacement);
				results.Add(new SearchResult(new TextRange(start, start + options.FindText.Length), new TextRange(start, start + replacement.Length)));
				Select(start + replacement.Length, start + replacement.Length);
			}
			var next = FindNext(options);
			return results.Count > 0 ? new SearchResultSet(results) : next;
		}

		public ISearchResultSet ReplaceAll(IEditorSearchOptions options)
		{
			var results = new List<ISearchResult>();
			if (options == null || string.IsNullOrEmpty(options.FindText))
				return new SearchResultSet(results);
			string text = CurrentSnapshot.GetText(LineTerminator.Newline);
			string replacement = options.ReplaceText ?? string.Empty;
			var change = SyntaxEditor.Document.CreateTextChange(TextChangeTypes.ReplaceAll);
			int shift = 0;
			for (int i = 0; i + options.FindText.Length <= text.Length; )
			{
				if (IsMatch(text, i, options))
				{
					change.ReplaceText(new TextRange(i + shift, i + shift + options.FindText.Length), replacement);
					results.Add(new SearchResult(new TextRange(i, i + options.FindText.Length), new TextRange(i + shift, i + shift + replacement.Length)));
					shift += replacement.Length - options.FindText.Length;
					i += options.FindText.Length;
				}
				else
					i++;
			}
			if (results.Count > 0)
				change.Apply();
			return new SearchResultSet(results);
		}

		/// <summary>Finds the next match from an offset (backwards when searching up), wrapping round once, and selects it.</summary>
		private ISearchResultSet Find(IEditorSearchOptions options, int from)
		{
			var results = new List<ISearchResult>();
			if (options == null || string.IsNullOrEmpty(options.FindText))
				return new SearchResultSet(results);
			string text = CurrentSnapshot.GetText(LineTerminator.Newline);
			int n = text.Length;
			for (int k = 0; k <= n; k++)
			{
				int i = options.SearchUp ? from - k : from + k;
				i = ((i % (n + 1)) + (n + 1)) % (n + 1);
				if (IsMatch(text, i, options))
				{
					var range = new TextRange(i, i + options.FindText.Length);
					results.Add(new SearchResult(range, range));
					Select(range.StartOffset, range.EndOffset);
					break;
				}
			}
			return new SearchResultSet(results);
		}

		private static bool IsMatch(string text, int index, ISearchOptions options)
		{
			string find = options.FindText;
			if (index < 0 || index + find.Length > text.Length)
				return false;
			if (string.Compare(text, index, find, 0, find.Length, options.MatchCase ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase) != 0)
				return false;
			if (!options.MatchWholeWord)
				return true;
			bool before = index > 0 && IsWordChar(text[index - 1]);
			bool after = index + find.Length < text.Length && IsWordChar(text[index + find.Length]);
			return !before && !after;
		}

		private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';
		#endregion
	}
}
